/*
 * Publish/subscribe hub of the kit's events (download, upload, mods), implemented by
 * InternalEventHub: the public IEventHub plus publishing and clearing, which the SDK keeps.
 */
using System;

namespace PRILALIO.SDK.Events
{
    public interface IInternalEventHub : IEventHub, IDisposable
    {
        void Publish<T>(T message);
        void ClearSubscriptions();
    }
}
