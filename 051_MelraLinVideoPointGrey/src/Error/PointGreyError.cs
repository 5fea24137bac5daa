/*
 * Turns a FlyCapture2 C status code into text and into an exception: any status other than
 * FC2_ERROR_OK is thrown as VideoExceptionPointGrey, carrying both the code and its native
 * description.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using MelraLin.Video.Core;
using MelraLin.Utils.Extensions;
using MelraLin.Video.PointGrey.Interop;
// ReSharper disable ExplicitCallerInfoArgument
// ReSharper disable ExceptionNotDocumented
// ReSharper disable ExceptionNotDocumentedOptional
// ReSharper disable ExceptionNotThrown

namespace MelraLin.Video.PointGrey.Error;

public static class PointGreyError
{
    [DebuggerHidden]
    public static unsafe string GetErrorText(fc2Error error)
    {
        sbyte* lpszDesc = FlyCapture2_C.fc2ErrorToDescription(error);
        // Copies the native ANSI text into a managed string. A null pointer gives null.
        return Marshal.PtrToStringAnsi((IntPtr)lpszDesc);
    }

    [DebuggerHidden]
    public static void ThrowExceptionForError(fc2Error error)
    {
        if (error != fc2Error.FC2_ERROR_OK)
        {
            throw new VideoExceptionPointGrey(error, GetErrorText(error));
        }
    }
}
