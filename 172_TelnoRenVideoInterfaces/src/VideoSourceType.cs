/*
 * The kinds of source an IVideoSource reports through Type. Unknown is 0, so it is the default
 * value.
 */
namespace TelnoRen.Video.Interfaces
{
    public enum VideoSourceType
    {
        Unknown,
        DirectShow,
        DV,
        ProsilicaGigE,
        PointGrey,
        File,
        IDSUEye,
        Ximea
    }
}
