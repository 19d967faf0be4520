/*
 * Status of one upload or download: type, service, state, id, processed and total bytes, a float
 * progress value and start time.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Contracts.Network
{
    public interface ITransferStatus
    {
        ETransferType Type { get; }
        ETransferServiceType ServiceType { get; }
        ETransferState State { get; }
        string Id { get; }
        ulong ProcessedBytes { get; }
        ulong Size { get; }
        float Progress { get; }
        DateTime StartTime { get; }
    }
}
