/*
 * Declares a handler signature that carries only the sender, with no event arguments.
 */
namespace TelnoRen.Present.MyDialogs
{
	public delegate void CancelEvent(object sender);
}
