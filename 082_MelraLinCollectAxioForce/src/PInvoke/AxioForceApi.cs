using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MelraLin.Collect.AxioForce.PInvoke;

/// <summary>
/// Native interop with the AxioForce SDK C API (axioforce_c_api.dll). The library is resolved
/// through <see cref="AxioForceDllLoader"/>; without it every call throws DllNotFoundException.
/// </summary>
public static class AxioForceApi
{
    /// <summary>
    /// Matched by the loader's DllImport resolver, which loads the SDK from its install path.
    /// </summary>
    private const string DllName = "axioforce_c_api";

    /// <summary>
    /// devices points at deviceCount consecutive DeviceInfoC structs, valid only during the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DeviceDiscoveryCallbackC(nint devices, nuint deviceCount, nint userData);

    /// <summary>
    /// error points at an ErrorEventC, valid only during the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ErrorCallbackC(nint error, nint userData);

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_initialize([MarshalAs(UnmanagedType.LPUTF8Str)] string apiKey,
                                                 [MarshalAs(UnmanagedType.LPUTF8Str)] string storagePath,
                                                 [MarshalAs(UnmanagedType.LPUTF8Str)] string logLevel,
                                                 [MarshalAs(UnmanagedType.LPUTF8Str)] string configPath);

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void axf_api_shutdown();

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void axf_api_cleanup();

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void axf_api_register_device_callback(DeviceDiscoveryCallbackC callback, nint userData);

    /// <summary>
    /// Returns a handle for <see cref="axf_api_unregister_error_listener"/>; zero on failure.
    /// </summary>
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern nuint axf_api_register_error_listener(ErrorCallbackC callback, nint userData);

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void axf_api_unregister_error_listener(nuint handle);

    /// <summary>
    /// callback is an unmanaged cdecl function pointer (events, eventCount, userData) taking an
    /// array of DeviceEventNative. Returns a handle for <see cref="axf_api_unregister_data_listener"/>.
    /// </summary>
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern nuint axf_api_register_data_listener_fast(nint callback, nint userData);

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void axf_api_unregister_data_listener(nuint handle);

    /// <summary>
    /// bufferSize must not be more than the StringBuilder's capacity.
    /// </summary>
    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_get_version_info([MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer,
                                                       nuint bufferSize);

    /// <summary>
    /// A null path makes the SDK use its default fixture.
    /// </summary>
    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_connect_simulator_device([MarshalAs(UnmanagedType.LPStr)] string? csvFilePath);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_start_device([MarshalAs(UnmanagedType.LPStr)] string deviceName);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_stop_device([MarshalAs(UnmanagedType.LPStr)] string deviceName);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_pause_device([MarshalAs(UnmanagedType.LPStr)] string deviceName);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_resume_device([MarshalAs(UnmanagedType.LPStr)] string deviceName);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_is_device_paused([MarshalAs(UnmanagedType.LPStr)] string deviceName);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_recover_device([MarshalAs(UnmanagedType.LPStr)] string deviceName);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_set_device_filter_type([MarshalAs(UnmanagedType.LPStr)] string deviceName,
                                                             [MarshalAs(UnmanagedType.LPStr)] string filterType);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_set_device_filter_window([MarshalAs(UnmanagedType.LPStr)] string deviceName,
                                                               nuint window);

    /// <summary>
    /// deviceCount must equal deviceIds.Length; a null array with count 0 means all devices.
    /// </summary>
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_tare_devices(
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[]? deviceIds,
        nuint deviceCount);

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_wait_for_taring_completion(
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[]? deviceIds,
        nuint deviceCount,
        int timeoutSeconds);

    /// <summary>
    /// Current SDK device time in microseconds.
    /// </summary>
    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    public static extern ulong axf_api_get_device_time();

    [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_set_reference_time(ulong refTime);

    /// <summary>
    /// NTP-style exchange in microseconds: t1/t4 host send and receive, t2/t3 device receive and
    /// send, with the offset and round trip the SDK derived from them.
    /// </summary>
    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_request_clock_sync([MarshalAs(UnmanagedType.LPStr)] string deviceName,
                                                         out long t1Us,
                                                         out long t2Us,
                                                         out long t3Us,
                                                         out long t4Us,
                                                         out long offsetUs,
                                                         out long rttUs);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_get_device_fz_calibration([MarshalAs(UnmanagedType.LPStr)] string deviceName,
                                                                out double factor);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_get_device_firmware_version([MarshalAs(UnmanagedType.LPStr)] string deviceName,
                                                                  out int major,
                                                                  out int minor,
                                                                  out int revision);

    /// <summary>
    /// bufferSize must not be more than the StringBuilder's capacity.
    /// </summary>
    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool axf_api_get_license_status(out AxioForceLicenseTier tier,
                                                         [MarshalAs(UnmanagedType.LPStr)] StringBuilder messageBuffer,
                                                         nuint bufferSize);

    /// <summary>
    /// Touching the loader first registers the resolver before the first P/Invoke in this class.
    /// </summary>
    static AxioForceApi()
    {
        _ = AxioForceDllLoader.Instance;
    }
}
