/*
 * Shared HRESULT values, as signed ints and Vanara HRESULT structs, plus a graph event constant.
 */
using Vanara.PInvoke;

namespace MelraLin.Video.DirectShow.Graph;

public static class DSConstants
{
    /// <summary>
    /// unchecked lets codes with the high bit set wrap into a negative int.
    /// </summary>
    public const int E_PROP_ID_UNSUPPORTED = unchecked((int)0x80070490);
    public const int E_INVALIDARG = unchecked((int)0x80070057);
    
    public const int GraphEventConst = 31337;

    public static readonly HRESULT VFW_S_CANT_CUE                  = (HRESULT)0x00040268;
    public static readonly HRESULT VFW_E_INVALID_MEDIA_TYPE        = (HRESULT)0x80040248u;
    
    public static readonly HRESULT VFW_S_NO_MORE_ITEMS             = (HRESULT)0x00040103;
}
