/*
 * Declares Cdecl delegate signatures for managed callbacks to native FFMS2: one receives audio
 * properties and a StringBuilder with its size, the other current and total progress counts.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace MelraLin.Video.FFMS2.Interop;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public unsafe delegate int TAudioNameCallback(sbyte* SourceFile, int Track, FFMS2.FFMS_AudioProperties* AP, StringBuilder FileName, int FNSize, void* Private);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public unsafe delegate int TIndexCallback(long Current, long Total, void* ICPrivate);
