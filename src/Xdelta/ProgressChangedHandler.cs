/*
 * A callback type that passes one double progress value to its subscribers.
 */
namespace Xdelta
{
	public delegate void ProgressChangedHandler(double progress);
}
