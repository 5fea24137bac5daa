// Stand-in for the PvAPI native functions (device SDK, not served): the frame a queued capture fills,
// with the fields the callers set and read. No camera is found here, so none is ever filled.
using System.Runtime.InteropServices;

namespace MelraLin.Video.PvApi.Interop;

[StructLayout(LayoutKind.Sequential)]
public struct tFrame
{
	public nint ImageBuffer;
	public uint ImageBufferSize;
	public tErr Status;
	public uint ImageSize;
	public uint Width;
	public uint Height;
	public tImageFormat Format;
	public uint BitDepth;
	public tBayerPattern BayerPattern;
	public uint TimestampLo;
	public uint TimestampHi;
	public tFrameContext Context;
}

/// <summary>
/// Four pointer-sized slots the caller may use for its own data.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tFrameContext
{
	public nint Field0;
	public nint Field1;
	public nint Field2;
	public nint Field3;
}
