/*
 * Progress of one operation made of sub-progress chunks and transfers.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Util.Progress
{
	internal interface IProgressController
	{
		string Reference { get; }
		/// <summary>
		/// Raised with the new progress as a float.
		/// </summary>
		event EventHandler<float> ProgressChanged;
		float GetTotalProgress();
		ISubProgressChunk GetSubProcessChunk(ulong max);
		/// <summary>
		/// All three arguments are optional and default to Download, NotSpecified and a null id.
		/// </summary>
		TransferStatus GetTransferStatus(ETransferType transferType = ETransferType.Download,
			ETransferServiceType serviceType = ETransferServiceType.NotSpecified, string id = null);
	}
}
