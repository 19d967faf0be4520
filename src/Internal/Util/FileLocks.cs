/*
 * Hands out one AsyncReaderWriterLock per path string. The lock is created on first request under
 * a single monitor, so two callers asking for the same path get the same lock.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace PRILALIO.SDK.Internal.Util
{
    public class FileLocks
    {
        private static object AccessList = new object();
        private static Dictionary<string, AsyncReaderWriterLock> FileLockList = null;

        public FileLocks()
        {
            lock (AccessList)
            {
                if (FileLockList == null)
                    FileLockList = new Dictionary<string, AsyncReaderWriterLock>();
            }
        }

        public AsyncReaderWriterLock FetchLock(string absolutePath)
        {
            AsyncReaderWriterLock Lock = null;
            lock (AccessList)
            {
                // Keys compare as exact strings, so two spellings of one file get separate locks.
                if (!FileLockList.TryGetValue(absolutePath, out Lock))
                {
                    Lock = new AsyncReaderWriterLock();
                    FileLockList.Add(absolutePath, Lock);
                }
            }
            return Lock;
        }
    }
}
