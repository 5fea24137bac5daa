/*
 * Scan type of a video; Progressive is 0, the two interlaced values 1 and 2.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum InterlacedType
    {
        Progressive = 0,
        InterlacedField1 = 1,
        InterlacedField2 = 2,
    }
}
