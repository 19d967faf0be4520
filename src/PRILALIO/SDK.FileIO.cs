/*
 * Defines the file-transfer status types and the per-path locking used for disk work, and wraps
 * each disk operation so that it returns a FileIOStatus instead of throwing. FileLocks hands out
 * one SemaphoreSlim per path string from a shared dictionary. Append, DeleteDirectory,
 * CreateDirectory and Move take that semaphore around the DiskIO call. Each exception is logged
 * and sorted into a DiskIOError category along with its message. Delete uses the same per-path
 * object through a monitor lock, while the list calls and PathExists go straight to DiskIO.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Collections.Generic;

using PRILALIO.Network;
using PRILALIO.Network.HTTP;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using UnityEngine;
using TinyJson;
using System.Linq;

namespace PRILALIO
{
	public static partial class SDK
	{

		/// <summary>
		/// Plain property bag whose names match the fields of a JSON reply body; error holds a
		/// nested category, subcategory and details.
		/// </summary>
		class _defaultHTTPBody
		{
			public string requestId { get; set; }
			public string result { get; set; }
			public string errorCode { get; set; }
			public string errorMessage { get; set; }
			public string details { get; set; }
			public string message { get; set; }
			public _Error error { get; set; }
			public class _Error
			{
				public string category { get; set; }
				public string subCategory { get; set; }
				public string details { get; set; }
			}
		}

		/// <summary>
		/// Tells which kind of transfer a status object tracks; the factory passes it to each
		/// FileTransferStatus it creates.
		/// </summary>
		public enum EFileTransferStatusType
		{
			E_CLOUDSAVE_UPLOAD,
			E_CLOUDSAVE_DOWNLOAD,
			E_MOD_UPLOAD,
			E_MOD_DOWNLOAD
		}

		[Obsolete("Use ETransferState instead.")]
		public enum EFileTransferState
		{
			E_QUEUED,
			E_STARTED,
			E_COMPLETED,
			E_ERROR,
			E_ABORTED
		}

		[Obsolete("Use ITransferStatus instead")]
		public interface IFileTransferStatus
		{
			void AddToProcessed(long processed);
			void SetFileSize(long filesize);
			void SetState(EFileTransferState state);
			void SetRemotePath(string path);
			void SetRelativePath(string path);
			string GetRelativePath();
			long GetProcessedBytes();
		}

		/// <summary>
		/// Lets callers choose which IFileTransferStatus is built for each transfer type;
		/// FileTransferStatusFactoryDefault returns a FileTransferStatus.
		/// </summary>
		public interface IFileTransferStatusFactory
		{
			IFileTransferStatus Create(EFileTransferStatusType type);
		}

		[Obsolete("Use Network.TransferStatus instead")]
		public class FileTransferStatus: IFileTransferStatus
		{
			public long ProcessedBytes;
			/// <summary>
			/// Stays -1 from the constructor until SetFileSize is called.
			/// </summary>
			public long FileSize;
			public string RemotePath;
			public string RelativePath;
			
			public EFileTransferState TransferState;
			public EFileTransferStatusType TransferType;

			public void SetFileSize(Int64 filesize)
			{
				FileSize = filesize;
			}

			public void SetState(EFileTransferState state)
			{
				TransferState = state;
			}

			public void SetRemotePath(string path) { RemotePath = path; }

			public void SetRelativePath(string path) { RelativePath = path; }

			public string GetRelativePath() { return RelativePath; }

			public Int64 GetProcessedBytes() { return ProcessedBytes; }

			public FileTransferStatus(EFileTransferStatusType type)
			{
				RemotePath = RelativePath = null;
				// A new status starts queued, with no paths, zero bytes processed and a size of
				// -1.
				FileSize = -1;
				ProcessedBytes = 0;
				TransferState = EFileTransferState.E_QUEUED;
				TransferType = type;
			}

			public void AddToProcessed(long processed)
			{
				// Zero and negative counts are ignored, so the total only grows; for example
				// adding 512, then -5, then 0 leaves 512.
				if (processed > 0) ProcessedBytes += processed;
			}
		}

		public class FileTransferStatusFactoryDefault : IFileTransferStatusFactory
		{
			public IFileTransferStatus Create(EFileTransferStatusType type)
			{
				return new FileTransferStatus(type);
			}
		}

		enum HostType
		{
			Default,
			None,
			Telemetry,
		}

		public delegate void Logger(string msg, LogLevel logLevel);

		/// <summary>
		/// Maps each path string to a single semaphore of count 1, so every caller asking for the
		/// same string gets the same object.
		/// </summary>
		public class FileLocks
		{
			public FileLocks()
			{
				// The dictionary is static, so this assignment replaces the map shared by all
				// instances.
				FileLockList = new Dictionary<string, SemaphoreSlim>();
			}
			public SemaphoreSlim FetchLock(string absolutePath)
			{
				SemaphoreSlim @lock = null;
				// Lookup and insert run under one static monitor, so two threads asking for a new
				// path together still get a single semaphore.
				lock (AccessList)
				{
					// Keys are compared as exact strings, so two spellings of the same file get
					// different locks.
					if (!FileLockList.TryGetValue(absolutePath, out @lock))
					{
						@lock = new SemaphoreSlim(1, 1);
						FileLockList.Add(absolutePath, @lock);
					}
				}
				return @lock;
			}
			private static object AccessList = new object();
			private static Dictionary<string, SemaphoreSlim> FileLockList = null;
		}

		private partial class FileIO
		{

			// all writing happens atomically with respect to this object
			public FileIOStatus Append(string path, System.IO.Stream data, FlowData flowData = null)
			{
				InternalContext.Log(string.Format(SDK.Culture, "Appending to file '{0}' on disk", path), LogLevel.L1_Debug, flowData);
				FileLocks @lock = InternalContext.DiskFileLocks;
				// Waits on the per-path semaphore, so appends to the same path string run one at a
				// time in this process.
				SemaphoreSlim fileLock = @lock.FetchLock(path);
				fileLock.Wait();
				try
				{
					using (System.IO.Stream stream = CreateAppendStream(path))
					{
						// Rewinding copies the whole source stream wherever its position was; a
						// stream that cannot seek throws here and is reported as NotAllowed.
						data.Seek(0, SeekOrigin.Begin);
						data.CopyTo(stream);
					}
				}
				catch (IOException e)
				{
					DiskIOError errorCode = DiskIOError.IOError;
					// Only these two HResult values are mapped to OutOfSpace; any other
					// IOException is reported as IOError.
					const int ERROR_DISK_FULL = unchecked((int)0x80070070);
					const int ERROR_HANDLE_DISK_FULL = unchecked((int)0x80070027);
					if (e.HResult == ERROR_DISK_FULL || e.HResult == ERROR_HANDLE_DISK_FULL)
					{
						errorCode = DiskIOError.OutOfSpace;
					}

					InternalContext.Log(e.ToString(), LogLevel.L3_Error);
					return new FileIOStatus
					{
						Success = false,
						ErrorCode = errorCode,
						Message = e.Message
					};
				}
				catch (Exception e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L3_Error);
					// Any other exception falls back to the generic Error unless it is one of the
					// three permission-style types checked below.
					DiskIOError errorCode = DiskIOError.Error;
					if ((e is NotSupportedException) ||
						(e is System.Security.SecurityException) ||
						(e is UnauthorizedAccessException))
					{
						errorCode = DiskIOError.NotAllowed;
					}

					return new FileIOStatus
					{
						Success = false,
						ErrorCode = errorCode,
						Message = e.Message
					};
				}
				finally
				{
					// Runs after either catch block returns, so the semaphore is released on every
					// path out of the try.
					fileLock.Release();
				}


				return new FileIOStatus { Success = true };
			}

			// all writing happens atomically with respect to this object
			public FileIOStatus Append(FilePath path, string data, FlowData flowData = null)
				=> Append(GetPath(path), new MemoryStream(Encoding.UTF8.GetBytes(data)), flowData);

			public FileIOStatus Delete(FilePath path)
				=> Delete(GetPath(path));

			public FileIOStatus Delete(string path)
			{
				var status = new FileIOStatus { Success = false };
				FileLocks @lock = InternalContext.DiskFileLocks;
				// Takes a C# monitor on the semaphore object rather than calling Wait on it.
				lock (@lock.FetchLock(path))
				{
					try
					{
						// IOException and UnauthorizedAccessException are caught first and logged
						// as errors; any other exception is logged only as a warning.
						DiskIO.Delete(path);
						status.Success = true;
					}
					catch (IOException e)
					{
						InternalContext.Log(e.ToString(), LogLevel.L3_Error);
						status.ErrorCode = DiskIOError.IOError;
						status.Message = e.Message;
					}
					catch (UnauthorizedAccessException e)
					{
						InternalContext.Log(e.ToString(), LogLevel.L3_Error);
						status.ErrorCode = DiskIOError.NotAllowed;
						status.Message = e.Message;
					}
					catch (Exception e)
					{
						InternalContext.Log(e.ToString(), LogLevel.L2_Warning);
						status.ErrorCode = DiskIOError.Error;
						status.Message = e.Message;
					}
				}
				// Success is true only when DiskIO.Delete returned without throwing; otherwise
				// ErrorCode and Message describe the exception.
				return status;
			}

			public FileIOStatus DeleteDirectory(string path, bool recursive = false)
			{
				var status = new FileIOStatus { Success = false };
				FileLocks @lock = InternalContext.DiskFileLocks;
				// The lock is keyed by the directory path itself, not by the paths of the files
				// inside it.
				SemaphoreSlim fileLock = @lock.FetchLock(path);
				fileLock.Wait();
				try
				{
					// The recursive flag is passed straight through to DiskIO.DeleteDirectory.
					DiskIO.DeleteDirectory(path, recursive);
					status.Success = true;
				}
				catch (IOException e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L3_Error);
					status.ErrorCode = DiskIOError.IOError;
					status.Message = e.Message;
				}
				catch (UnauthorizedAccessException e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L3_Error);
					status.ErrorCode = DiskIOError.NotAllowed;
					status.Message = e.Message;
				}
				catch (Exception e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L2_Warning);
					status.ErrorCode = DiskIOError.Error;
					status.Message = e.Message;
				}
				finally
				{
					fileLock.Release();
				}

				return status;
			}

			public FileIOStatus CreateDirectory(string path)
			{
				var status = new FileIOStatus { Success = false };
				FileLocks @lock = InternalContext.DiskFileLocks;
				// Locks the directory path for the duration of the create call, as DeleteDirectory
				// does.
				SemaphoreSlim fileLock = @lock.FetchLock(path);
				fileLock.Wait();
				try
				{
					DiskIO.CreateDirectory(path);
					status.Success = true;
				}
				catch (IOException e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L3_Error);
					status.ErrorCode = DiskIOError.IOError;
					status.Message = e.Message;
				}
				catch (UnauthorizedAccessException e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L3_Error);
					status.ErrorCode = DiskIOError.NotAllowed;
					status.Message = e.Message;
				}
				catch (Exception e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L2_Warning);
					status.ErrorCode = DiskIOError.Error;
					status.Message = e.Message;
				}
				finally
				{
					fileLock.Release();
				}

				return status;
			}

			/// <summary>
			/// Runs without taking any path lock.
			/// </summary>
			public FileIOStatus ListDirectories(string path, out List<string> list)
			{
				var status = new FileIOStatus {Success = true};
				try
				{
					// On success the list from DiskIO is returned as it is and the method returns
					// at once.
					list = DiskIO.ListDirectories(path);
					return status;
				}
				catch (IOException e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L3_Error);
					status.ErrorCode = DiskIOError.IOError;
					status.Message = e.Message;
				}
				catch (UnauthorizedAccessException e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L3_Error);
					status.ErrorCode = DiskIOError.NotAllowed;
					status.Message = e.Message;
				}
				catch (Exception e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L2_Warning);
					status.ErrorCode = DiskIOError.Error;
					status.Message = e.Message;
				}
				// After any caught exception the out parameter is an empty list, and ErrorCode and
				// Message are set from the exception.
				list = new List<string>();
				return status;
			}

			/// <summary>
			/// Works the same way as ListDirectories, with no path lock, using DiskIO.ListFiles.
			/// </summary>
			public FileIOStatus ListFiles(string path, out List<string> list)
			{
				var status = new FileIOStatus {Success = true};
				try
				{
					list = DiskIO.ListFiles(path);
					return status;
				}
				catch (IOException e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L3_Error);
					status.ErrorCode = DiskIOError.IOError;
					status.Message = e.Message;
				}
				catch (UnauthorizedAccessException e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L3_Error);
					status.ErrorCode = DiskIOError.NotAllowed;
					status.Message = e.Message;
				}
				catch (Exception e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L2_Warning);
					status.ErrorCode = DiskIOError.Error;
					status.Message = e.Message;
				}
				list = new List<string>();
				return status;
			}

			public FileIOStatus Move(string sourcePath, string targetPath)
			{
				var status = new FileIOStatus { Success = false };
				FileLocks @lock = InternalContext.DiskFileLocks;
				// Only the source path is locked; targetPath gets no semaphore of its own.
				SemaphoreSlim fileLock = @lock.FetchLock(sourcePath);
				fileLock.Wait();
				try
				{
					DiskIO.Move(sourcePath, targetPath);
					status.Success = true;
				}
				catch (IOException e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L3_Error);
					status.ErrorCode = DiskIOError.IOError;
					status.Message = e.Message;
				}
				catch (UnauthorizedAccessException e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L3_Error);
					status.ErrorCode = DiskIOError.NotAllowed;
					status.Message = e.Message;
				}
				catch (Exception e)
				{
					InternalContext.Log(e.ToString(), LogLevel.L2_Warning);
					status.ErrorCode = DiskIOError.Error;
					status.Message = e.Message;
				}
				finally
				{
					fileLock.Release();
				}

				return status;
			}

			/// <summary>
			/// Passes the path to DiskIO without locking or catching exceptions.
			/// </summary>
			public bool PathExists(string path)
			{
				return DiskIO.PathExists(path);
			}

			/// <summary>
			/// Result of each wrapped disk call; ErrorCode and Message are set only by the catch
			/// blocks.
			/// </summary>
			public class FileIOStatus
			{
				public bool Success { get; set; }
				public DiskIOError ErrorCode { get; set; }
				public string Message { get; set; }
			}
		}
	}
}
