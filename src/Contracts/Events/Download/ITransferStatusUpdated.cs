/*
 * Event that carries an updated ITransferStatus together with its event id.
 */
using System;
using PRILALIO.SDK.Contracts.Network;

namespace PRILALIO.SDK.Contracts.Events.Download
{
    public interface ITransferStatusUpdated
    {
        Guid EventId { get; }
        ITransferStatus TransferStatus { get; }
    }
}
