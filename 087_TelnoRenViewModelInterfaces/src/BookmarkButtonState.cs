/*
 * Marker button states; Default comes first, so an unassigned state reads as Default.
 */
namespace TelnoRen.ViewModel.Interfaces;

public enum BookmarkButtonState
{
    Default,
    Analyzed,
    UserDefined
}
