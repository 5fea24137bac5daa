/*
 * Turns a nonzero uEye status code into an exception whose message is the SDK's error text for
 * that camera.
 */
using System;
using TelnoRen.Services.Logging;
using TelnoRen.Video.IDS.Interop;
using TelnoRen.Video.PointGrey.Error;

namespace TelnoRen.Video.IDS.Error
{
    public class UEyeError
    {

        public static string GetErrorText(UEyeCamera camera, int error)
        {
            var errCodeOut = error;

            // A zeroed pointer-sized slot receives the address of the SDK's ANSI string. If
            // nothing is written there, reading it yields null. Only the slot itself is freed
            // here.
            IntPtr err = System.Runtime.InteropServices.Marshal.AllocHGlobal(IntPtr.Size);
            System.Runtime.InteropServices.Marshal.WriteIntPtr(err, IntPtr.Zero);

            if (uEye.is_GetError(camera.Handle, ref errCodeOut, err) == -1)
                TelnoRen.Services.Logging.Log.Video.Error("UEyeError failed to get error str for: " + error);

            var strOut = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(System.Runtime.InteropServices.Marshal.ReadIntPtr(err));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(err);

            return strOut;
        }

        public static void ThrowExceptionForError(UEyeCamera camera, int error)
        {
            // Zero means success, and any other code throws.
            if (error != 0)
            {
                throw new VideoExceptionUEye(error, GetErrorText(camera, error));
            }
        }

    }
}
