/*
 * Secondary compressor identifiers stored as byte codes; None, zero, means no secondary
 * compression.
 */
namespace Xdelta
{
	public enum SecondaryCompressor : byte
	{
		None = 0x00,
		Djw = 0x01,
		Lzma = 0x02,
		Fgk = 0x10
	}
}
