// Stand-in for the PvAPI native functions (device SDK, not served): a camera plugged in or out.
using System.Runtime.InteropServices;

namespace MelraLin.Video.PvApi.Interop;

[UnmanagedFunctionPointer(CallingConvention.StdCall)]
public delegate void tLinkCallback(nint context, tPvInterface linkInterface, tLinkEvent linkEvent, uint uniqueId);
