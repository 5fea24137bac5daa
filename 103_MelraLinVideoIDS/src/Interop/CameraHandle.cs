/*
 * Wraps a uEye camera handle in a SafeHandle whose release calls is_ExitCamera on the API it came
 * with. Zero and minus one count as invalid, and the shared NULL instance owns nothing.
 */
using System;
using Microsoft.Win32.SafeHandles;



namespace MelraLin.Video.IDS.Interop;

public sealed class CameraHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public static CameraHandle NULL { get; }

    private readonly IuEye? _api;

    public CameraHandle() : base(true)
    {
    }

    static CameraHandle()
    {
        NULL = new CameraHandle(null, 0, false);
    }

    public CameraHandle(IuEye? api, nint preexistingHandle, bool ownsHandle) : base(ownsHandle)
    {
        _api = api;
        this.SetHandle(preexistingHandle);
    }

    protected override bool ReleaseHandle()
    {
        // Succeeds when is_ExitCamera reports 0.
        return _api!.is_ExitCamera((uint)this.handle) == 0;
    }
}
