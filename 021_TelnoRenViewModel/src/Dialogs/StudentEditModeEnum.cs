/*
 * Two modes telling a new student from an edit of one.
 */
namespace TelnoRen.ViewModel.Dialogs
{
    public enum StudentEditModeEnum
    {
        New,
        Edit
    }
}
