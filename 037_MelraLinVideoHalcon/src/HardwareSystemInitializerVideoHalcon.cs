using MelraLin.Collect.Core;
using HalconDotNet;
using MotionCatalyst.Logging;
using System.Runtime.InteropServices;

namespace MelraLin.Video.Halcon;

public sealed class HardwareSystemInitializerVideoHalcon : HardwareSystemInitializerBase
{
    // KEEP a static strongly-typed instance and its pointer rooted:
    // – prevents GC from collecting the delegate
    // – prevents Halcon Native from unloading the DLL that contains the thunk
    private static readonly low_error_callback LowErrorCallback = HandleLowError;

    private static readonly nint LowErrorCallbackPtr = Marshal.GetFunctionPointerForDelegate(LowErrorCallback);

    protected override bool InitializeInternal()
    {
        var result = HalconNativeLibLoader.Initialize();
        // The callback is only registered when the native library loaded, since HOperatorSet needs
        // it.
        if (result) HOperatorSet.SetSystem("do_low_error", new HTuple("callback", LowErrorCallbackPtr)); 
        return result;
    }

    /// <summary>
    /// Return value 2 is handed back to HALCON from the low-level error callback.
    /// </summary>
    private static int HandleLowError(string err_text)
    {
        Log.Video.Warn($"{err_text}");
        return 2;
    }

    /// <summary>
    /// Signature must match what HALCON expects for do_low_error: stdcall taking an ANSI string.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    private delegate int low_error_callback(
        [MarshalAs(UnmanagedType.LPStr)] string lpString);
}
