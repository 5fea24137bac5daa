/*
 * Declares P/Invoke bindings to kernel32 pipe, read and communication-timeout functions and to the
 * rada.dll scanner library, plus small managed helpers around them. Win32 creates anonymous pipes
 * whose handles come back as ints, while the Rada pipe functions take a write handle as IntPtr.
 * The Rada overloads without an addr argument forward to the native calls with address 0.
 * ArrayToString turns the byte buffers filled by the Get* string calls into text.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

// Rada API Interfacing Class
namespace RadaNet {
    /// <summary>
    /// ReadFile and the four-argument CreatePipe are private, so code outside this class can create
    /// pipes only through the two-argument overload.
    /// </summary>
    public class Win32 {

        // Win32 API dll entry points
        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern int CreatePipe(ref int phReadPipe, ref int phWritePipe, ref SECURITY_ATTRIBUTES lpPipeAttributes, int nSize);

        /// <summary>
        /// The pointer parameters require the assembly to be compiled with unsafe code enabled.
        /// Overlapped is declared as an int rather than a pointer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError=true)]
        private unsafe static extern bool ReadFile(IntPtr hFile, void* pBuffer, int NumberOfBytesToRead, int* pNumberOfBytesRead, int Overlapped);

        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError=true, ExactSpelling=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int CloseHandle(IntPtr hObject);

        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError=true, ExactSpelling=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool SetCommTimeouts(IntPtr hFile, ref COMMTIMEOUTS lpCommTimeouts);

        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError=true, ExactSpelling=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool GetCommTimeouts(IntPtr hFile, ref COMMTIMEOUTS lpCommTimeouts);

        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError=true, ExactSpelling=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool CancelIo(IntPtr hFile);

        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError=true, ExactSpelling=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool CancelSynchronousIo(IntPtr hFile);

        // Create a pipe without using a security descriptor (for overloading)
        public static int CreatePipe(ref int phReadPipe, ref int phWritePipe) {
            // C# requires every field of this local struct to be assigned before it can be passed
            // by ref, so all three fields are set below.
            SECURITY_ATTRIBUTES SecurityAttributes;

            // A zero bInheritHandle makes the pipe handles non-inheritable. A zero descriptor
            // pointer gives the pipe the default security descriptor.
            SecurityAttributes.bInheritHandle = 0;
            SecurityAttributes.lpSecurityDescriptor = 0;
            SecurityAttributes.nLength = 0;

            // An nSize of 0 asks Windows for its default pipe buffer size. A nonzero result means
            // success, and the two handles are returned through the ref parameters.
            return CreatePipe(ref phReadPipe, ref phWritePipe, ref SecurityAttributes, 0);
        }

        /* Structure for setting timout controls */
        public struct COMMTIMEOUTS  {

            /// <summary>
            /// C# structs use sequential layout by default, so these fields must stay in the order
            /// of the native COMMTIMEOUTS. All values are in milliseconds.
            /// </summary>
            public uint ReadIntervalTimeout;
	        public uint ReadTotalTimeoutMultiplier;
	        public uint ReadTotalTimeoutConstant;
            public uint WriteTotalTimeoutMultiplier;
    	    public uint WriteTotalTimeoutConstant;

	    } // COMMTIMEOUTS
        
    };

    /// <summary>
    /// Binds rada.dll exports directly by name, where each addr byte selects a scanner, and adds
    /// overloads that fill in default arguments.
    /// </summary>
    public class Rada {

        // import from rada.dll (Non LabVIEW/VB way)
        [DllImport("rada.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool GetInitStatus(byte addr);

        [DllImport("rada.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool GetModelString(byte[] model, byte addr);

        [DllImport("rada.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool GetScan(IntPtr scan, byte addr, bool restart);

        [DllImport("rada.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool GetScannerFW(byte[] fw, byte addr);

        [DllImport("rada.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool GetScannerHW(byte[] hw, byte addr);

        [DllImport("rada.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool GetScannerSN(byte[] sn, byte addr);
    
        [DllImport("rada.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool GetScanSize(short[] scansize, byte addr);

        [DllImport("rada.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool ReInitialize();

        [DllImport("rada.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool ScanRunning(byte addr);

        [DllImport("rada.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool ScanSpeed(ushort speed, byte addr);

        [DllImport("rada.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern short StartGetScansPipe(IntPtr hWritePipe, byte addr, bool restart);

        [DllImport("rada.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool StopGetScansPipe(byte addr);

        // Additional overloaded functions
        public static string ArrayToString(byte[] array) {

	        StringBuilder sb = new StringBuilder();

            // Each byte becomes the char with the same code, and reading stops at the first zero.
            // For example, {0x41, 0x42, 0, 0x43} yields "AB". An empty array or a leading zero
            // yields "", and a null array throws.
            foreach (byte b in array) {
                if ( b == 0 ) break;
                sb.Append((char)b);
            }

	        return sb.ToString();
        }

        /// <summary>
        /// This overload and the ones after it query the scanner at address 0. The caller supplies
        /// and owns the buffer the native call fills.
        /// </summary>
        public static bool GetModelString(byte[] model) {
	        return Rada.GetModelString(model, 0);
        }

        public static bool GetScannerFW(byte[] fw) {
	        return Rada.GetScannerFW(fw, 0);
        }

        public static bool GetScannerHW(byte[] hw) {
	        return Rada.GetScannerHW(hw, 0);
        }
        
        public static bool GetScannerSN(byte[] sn) {
	        return Rada.GetScannerSN(sn, 0);
        }

        public static bool GetScanSize(short[] scansize) {
	        return Rada.GetScanSize(scansize, 0);
        }

        public static bool ScanSpeed(ushort speed) {
	        return Rada.ScanSpeed(speed,0);
        }

        /// <summary>
        /// Both StartGetScansPipe overloads pass restart as true. The native short result is
        /// returned unchanged.
        /// </summary>
        public static short StartGetScansPipe(IntPtr hWritePipe) {
	        return Rada.StartGetScansPipe(hWritePipe,0,true);
        }

        public static short StartGetScansPipe(IntPtr hWritePipe, byte addr) {
	        return Rada.StartGetScansPipe(hWritePipe,addr,true);
        }

    };

}
