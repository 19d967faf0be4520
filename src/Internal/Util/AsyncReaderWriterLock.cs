/*
 * Lock for async code: many readers at once, or one writer alone. The first reader in takes the
 * writer semaphore for all readers and the last one out gives it back.
 */
using System.Threading;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Util
{
    public class AsyncReaderWriterLock
    {
        private readonly SemaphoreSlim _writerLock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _readerCountLock = new SemaphoreSlim(1, 1);
        private int _readers;

        public async Task AcquireReaderLock()
        {
            await _readerCountLock.WaitAsync().ConfigureAwait(false);
            try
            {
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

        public Task AcquireWriterLock(CancellationToken cancellationToken = default)
        {
            return _writerLock.WaitAsync(cancellationToken);
        }

        public void ReleaseWriterLock()
        {
            _writerLock.Release();
        }
    }
}
