/*
 * Byte codes for delta instruction kinds, running from Noop 0 through Copy 3.
 */
namespace Xdelta.Instructions
{
	public enum InstructionType : byte
	{
		Noop = 0x00,
		Add  = 0x01,
		Run  = 0x02,
		Copy = 0x03
	}
}
