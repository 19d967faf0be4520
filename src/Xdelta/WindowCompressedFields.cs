/*
 * Flags marking which window sections are compressed; Invalid, 0xF8, covers every bit above 0x04.
 */
using System;

namespace Xdelta
{
	[Flags]
	public enum WindowCompressedFields : byte
	{
		Invalid = 0xF8,
		None = 0x00,
		Data = 0x01,
		Instructions = 0x02,
		Addresses = 0x04
	}
}
