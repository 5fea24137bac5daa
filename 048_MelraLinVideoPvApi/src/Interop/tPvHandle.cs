/*
 * Safe handle for an open PvAPI camera: release calls Pv.CameraClose and counts as successful only
 * on eErrSuccess, and the handle values 0 and -1 count as invalid and are never released.
 */
using Microsoft.Win32.SafeHandles;

namespace MelraLin.Video.PvApi.Interop;

/// <summary>
/// Safe handle for PvAPI camera connections.
/// </summary>
public sealed class tPvHandle : SafeHandleZeroOrMinusOneIsInvalid
{
	public tPvHandle() : base(true)
	{
	}

	public tPvHandle(IntPtr preexistingHandle, bool ownsHandle) : base(ownsHandle)
	{
		SetHandle(preexistingHandle);
	}

	public bool LogProperties { get; set; }

	protected override bool ReleaseHandle()
	{
		return Pv.CameraClose(handle) == tErr.eErrSuccess;
	}
}
