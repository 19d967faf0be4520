/*
 * Reads, writes, appends, deletes and lists files for the kit, and turns each exception it catches
 * into a FileIOStatus with a DiskIOError code instead of letting it escape. FilePath values are
 * mapped to file names and resolved through the path factory, while the byte and text calls use
 * string paths as given. Reads and writes take a per-path async reader-writer lock from
 * Context.DiskFileLocks, and the simpler operations take its reader side through
 * PerformDiskOperationAndCatch. All disk access goes through the replaceable DiskIO backend, and
 * after each stream call any file handle left on the default Windows backend is disposed.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Util;
using PRILALIO.SDK.Internal.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using TinyJson;

namespace PRILALIO.SDK.Internal.Util
{
    /// <summary>
    /// One instance shares its DiskIO backend across all calls, so the handle cleanup in each
    /// finally block acts on that shared backend.
    /// </summary>
    internal class FileIO : IFileIO
    {
        /// <summary>
        /// Used here only for logging.
        /// </summary>
        private readonly Context _context;
        /// <summary>
        /// Turns bare file names into full paths, and gives achievements files their own separate
        /// achievements path.
        /// </summary>
        private readonly IPathFactory _pathFactory;

        /// <summary>
        /// ReadBytes fails only when the running total exceeds this, so a file of exactly 104857600
        /// bytes still reads in full.
        /// </summary>
        private const int MaxUploadSize = 104857600; // 100MB

        /// <summary>
        /// File names behind the FilePath values; GetPath(FilePath) passes them to the path
        /// factory, the two achievements names through its achievements path.
        /// </summary>
        private const string SessionIdFileName = "sessionId";
        private const string LegalFileName = "legal";
        private const string SessionDataFileName = "sessionData";
        private const string PlayerDataFileName = "playerData";
        private const string AchievementsMetadataFileName = "metadata";
        private const string AchievementsImagedataFileName = "imagedata";

        /// <summary>
        /// Backs FilePath.StateCache.
        /// </summary>
        private const string DatabaseFileName = "database.json";

        /// <summary>
        /// Defaults to DiskIODefaultWindows; the finally blocks dispose a FileHandle only when the
        /// backend is that type, so with any other backend they do no cleanup.
        /// </summary>
        public IDiskIO DiskIO { get; set; }

        public FileIO(Context context, IPathFactory pathFactory)
        {
            _context = context;
            _pathFactory = pathFactory;
            DiskIO = new DiskIODefaultWindows();
        }

        /// <summary>
        /// Resolves the enum to a full path first; FilePath.None throws from GetPath before any
        /// lock is taken.
        /// </summary>
        public Task<OperationResult<string>> ReadText(FilePath path, FlowData flowData = null)
        {
            var fullPath = GetPath(path);
            return ReadText(fullPath, flowData);
        }

        /// <summary>
        /// Reads the whole file as text under the path's reader lock. A missing file gives
        /// FileNotFound, an OutOfMemoryException gives OutOfSpace, other IO failures give IOError
        /// and anything else gives Error, each with the exception message.
        /// </summary>
        public async Task<OperationResult<string>> ReadText(string path, FlowData flowData = null)
        {
            string result = null;
            // The lock is keyed by the exact path string, so concurrent reads of one path overlap
            // but wait while a Write or Append on the same string holds the writer side.
            var rwLock = Context.DiskFileLocks.FetchLock(path);
            await rwLock.AcquireReaderLock().ConfigureAwait(false);
            try
            {
                using (var stream = CreateReadStream(path, flowData))
                {
                    // CreateReadStream returns null instead of throwing when the path is absent,
                    // and the using statement accepts the null.
                    if (stream == null)
                    {
                        return new OperationResult<string>
                        {
                            Status = new FileIOStatus
                            {
                                Success = false,
                                ErrorCode = DiskIOError.FileNotFound,
                                Message = "Path does not exist"
                            }
                        };
                    }

                    // StreamReader reads UTF-8 by default, matching the bytes the Write overloads
                    // produce.
                    using (var sr = new StreamReader(stream))
                    {
                        result = await sr.ReadToEndAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (OutOfMemoryException e)
            {
                _context.Log(e.ToString(), LogLevel.L3_Error, flowData);
                return new OperationResult<string>
                {
                    Status = new FileIOStatus
                    {
                        Success = false,
                        ErrorCode = DiskIOError.OutOfSpace,
                        Message = e.Message
                    }
                };
            }
            catch (IOException e)
            {
                _context.Log(e.ToString(), LogLevel.L3_Error, flowData);
                return new OperationResult<string>
                {
                    Status = new FileIOStatus
                    {
                        Success = false,
                        ErrorCode = DiskIOError.IOError,
                        Message = e.Message
                    }
                };
            }
            catch (Exception e)
            {
                // Unexpected exceptions are logged as warnings, not errors.
                _context.Log(e.ToString(), LogLevel.L2_Warning, flowData);
                return new OperationResult<string>
                {
                    Status = new FileIOStatus
                    {
                        Success = false,
                        ErrorCode = DiskIOError.Error,
                        Message = e.Message
                    }
                };
            }
            finally
            {
                // Runs after the stream is disposed on every exit path, early returns included, so
                // a handle kept by the default backend is released before the lock.
                if (DiskIO is DiskIODefaultWindows && (DiskIO as DiskIODefaultWindows).FileHandle != null)
                {
                    (DiskIO as DiskIODefaultWindows).FileHandle.Dispose();
                    (DiskIO as DiskIODefaultWindows).FileHandle = null;
                }

                // Released last so that no writer reaches the file until the handle cleanup is
                // done.
                rwLock.ReleaseReaderLock();
            }

            return new OperationResult<string>
            {
                Status = new FileIOStatus
                {
                    Success = true
                },
                Result = result
            };
        }

        /// <summary>
        /// Reads a file into a byte array in 4096-byte chunks under the reader lock. The error
        /// mapping is the same as in ReadText, plus MaximumFileSizeReached once the limit is
        /// passed. The path is used as given.
        /// </summary>
        public async Task<OperationResult<byte[]>> ReadBytes(string path, FlowData flowData = null)
        {
            byte[] arr = null;
            var rwLock = Context.DiskFileLocks.FetchLock(path);
            await rwLock.AcquireReaderLock().ConfigureAwait(false);
            try
            {
                using (var fileStream = CreateReadStream(path, flowData))
                {
                    if (fileStream == null)
                    {
                        return new OperationResult<byte[]>
                        {
                            Status = new FileIOStatus
                            {
                                Success = false,
                                ErrorCode = DiskIOError.FileNotFound,
                                Message = "Path does not exist"
                            }
                        };
                    }

                    var buffer = new byte[4096];
                    long totalLength = 0;
                    using (var memoryStream = new MemoryStream())
                    {
                        int read;
                        while ((read = await fileStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                        {
                            await memoryStream.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                            // Checked after each chunk is buffered. With 4096-byte chunks, a file
                            // of 104857601 bytes passes 25600 full chunks and then fails on the
                            // 25601st read, which returns one byte.
                            totalLength += read;
                            if (totalLength > MaxUploadSize)
                            {
                                return new OperationResult<byte[]>
                                {
                                    Status = new FileIOStatus
                                    {
                                        Success = false,
                                        ErrorCode = DiskIOError.MaximumFileSizeReached,
                                        Message = "Maximum file size reached"
                                    }
                                };
                            }
                        }
                        // Reached only when the whole file fit within the limit.
                        arr = memoryStream.ToArray();
                    }
                }
            }
            catch (OutOfMemoryException e)
            {
                _context.Log(e.ToString(), LogLevel.L3_Error, flowData);
                return new OperationResult<byte[]>
                {
                    Status = new FileIOStatus
                    {
                        Success = false,
                        ErrorCode = DiskIOError.OutOfSpace,
                        Message = e.Message
                    }
                };
            }
            catch (IOException e)
            {
                _context.Log(e.ToString(), LogLevel.L3_Error, flowData);
                return new OperationResult<byte[]>
                {
                    Status = new FileIOStatus
                    {
                        Success = false,
                        ErrorCode = DiskIOError.IOError,
                        Message = e.Message
                    }
                };
            }
            catch (Exception e)
            {
                _context.Log(e.ToString(), LogLevel.L2_Warning, flowData);
                return new OperationResult<byte[]>
                {
                    Status = new FileIOStatus
                    {
                        Success = false,
                        ErrorCode = DiskIOError.Error,
                        Message = e.Message
                    }
                };
            }
            finally
            {
                if (DiskIO is DiskIODefaultWindows && (DiskIO as DiskIODefaultWindows).FileHandle != null)
                {
                    (DiskIO as DiskIODefaultWindows).FileHandle.Dispose();
                    (DiskIO as DiskIODefaultWindows).FileHandle = null;
                }

                rwLock.ReleaseReaderLock();
            }

            return new OperationResult<byte[]>
            {
                Status = new FileIOStatus
                {
                    Success = true
                },
                Result = arr
            };
        }

        /// <summary>
        /// Same as ReadText(FilePath) followed by JSON parsing in InternalReadJSON.
        /// </summary>
        public Task<OperationResult<T>> ReadJSON<T>(FilePath path, FlowData flowData = null)
        {
            string fullPath = GetPath(path);
            return InternalReadJSON<T>(fullPath, flowData);
        }

        /// <summary>
        /// Unlike ReadText(string), this overload passes the string through GetPath, and so through
        /// the path factory, before reading.
        /// </summary>
        public Task<OperationResult<T>> ReadJSON<T>(string path, FlowData flowData = null)
        {
            string fullPath = GetPath(path);
            return InternalReadJSON<T>(fullPath, flowData);
        }

        /// <summary>
        /// Replaces the file's contents with the whole stream under the path's writer lock, and
        /// creates the parent directory if needed.
        /// </summary>
        public async Task<FileIOStatus> Write(string path, Stream data, FlowData flowData = null)
        {
            _context.Log(string.Format(StandardConstantValues.Defaults.Culture, "Writing file '{0}' to disk", path), LogLevel.L1_Debug, flowData);
            var rwLock = Context.DiskFileLocks.FetchLock(path);
            await rwLock.AcquireWriterLock().ConfigureAwait(false);
            try
            {
                using (var fs = CreateWriteStream(path))
                {
                    // Rewinds seekable input so that a stream the caller just filled is copied
                    // from its start; non-seekable input is copied from its current position.
                    if (data.CanSeek)
                    {
                        data.Position = 0;
                    }
                    await data.CopyToAsync(fs).ConfigureAwait(false);
                }
            }
            catch (IOException e)
            {
                // An IOException whose HResult matches either named constant counts as OutOfSpace;
                // any other IOException is IOError.
                DiskIOError error = DiskIOError.IOError;
                const int COR_E_IO = -2147024857;
                const int E_HANDLE_DISK_FULL = -2147024784;
                if (e.HResult == COR_E_IO || e.HResult == E_HANDLE_DISK_FULL)
                {
                    error = DiskIOError.OutOfSpace;
                }
                _context.Log(e.ToString(), LogLevel.L3_Error);
                return new FileIOStatus
                {
                    Success = false,
                    ErrorCode = error,
                    Message = e.Message
                };
            }
            catch (System.Exception e)
            {
                _context.Log(e.ToString(), LogLevel.L3_Error);
                DiskIOError error = DiskIOError.Error;
                // Permission and unsupported-path failures become NotAllowed, so callers can tell
                // them apart from general errors.
                if (e is NotSupportedException || e is System.Security.SecurityException || e is UnauthorizedAccessException)
                {
                    error = DiskIOError.NotAllowed;
                }
                return new FileIOStatus
                {
                    Success = false,
                    ErrorCode = error,
                    Message = e.Message
                };
            }
            finally
            {
                if (DiskIO is DiskIODefaultWindows && (DiskIO as DiskIODefaultWindows).FileHandle != null)
                {
                    (DiskIO as DiskIODefaultWindows).FileHandle.Dispose();
                    (DiskIO as DiskIODefaultWindows).FileHandle = null;
                }

                rwLock.ReleaseWriterLock();
            }

            return new FileIOStatus
            {
                Success = true
            };
        }

        public Task<FileIOStatus> Write(FilePath path, string data, FlowData flowData = null)
        {
            // Encodes the string as UTF-8 without a byte order mark.
            return Write(GetPath(path), new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data)), flowData);
        }

        public Task<FileIOStatus> WriteJSON(FilePath path, object data, FlowData flowData = null)
        {
            // Serialises with TinyJson's ToJson before taking any lock, then writes through the
            // stream overload.
            return Write(GetPath(path), new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data.ToJson())), flowData);
        }

        public Task<FileIOStatus> WriteJSON(string path, object data, FlowData flowData = null)
        {
            return Write(path, new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data.ToJson())), flowData);
        }

        /// <summary>
        /// Adds the stream to the end of an existing file under the writer lock, with the same
        /// error mapping as Write.
        /// </summary>
        public async Task<FileIOStatus> Append(string path, Stream data, FlowData flowData = null)
        {
            _context.Log(string.Format(StandardConstantValues.Defaults.Culture, "Appending to file '{0}' on disk", path), LogLevel.L1_Debug, flowData);
            var rwLock = Context.DiskFileLocks.FetchLock(path);
            await rwLock.AcquireWriterLock().ConfigureAwait(false);
            try
            {
                // CreateAppendStream opens only a file that already exists and creates neither the
                // file nor its directory.
                using (var fs = CreateAppendStream(path))
                {
                    if (fs == null)
                    {
                        return new FileIOStatus
                        {
                            Success = false,
                            ErrorCode = DiskIOError.FileNotFound,
                            Message = "Path does not exist"
                        };
                    }

                    // Rewinds the source so that all of it is appended, not just what remains
                    // after the caller's last write to it.
                    data.Seek(0, SeekOrigin.Begin);
                    await data.CopyToAsync(fs).ConfigureAwait(false);
                }
            }
            catch (IOException e)
            {
                DiskIOError error = DiskIOError.IOError;
                const int COR_E_IO = -2147024857;
                const int E_HANDLE_DISK_FULL = -2147024784;
                if (e.HResult == COR_E_IO || e.HResult == E_HANDLE_DISK_FULL)
                {
                    error = DiskIOError.OutOfSpace;
                }
                _context.Log(e.ToString(), LogLevel.L3_Error);
                return new FileIOStatus
                {
                    Success = false,
                    ErrorCode = error,
                    Message = e.Message
                };
            }
            catch (Exception e)
            {
                _context.Log(e.ToString(), LogLevel.L3_Error);
                DiskIOError error = DiskIOError.Error;
                if (e is NotSupportedException || e is System.Security.SecurityException || e is UnauthorizedAccessException)
                {
                    error = DiskIOError.NotAllowed;
                }
                return new FileIOStatus
                {
                    Success = false,
                    ErrorCode = error,
                    Message = e.Message
                };
            }
            finally
            {
                if (DiskIO is DiskIODefaultWindows && (DiskIO as DiskIODefaultWindows).FileHandle != null)
                {
                    (DiskIO as DiskIODefaultWindows).FileHandle.Dispose();
                    (DiskIO as DiskIODefaultWindows).FileHandle = null;
                }

                rwLock.ReleaseWriterLock();
            }
            return new FileIOStatus
            {
                Success = true
            };
        }

        public Task<FileIOStatus> Append(FilePath path, string data, FlowData flowData = null)
        {
            // Encodes the text as UTF-8, as Write does.
            return Append(GetPath(path), new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data)), flowData);
        }

        public Task<FileIOStatus> Delete(FilePath path)
        {
            return Delete(GetPath(path));
        }
        
        /// <summary>
        /// Runs under the path's reader lock, so it waits for a writer on the same path but can
        /// overlap reads.
        /// </summary>
        public Task<FileIOStatus> Delete(string path)
        {
            return PerformDiskOperationAndCatch(() => DiskIO.Delete(path), path);
        }

        /// <summary>
        /// The lock is for the directory path string itself, not for the files inside it.
        /// </summary>
        public Task<FileIOStatus> DeleteDirectory(string path, bool recursive = false)
        {
            return PerformDiskOperationAndCatch(() => DiskIO.DeleteDirectory(path, recursive), path);
        }

        public Task<FileIOStatus> CreateDirectory(string path)
        {
            return PerformDiskOperationAndCatch(() => DiskIO.CreateDirectory(path), path);
        }

        public Task<OperationResult<List<string>>> ListDirectories(string path)
        {
            // Takes no lock. A null listing becomes an empty list, and on failure the Result is
            // also an empty list through defaultValue.
            return PerformDiskOperationAndCatch(() => DiskIO.ListDirectories(path) ?? new List<string>(), null, new List<string>());
        }

        public Task<OperationResult<List<string>>> ListFiles(string path)
        {
            return PerformDiskOperationAndCatch(() => DiskIO.ListFiles(path) ?? new List<string>(), null, new List<string>());
        }

        public Task<FileIOStatus> Move(string sourcePath, string targetPath)
        {
            // Only the source path is locked.
            return PerformDiskOperationAndCatch(() => DiskIO.Move(sourcePath, targetPath), sourcePath);
        }

        /// <summary>
        /// Adapts an Action to the generic helper and keeps only its status.
        /// </summary>
        private async Task<FileIOStatus> PerformDiskOperationAndCatch(Action action, string lockPath = null)
        {
            var result = await PerformDiskOperationAndCatch<object>(() =>
            {
                action();
                return null;
            }, lockPath).ConfigureAwait(false);
            return result.Status;
        }

        /// <summary>
        /// Calls func inside a catch that maps IOException to IOError, UnauthorizedAccessException
        /// to NotAllowed and anything else to Error; Result stays defaultValue when func throws.
        /// </summary>
        private async Task<OperationResult<T>> PerformDiskOperationAndCatch<T>(Func<T> func, string lockPath = null, T defaultValue = default(T))
        {
            // Starts as a failure and is switched to success only after func returns.
            FileIOStatus statusOut = new FileIOStatus { Success = false };
            AsyncReaderWriterLock rwLock = null;
            T returnValue = defaultValue;
            // A null lockPath means the call runs with no lock at all.
            if (lockPath != null)
            {
                rwLock = Context.DiskFileLocks.FetchLock(lockPath);
                await rwLock.AcquireReaderLock().ConfigureAwait(false);
            }
            try
            {
                returnValue = func();
                statusOut.Success = true;
            }
            catch (IOException e)
            {
                _context.Log(e.ToString(), LogLevel.L3_Error);
                statusOut.ErrorCode = DiskIOError.IOError;
                statusOut.Message = e.Message;
            }
            catch (UnauthorizedAccessException e)
            {
                _context.Log(e.ToString(), LogLevel.L3_Error);
                statusOut.ErrorCode = DiskIOError.NotAllowed;
                statusOut.Message = e.Message;
            }
            catch (System.Exception e)
            {
                _context.Log(e.ToString(), LogLevel.L2_Warning);
                statusOut.ErrorCode = DiskIOError.Error;
                statusOut.Message = e.Message;
            }
            finally
            {
                // Null-conditional because no lock exists when lockPath was null.
                rwLock?.ReleaseReaderLock();
            }

            return new OperationResult<T>
            {
                Status = statusOut,
                Result = returnValue
            };
        }

        /// <summary>
        /// Checks directly through DiskIO without taking a lock.
        /// </summary>
        public bool PathExists(string path)
        {
            return DiskIO.PathExists(path);
        }

        public bool PathExists(FilePath path)
        {
            return DiskIO.PathExists(GetPath(path));
        }

        /// <summary>
        /// Maps each FilePath to its full path. FilePath.None throws, and a value with no case
        /// falls back to a file named default.
        /// </summary>
        public string GetPath(FilePath path)
        {
            switch (path)
            {
                case FilePath.None:
                    throw new Exception("No valid path has been set! path: FilePath.None");
                case FilePath.SessionId:
                    return GetPath(SessionIdFileName);
                case FilePath.LegalCache:
                    return GetPath(LegalFileName);
                case FilePath.SessionData:
                    return GetPath(SessionDataFileName);
                case FilePath.PlayerData:
                    return GetPath(PlayerDataFileName);
                case FilePath.AchievementsMetadata:
                    // Achievements files resolve through the factory's achievements path instead
                    // of GetPath.
                    return _pathFactory.GetAchievementsPath(AchievementsMetadataFileName);
                case FilePath.AchievementsImagedata:
                    return _pathFactory.GetAchievementsPath(AchievementsImagedataFileName);
                case FilePath.StateCache:
                    return GetPath(DatabaseFileName);
                default:
                    return GetPath("default");
            }
        }

        /// <summary>
        /// Returns null for a missing path so callers can report FileNotFound; otherwise opens the
        /// file read-only and lets other readers share it.
        /// </summary>
        public Stream CreateReadStream(string path, FlowData flowData = null)
        {
            if (!DiskIO.PathExists(path))
            {
                return null;
            }
            _context.Log(string.Format(StandardConstantValues.Defaults.Culture, "Reading file '{0}' from disk", path), LogLevel.L1_Debug, flowData);
            var file = DiskIO.CreateFileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            return file;
        }

        /// <summary>
        /// Returns null for a missing file; otherwise opens it write-only in append mode with
        /// FileShare.Write.
        /// </summary>
        internal Stream CreateAppendStream(string path, FlowData flowData = null)
        {
            if (!DiskIO.PathExists(path))
            {
                return null;
            }
            var file = DiskIO.CreateFileStream(path, FileMode.Append, FileAccess.Write, FileShare.Write);
            return file;
        }

        /// <summary>
        /// Creates the parent directory first; FileMode.Create truncates an existing file to zero
        /// length before writing.
        /// </summary>
        public Stream CreateWriteStream(string path, FlowData flowData = null)
        {
            var dir = DiskIO.GetDirectoryName(path);
            if (!DiskIO.PathExists(dir))
            {
                DiskIO.CreateDirectory(dir);
            }
            var file = DiskIO.CreateFileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write);
            return file;
        }

        /// <summary>
        /// Like CreateWriteStream, but opens with OpenOrCreate and read-write access, so existing
        /// content is kept.
        /// </summary>
        internal Stream CreateReadWriteStream(string path, FlowData flowData = null)
        {
            var dir = DiskIO.GetDirectoryName(path);
            if (!DiskIO.PathExists(dir))
            {
                DiskIO.CreateDirectory(dir);
            }
            var file = DiskIO.CreateFileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            return file;
        }

        /// <summary>
        /// Drops null and empty segments before combining, so GetPath("sessionId") passes just
        /// sessionId to the factory and GetPath(null, "legal") passes legal.
        /// </summary>
        private string GetPath(params string[] path)
        {
            var purgedPath = path.Where(s => !string.IsNullOrEmpty(s)).ToList();
            return _pathFactory.GetPath(System.IO.Path.Combine(purgedPath.ToArray()));
        }

        /// <summary>
        /// Reads the text, then parses it with TinyJson's FromJson.
        /// </summary>
        private async Task<OperationResult<T>> InternalReadJSON<T>(string fullPath, FlowData flowData = null)
        {
            var result = await ReadText(fullPath, flowData).ConfigureAwait(false);
            // A failed read passes on its status. An empty file returns the read's success status
            // with default(T), so success alone does not mean a value was parsed.
            if (!result.Status.Success || result.Result == null || result.Result == string.Empty)
            {
                return new OperationResult<T>
                {
                    Status = result.Status,
                    Result = default(T)
                };
            }

            try
            {
                return new OperationResult<T>
                {
                    Status = new FileIOStatus
                    {
                        Success = true
                    },
                    Result = result.Result.FromJson<T>()
                };
            }
            catch (Exception e)
            {
                return new OperationResult<T>
                {
                    Status = new FileIOStatus
                    {
                        Success = false,
                        ErrorCode = DiskIOError.Error,
                        Message = e.Message
                    },
                    Result = default(T)
                };
            }
        }
    }
}
