/*
 * Gender values; Undefined (0) is what an unset field holds.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum Gender
    {
        Undefined = 0,

        Male = 1,

        Female = 2,
    }
}
