/*
 * Three bookmark kinds, valued 0 to 2, passed to the BookMarkIsDragging delegate.
 */
namespace TelnoRen.Present.GUI.UserControls
{
	public enum BookmarkType
	{
		Impact = 0,
		TopOfBackSwing = 1,
		StartOfTakeAway = 2,
	}
}
