/*
 * Modes for encoding copy addresses in a delta patch, plus an Invalid marker.
 */
namespace Xdelta
{
	public enum AddressMode
	{
		Self,
		Here,
		Near,
		Same,
		Invalid
	}
}
