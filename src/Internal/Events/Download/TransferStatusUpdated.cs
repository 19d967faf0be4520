/*
 * Event that wraps a single ITransferStatus snapshot, paired with an EventId that identifies this
 * event.
 */
using System;
using PRILALIO.SDK.Contracts.Events.Download;
using PRILALIO.SDK.Contracts.Network;

namespace PRILALIO.SDK.Internal.Events.Download;

public class TransferStatusUpdated : ITransferStatusUpdated
{
    public Guid EventId { get; set; }
    public ITransferStatus TransferStatus { get; set; }
}
