/*
 * Tracks one mod download through a single TransferStatus for the mods service, identified by the
 * mod id as a string, which is also used as the Reference. The status is added as a sub-progress
 * chunk so the base controller's progress follows it. Callers set its final state with
 * MarkAsSuccess or MarkAsFailed.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Util.Progress;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    internal class ModsDownloadProgressController : ProgressControllerBase
    {
        private readonly TransferStatus _downloadTransferStatus;

        public ModsDownloadProgressController(int modId)
        {
            _downloadTransferStatus = new TransferStatus(ETransferType.Download, ETransferServiceType.Mods,
                modId.ToString());

            AddSubProgressChunk(new TransferStatusToSubProgressChunk(_downloadTransferStatus));

            Reference = modId.ToString();
        }

        public void MarkAsSuccess()
        {
            _downloadTransferStatus.State = ETransferState.Successful;
        }

        public void MarkAsFailed()
        {
            _downloadTransferStatus.State = ETransferState.Failed;
        }

        public override TransferStatus GetTransferStatus(ETransferType transferType = ETransferType.Download,
            ETransferServiceType serviceType = ETransferServiceType.NotSpecified, string id = null)
        {
            // All arguments are ignored; the one download status is returned.
            return _downloadTransferStatus;
        }
    }
}
