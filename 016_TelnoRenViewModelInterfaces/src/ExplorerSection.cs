/*
 * A two-valued enum. Swings is the zero value, so default(ExplorerSection) is Swings.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public enum ExplorerSection
    {
        Swings,
        Lessons
    }
}
