/*
 * Lists three message box kinds, with values 0, 1 and 2 in declared order.
 */
namespace TelnoRen.Present.MyDialogs
{
	public enum MessageBoxType
	{
		CD,
		USB,
		Report
	}
}
