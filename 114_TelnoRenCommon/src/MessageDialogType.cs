/*
 * Names the kinds of message dialog; Undefined is value zero, so it is the default.
 */
namespace TelnoRen.Common
{
	public enum MessageDialogType
	{
		Undefined,
		Info,
		Warning,
		Error
	}
}
