using MediaFoundation.Misc;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    /// <summary>
    /// Surface formats. The YUV formats are four-character codes (first character in the low
    /// byte), the others are the D3DFMT numbers.
    /// </summary>
    [UnmanagedName("D3DFORMAT")]
    public enum D3DFORMAT : int
    {
        Unknown = 0,

        R8G8B8 = 20,
        A8R8G8B8 = 21,
        X8R8G8B8 = 22,
        R5G6B5 = 23,
        X1R5G5B5 = 24,
        A1R5G5B5 = 25,
        A4R4G4B4 = 26,
        R3G3B2 = 27,
        A8 = 28,
        A8R3G3B2 = 29,
        X4R4G4B4 = 30,
        A2B10G10R10 = 31,
        A8B8G8R8 = 32,
        X8B8G8R8 = 33,
        G16R16 = 34,
        A2R10G10B10 = 35,
        A16B16G16R16 = 36,

        L8 = 50,
        A8L8 = 51,

        D16 = 80,
        D24S8 = 75,
        D24X8 = 77,
        D32 = 71,

        UYVY = 0x59565955, // 'U','Y','V','Y'
        YUY2 = 0x32595559, // 'Y','U','Y','2'
        NV12 = 0x3231564E, // 'N','V','1','2'
        YV12 = 0x32315659, // 'Y','V','1','2'

        ForceDWORD = 0x7fffffff
    }
}
