/*
 * Message dialog kinds; Undefined is value 0, the default when unset.
 */
namespace MelraLin.MotionCatalyst.DomainModel
{
    public enum MessageDialogType
    {
        Undefined,
        Info,
        Warning,
        Error
    }

}
