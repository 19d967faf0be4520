// Stand-in of Easy.MessageHub (not served): a small publish/subscribe hub with the members that InternalEventHub calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Easy.MessageHub
{
    public sealed class MessageHub : IDisposable
    {
        private sealed class Subscription
        {
            public Type Type;
            public Action<object> Handler;
            public TimeSpan ThrottleBy;
            public DateTime LastCall = DateTime.MinValue;
        }

        private readonly Dictionary<Guid, Subscription> subscriptions = new Dictionary<Guid, Subscription>();
        private Action<Type, object> globalHandler;
        private Action<Guid, Exception> globalErrorHandler;

        public Guid Subscribe<T>(Action<T> action) => Subscribe(action, TimeSpan.Zero);

        public Guid Subscribe<T>(Action<T> action, TimeSpan throttleBy)
        {
            var token = Guid.NewGuid();
            lock (subscriptions)
                subscriptions[token] = new Subscription { Type = typeof(T), Handler = m => action((T)m), ThrottleBy = throttleBy };
            return token;
        }

        public void Unsubscribe(Guid token) { lock (subscriptions) subscriptions.Remove(token); }

        public bool IsSubscribed(Guid token) { lock (subscriptions) return subscriptions.ContainsKey(token); }

        public void RegisterGlobalHandler(Action<Type, object> onMessage) { globalHandler = onMessage; }

        public void RegisterGlobalErrorHandler(Action<Guid, Exception> onError) { globalErrorHandler = onError; }

        public void Publish<T>(T message)
        {
            globalHandler?.Invoke(typeof(T), message);
            List<KeyValuePair<Guid, Subscription>> targets;
            lock (subscriptions)
                targets = subscriptions.Where(s => s.Value.Type.IsAssignableFrom(typeof(T))).ToList();
            foreach (var target in targets)
            {
                var now = DateTime.UtcNow;
                if (target.Value.ThrottleBy > TimeSpan.Zero && now - target.Value.LastCall < target.Value.ThrottleBy) continue;
                target.Value.LastCall = now;
                try { target.Value.Handler(message); }
                catch (Exception e) { globalErrorHandler?.Invoke(target.Key, e); }
            }
        }

        public void ClearSubscriptions() { lock (subscriptions) subscriptions.Clear(); }

        public void Dispose() { ClearSubscriptions(); }
    }
}
