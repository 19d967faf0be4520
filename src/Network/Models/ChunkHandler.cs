/*
 * Chunk handlers of a transfer: the download one writes received bytes to its stream through a
 * buffer of bufferSize (at least 32 KiB); the upload one counts the bytes sent. Both keep the
 * transfer status up to date, and a failure is kept in Error.
 */
using System;
using System.IO;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Network.Models
{
/// <summary>
/// Initialize must run before HandleBytes on the download handler, since it allocates writeBuf and
/// starts the status. HandleBytes buffers chunks until one would overflow: with bufferSize 32768,
/// three 10000-byte chunks fill 30000, and a fourth writes those 30000 bytes out and buffers its
/// own 10000. A chunk at least bufferSize long is written straight to the stream. On any exception
/// the status becomes Failed, Error keeps the exception, false is returned and the bytes are not
/// counted. Done writes what is left in the buffer and marks the transfer Successful. The upload
/// handler only counts bytes, a negative size as 0.
/// </summary>
public abstract class
ChunkHandler:Contracts.Util.IChunkHandler{public const int MinRecommendedChunkSize=32*1024;public TransferStatus TransferStatus{get;set;}Contracts.Network.ITransferStatus Contracts.Util.IChunkHandler.TransferStatus=>TransferStatus;public int bufferSize{get;private set;}public Stream
Stream{get;private set;}public string FileAbsolutePath{get;private set;}public Exception
Error{get;protected set;}public abstract void
Initialize();public abstract bool HandleBytes(byte[]
chunk,int size);public abstract void
Done();public ChunkHandler(TransferStatus transfer,int bufSize,Stream fileStream,string
absolutePath){TransferStatus=transfer;if(bufSize<MinRecommendedChunkSize){bufferSize=MinRecommendedChunkSize;}else{bufferSize=bufSize;}Stream=fileStream;FileAbsolutePath=absolutePath;}}internal
class DownloadChunkHandler:ChunkHandler{private int
currentWriteSize;private byte[] writeBuf;public
DownloadChunkHandler(TransferStatus transfer,int bufSize,Stream fileStream=null,string fileAbsolutePath=null):base(transfer,bufSize,fileStream,fileAbsolutePath){currentWriteSize=0;}public
override void Initialize(){writeBuf=new
byte[base.bufferSize];if(TransferStatus!=null){TransferStatus.State=ETransferState.Ongoing;TransferStatus.Start();}}public
override bool HandleBytes(byte[] chunk,int size){try{if(currentWriteSize+size<=base.bufferSize){Buffer.BlockCopy(chunk,0,writeBuf,currentWriteSize,size);currentWriteSize+=size;}else{if(currentWriteSize>0){if(base.Stream!=null){base.Stream.Write(writeBuf,0,currentWriteSize);}currentWriteSize=0;}if(size>=writeBuf.Length){if(base.Stream!=null){base.Stream.Write(chunk,0,size);}}else{Buffer.BlockCopy(chunk,0,writeBuf,0,size);currentWriteSize=size;}}}catch(IOException
e){if(TransferStatus!=null){TransferStatus.State=ETransferState.Failed;}base.Error = e;return false;}catch(Exception e){if(TransferStatus!=null){TransferStatus.State=ETransferState.Failed;}base.Error=e;return false;}if(TransferStatus!=null){TransferStatus.AddToProcessedBytes((UInt64)(size<0?0:size));}return true;}public
override void Done(){if(currentWriteSize>0){if(base.Stream!=null){base.Stream.Write(writeBuf,0,currentWriteSize);base.Stream.Dispose();}currentWriteSize=0;}if(TransferStatus!=null){TransferStatus.State=ETransferState.Successful;}}}internal
class UploadChunkHandler:ChunkHandler{public UploadChunkHandler(TransferStatus transfer,int
bufSize,Stream fileStream,string fileAbsolutePath):base(transfer,bufSize,fileStream,fileAbsolutePath){}public
override void Initialize(){if(TransferStatus!=null){TransferStatus.State=ETransferState.Ongoing;TransferStatus.Start();}}public
override bool HandleBytes(byte[] chunk,int
size){if(TransferStatus!=null){TransferStatus.AddToProcessedBytes((UInt64)(size<0?0:size));}return
true;}public override void Done(){if(TransferStatus!=null)
TransferStatus.State=ETransferState.Successful;}}
}
