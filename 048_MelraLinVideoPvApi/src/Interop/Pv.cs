// Stand-in for the PvAPI native functions (Allied Vision PvAPI.dll, device SDK, not served): the
// binding's entry points as the callers use them. The native library is not present, so every call
// fails as the binding does without it (DllNotFoundException); no camera is ever found or opened.
using System.Text;

namespace MelraLin.Video.PvApi.Interop;

/// <summary>
/// Entry points named after the PvAPI camera library calls, where every method throws the exception
/// built by Unavailable before doing anything else, so no tErr value is ever returned and no out
/// parameter is ever assigned for a caller to read.
/// </summary>
public static class Pv
{
	/// <summary>
	/// A new exception is built for each call rather than shared, so every throw carries its own
	/// stack trace; the message names PvAPI.dll for the user.
	/// </summary>
	private static DllNotFoundException Unavailable() =>
		new("PvAPI is not installed: the Prosilica GigE camera library (PvAPI.dll) is not available.");

	/// <summary>
	/// A caller catching DllNotFoundException here learns the library cannot be used, and no later
	/// call in this class succeeds either.
	/// </summary>
	public static tErr Initialize() => throw Unavailable();

	public static void Version(out uint major, out uint minor) => throw Unavailable();

	public static tErr LinkCallbackRegister(tLinkCallback callback, tLinkEvent linkEvent, nint context) => throw Unavailable();

	public static tErr LinkCallbackUnregister(tLinkCallback callback, tLinkEvent linkEvent) => throw Unavailable();

	/// <summary>
	/// The list array and the count are never written, so the caller's array keeps whatever it
	/// passed in.
	/// </summary>
	public static tErr CameraListEx(tPvCameraInfoEx[] list, uint length, out uint count, uint structSize) => throw Unavailable();

	public static tErr CameraListUnreachableEx(tPvCameraInfoEx[] list, uint length, out uint count, uint structSize) => throw Unavailable();

	public static tErr CameraInfoEx(uint uniqueId, out tPvCameraInfoEx info, uint structSize) => throw Unavailable();

	public static tErr CameraIpSettingsGet(uint uniqueId, out tPvIpSettings settings) => throw Unavailable();

	/// <summary>
	/// Because this throws, no tPvHandle comes out of it for CaptureStart, the Attr calls or
	/// CameraClose to use.
	/// </summary>
	public static tErr CameraOpen(uint uniqueId, tAccessFlags accessFlag, out tPvHandle camera) => throw Unavailable();

	public static tErr CameraClose(nint camera) => throw Unavailable();

	public static tErr CaptureStart(tPvHandle camera) => throw Unavailable();

	public static tErr CaptureEnd(tPvHandle camera) => throw Unavailable();

	/// <summary>
	/// Neither the frame pointer nor the callback is kept, so the tFrameCallback is never invoked.
	/// </summary>
	public static tErr CaptureQueueFrame(tPvHandle camera, nint frame, tFrameCallback callback) => throw Unavailable();

	public static tErr CaptureQueueClear(tPvHandle camera) => throw Unavailable();

	public static tErr CaptureAdjustPacketSize(tPvHandle camera, uint maximumPacketSize) => throw Unavailable();

	public static tErr CommandRun(tPvHandle camera, string command) => throw Unavailable();

	public static tErr AttrExists(tPvHandle camera, string name) => throw Unavailable();

	/// <summary>
	/// The StringBuilder buffer is left as passed and size is never set.
	/// </summary>
	public static tErr AttrEnumGet(tPvHandle camera, string name, StringBuilder buffer, uint bufferSize, out uint size) => throw Unavailable();

	public static tErr AttrEnumSet(tPvHandle camera, string name, string value) => throw Unavailable();

	public static tErr AttrRangeEnum(tPvHandle camera, string name, StringBuilder buffer, uint bufferSize, out uint size) => throw Unavailable();

	public static tErr AttrStringSet(tPvHandle camera, string name, string value) => throw Unavailable();

	public static tErr AttrBooleanGet(tPvHandle camera, string name, out bool value) => throw Unavailable();

	public static tErr AttrBooleanSet(tPvHandle camera, string name, bool value) => throw Unavailable();

	public static tErr AttrUint32Get(tPvHandle camera, string name, out uint value) => throw Unavailable();

	public static tErr AttrUint32Set(tPvHandle camera, string name, uint value) => throw Unavailable();

	/// <summary>
	/// Neither min nor max is ever assigned, so no range check built on them can run.
	/// </summary>
	public static tErr AttrRangeUint32(tPvHandle camera, string name, out uint min, out uint max) => throw Unavailable();

	public static tErr AttrFloat32Get(tPvHandle camera, string name, out float value) => throw Unavailable();

	public static tErr AttrFloat32Set(tPvHandle camera, string name, float value) => throw Unavailable();

	public static tErr AttrRangeFloat32(tPvHandle camera, string name, out float min, out float max) => throw Unavailable();
}
