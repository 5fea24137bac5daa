/*
 * Reads a named device parameter from an open Ximea handle as an int, a string or a float, and
 * turns any native failure into an exception through XimeaError. Each overload pins its output
 * storage, passes that address with the matching type tag to xiGetParam, and reports a managed
 * exception raised during the call as error code 1.
 */
using System;
using System.Linq;
using System.Text;
using TelnoRen.Video.Ximea.Error;
using TelnoRen.Video.Ximea.Interop;

namespace TelnoRen.Video.Ximea
{
    public static class xiApiHelpers
    {               
        #region Get string, int or float value from device parameter
        public static void GetParam(System.IntPtr handle, string prm, out int val)
        {
            var type = xiApi.XI_PRM_TYPE.xiTypeInteger;
            int errNum = 0; //No Error
            uint size = 0;
            // val is given a value before the call so the out parameter is assigned even on the
            // path that throws.
            val = 0;

            try
            {
                unsafe
                {
                    // fixed pins val, so the native call writes directly into the caller's
                    // variable.
                    fixed (int* valptr = &val)
                    {
                        errNum = xiApi.xiGetParam(handle, prm, (void*)valptr, &size, &type);
                    }
                }
            }
            catch
            {
                // Any managed exception is mapped to code 1; for "device_sn" this produces "Error
                // 1: GetParam device_sn: Invalid handle".
                errNum = 1; //Invalid handle          
            }

            XimeaError.ThrowExceptionForError(errNum, "GetParam " + prm);
        }

        public static void GetParam(System.IntPtr handle, string prm, out string val)
        {
            // The capacity of the receive buffer. size passes this capacity to the native call and
            // is then used as the number of bytes to decode.
            const int maxlength = 260;

            var type = xiApi.XI_PRM_TYPE.xiTypeString;
            int errNum = 0; //No Error
            uint size = maxlength;

            val = string.Empty;

            try
            {
                byte[] valbytes = new byte[maxlength];
                unsafe
                {
                    fixed (byte* valptr = valbytes)
                    {
                        errNum = xiApi.xiGetParam(handle, prm, (void*)valptr, &size, &type);
                        // On failure val is set to an empty string; on success the first size
                        // bytes of the buffer are decoded as ASCII.
                        val = errNum != 0 ? "" : Encoding.ASCII.GetString(valbytes, 0, (int)size);
                    }
                }
            }
            catch
            {
                errNum = 1; //Invalid handle          
            }

            XimeaError.ThrowExceptionForError(errNum, "GetParam " + prm);
        }

        /// <summary>
        /// Follows the same steps as the int overload, but with a float target and the float type
        /// tag.
        /// </summary>
        public static void GetParam(System.IntPtr handle, string prm, out float val)
        {
            var type = xiApi.XI_PRM_TYPE.xiTypeFloat;
            int errNum = 0; //No Error
            uint size = 0;
            val = 0;

            try
            {
                unsafe
                {
                    fixed (float* valptr = &val)
                    {
                        errNum = xiApi.xiGetParam(handle, prm, (void*)valptr, &size, &type);
                    }
                }
            }
            catch
            {
                errNum = 1; //Invalid handle        
            }

            XimeaError.ThrowExceptionForError(errNum, "GetParam " + prm);
        }
        #endregion
    }
}
