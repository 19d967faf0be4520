/*
 * Keeps one in-memory copy of a JSON cache file, guarded by an async reader/writer lock. Init
 * loads the file into CachedData. Update applies a caller's change to that object and writes the
 * whole object back to disk. Move and CleanUp run file operations under the same writer lock, so
 * none of these steps overlap. Subclasses read through ObtainReadlockAndReturnData, which waits
 * until no writer holds the lock. Init has to run before Update, because CachedData is null until
 * Init assigns it.
 */
using System;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Internal.Enums;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Cache;

internal abstract class CacheBase<TCache> : IUpdateHandle<TCache> where TCache: class, new()
{
    /// <summary>
    /// One lock per cache instance: Init, Update, Move and CleanUp take it as writer, and
    /// ObtainReadlockAndReturnData takes it as reader.
    /// </summary>
    private readonly AsyncReaderWriterLock _readerWriterLock = new();
    private readonly IFileIO _fileIo;
    private readonly ILogger? _logger;
    /// <summary>
    /// The shorter constructor sets this to FilePath.None; the value goes to IFileIO.GetPath unless
    /// a subclass overrides GetCacheFilePath.
    /// </summary>
    private readonly FilePath _filePathEnum;
    /// <summary>
    /// Only Init replaces this object; Update changes the same instance in place.
    /// </summary>
    protected TCache CachedData { get; private set; }

    public CacheBase(IFileIO fileIo, ILogger? logger = null)
    {
        _fileIo = fileIo;
        _logger = logger;
        _filePathEnum = FilePath.None;
    }

    public CacheBase(IFileIO fileIo, FilePath filePath,
        ILogger? logger = null)
    {
        _fileIo = fileIo;
        _logger = logger;
        _filePathEnum = filePath;
    }

    /// <summary>
    /// Virtual so a subclass can return its own path instead of the one looked up from the FilePath
    /// value.
    /// </summary>
    protected virtual string GetCacheFilePath()
    {
        return _fileIo.GetPath(_filePathEnum);
    }

    public virtual async Task Init()
    {
        try
        {
            await _readerWriterLock.AcquireWriterLock().ConfigureAwait(false);
            string cachePath = GetCacheFilePath();
            OperationResult<TCache> readOperation =
                await _fileIo.ReadJSON<TCache>(cachePath).ConfigureAwait(false);
            // A missing file is the normal first-run case and is not logged. Other read failures
            // are logged as fatal but still fall through to the fallback below.
            if (!readOperation.Status.Success &&
                readOperation.Status.ErrorCode != DiskIOError.FileNotFound)
            {
                _logger?.Log($"Unable to read cached data: {readOperation.Status.Message}, {readOperation.Status.ErrorCode}",
                             LogLevel.L4_Fatal);
            }

            // Uses the read result when there is one, or else a fresh TCache; with no file yet,
            // the cache starts as an empty default instance.
            CachedData = readOperation.Result ?? new TCache();
        }
        finally
        {
            _readerWriterLock.ReleaseWriterLock();
        }
    }

    public async Task<UpdateResult<T>> Update<T>(Action<TCache> stateMutationHook) where T : class
    {
        try
        {
            await _readerWriterLock.AcquireWriterLock().ConfigureAwait(false);
            // The change is applied in memory before the write. If the write fails, memory stays
            // changed while the file does not, and the returned Status reports that.
            stateMutationHook.Invoke(CachedData);
            FileIOStatus status = await _fileIo
                .WriteJSON(GetCacheFilePath(), CachedData)
                .ConfigureAwait(false);
            if(!status.Success)
            {
                _logger?.Log($"Failed to persist {GetCacheFilePath()} cache data to disk: {status.Message}, {status.ErrorCode}",
                             LogLevel.L3_Error);
            }
            // NewState is CachedData cast with as, so it is null whenever TCache is not a T.
            return new UpdateResult<T>{ Status = status, NewState = CachedData as T};
        }
        finally
        {
            _readerWriterLock.ReleaseWriterLock();
        }
    }

    /// <summary>
    /// Moves the given files under the writer lock so the move cannot overlap Init, Update or
    /// CleanUp; CachedData is left untouched.
    /// </summary>
    public async Task Move(string sourcePath, string targetPath)
    {
        try
        {
            await _readerWriterLock.AcquireWriterLock().ConfigureAwait(false);
            FileIOStatus status = await _fileIo.Move(sourcePath, targetPath)
                                               .ConfigureAwait(false);
            if(!status.Success)
            {
                _logger?.Log($"Failed to persist {GetCacheFilePath()} cache data to disk: {status.Message}, {status.ErrorCode}",
                             LogLevel.L3_Error);
            }
        }
        finally
        {
            _readerWriterLock.ReleaseWriterLock();
        }
    }

    /// <summary>
    /// Deletes only the backing file. CachedData keeps its contents, and a later Update writes the
    /// file out again.
    /// </summary>
    public async Task CleanUp()
    {
        try
        {
            await _readerWriterLock.AcquireWriterLock().ConfigureAwait(false);
            FileIOStatus status = await _fileIo.Delete(GetCacheFilePath()).ConfigureAwait(false);
            if(!status.Success)
            {
                _logger?.Log($"Failed to delete {GetCacheFilePath()} cache data from disk: {status.Message}, {status.ErrorCode}",
                             LogLevel.L3_Error);
            }
        }
        finally
        {
            _readerWriterLock.ReleaseWriterLock();
        }
    }

    /// <summary>
    /// Waits until no writer holds the lock, then returns the value it was given. The caller
    /// evaluates the argument before this wait begins.
    /// </summary>
    protected async Task<T> ObtainReadlockAndReturnData<T>(T data)
    {
        try
        {
            await _readerWriterLock.AcquireReaderLock().ConfigureAwait(false);
            return data;
        }
        finally
        {
            _readerWriterLock.ReleaseReaderLock();
        }
    }
}
