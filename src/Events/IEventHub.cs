/*
 * The subscribe side of the kit's event hub, public on Context.Events: a game subscribes there to
 * the event contracts (downloads, install progress, mod load and sync status, packaging progress).
 */
using System;

namespace PRILALIO.SDK.Events
{
    public interface IEventHub
    {
        Guid Subscribe<TMessage>(Action<TMessage> action);
        Guid Subscribe<TMessage>(Action<TMessage> action, TimeSpan throttleBy);
        void Unsubscribe(Guid token);
        bool IsSubscribed(Guid token);
        void RegisterGlobalHandler(Action<Type, object> onMessage);
        void RegisterGlobalErrorHandler(Action<Guid, Exception> onError);
    }
}
