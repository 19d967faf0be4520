/*
 * Counts progress toward a fixed maximum, adding each increment to Current and then invoking the
 * optional callback so the owning controller can recompute its total.
 */
using System;

namespace PRILALIO.SDK.Internal.Util.Progress
{
	internal class SubProgressChunk : ISubProgressChunk
	{
		private readonly Action _onProgressChanged;
		public ulong Max { get; }
		public ulong Current { get; private set; }

		public SubProgressChunk(ulong max, Action onProgressChanged = null)
		{
			_onProgressChanged = onProgressChanged;
			Max = max;
		}

		public void RecordProgress(ulong increment)
		{
			Current += increment;
			_onProgressChanged?.Invoke();
		}
	}
}
