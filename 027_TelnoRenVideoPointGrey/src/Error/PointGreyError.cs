/*
 * Converts FlyCapture2 error codes into text and exceptions: any code other than FC2_ERROR_OK
 * becomes a VideoExceptionPointGrey carrying the code and the native library's ANSI description.
 */
using System;
using TelnoRen.Video.PointGrey.Interop;
using System.Runtime.InteropServices;

namespace TelnoRen.Video.PointGrey.Error
{
    public class PointGreyError
    {
       public static string GetErrorText(fc2Error error)
        {
            IntPtr ptr = FlyCapture2_C.fc2ErrorToDescription(error);
            return Marshal.PtrToStringAnsi(ptr);
        }


        public static void ThrowExceptionForError(fc2Error error)
        {
            if (error != fc2Error.FC2_ERROR_OK)
                throw new VideoExceptionPointGrey(error, GetErrorText(error));
        }

    }
}
