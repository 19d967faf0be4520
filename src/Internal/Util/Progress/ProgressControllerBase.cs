/*
 * Averages the progress of every registered sub-progress chunk into one fraction that never goes
 * down. Chunks come from GetSubProcessChunk, which makes a counting chunk that calls back on each
 * increment, or from GetTransferStatus, which wraps a new transfer status. Each callback raises
 * ProgressChanged with the recomputed total, so listeners hear only about counting chunks, while
 * transfer chunks are read whenever the total is computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Util.Progress
{
	internal class ProgressControllerBase : IProgressController
	{
		public string Reference { get; protected set; }

		public event EventHandler<float> ProgressChanged;

		public virtual float GetTotalProgress()
		{
			if (_subProgresses.Count == 0) { return 0; }

			// Every chunk weighs the same whatever its size, and chunks with Max 0 add nothing but
			// still count in the divisor: one chunk at 50/100 and one with Max 0 give 0.5 × 0.5 =
			// 0.25.
			float chunkWorth = (1f / _subProgresses.Count);

			float sum = _subProgresses
				.Where(x => x.Max != 0)
				.Sum(x => chunkWorth * (x.Current / (float)x.Max));
			
			// Adding a chunk shrinks chunkWorth and can lower the sum, so the highest value seen
			// so far is kept and returned instead.
			_lastProgress = Math.Max(_lastProgress, sum);
			
			return _lastProgress;
		}

		public ISubProgressChunk GetSubProcessChunk(ulong max)
		{
			SubProgressChunk subProgressChunk = new SubProgressChunk(max, OnProgressChanged);
			_subProgresses.Add(subProgressChunk);
			return subProgressChunk;
		}

		public virtual TransferStatus GetTransferStatus(ETransferType transferType = ETransferType.Download,
			ETransferServiceType serviceType = ETransferServiceType.NotSpecified, string id = null)
		{
			TransferStatus transferStatus = new TransferStatus(transferType, serviceType, id);
			AddSubProgressChunk(new TransferStatusToSubProgressChunk(transferStatus));
			return transferStatus;
		}

		protected void AddSubProgressChunk(ISubProgressChunk subProgressChunk)
		{
			_subProgresses.Add(subProgressChunk);
		}

		private readonly List<ISubProgressChunk> _subProgresses = new List<ISubProgressChunk>();

		private void OnProgressChanged()
		{
			ProgressChanged?.Invoke(this, GetTotalProgress());
		}

		private float _lastProgress;
	}
}
