/*
 * Publish/subscribe hub of the kit's events (download, upload, mods), implemented by
 * InternalEventHub.
 */
using System;

namespace PRILALIO.SDK.Events
{
    public interface IInternalEventHub : IDisposable
    {
        Guid Subscribe<TMessage>(Action<TMessage> action);
        Guid Subscribe<TMessage>(Action<TMessage> action, TimeSpan throttleBy);
        void Unsubscribe(Guid token);
        bool IsSubscribed(Guid token);
        void RegisterGlobalHandler(Action<Type, object> onMessage);
        void RegisterGlobalErrorHandler(Action<Guid, Exception> onError);
        void Publish<T>(T message);
        void ClearSubscriptions();
    }
}
