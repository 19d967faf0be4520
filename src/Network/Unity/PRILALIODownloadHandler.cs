/*
 * Passes each chunk a Unity web request receives to an IChunkHandler, and reports progress,
 * completion and content length through it.
 */
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Contracts.Util;

namespace PRILALIO.SDK.Network.Unity
{
    internal class PRILALIODownloadHandler : UnityEngine.Networking.DownloadHandlerScript
    {
        IChunkHandler ChunkHandler;

        public PRILALIODownloadHandler(IChunkHandler chunkHandler)
        {
            // Initialize runs as soon as the handler is built, before any data arrives.
            ChunkHandler = chunkHandler;
            ChunkHandler.Initialize();
        }

        protected override void CompleteContent()
        {
            ChunkHandler.Done();
        }

        protected override float GetProgress()
        {
            return ChunkHandler.TransferStatus.Progress;
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            // Returning false from ReceiveData makes Unity stop the download, so the chunk
            // handler's result decides whether the transfer goes on.
            return ChunkHandler.HandleBytes(data, dataLength);
        }

        protected override void ReceiveContentLengthHeader(ulong contentLength)
        {
            base.ReceiveContentLengthHeader(contentLength);
            //get size
            if (ChunkHandler.TransferStatus is TransferStatus status)
            {
                // Runs only when the status is the concrete TransferStatus type; other
                // ITransferStatus implementations get no size.
                status.SetSize(contentLength);
            }
        }
    }
}
