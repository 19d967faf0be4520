/*
 * Header indicator bits as a byte flags enum; Invalid, 0xF8, covers every bit outside the three
 * defined flags.
 */
using System;

namespace Xdelta
{
	[Flags]
	internal enum HeaderFields : byte
	{
		Invalid = 0xF8,
		SecondaryCompression = 0x01,
		CodeTable = 0x02,
		ApplicationData = 0x04
	}
}
