/*
 * Keeps a playset-and-mods sync from running alongside other mod operations by sharing one
 * reader-writer lock: a sync takes the writer side and other operations take the reader side. The
 * IsSyncOngoing setter publishes a status-changed event on every assignment. Callers either pair
 * TryAcquireSync with ReleaseSync and TryAcquireRead with ReleaseRead, releasing only after a
 * successful acquire, or use the Execute wrappers, which do that pairing in try/finally. A failed
 * acquire comes back as a Result with an error, not as an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using static PRILALIO.SDK.Contracts.Enums.Errors;
using Errors = PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Enums;
using PRILALIO.SDK.Internal.Events.Mods;
using PRILALIO.SDK.Internal.Results;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Service.Mods
{
  [Preserve]
  internal class PlaysetsAndModsOperationCoordinator : IPlaysetsAndModsOperationCoordinator
  {
    private readonly IInternalEventHub _eventHub;

    /// <summary>
    /// Written only through the IsSyncOngoing setter, so each change also raises the status event.
    /// </summary>
    private bool _isSyncOngoing;

    public bool IsSyncOngoing
    {
      get => _isSyncOngoing;
      private set
      {
        // The event carries the new value and is published before the field changes. It is also
        // published when the value is unchanged, so setting false twice raises two events.
        _eventHub.Publish<PRILALIO.SDK.Contracts.Events.Mods.IModSyncStatusChanged>(new ModSyncStatusChanged
          { IsSyncOngoing = value });

        _isSyncOngoing = value;
      }
    }

    /// <summary>
    /// One lock instance backs both the sync path and the read path of this coordinator.
    /// </summary>
    private readonly AsyncReaderWriterLock _readerWriterLock = new AsyncReaderWriterLock();

    [Preserve]
    public PlaysetsAndModsOperationCoordinator(IInternalEventHub eventHub)
    {
      _eventHub = eventHub;
    }

    public async Task<Result> TryAcquireSync(CancellationToken cancellationToken = default)
    {
      // An already-cancelled token returns the cancellation result without touching the lock.
      if (cancellationToken.IsCancellationRequested)
      {
        return ResultFactory.CreateCancellationResult();
      }

      // Success sets the flag and raises the event, WriteFail maps to SyncOngoing, and any other
      // status falls through to OperationsOngoing.
      AquireLockStatus status = await _readerWriterLock.TryAcquireWriterLock(cancellationToken).ConfigureAwait(false);
      if (status == AquireLockStatus.Success)
      {
        // Update property to publish event hub events.
        IsSyncOngoing = true;

        return new Result { Success = true };
      }

      if (status == AquireLockStatus.WriteFail)
      {
        return new Result
        {
          Success = false,
          Error = new Error(Errors.Mods.SyncOngoing, "A playset and mods sync is already ongoing")
        };
      }

      return new Result
      {
        Success = false,
        Error = new Error(Errors.Mods.OperationsOngoing, "A mod operation is already ongoing")
      };
    }

    /// <summary>
    /// Call only after a successful TryAcquireSync. The token is not read. The flag is cleared,
    /// with its event, before the writer lock is released.
    /// </summary>
    public void ReleaseSync(CancellationToken cancellationToken = default)
    {
      // Update property to publish event hub events.
      IsSyncOngoing = false;
      _readerWriterLock.ReleaseWriterLock();
    }

    public async Task<Result> TryAcquireRead(CancellationToken cancellationToken = default)
    {
      if (cancellationToken.IsCancellationRequested)
      {
        return ResultFactory.CreateCancellationResult();
      }

      // No event is raised on the read path, and every failed status is reported as SyncOngoing.
      AquireLockStatus status = await _readerWriterLock.TryAcquireReaderLock(cancellationToken).ConfigureAwait(false);
      if (status == AquireLockStatus.Success)
      {
        return new Result { Success = true };
      }

      return new Result
      {
        Success = false,
        Error = new Error(Errors.Mods.SyncOngoing, "A playset and mods sync is already ongoing")
      };
    }

    public void ReleaseRead(CancellationToken cancellationToken = default)
    {
      _readerWriterLock.ReleaseReaderLock();
    }

    /// <summary>
    /// On a failed acquire, the failure is cast to T and func never runs. If func throws, the
    /// finally block still releases the lock and the exception propagates.
    /// </summary>
    public async Task<T> ExecuteWithSyncLock<T>(Func<Task<T>> func, CancellationToken cancellationToken = default)
      where T : Result
    {
      Result result = await TryAcquireSync(cancellationToken).ConfigureAwait(false);
      if (!result.Success)
      {
        return result.CastTo<T>();
      }

      try
      {
        return await func().ConfigureAwait(false);
      }
      finally
      {
        ReleaseSync(cancellationToken);
      }
    }

    /// <summary>
    /// Same shape as ExecuteWithSyncLock but on the reader side, with no status events.
    /// </summary>
    public async Task<T> ExecuteIfNotSyncing<T>(Func<Task<T>> func, CancellationToken cancellationToken = default)
      where T : Result
    {
      Result result = await TryAcquireRead(cancellationToken).ConfigureAwait(false);
      if (!result.Success)
      {
        return result.CastTo<T>();
      }

      try
      {
        return await func().ConfigureAwait(false);
      }
      finally
      {
        ReleaseRead(cancellationToken);
      }
    }
  }
}
