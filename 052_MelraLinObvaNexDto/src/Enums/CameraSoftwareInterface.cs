/*
 * Camera software interfaces; unset means Unknown (0), which is a different value from None (1).
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum CameraSoftwareInterface
    {
        Unknown = 0,

        None = 1,
        DirectShow = 2,
        AVT_PvAPI = 3,
        PointGrey = 4,
        Ximea = 5,
        GenICam = 6,
        Twain = 7,
        ActiveX = 8,
    }
}
