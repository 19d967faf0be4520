/*
 * A callback type with no parameters, used for a finish notification; it carries no result or
 * error.
 */
namespace Xdelta
{
	public delegate void FinishedHandler();
}
