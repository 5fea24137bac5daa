using MediaFoundation.Misc;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    // Most D3D9 functions return an HRESULT. To find the error code and 
    // description, you would need to see if the error is known by D3D9 
    // and then perhaps look it up on MSDN. These enumerations are helpful 
    // to quickly find the description of your returned error code.
    [UnmanagedName("D3DERR_* defines")]
    public enum D3DError : int
    {
        /// <summary>
        /// Ok matches S_OK. The error values have the high bit set, so they are negative as int and
        /// fail the usual hr &lt; 0 check.
        /// </summary>
        Ok = 0x00000000,

        WrongTextureFormat = unchecked((int)0x88760818),
        UnsupportedColorOperation = unchecked((int)0x88760819),
        UnsupportedColorArg = unchecked((int)0x8876081A),
        UnsupportedAlphaOperation = unchecked((int)0x8876081B),
        UnsupportedAlphaArg = unchecked((int)0x8876081C),
        TooManyOperations = unchecked((int)0x8876081D),
        ConflictingTextureFilter = unchecked((int)0x8876081E),
        UnsupportedFactorValue = unchecked((int)0x8876081F),
        junk1 = unchecked((int)0x88760820),
        ConflictingRenderState = unchecked((int)0x88760821),
        UnsupportedTextureFilter = unchecked((int)0x88760822),
        junk2 = unchecked((int)0x88760823),
        junk3 = unchecked((int)0x88760824),
        junk4 = unchecked((int)0x88760825),
        ConflictingTexturePalette = unchecked((int)0x88760826),
        DriverInternalError = unchecked((int)0x88760827),

        NotFound = unchecked((int)0x88760866),
        MoreData = unchecked((int)0x88760867),
        /// <summary>
        /// As an int, DeviceLost is -2005530520 (0x88760868). Compare an int HRESULT with these
        /// members, not with uint literals.
        /// </summary>
        DeviceLost = unchecked((int)0x88760868),
        DeviceNotReset = unchecked((int)0x88760869),
        NotAvailable = unchecked((int)0x8876086A),
        InvalidDevice = unchecked((int)0x8876086B),
        InvalidCall = unchecked((int)0x8876086C),
        DriverInvalidCall = unchecked((int)0x8876086D),
        junk5 = unchecked((int)0x8876086E),
        NoAutoGen = unchecked((int)0x8876086F),
        DeviceRemoved = unchecked((int)0x88760870),
        junk6 = unchecked((int)0x88760871),
        junk7 = unchecked((int)0x88760872),
        junk8 = unchecked((int)0x88760873),
        DeviceHung = unchecked((int)0x88760874),

        S_NotResident = unchecked((int)0x087760876),
        S_ResidentInSharedMemory = unchecked((int)0x087760877),
        S_PresentModeChanged = unchecked((int)0x087760878),
        S_PresentOccluded = unchecked((int)0x087760879),
    }
}
