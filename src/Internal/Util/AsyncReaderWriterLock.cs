/*
 * Lock for async code: many readers at once, or one writer alone. The first reader in takes the
 * writer semaphore for all readers and the last one out gives it back. The Try calls do not wait
 * for the other side: they say whether a writer (WriteFail) or readers (ReadFail) hold the lock.
 */
using System.Threading;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Util
{
    public class AsyncReaderWriterLock
    {
        /// <summary>
        /// Held either by one writer, or by the readers as a group while _readers is above zero.
        /// </summary>
        private readonly SemaphoreSlim _writerLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Makes each change to _readers and its handoff of _writerLock one step; without it, two
        /// readers arriving together could both skip taking _writerLock or both take it.
        /// </summary>
        private readonly SemaphoreSlim _readerCountLock = new SemaphoreSlim(1, 1);
        private int _readers;

        public async Task AcquireReaderLock()
        {
            await _readerCountLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // The first reader waits for any writer while still holding _readerCountLock, so
                // later readers queue behind it rather than entering early.
                if (++_readers == 1)
                {
                    await _writerLock.WaitAsync().ConfigureAwait(false);
                }
            }
            finally
            {
                _readerCountLock.Release();
            }
        }

        public void ReleaseReaderLock()
        {
            // Waits synchronously, blocking the thread until the count lock is free; when the
            // count falls to zero, the writer semaphore is given back.
            _readerCountLock.Wait();
            try
            {
                if (--_readers == 0)
                {
                    _writerLock.Release();
                }
            }
            finally
            {
                _readerCountLock.Release();
            }
        }

        /// <summary>
        /// Does not touch _readerCountLock, so it waits until the last reader out releases
        /// _writerLock.
        /// </summary>
        public Task AcquireWriterLock(CancellationToken cancellationToken = default)
        {
            return _writerLock.WaitAsync(cancellationToken);
        }

        public async Task<AquireLockStatus> TryAcquireReaderLock(CancellationToken cancellationToken = default)
        {
            await _readerCountLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // When readers are already in, _writerLock is theirs and the new reader simply
                // joins; only at zero readers does a zero-timeout wait decide, e.g. with _readers
                // at 0 and a writer inside, the result is WriteFail and the count stays 0.
                if (_readers == 0 && !await _writerLock.WaitAsync(0, cancellationToken).ConfigureAwait(false))
                {
                    return AquireLockStatus.WriteFail;
                }
                _readers++;
                return AquireLockStatus.Success;
            }
            finally
            {
                _readerCountLock.Release();
            }
        }

        public async Task<AquireLockStatus> TryAcquireWriterLock(CancellationToken cancellationToken = default)
        {
            await _readerCountLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Reports ReadFail before trying _writerLock, because while readers are in they
                // hold it and a zero wait would otherwise report WriteFail.
                if (_readers > 0)
                {
                    return AquireLockStatus.ReadFail;
                }
                return await _writerLock.WaitAsync(0, cancellationToken).ConfigureAwait(false)
                    ? AquireLockStatus.Success
                    : AquireLockStatus.WriteFail;
            }
            finally
            {
                _readerCountLock.Release();
            }
        }

        /// <summary>
        /// Must follow a completed AcquireWriterLock or a Success from TryAcquireWriterLock;
        /// nothing here checks that.
        /// </summary>
        public void ReleaseWriterLock()
        {
            _writerLock.Release();
        }
    }
}
