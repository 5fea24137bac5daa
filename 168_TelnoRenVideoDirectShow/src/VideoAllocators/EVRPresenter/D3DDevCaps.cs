using System;
using MediaFoundation.Misc;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    /// <summary>
    /// Bit masks tested with bitwise AND against a device caps value. For example, 0x00090000 means
    /// HWTRANSFORMANDLIGHT | HWRASTERIZATION (0x10000 + 0x80000).
    /// </summary>
    [UnmanagedName("D3DDEVCAPS* defines"), Flags]
    public enum D3DDEVCAPS : int
    {
        EXECUTESYSTEMMEMORY = 0x00000010, // Device can use execute buffers from system memory
        EXECUTEVIDEOMEMORY = 0x00000020, // Device can use execute buffers from video memory
        TLVERTEXSYSTEMMEMORY = 0x00000040, // Device can use TL buffers from system memory
        TLVERTEXVIDEOMEMORY = 0x00000080, // Device can use TL buffers from video memory
        TEXTURESYSTEMMEMORY = 0x00000100, // Device can texture from system memory
        TEXTUREVIDEOMEMORY = 0x00000200, // Device can texture from device memory
        DRAWPRIMTLVERTEX = 0x00000400, // Device can draw TLVERTEX primitives
        CANRENDERAFTERFLIP = 0x00000800, // Device can render without waiting for flip to complete
        TEXTURENONLOCALVIDMEM = 0x00001000, // Device can texture from nonlocal video memory
        DRAWPRIMITIVES2 = 0x00002000, // Device can support DrawPrimitives2
        SEPARATETEXTUREMEMORIES = 0x00004000, // Device is texturing from separate memory pools
        DRAWPRIMITIVES2EX = 0x00008000, // Device can support Extended DrawPrimitives2 i.e. DX7 features
        HWTRANSFORMANDLIGHT = 0x00010000, // Device can support transformation and lighting in hardware and DRAWPRIMITIVES2EX must be also be set
        CANBLTSYSTONONLOCAL = 0x00020000, // Device supports blits from system-memory textures to  non-local video-memory textures
        HWRASTERIZATION = 0x00080000, // Device has HW acceleration for rasterization
        /// <summary>
        /// Check this bit before passing D3DCREATE.PureDevice at device creation.
        /// </summary>
        PUREDEVICE = 0x00100000, // Device supports D3DCREATE_PUREDEVICE
        QUINTICRTPATCHES = 0x00200000, // Device supports quintic Beziers and B-splines
        RTPATCHES = 0x00400000, // Device supports Rect and Tri patches
        RTPATCHHANDLEZERO = 0x00800000, // Indicates that RT Patches may be drawn without calling SetRenderTarget
        NPATCHES = 0x01000000 // Device supports N-Patches
    }
}
