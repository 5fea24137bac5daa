/*
 * Declares the C entry points of axioforce_wrapper.dll along with the delegate and struct shapes
 * they exchange. A caller initializes the library with wrapper_init and registers discovery and
 * error callbacks. It drives devices by name through start, pause, resume and stop, and pulls
 * buffered force samples into a caller-owned array through wrapper_get_samples. Clock-sync calls
 * hand back their timestamp sets through out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace MelraLin.Collect.AxioForce.PInvoke;

/// <summary>
/// Native interop with axioforce_wrapper.dll.
/// </summary>
public static class AxioForceWrapperApi
{
    /// <summary>
    /// Every DllImport below resolves against this name, so renaming the native binary means
    /// changing only this constant.
    /// </summary>
    private const string DllName = "axioforce_wrapper.dll";

    /// <summary>
    /// The four strings go out as null-terminated UTF-8, unlike the device-name calls, which use
    /// the ANSI code page. The I1 return reads a one-byte C bool; the default four-byte BOOL
    /// marshaling would also read unrelated upper bytes. bufferCapacity is nuint so it has the
    /// width of a pointer-sized count.
    /// </summary>
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_init([MarshalAs(UnmanagedType.LPUTF8Str)] string storagePath,
                                           [MarshalAs(UnmanagedType.LPUTF8Str)] string logLevel,
                                           WrapperClockSource clockSource,
                                           nuint bufferCapacity,
                                           [MarshalAs(UnmanagedType.LPUTF8Str)] string configJson,
                                           [MarshalAs(UnmanagedType.LPUTF8Str)] string apiKey);

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_is_initialized();

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void wrapper_shutdown();

    /// <summary>
    /// The native side keeps the function pointer made from this delegate, so the caller must hold
    /// a reference to the delegate for as long as it stays registered. Once the garbage collector
    /// reclaims it, a later native call lands on freed code.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DeviceDiscoveryCallback(IntPtr devices, nuint count, IntPtr userData);

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void wrapper_register_device_callback(DeviceDiscoveryCallback callback, IntPtr userData);

    /// <summary>
    /// Same lifetime rule as the discovery callback. error is a raw pointer that the handler must
    /// marshal itself, for example with Marshal.PtrToStructure.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ErrorCallback(IntPtr error, IntPtr userData);

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void wrapper_register_error_callback(ErrorCallback callback, IntPtr userData);

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void wrapper_refresh_devices();

    /// <summary>
    /// Device names go out as ANSI strings, so characters outside the system code page can be
    /// replaced before the native side sees them.
    /// </summary>
    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_start_device([MarshalAs(UnmanagedType.LPStr)] string deviceName);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_stop_device([MarshalAs(UnmanagedType.LPStr)] string deviceName);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_pause_device([MarshalAs(UnmanagedType.LPStr)] string deviceName);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_resume_device([MarshalAs(UnmanagedType.LPStr)] string deviceName);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_is_device_paused([MarshalAs(UnmanagedType.LPStr)] string deviceName);

    /// <summary>
    /// [Out] copies only from native to managed, so the array's existing contents are not sent in.
    /// maxSamples must not exceed buffer.Length, since the native side receives just the array and
    /// this count.
    /// </summary>
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern nuint wrapper_get_samples([Out] WrappedSample[] buffer, nuint maxSamples);

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern ulong wrapper_get_device_time();

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void wrapper_get_stats(out WrapperStats stats);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_connect_simulator([MarshalAs(UnmanagedType.LPStr)] string csvFilePath);

    /// <summary>
    /// Each id becomes a separate ANSI char* in a pointer array that lives only for the call.
    /// deviceCount travels separately because a C array pointer carries no length, so it should
    /// equal deviceIds.Length.
    /// </summary>
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_tare_devices(
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] deviceIds,
        nuint deviceCount);

    /// <summary>
    /// PreserveSig = true returns the bool as is, with no HRESULT translation. SetLastError = false
    /// means no last-error value is captured after this call.
    /// </summary>
    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl,
               PreserveSig = true, SetLastError = false)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_request_clock_sync([MarshalAs(UnmanagedType.LPStr)] string deviceName,
                                                          out long t1Us,
                                                          out long t2Us,
                                                          out long t3Us,
                                                          out long t4Us,
                                                          out long offsetUs,
                                                          out long rttUs);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl,
               PreserveSig = true, SetLastError = false)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_get_clock_sync_info([MarshalAs(UnmanagedType.LPStr)] string deviceName,
                                                           out long t1Us,
                                                           out long t2Us,
                                                           out long t3Us,
                                                           out long t4Us,
                                                           out long offsetUs,
                                                           out long rttUs);

    /// <summary>
    /// t1Qpc and t4Qpc pair with qpcFrequency, which is counts per second. A count converts to
    /// microseconds as count * 1,000,000 / qpcFrequency: 30,000,000 counts at 10,000,000 per second
    /// gives 3,000,000 us. Multiplying first keeps precision but can overflow long for very large
    /// counts.
    /// </summary>
    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl,
               PreserveSig = true, SetLastError = false)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_request_clock_sync_qpc([MarshalAs(UnmanagedType.LPStr)] string deviceName,
                                                              out long t1Qpc,
                                                              out long t2Us,
                                                              out long t3Us,
                                                              out long t4Qpc,
                                                              out long offsetUs,
                                                              out long rttUs,
                                                              out long qpcFrequency);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl,
               PreserveSig = true, SetLastError = false)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_get_clock_sync_info_qpc([MarshalAs(UnmanagedType.LPStr)] string deviceName,
                                                               out long t1Qpc,
                                                               out long t2Us,
                                                               out long t3Us,
                                                               out long t4Qpc,
                                                               out long offsetUs,
                                                               out long rttUs,
                                                               out long qpcFrequency);

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void wrapper_clear_cache();

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_set_reference_time(ulong refTime);

    /// <summary>
    /// The StringBuilder's capacity sets the native buffer, and its text is copied back after the
    /// call. bufferSize should equal that capacity, for example new StringBuilder(64) with
    /// bufferSize 64, so the native side cannot write past it.
    /// </summary>
    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool wrapper_get_version(
        [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder buffer,
        nuint bufferSize);

    /// <summary>
    /// A layout separate from DeviceInfoC: Id holds 64 single-byte characters including the
    /// terminator, and there are no Port or Type fields, so the two cannot stand in for each other.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct WrapperDeviceInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Id;
        public DeviceStateC State;
        public int SensorCount;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct WrapperErrorInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string DeviceName;
        public int ErrorCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string ErrorMessage;
        public ulong Timestamp;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Severity;
    }

    /// <summary>
    /// Reading AxioForceDllLoader.Instance and discarding it runs that loader's setup as a side
    /// effect of this class's type initialization. An explicit static constructor also keeps the
    /// type from being marked beforefieldinit.
    /// </summary>
    static AxioForceWrapperApi()
    {
        _ = AxioForceDllLoader.Instance;
    }
}
