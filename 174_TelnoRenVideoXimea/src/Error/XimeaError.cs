/*
 * Turns a numeric status code from the Ximea camera API into an exception: zero returns at once,
 * and any other code throws an ApplicationException whose message carries the code and a text
 * labelled with the failing call. The device enumeration and the xiApiHelpers parameter readers
 * pass the native function name or "GetParam " plus a parameter name as that label, so the message
 * shows which call failed and why.
 */
using System;

namespace TelnoRen.Video.Ximea.Error
{
    public static class XimeaError
    {
        /// <summary>
        /// Zero is the only success value and every nonzero code ends in the throw at the bottom,
        /// so this returns normally only for 0. For example, errNum 10 with param "xiOpenDevice"
        /// produces the message "Error 10: xiOpenDevice: Timeout".
        /// </summary>
        public static void ThrowExceptionForError(int errNum, string param)
        {
            if (errNum == 0)
            {
                return;
            }

            // Codes that the switch does not list keep this text, which does not include param,
            // and still reach the throw below; for example, errNum 37 gives "Error 37: No Error
            // ocurred".
            string errorMsg = "No Error ocurred";
            // Codes 1 to 46 and 100 to 110 have cases, except 37 and 102; each case only builds
            // the message text and never returns early.
            switch (errNum)
            {
                case 1:
                    errorMsg = param + ": Invalid handle";
                    break;
                case 2:
                    errorMsg = param + ": Register read error";
                    break;
                case 3:
                    errorMsg = param + ": Register write error";
                    break;
                case 4:
                    errorMsg = param + ": Freeing resiurces error";
                    break;
                case 5:
                    errorMsg = param + ": Freeing channel error";
                    break;
                case 6:
                    errorMsg = param + ": Freeing bandwith error";
                    break;
                case 7:
                    errorMsg = param + ": Read block error";
                    break;
                case 8:
                    errorMsg = param + ": Write block error"; ;
                    break;
                case 9:
                    errorMsg = param + ": No image";
                    break;
                case 10:
                    errorMsg = param + ": Timeout";
                    break;
                case 11:
                    errorMsg = param + ": Invalid arguments supplied";
                    break;
                case 12:
                    errorMsg = param + ": Not supported";
                    break;
                case 13:
                    errorMsg = param + ": Attach buffers error";
                    break;
                case 14:
                    errorMsg = param + ": Overlapped result";
                    break;
                case 15:
                    errorMsg = param + ": Memory allocation error";
                    break;
                case 16:
                    errorMsg = param + ": DLL context is NULL";
                    break;
                case 17:
                    errorMsg = param + ": DLL context is non zero";
                    break;
                case 18:
                    errorMsg = param + ": DLL context exists";
                    break;
                case 19:
                    errorMsg = param + ": Too many devices connected";
                    break;
                case 20:
                    errorMsg = param + ": Camera context error";
                    break;
                case 21:
                    errorMsg = param + ": Unknown hardware";
                    break;
                case 22:
                    errorMsg = param + ": Invalid TM file";
                    break;
                case 23:
                    errorMsg = param + ": Invalid TM tag";
                    break;
                case 24:
                    errorMsg = param + ": Incomplete TM";
                    break;
                case 25:
                    errorMsg = param + ": Bus reset error";
                    break;
                case 26:
                    errorMsg = param + ": Not implemented";
                    break;
                case 27:
                    errorMsg = param + ": Shading too bright";
                    break;
                case 28:
                    errorMsg = param + ": Shading too dark";
                    break;
                case 29:
                    errorMsg = param + ": Gain is too low";
                    break;
                case 30:
                    errorMsg = param + ": Invalid bad pixel list";
                    break;
                case 31:
                    errorMsg = param + ": Bad pixel list realloc error";
                    break;
                case 32:
                    errorMsg = param + ": Invalid pixel list";
                    break;
                case 33:
                    errorMsg = param + ": Invalid Flash File System";
                    break;
                case 34:
                    errorMsg = param + ": Invalid profile";
                    break;
                case 35:
                    errorMsg = param + ": Invalid calibration";
                    break;
                case 36:
                    errorMsg = param + ": Invalid buffer";
                    break;
                case 38:
                    errorMsg = param + ": Invalid data";
                    break;
                case 39:
                    errorMsg = param + ": Timing generator is busy";
                    break;
                case 40:
                    errorMsg = param + ": Wrong operation open/write/read/close";
                    break;
                case 41:
                    errorMsg = param + ": Acquisition already started";
                    break;
                case 42:
                    errorMsg = param + ": Old version of device driver installed to the system.";
                    break;
                case 43:
                    // The message tells the caller to query the system's last error; this method
                    // does not read that value itself.
                    errorMsg = param + ": To get error code please call GetLastError function.";
                    break;
                case 44:
                    errorMsg = param + ": Data can't be processed";
                    break;
                case 45:
                    errorMsg = param + ": Error occured and acquisition has been stoped or didn't start.";
                    break;
                case 46:
                    errorMsg = param + ": Acquisition has been stoped with error.";
                    break;
                // Codes from 100 upward concern named parameters, the kind of failure that the
                // GetParam helpers report under a "GetParam <name>" label.
                case 100:
                    errorMsg = param + ": Unknown parameter";
                    break;
                case 101:
                    errorMsg = param + ": Wrong parameter value";
                    break;
                case 103:
                    errorMsg = param + ": Wrong parameter type";
                    break;
                case 104:
                    errorMsg = param + ": Wrong parameter size";
                    break;
                case 105:
                    errorMsg = param + ": Input buffer too small";
                    break;
                case 106:
                    errorMsg = param + ": Parameter info not supported";
                    break;
                case 107:
                    errorMsg = param + ": Parameter info not supported";
                    break;
                case 108:
                    errorMsg = param + ": Data format not supported";
                    break;
                case 109:
                    errorMsg = param + ": Read only parameter";
                    break;
                case 110:
                    errorMsg = param + ": No devices found";
                    break;
                default:
                    break;
            }
            // The numeric code is carried only inside the message string, so a handler that wants
            // the code back has to parse it from this text.
            throw new ApplicationException(string.Format("Error {0}: {1}", errNum, errorMsg));
        }
    }
}
