/*
 * Declares the native fsa.dll entry points used to find BodiTrak T7 pressure pads, open them, read
 * their serial number and geometry, and scan sensor values. The static constructor loads the
 * library before any call into it can run. FSAT7List turns the native device list into an array of
 * FSAT7ID pointers. Connection owns one open device handle that the other imports take as their
 * first argument. The list's pointers are used to open Connections, so callers use them only while
 * the list is still undisposed, as EnumerateSDKDevices does.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using MelraLin.Win32;
using Microsoft.Win32.SafeHandles;

namespace MelraLin.Collect.T7;

/// <summary>
/// Wrapper class for the native fsa.dll file
/// </summary>
[SuppressMessage("Reliability", "CA2101:Specify marshaling for P/Invoke string arguments", Justification = "This is not a string argument, it is a custom struct marshalled as a pointer")]
public static class FSA
{
    /// <summary>
    /// Each flag is a single bit (1, 2, 4, 8, 16), so several can be combined in one int and each
    /// tested with a bitwise AND. Being const, they are inlined at compile time, and reading them
    /// does not run the static constructor or load the dll.
    /// </summary>
    public const int FILTER_ADC_MAXED_OUT = (1 << 0);   /* the corrosponding adc was maxed out when measured */
    public const int FILTER_CLIPPED_TOP = (1 << 1);     /* the value was clipped at the top (largest, no smaller) */
    public const int FILTER_CLIPPED_BOTTOM = (1 << 2);  /* the cal-modified value was clipped at 0 */
    public const int FILTER_CORRECTED_OUTLIER = (1 << 3);   /* the value was replaced by the average of its neighbors */
    public const int FILTER_SENSOR_DISABLED = (1 << 4);     /* the sensor is marked as disabled in calibration */

    public const string FSA_DLL_NAME = "fsa.dll";

    /// <summary>
    /// Runs once, before the first call or access to a non-const member. A failure is wrapped in
    /// NativeLibLoaderException, which the runtime then surfaces as a TypeInitializationException.
    /// After that, FSA stays unusable for the rest of the process, and every later use throws
    /// again.
    /// </summary>
    static FSA()
    {
        try
        {
            NativeLibLoader.LoadFromStandardPath("T7\\fsa.dll", "dependencies");
        }
        catch (Exception e)
        {
            throw new NativeLibLoaderException("Failed to load dll. ", e);
        }
    }

    /// <summary>
    /// The SDK's boolean results: functions report success as FSATRUE.
    /// </summary>
    public static class Ansi
    {
        public const int FSATRUE = 1;
        public const int FSAFALSE = 0;
    }

    #region STRUCT

    /// <summary>
    /// The struct has only one pointer field, so it is pointer-sized. Passing or returning it by
    /// value therefore hands the native side just that pointer.
    /// </summary>
    public struct FSAT7ID
    {
        public unsafe char* ID;

        /// <summary>
        /// Builds a managed string by reading UTF-16 chars from ID up to the first null char.
        /// </summary>
        public unsafe string IdString => new(ID);
    }

    #endregion

    #region RAII

    /// <summary>
    /// Owns the native list returned by fsat7CreateList and frees it through fsat7DestroyList when
    /// the handle is released.
    /// </summary>
    internal sealed class FSAT7List : SafeHandleZeroOrMinusOneIsInvalid
    {
        public unsafe FSAT7List() : base(true)
        {
            // If the call returns null, the handle stays zero, which this base class treats as
            // invalid. ReleaseHandle is then skipped, and Devices ends up empty.
            nint* ptr = fsat7CreateList();
            SetHandle((nint)ptr);
            var tmp = new List<nint>();
            // Walks the pointer array until it hits a null entry. For example, a native array [a,
            // b, 0] yields Devices of length 2.
            for (var p = ptr; p != null && *p != nint.Zero; p++)
            {
                var t = *p;
                if (t != nint.Zero)
                {
                    tmp.Add(t);
                }
            }

            Devices = new FSAT7ID*[tmp.Count];
            for (var i = 0; i < tmp.Count; i++)
            {
                Devices[i] = (FSAT7ID*)tmp[i];
            }
        }

        public unsafe FSAT7ID*[] Devices { get; }

        protected override bool ReleaseHandle()
        {
            fsat7DestroyList(handle);
            return true;
        }
    }

    /// <summary>
    /// Wraps one open device. Passing it to the imports below lets the marshaller keep the handle
    /// alive for the length of each call, so a concurrent Dispose cannot free it mid-call.
    /// </summary>
    public sealed class Connection : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// This instance does not own a handle, so ReleaseHandle never runs for it.
        /// </summary>
        public Connection() : base(false) { }

        public Connection(string usbVid, bool loadCalibration) : base(true)
        {
            // When fsat7Create returns zero, the handle is left invalid. Callers must check
            // IsInvalid before using the connection, as ToIdentifier does.
            var ptr = fsat7Create(usbVid, loadCalibration ? 1 : 0);
            SetHandle(ptr);
        }

        public unsafe Connection(FSAT7ID* id, bool loadCalibration) : base(true)
        {
            var ptr = fsat7Create(id, loadCalibration ? 1 : 0);
            SetHandle(ptr);
        }

        /// <summary>
        /// Called at most once, on Dispose or finalization, and only for a valid, owned handle.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            fsat7Destroy(handle);
            return true;
        }
    }

    #endregion

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsat7Initialize();

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern void fsat7Uninitialize();

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe nint* fsat7CreateList();

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern void fsat7DestroyList(nint list);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern nint fsat7Create([MarshalAs(UnmanagedType.LPStr)] string t7id, int loadCal);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe nint fsat7Create(FSAT7ID* t7id, int loadCal);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern void fsat7Destroy(nint t7);

    // Hardware ID functions
    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), SuppressUnmanagedCodeSecurity]
    public static extern int fsat7GetSerialNumber(Connection t7, StringBuilder serialNumber);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsat7GetColumnCount(Connection t7);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsat7GetRowCount(Connection t7);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern float fsat7GetMinimum(Connection t7);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern float fsat7GetMaximum(Connection t7);

    /// <summary>
    /// The native side receives no buffer length. The caller must give the StringBuilder enough
    /// capacity beforehand, as ToIdentifier does with 1024 for the serial number.
    /// </summary>
    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi), SuppressUnmanagedCodeSecurity]
    public static extern int fsat7GetUnits(Connection t7, StringBuilder units);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern float fsat7GetConductance(FSAT7ID t7);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsat7GetWidth(Connection t7);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsat7GetHeight(Connection t7);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsat7GetCalibrationDate(FSAT7ID t7);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsat7GetCalibrationTime(FSAT7ID t7);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsat7SetConductance(FSAT7ID t7, float conductance);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsat7Reconnect(FSAT7ID t7);

    /// <summary>
    /// Both buffers are raw pointers whose size is not checked here. The caller must keep them
    /// fixed for the call and large enough for everything the native side writes.
    /// </summary>
    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fsat7Scan(Connection t7, float* values, int* flags);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsat7LoadCalibration(Connection t7);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsat7UnloadCalibration(Connection t7);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern FSAT7ID fsaacCreate(int uncalibrated);

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern void fsaacDestroy(FSAT7ID ac);  //note: uses same FSA_T7 ID as normal T7 functions

    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsaacGetPressure(FSAT7ID ac);

    // Will return 1 on success and 0 on failure, so no need to validate the id before use.
    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsaacInflate(FSAT7ID ac);

    // Will return 1 on success and 0 on failure, so no need to validate the id before use.
    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsaacDeflate(FSAT7ID ac);

    // Will return 1 on success and 0 on failure, so no need to validate the id before use.
    [DllImport(FSA_DLL_NAME, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public static extern int fsaacHold(FSAT7ID ac);
}
