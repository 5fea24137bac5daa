/*
 * Handedness; Undefined (0) is the default before a side is set.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum Handedness
    {
        Undefined = 0,

        Left = 1,

        Right = 2
    }
}
