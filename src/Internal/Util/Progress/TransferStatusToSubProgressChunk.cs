/*
 * Presents a transfer status as a sub-progress chunk, deriving Current from its fractional
 * Progress times Size, so Progress 0.5 with Size 200 gives 100; RecordProgress does nothing.
 */
using PRILALIO.SDK.Contracts.Network;

namespace PRILALIO.SDK.Internal.Util.Progress
{
	internal class TransferStatusToSubProgressChunk : ISubProgressChunk
	{
		private readonly ITransferStatus _transferStatus;

		public TransferStatusToSubProgressChunk(ITransferStatus transferStatus)
		{
			_transferStatus = transferStatus;
		}

		public ulong Max => _transferStatus.Size;

		public ulong Current => (ulong) (_transferStatus.Progress * _transferStatus.Size);

		public void RecordProgress(ulong increment) { }
	}
}
