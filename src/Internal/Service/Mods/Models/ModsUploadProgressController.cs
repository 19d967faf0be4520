/*
 * Tracks one mod upload through a single TransferStatus of type Upload for the mods service, using
 * the given id both for the status and as the Reference. The status is added as a sub-progress
 * chunk so base progress follows it. MarkAsSuccess or MarkAsFailed sets its final state.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Util.Progress;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    internal class ModsUploadProgressController : ProgressControllerBase
    {
        private readonly TransferStatus _uploadTransferStatus;

        public ModsUploadProgressController(string id)
        {
            _uploadTransferStatus = new TransferStatus(ETransferType.Upload, ETransferServiceType.Mods, id);

            AddSubProgressChunk(new TransferStatusToSubProgressChunk(_uploadTransferStatus));

            Reference = id;
        }

        public void MarkAsSuccess()
        {
            _uploadTransferStatus.State = ETransferState.Successful;
        }

        public void MarkAsFailed()
        {
            _uploadTransferStatus.State = ETransferState.Failed;
        }

        public override TransferStatus GetTransferStatus(ETransferType transferType = ETransferType.Download,
            ETransferServiceType serviceType = ETransferServiceType.NotSpecified, string id = null)
        {
            // All arguments, including the Download default, are ignored; the upload status is
            // returned.
            return _uploadTransferStatus;
        }
    }
}
