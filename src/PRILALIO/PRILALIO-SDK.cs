using System;using System.Collections;using System.Collections.Concurrent;using System.Collections.Generic;using System.Collections.ObjectModel;using System.Globalization;using System.IO;using System.Linq;using System.Net;using System.Net.Http;using System.Net.NetworkInformation;using System.Reflection;using System.Runtime.Serialization;using System.Runtime.Serialization.Json;using System.Security.Cryptography;using System.Text;using System.Text.RegularExpressions;using System.Threading;using System.Threading.Tasks;using UnityEngine;using UnityEngine.Networking;
namespace PRILALIO{public static partial class SDK{private partial class InternalThirdParty:InternalService{public async Task<PRILALIO.SDK.Result>Unlink(PRILALIO.SDK.Credential.ThirdParty.AppleSignIn credential,PRILALIO.SDK.FlowData flowData=null){PRILALIO.SDK.FlowData fd=new PRILALIO.SDK.FlowData(flowData);Log("ThirdParty.Unlink",PRILALIO.SDK.LogLevel.L1_Debug,fd);PRILALIO.Network.HTTP.Response response=await
Request(fd).SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.PUT).SetPath(GetDisconnectUrl(PRILALIO.SDK.ThirdParty.Provider.AppleSignIn)).SetAuthHeader(credential).Send();return
Parse(response,fd,true).GetResultObject();}public async Task<PRILALIO.SDK.Result>Unlink(PRILALIO.SDK.ThirdParty.Provider provider,PRILALIO.SDK.FlowData flowData=null){PRILALIO.SDK.FlowData fd=new PRILALIO.SDK.FlowData(flowData);Log("ThirdParty.Unlink",PRILALIO.SDK.LogLevel.L1_Debug,fd);if(!InternalContext.LoggedIn){return
NotLoggedIn("unlink a third-party account");}PRILALIO.Network.HTTP.Response response=await
Request(fd).SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.PUT).SetPath(GetDisconnectUrl(provider)).SetAuthHeader().Send();return
Parse(response,fd,true).GetResultObject();}public void SetAutoLoginPromptState(PRILALIO.SDK.ThirdParty.AutoLoginPromptState autoLoginPromptState){InternalContext.Cache.Player.SetThirdPartyAutoLoginPromptState(autoLoginPromptState);InternalContext.Cache.Player.SaveCacheToDisk();}public async
Task<PRILALIO.SDK.Result>Link(PRILALIO.SDK.Credential.ThirdParty.Google credential,PRILALIO.SDK.FlowData flowData=null){PRILALIO.SDK.FlowData fd=new PRILALIO.SDK.FlowData(flowData);Log("ThirdParty.Link",PRILALIO.SDK.LogLevel.L1_Debug,fd);if(!InternalContext.LoggedIn){return
NotLoggedIn("link third party Google Account");}PRILALIO.Network.HTTP.Response response=await
Request(fd).SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.PUT).SetPath("accounts/google/connect").SetAuthHeader().SetBody(credential).SetContentType(PRILALIO.Network.HTTP.ContentType.JSON).Send();return
Parse(response,fd,true).GetResultObject();}public async
Task<PRILALIO.SDK.Result>Unlink(PRILALIO.SDK.Credential.ThirdParty.Google credential,PRILALIO.SDK.FlowData flowData=null){PRILALIO.SDK.FlowData fd=new PRILALIO.SDK.FlowData(flowData);Log("ThirdParty.Unlink",PRILALIO.SDK.LogLevel.L1_Debug,fd);PRILALIO.Network.HTTP.Response response=await
Request(fd).SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.PUT).SetPath(GetDisconnectUrl(PRILALIO.SDK.ThirdParty.Provider.Google)).SetAuthHeader(credential).Send();return
Parse(response,fd,true).GetResultObject();}public async
Task<PRILALIO.SDK.Result>Link(PRILALIO.SDK.Credential.ThirdParty.NintendoAccount credential,PRILALIO.SDK.FlowData flowData=null){PRILALIO.SDK.FlowData fd=new PRILALIO.SDK.FlowData(flowData);Log("ThirdParty.Link",PRILALIO.SDK.LogLevel.L1_Debug,fd);if(!InternalContext.LoggedIn){return
NotLoggedIn("link third party Nintendo Account");}PRILALIO.Network.HTTP.Response response=await
Request(fd).SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.PUT).SetPath("accounts/nintendo/connect").SetAuthHeader().SetBody(credential).SetContentType(PRILALIO.Network.HTTP.ContentType.JSON).Send();return
Parse(response,fd,true).GetResultObject();}public async
Task<PRILALIO.SDK.Result>Unlink(PRILALIO.SDK.Credential.ThirdParty.NintendoAccount credential,PRILALIO.SDK.FlowData flowData=null){PRILALIO.SDK.FlowData fd=new PRILALIO.SDK.FlowData(flowData);Log("ThirdParty.Unlink",PRILALIO.SDK.LogLevel.L1_Debug,fd);PRILALIO.Network.HTTP.Response response=await
Request(fd).SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.PUT).SetPath(GetDisconnectUrl(PRILALIO.SDK.ThirdParty.Provider.NintendoAccount)).SetAuthHeader(credential).Send();return
Parse(response,fd,true).GetResultObject();}public async
Task<PRILALIO.SDK.Result>Link(PRILALIO.SDK.Credential.ThirdParty.PSN credential,PRILALIO.SDK.FlowData flowData=null){PRILALIO.SDK.FlowData fd=new PRILALIO.SDK.FlowData(flowData);Log("ThirdParty.Link",PRILALIO.SDK.LogLevel.L1_Debug,fd);if(!InternalContext.LoggedIn){return
NotLoggedIn("link a third party account");}PRILALIO.Network.HTTP.Response response=await
Request(fd).SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.PUT).SetPath("accounts/psn/connect").SetAuthHeader().SetBody(credential).SetContentType(PRILALIO.Network.HTTP.ContentType.JSON).Send();return
Parse(response,fd,true).GetResultObject();}public async
Task<PRILALIO.SDK.Result>Unlink(PRILALIO.SDK.Credential.ThirdParty.PSN credential,PRILALIO.SDK.FlowData flowData=null){PRILALIO.SDK.FlowData fd=new PRILALIO.SDK.FlowData(flowData);Log("ThirdParty.Unlink",PRILALIO.SDK.LogLevel.L1_Debug,fd);PRILALIO.Network.HTTP.Response response=await
Request(fd).SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.PUT).SetPath(GetDisconnectUrl(PRILALIO.SDK.ThirdParty.Provider.PSN)).SetAuthHeader(credential).Send();return
Parse(response,fd,true).GetResultObject();}public InternalNintendoSwitchService InternalNintendoSwitch{get;set;}public
InternalThirdParty(object internalContext):base("ThirdParty",internalContext){if(InternalContext!=null){InternalContext.InternalThirdParty=this;}}private
string GetDisconnectUrl(PRILALIO.SDK.ThirdParty.Provider provider){switch (provider){case PRILALIO.SDK.ThirdParty.Provider.PSN:return"accounts/psn/disconnect";case
PRILALIO.SDK.ThirdParty.Provider.XboxLive:return"accounts/xbox/disconnect";case
PRILALIO.SDK.ThirdParty.Provider.NintendoAccount:return"accounts/nintendo/disconnect";case
PRILALIO.SDK.ThirdParty.Provider.AppleSignIn:return"accounts/apple/disconnect";case
PRILALIO.SDK.ThirdParty.Provider.Google:return"accounts/google/disconnect";}return"";}public async
Task<PRILALIO.SDK.Result>Link(PRILALIO.SDK.Credential.ThirdParty.XboxLive credential,PRILALIO.SDK.FlowData flowData=null){PRILALIO.SDK.FlowData fd=new PRILALIO.SDK.FlowData(flowData);Log("ThirdParty.Link",PRILALIO.SDK.LogLevel.L1_Debug,fd);if(!InternalContext.LoggedIn){return
NotLoggedIn("link a third party account");}PRILALIO.Network.HTTP.Response response=await
Request(fd).SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.PUT).SetPath("accounts/xbox/connect/v2").SetAuthHeader().SetBody(credential).SetContentType(PRILALIO.Network.HTTP.ContentType.JSON).Send();return
Parse(response,fd,true).GetResultObject();}public async
Task<PRILALIO.SDK.Result>Unlink(PRILALIO.SDK.Credential.ThirdParty.XboxLive credential,PRILALIO.SDK.FlowData flowData=null){PRILALIO.SDK.FlowData fd=new PRILALIO.SDK.FlowData(flowData);Log("ThirdParty.Unlink",PRILALIO.SDK.LogLevel.L1_Debug,fd);PRILALIO.Network.HTTP.Response response=await
Request(fd).SetRestMethod(PRILALIO.Network.HTTP.RESTMethod.PUT).SetPath(GetDisconnectUrl(PRILALIO.SDK.ThirdParty.Provider.XboxLive)).SetAuthHeader(credential).Send();return
Parse(response,fd,true).GetResultObject();}public class InternalNintendoSwitchService:InternalService{public
InternalNintendoSwitchService(object internalContext):base("ThirdParty.Nintendo",internalContext){if(InternalContext!=null){InternalContext.InternalThirdParty.InternalNintendoSwitch=this;}}public
Result
ResolveNetworkIssues(){return(new Result(){Error=new Error(Error.InternalError.ThirdPartyException,"Operation unsupported on platform",""),Success=false});}}private static class _Response{public class
_GetAccountLinks:_defaultHTTPBody{public _AccountLink[] connections{get;set;}public _GetAccountLinks(){}public class
_AccountLink{public string accountId{get;set;}public string userid{get;set;}public string
universe{get;set;}public _AccountLink(){}}}}}private partial class FileIO{private string DefaultRootPath;private const int MaxUploadSize=100 * 1024 * 1024;private InternalContext InternalContext;public
IDiskIO DiskIO{get;set;}=null;public string RootPath{private get;set;}=null;public string
CloudSavesRootPath{private get;set;}=null;public string AchievementsRootPath{private
get;set;}=null;public string
ModsRootPath{private get;set;}=null;public FileIO(InternalContext internalContext){InternalContext=internalContext;DiskIO=new DiskIODefault();DefaultRootPath=Application.persistentDataPath;DefaultRootPath=string.IsNullOrEmpty(DefaultRootPath)?"ExampleStudio":System.IO.Path.Combine(DefaultRootPath,"ExampleStudio");}private string GetPath(PRILALIO.SDK.FileIO.FilePath
path){if(path==PRILALIO.SDK.FileIO.FilePath.Default){return
GetPath(InternalContext.Namespace,"sessionId");}else if(path==PRILALIO.SDK.FileIO.FilePath.LegalCache){return
GetPath(InternalContext.Namespace,"legal");}else if(path==PRILALIO.SDK.FileIO.FilePath.SessionData){return
GetPath(InternalContext.Namespace,InternalContext.ContextId,"sessionData");}else if(path==PRILALIO.SDK.FileIO.FilePath.PlayerData){return
GetPath(InternalContext.Namespace,InternalContext.ContextId,"playerData");}else if(path==PRILALIO.SDK.FileIO.FilePath.ModsData){return
GetPath(InternalContext.Namespace,InternalContext.ContextId,"modsData");}else if(path==PRILALIO.SDK.FileIO.FilePath.AchievementsMetadata){return
GetAchievementsPath(InternalContext.Namespace,"achievements","metadata");}else if(path==PRILALIO.SDK.FileIO.FilePath.AchievementsImagedata){return
GetAchievementsPath(InternalContext.Namespace,"achievements","imagedata");}return
GetPath("default");}private string GetPath(params string[]
path){var cleanPath=path.Where(s=>!string.IsNullOrEmpty(s)).ToList();return GetPath(System.IO.Path.Combine(cleanPath.ToArray()));}public
string GetAchievementsPath(params string[]
path){var cleanPath=path.Where(s=>!string.IsNullOrEmpty(s)).ToList();if(string.IsNullOrEmpty(AchievementsRootPath)){return
GetPath(System.IO.Path.Combine(cleanPath.ToArray()));}cleanPath.Insert(0,AchievementsRootPath);return
System.IO.Path.Combine(cleanPath.ToArray());}public string
GetPath(string path){if(string.IsNullOrEmpty(RootPath)){return
System.IO.Path.Combine(DefaultRootPath,path);}return
System.IO.Path.Combine(RootPath,path);}public Stream CreateReadStream(string
path,FlowData flowData=null){if(!DiskIO.PathExists(path)){return
null;}InternalContext.Log(string.Format(PRILALIO.SDK.Culture,"Reading file '{0}' from disk",path),LogLevel.L1_Debug,flowData);return
DiskIO.CreateFileStream(path,FileMode.Open,FileAccess.Read,FileShare.Read);}public
FileIOStatus ReadText(FilePath path,out string text,FlowData flowData=null){string
fullPath=GetPath(path);return ReadText(fullPath,out text,flowData);}public FileIOStatus
ReadText(string path,out string text,FlowData flowData=null){text=null;SemaphoreSlim
fileSemaphore=InternalContext.DiskFileLocks.FetchLock(path);fileSemaphore.Wait();try{using(Stream
stream=CreateReadStream(path,flowData)){if(stream==null){return
new FileIOStatus(){Success=false,ErrorCode=DiskIOError.FileNotFound,Message="Path do not exist"};}using(var reader=new StreamReader(stream))
{text=reader.ReadToEnd();}}}catch(OutOfMemoryException ex){InternalContext.Log(ex.ToString(),LogLevel.L3_Error,flowData);return
new FileIOStatus(){Success=false,ErrorCode=DiskIOError.OutOfSpace,Message=ex.Message};}catch(IOException
ex){InternalContext.Log(ex.ToString(),LogLevel.L3_Error,flowData);return
new
FileIOStatus(){Success=false,ErrorCode=DiskIOError.IOError,Message=ex.Message};}catch(Exception
ex){InternalContext.Log(ex.ToString(),LogLevel.L2_Warning,flowData);return
new
FileIOStatus(){Success=false,ErrorCode=DiskIOError.Error,Message=ex.Message};}finally{fileSemaphore.Release();}return
new FileIOStatus(){Success=true};}public FileIOStatus ReadBytes(string path,out byte[]
bytesArray,FlowData
flowData=null){bytesArray=null;SemaphoreSlim
fileSemaphore=InternalContext.DiskFileLocks.FetchLock(path);fileSemaphore.Wait();try{using(Stream
stream=CreateReadStream(path,flowData)){if(stream==null){return
new FileIOStatus(){Success=false,ErrorCode=DiskIOError.FileNotFound,Message="Path do not exist"};}var buffer=new byte[4096];long
totalRead=0;using(var ms=new MemoryStream()){int
read;while((read=stream.Read(buffer,0,buffer.Length))>0){ms.Write(buffer,0,read);totalRead+=read;if(totalRead>MaxUploadSize){return
new
FileIOStatus(){Success=false,ErrorCode=DiskIOError.MaximumFileSizeReached,Message="Maximum file size reached"};}}bytesArray=ms.ToArray();}}}catch(OutOfMemoryException
ex){InternalContext.Log(ex.ToString(),LogLevel.L3_Error,flowData);return
new
FileIOStatus(){Success=false,ErrorCode=DiskIOError.OutOfSpace,Message=ex.Message};}catch(IOException
ex){InternalContext.Log(ex.ToString(),LogLevel.L3_Error,flowData);return
new
FileIOStatus(){Success=false,ErrorCode=DiskIOError.IOError,Message=ex.Message};}catch(Exception
ex){InternalContext.Log(ex.ToString(),LogLevel.L2_Warning,flowData);return
new
FileIOStatus(){Success=false,ErrorCode=DiskIOError.Error,Message=ex.Message};}finally{fileSemaphore.Release();}return
new FileIOStatus(){Success=true};}public FileIOStatus ReadJSON<T>(FilePath path,out T json,FlowData
flowData=null){string fullPath=GetPath(path);return
InternalReadJSON<T>(fullPath,out json,flowData);}public FileIOStatus ReadJSON<T>(string path,out T json,FlowData
flowData=null){string fullPath=GetPath(path);return InternalReadJSON<T>(fullPath,out json,flowData);}private FileIOStatus
InternalReadJSON<T>(string fullPath,out T json,FlowData
flowData=null){string fileContent=string.Empty;FileIOStatus readStatus=ReadText(fullPath,out
fileContent,flowData);if(!readStatus.Success||fileContent==null||fileContent==string.Empty){json=default(T);return
readStatus;}readStatus=new FileIOStatus(){Success=true};try{json=TinyJson.JSONParser.FromJson<T>(fileContent);return
readStatus;}catch(Exception ex){InternalContext.Log(ex.ToString(),LogLevel.L2_Warning,flowData);readStatus.Success=false;readStatus.ErrorCode=DiskIOError.Error;readStatus.Message=ex.Message;}json=default(T);return
readStatus;}public Stream CreateWriteStream(string
path,FlowData flowData=null){string dir=System.IO.Path.GetDirectoryName(path);if(!DiskIO.PathExists(dir)){DiskIO.CreateDirectory(dir);}return
DiskIO.CreateFileStream(path,FileMode.OpenOrCreate,FileAccess.Write,FileShare.Write);}public
FileIOStatus Write(string path,Stream data,FlowData
flowData=null){InternalContext.Log(string.Format(PRILALIO.SDK.Culture,"Writing file '{0}' to disk",path),LogLevel.L1_Debug,flowData);SemaphoreSlim
fileSemaphore=InternalContext.DiskFileLocks.FetchLock(path);fileSemaphore.Wait();try{using(Stream
stream=CreateWriteStream(path))
{data.Seek(0,SeekOrigin.Begin);data.CopyTo(stream);if(stream.CanSeek){stream.SetLength(stream.Position);}}}catch(IOException
e){var status=DiskIOError.IOError;int diskFullHResult=-2147024857;int
quotaExceededHResult=-2147024784;if(e.HResult==diskFullHResult||e.HResult==quotaExceededHResult){status=DiskIOError.OutOfSpace;}InternalContext.Log(e.ToString(),LogLevel.L3_Error,null);return
new
FileIOStatus(){Success=false,ErrorCode=status,Message=e.Message};}catch(Exception
e){InternalContext.Log(e.ToString(),LogLevel.L3_Error,null);var
status=DiskIOError.Error;if(e is NotSupportedException||e is System.Security.SecurityException||e is
UnauthorizedAccessException){status=DiskIOError.NotAllowed;}return
new
FileIOStatus(){Success=false,ErrorCode=status,Message=e.Message};}finally{fileSemaphore.Release();}return
new FileIOStatus(){Success=true};}public FileIOStatus Write(FilePath path,string data,FlowData
flowData=null){return
Write(GetPath(path),new
MemoryStream(Encoding.UTF8.GetBytes(data)),flowData);}public FileIOStatus WriteJSON(FilePath path,object
data,FlowData
flowData=null){return
Write(GetPath(path),new
MemoryStream(Encoding.UTF8.GetBytes(TinyJson.JSONWriter.ToJson(data))),flowData);}public FileIOStatus
WriteJSON(string path,object data,FlowData
flowData=null){return
Write(path,new
MemoryStream(Encoding.UTF8.GetBytes(TinyJson.JSONWriter.ToJson(data))),flowData);}public Stream CreateAppendStream(string
path,FlowData flowData=null){if(!DiskIO.PathExists(path)){return
null;}return
DiskIO.CreateFileStream(path,FileMode.Append,FileAccess.Write,FileShare.Write);}}}}
