/*
 * Runs an async call on the given synchronization context (Unity's main thread) and hands back its
 * task; with no context, or when already on it, the call runs directly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class SynchronizationContextExtensions
    {
        public static void OnMainThread(this SynchronizationContext context, Action call)
        {
            if (context == null || context == SynchronizationContext.Current)
            {
                call();
                return;
            }
            context.Post(_ => call(), null);
        }

        public static Task<T> OnMainThread<T>(this SynchronizationContext context, Func<Task<T>> call)
        {
            if (context == null || context == SynchronizationContext.Current)
            {
                return call();
            }
            var completion = new TaskCompletionSource<T>();
            context.Post(async _ =>
            {
                try { completion.SetResult(await call()); }
                catch (Exception e) { completion.SetException(e); }
            }, null);
            return completion.Task;
        }
    }
}
