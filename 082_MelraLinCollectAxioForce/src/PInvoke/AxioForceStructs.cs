/*
 * Describes the native data shapes that cross the P/Invoke boundary: device descriptions, error
 * events, force and torque samples, and counters, plus the enums passed as plain integers. Layouts
 * are sequential with Pack = 8 so field offsets match the native structs' alignment.
 */
using System.Runtime.InteropServices;

namespace MelraLin.Collect.AxioForce.PInvoke;

public enum DeviceStateC
{
    Connected = 0,
    Running = 1,
    Paused = 2,
    Stopped = 3,
    Error = 4,
}

/// <summary>
/// Each ByValTStr field is an inline fixed buffer of SizeConst bytes under the default Ansi
/// charset. One byte goes to the terminator, so Port keeps at most 255 characters and longer text
/// is cut.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)] // PACK: native C struct alignment
public struct DeviceInfoC
{
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string Port;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string Id;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string Type;
    /// <summary>
    /// Marshaled as a four-byte int so the enum matches a C enum field.
    /// </summary>
    [MarshalAs(UnmanagedType.I4)]
    public DeviceStateC State;
    public int SensorCount;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)] // PACK: native C struct alignment
public struct ErrorEventC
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

[StructLayout(LayoutKind.Sequential, Pack = 8)] // PACK: native C struct alignment
public struct WrappedSample
{
    public ulong SdkTimestampUs;
    public long ArrivalTicks;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public string DeviceName;
    public float Fx; public float Fy; public float Fz;
    public float Mx; public float My; public float Mz;
    public int SensorCount;
}

public enum ProcessPriorityC
{
    Normal = 0,
    AboveNormal = 1,
    High = 2,
    Realtime = 3,
}

public enum WrapperClockSource
{
    QPC = 0,
    MultiMedia = 1,
}

public struct WrapperStats
{
    public nuint TotalReceived;
    public nuint TotalDropped;
    public nuint CurrentBuffered;
    public nuint TotalCallbacks;
    public nuint MaxBatchSize;
}
