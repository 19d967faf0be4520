/*
 * Downloads one file from a URL to a local path.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface IFileDownloader
    {
        Task<Result> PerformDownload(string url, string absoluteLocalPath, TransferStatus transferStatus, FlowData flowData = null, bool doNotSetTransferStateToSuccessful = false);
    }
}
