/*
 * Actions on a recording's publication; None is the implicit 0 default.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum RecordingAction
    {
        None,
        Publish,
        Unpublish,
    }
}
