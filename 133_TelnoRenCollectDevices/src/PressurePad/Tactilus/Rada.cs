/*
 * Wraps the native rada.dll through P/Invoke. The static constructor loads msvcrtd.dll and then
 * rada.dll from the Rada subfolder before any member of the class is first used, so every extern
 * call below finds the library already loaded. Most functions take a byte address, and the
 * overloads without one pass address 0. Results are written into arrays the caller allocates, and
 * ArrayToString turns zero-terminated byte buffers into strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using TelnoRen.Utilities;

namespace TelnoRen.Collect.Devices.PressurePad.Tactilus
{
    public class Rada
    {
        static Rada()
        {
            try
            {
                NativeLibLoader.LoadFromStandardPath(@"Rada\msvcrtd.dll");
                NativeLibLoader.LoadFromStandardPath(@"Rada\rada.dll");
            }
            catch (Exception e)
            {
                // Because this runs in a static constructor, the exception reaches callers wrapped
                // in a TypeInitializationException, and the class stays unusable for the rest of
                // the AppDomain.
                throw new Exception("Failed to load dll. ", e);
            }
        }
 
        /// <summary>
        /// Each byte is cast directly to a char, one byte per character, up to the first zero. A
        /// buffer with no zero is converted whole. Example: {0x41, 0x42, 0, 0x43} gives "AB".
        /// </summary>
        public static string ArrayToString(byte[] array) {
            StringBuilder builder = new StringBuilder();
            foreach (byte ch in array) {
                if (ch == 0)
                    break;
                builder.Append((char)ch);
        }
            return builder.ToString();
        }

        [DllImport("rada.dll", CharSet = CharSet.Auto)]
        public static extern bool GetInitStatus(byte addr);

        [DllImport("rada.dll", CharSet = CharSet.Auto)]
        public static extern bool GetModelString(byte[] model, byte addr);

        public static bool GetModelString(byte[] model)
        {
            return GetModelString(model, 0);
        }

        /// <summary>
        /// scan is an unmanaged pointer that the caller owns and must keep valid for the duration
        /// of the call.
        /// </summary>
        [DllImport("rada.dll", CharSet = CharSet.Auto)]
        public static extern bool GetScan(IntPtr scan, byte addr, [MarshalAs(UnmanagedType.Bool)] bool restart);

        [DllImport("rada.dll", CharSet = CharSet.Auto)]
        public static extern bool GetScannerFW(byte[] fw, byte addr);

        public static bool GetScannerFW(byte[] fw)
        {
            return GetScannerFW(fw, 0);
        }

        [DllImport("rada.dll", CharSet = CharSet.Auto)]
        public static extern bool GetScannerHW(byte[] hw, byte addr);

        public static bool GetScannerHW(byte[] hw)
        {
            return GetScannerHW(hw, 0);
        }

        [DllImport("rada.dll", CharSet = CharSet.Auto)]
        public static extern bool GetScannerSN(byte[] sn, byte addr);

        public static bool GetScannerSN(byte[] sn)
        {
            return GetScannerSN(sn, 0);
        }

        /// <summary>
        /// The native call fills scansize, so the caller must pass an array that is already
        /// allocated.
        /// </summary>
        [DllImport("rada.dll", CharSet = CharSet.Auto)]
        public static extern bool GetScanSize(short[] scansize, byte addr);

        public static bool GetScanSize(short[] scansize)
        {
            return GetScanSize(scansize, 0);
        }

        [DllImport("rada.dll", CharSet = CharSet.Auto)]
        public static extern bool ReInitialize();

        [DllImport("rada.dll", CharSet = CharSet.Auto)]
        public static extern bool ScanRunning(byte addr);

        [DllImport("rada.dll", CharSet = CharSet.Auto)]
        public static extern bool ScanSpeed(ushort speed, byte addr);

        public static bool ScanSpeed(ushort speed)
        {
            return ScanSpeed(speed, 0);
        }

        /// <summary>
        /// Unlike the other functions, this one returns a short status code. It takes a handle to
        /// the write end of a pipe, and both overloads below always pass restart as true.
        /// </summary>
        [DllImport("rada.dll", CharSet = CharSet.Auto)]
        public static extern short StartGetScansPipe(IntPtr hWritePipe, byte addr,
                                                     [MarshalAs(UnmanagedType.Bool)] bool restart);

        public static short StartGetScansPipe(IntPtr hWritePipe)
        {
            return StartGetScansPipe(hWritePipe, 0, true);
        }

        public static short StartGetScansPipe(IntPtr hWritePipe, byte addr)
        {
            return StartGetScansPipe(hWritePipe, addr, true);
        }

        /// <summary>
        /// There is no overload without an address, so callers must pass the address, 0 for the
        /// default.
        /// </summary>
        [DllImport("rada.dll", CharSet = CharSet.Auto)]
        public static extern bool StopGetScansPipe(byte addr);
    }
}
