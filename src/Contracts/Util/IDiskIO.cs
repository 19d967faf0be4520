/*
 * Disk backend that FileIO performs every file operation through; a game can hand in its own
 * through Config.DiskIOHandler.
 */
using System.Collections.Generic;
using System.IO;

namespace PRILALIO.SDK.Contracts.Util
{
		public interface IDiskIO
		{
			bool PathExists(string path);
			void Delete(string path);
			void DeleteDirectory(string path, bool recursive);
			void CreateDirectory(string path);
			List<string> ListDirectories(string path);
			List<string> ListFiles(string path);
			void Move(string sourcePath, string targetPath);

			System.IO.Stream CreateFileStream(
				string path,
				FileMode fileMode,
				FileAccess fileAccess,
				FileShare fileShare);

			string GetDirectoryName(string path);
			int GetFileAttributes(string path);
		}
}
