/*
 * Window indicator flags that are combined bitwise; Invalid, 0xF8, covers every undefined bit.
 */
using System;

namespace Xdelta
{
	[Flags]
	public enum WindowFields : byte
	{
		Invalid = 0xF8,
		Source = 0x01,
		Target = 0x02,
		Adler32 = 0x04
	}
}
