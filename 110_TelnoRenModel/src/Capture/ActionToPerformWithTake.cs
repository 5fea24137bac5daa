/*
 * Names what to do with a captured take: nothing, save, delete or open.
 */
namespace TelnoRen.Model.Capture
{
    public enum ActionToPerformWithTake
    {
        None,
        Save,
        Delete,
        Open,
    }
}
