/*
 * Keeps a sync apart from the other mods and playsets operations: one sync at a time, no
 * operation while a sync runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    internal interface IPlaysetsAndModsOperationCoordinator
    {
        bool IsSyncOngoing { get; }
        Task<Result> TryAcquireSync(CancellationToken cancellationToken = default);
        void ReleaseSync(CancellationToken cancellationToken = default);
        Task<Result> TryAcquireRead(CancellationToken cancellationToken = default);
        void ReleaseRead(CancellationToken cancellationToken = default);
        Task<T> ExecuteWithSyncLock<T>(Func<Task<T>> func, CancellationToken cancellationToken = default) where T : Result;
        Task<T> ExecuteIfNotSyncing<T>(Func<Task<T>> func, CancellationToken cancellationToken = default) where T : Result;
    }
}
