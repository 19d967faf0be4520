/*
 * Wraps an Easy.MessageHub instance as the SDK event hub. Subscriptions, unsubscriptions and
 * global handlers go straight to the hub, while Publish hands delivery to the main-thread
 * synchronization context so that subscribers run on the game's main thread.
 */
using System;
using System.Threading;
using Easy.MessageHub;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Events
{
    /// <inheritdoc cref="IEventHub" />
    public class InternalEventHub: IInternalEventHub
    {
        private readonly SynchronizationContext _mainThreadSynchronizationContext;
        private readonly MessageHub _messageHub;
        
        /// <summary>
        /// Publish routes every message through this context, so it should be captured on the main
        /// thread.
        /// </summary>
        public InternalEventHub(SynchronizationContext mainThreadSynchronizationContext)
        {
            _mainThreadSynchronizationContext = mainThreadSynchronizationContext;
            _messageHub = new MessageHub();
        }

        /// <summary>
        /// Disposes the underlying hub, which holds all subscriptions.
        /// </summary>
        public void Dispose()
        {
            _messageHub.Dispose();
        }
        
        /// <inheritdoc />
        public Guid Subscribe < TMessage > ( Action < TMessage > action )
        {
            return _messageHub.Subscribe(action);
        }

        /// <inheritdoc />
        public Guid Subscribe < TMessage > ( Action < TMessage > action , TimeSpan throttleBy )
        {
            // The interval is passed to MessageHub, which uses it to limit how often this handler
            // is called.
            return _messageHub.Subscribe(action, throttleBy);
        }

        /// <inheritdoc />
        public void Unsubscribe ( Guid token )
        {
            _messageHub.Unsubscribe(token);
        }

        /// <inheritdoc />
        public bool IsSubscribed ( Guid token )
        {
            return _messageHub.IsSubscribed(token);
        }

        /// <inheritdoc />
        public void RegisterGlobalHandler ( Action < Type , object > onMessage )
        {
            _messageHub.RegisterGlobalHandler(onMessage);
        }

        /// <inheritdoc />
        public void RegisterGlobalErrorHandler ( Action < Guid , Exception > onError )
        {
            _messageHub.RegisterGlobalErrorHandler(onError);
        }

        /// <inheritdoc />
        public void Publish<T>(T message)
        {
            // The message is captured in the closure and published when the context runs it, so
            // handlers run on the context's thread rather than the caller's.
            _mainThreadSynchronizationContext.OnMainThread(()=>_messageHub.Publish(message));
        }

        /// <inheritdoc />
        public void ClearSubscriptions ()
        {
            _messageHub.ClearSubscriptions();
        }
    }
}
