using System;
using MediaFoundation.Misc;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    /// <summary>
    /// These flags can be OR-ed together, and None (0) means no flag is set.
    /// </summary>
    [UnmanagedName("D3DPRESENTFLAG_* defines"), Flags]
    public enum D3DPRESENTFLAG : int
    {
        None = 0x00000000,
        LockableBackbuffer = 0x00000001,
        DiscardDepthStencil = 0x00000002,
        DeviceClip = 0x00000004,
        Video = 0x00000010,
        NoAutoRotate = 0x00000020,
        UnPrunedMode = 0x00000040
    }

    /// <summary>
    /// Immediate is the sign bit, so it needs unchecked and equals -2147483648 as an int. Testing
    /// it with "&gt; 0" therefore fails.
    /// </summary>
    [Flags]
    [UnmanagedName("D3DPRESENT_INTERVAL* defines")]
    public enum D3DPRESENT_INTERVAL : int
    {
        Default = 0x00000000,
        One = 0x00000001,
        Two = 0x00000002,
        Three = 0x00000004,
        Four = 0x00000008,
        Immediate = unchecked((int)0x80000000)
    }

    /// <summary>
    /// Not a flags enum, so exactly one value applies. ForceDWORD, the largest positive int, keeps
    /// the enum 32 bits wide like the native type.
    /// </summary>
    [UnmanagedName("D3DSWAPEFFECT")]
    public enum D3DSWAPEFFECT : int
    {
        None = 0, /* Might not be needed but kept here to maintain flags and any other enumerations that follow */
        Discard = 1, /* when the swap is executed the content of the back buffer is moved to the front buffer 
                           and the content of the backbuffer becomes undefined -*/
        Flip = 2, /* when the swap is executed the content of the back buffer is moved to the front buffer 
                        and the content of the backbuffer becomes the content of one of the older frame buffers, kind of like a cyclical array of backbuffers and frontbuffers -*/
        Copy = 3,	/* when the swap is executed the content of the back buffer is moved to the front buffer 
                        and the content of the backbuffer remains completely unchanged -*/

        ForceDWORD = 0x7fffffff, /* force 32-bit size enum */
    };
}
