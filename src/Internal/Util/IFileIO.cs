/*
 * File operations of the kit, implemented by FileIO; each failure comes back as a FileIOStatus.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Util;
using PRILALIO.SDK.Internal.Enums;

namespace PRILALIO.SDK.Internal.Util
{
    /// <summary>
    /// Most calls come as a pair, one taking a FilePath and one a plain string; GetPath gives the
    /// string form of a FilePath.
    /// </summary>
    internal interface IFileIO
    {
        /// <summary>
        /// A settable property, so the IDiskIO the operations run over can be replaced;
        /// DiskIODefaultWindows is one such backend.
        /// </summary>
        IDiskIO DiskIO { get; set; }
        /// <summary>
        /// FlowData is optional on reads, writes and stream calls and may be left null.
        /// </summary>
        Task<OperationResult<string>> ReadText(FilePath path, FlowData flowData = null);
        Task<OperationResult<string>> ReadText(string path, FlowData flowData = null);
        Task<OperationResult<byte[]>> ReadBytes(string path, FlowData flowData = null);
        Task<OperationResult<T>> ReadJSON<T>(FilePath path, FlowData flowData = null);
        Task<OperationResult<T>> ReadJSON<T>(string path, FlowData flowData = null);
        Task<FileIOStatus> Write(string path, Stream data, FlowData flowData = null);
        Task<FileIOStatus> Write(FilePath path, string data, FlowData flowData = null);
        Task<FileIOStatus> WriteJSON(FilePath path, object data, FlowData flowData = null);
        Task<FileIOStatus> WriteJSON(string path, object data, FlowData flowData = null);
        Task<FileIOStatus> Append(string path, Stream data, FlowData flowData = null);
        Task<FileIOStatus> Append(FilePath path, string data, FlowData flowData = null);
        Task<FileIOStatus> Delete(FilePath path);
        Task<FileIOStatus> Delete(string path);
        /// <summary>
        /// recursive defaults to false. In DiskIODefaultWindows, Directory.Delete then throws on a
        /// folder that is not empty.
        /// </summary>
        Task<FileIOStatus> DeleteDirectory(string path, bool recursive = false);
        Task<FileIOStatus> CreateDirectory(string path);
        Task<OperationResult<List<string>>> ListDirectories(string path);
        Task<OperationResult<List<string>>> ListFiles(string path);
        Task<FileIOStatus> Move(string sourcePath, string targetPath);
        /// <summary>
        /// Unlike most calls here, PathExists and GetPath are synchronous and return a plain value,
        /// not a status or result.
        /// </summary>
        bool PathExists(string path);
        bool PathExists(FilePath path);
        string GetPath(FilePath path);
        /// <summary>
        /// The stream calls are also synchronous and hand back the Stream itself, not a status.
        /// </summary>
        Stream CreateReadStream(string path, FlowData flowData = null);
        Stream CreateWriteStream(string path, FlowData flowData = null);
    }
}
