/*
 * Exposes a progress chunk's maximum and current count, with RecordProgress advancing the count by
 * an increment.
 */
using System;

namespace PRILALIO.SDK.Internal.Util.Progress
{
	internal interface ISubProgressChunk
	{
		ulong Max { get; }
		ulong Current { get; }

		void RecordProgress(ulong increment);
	}

}
