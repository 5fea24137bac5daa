/*
 * Two modes telling a new group from an edit of one.
 */
namespace TelnoRen.ViewModel.Dialogs
{
    public enum GroupEditModeEnum
    {
        New,
        Edit
    }
}
