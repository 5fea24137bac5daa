// Stand-in for the PvAPI native functions (device SDK, not served): a queued frame came back; pFrame is the queued tFrame.
using System.Runtime.InteropServices;

namespace MelraLin.Video.PvApi.Interop;

[UnmanagedFunctionPointer(CallingConvention.StdCall)]
public delegate void tFrameCallback(nint pFrame);
