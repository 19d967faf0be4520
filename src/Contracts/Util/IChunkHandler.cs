/*
 * Takes a response body chunk by chunk into Stream while keeping TransferStatus current;
 * FileDownloader reads Error after the request to detect a failed write.
 */
using System;
using System.IO;
using PRILALIO.SDK.Contracts.Network;

namespace PRILALIO.SDK.Contracts.Util
{
    public interface IChunkHandler
    {
        ITransferStatus TransferStatus { get; }
        Stream Stream { get; }
        Exception Error { get; }
        void Initialize();
        bool HandleBytes(byte[] chunk, int size);
        void Done();
    }
}
