/*
 * Default disk backend over System.IO. FileHandle is a handle the backend may keep open; FileIO
 * disposes it after each stream call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRILALIO.SDK.Contracts.Util;

namespace PRILALIO.SDK.Internal.Util
{
/// <summary>
/// Every method except CreateFileStream and the two at the end checks PathExists first. Delete,
/// DeleteDirectory and Move then do nothing on a missing path, the listings give an empty list, and
/// CreateDirectory skips an existing one. CreateFileStream passes the mode, access and share flags
/// straight to FileStream.
/// </summary>
internal class DiskIODefaultWindows:IDiskIO{public IDisposable FileHandle{get;set;}public bool
PathExists(string path){return
File.Exists(path)||Directory.Exists(path);}public void Delete(string path){if(PathExists(path)){File.Delete(path);}}public
void DeleteDirectory(string path,bool
recursive=false){if(PathExists(path)){Directory.Delete(path,recursive);}}public void
CreateDirectory(string path){if(!PathExists(path)){Directory.CreateDirectory(path);}}public
List<string>ListDirectories(string path){if(PathExists(path)){return Directory.GetDirectories(path).ToList<string>();}return
new
List<string>();}public List<string>ListFiles(string path){if(PathExists(path)){return
Directory.GetFiles(path).ToList<string>();}return new List<string>();}public void
Move(string sourcePath,string targetPath){if(PathExists(sourcePath)){Directory.Move(sourcePath,targetPath);}}public
Stream CreateFileStream(string path,FileMode fileMode,FileAccess fileAccess,FileShare
fileShare){return new
FileStream(path,fileMode,fileAccess,fileShare);}
/// <summary>
/// Path.GetDirectoryName gives null for a root path such as "C:\" or for a null path.
/// </summary>
public string GetDirectoryName(string path){return Path.GetDirectoryName(path);}
/// <summary>
/// Gives the FileAttributes flags as an int, so a read-only archived file gives 1 | 32 = 33. With
/// no PathExists check, a missing path makes File.GetAttributes throw.
/// </summary>
public int GetFileAttributes(string path){return (int)File.GetAttributes(path);}}
}
