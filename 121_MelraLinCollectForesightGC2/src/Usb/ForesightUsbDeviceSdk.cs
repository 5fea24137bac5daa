/*
 * Wraps the native ForesightAccessDLL library for managed callers. It holds the SDK return codes,
 * event ids and struct layouts that must match native memory byte for byte, the P/Invoke
 * declarations, and public wrapper methods. Some wrappers turn failure codes into
 * ForeSightException, through ThrowIfError or their own checks. Others return the raw code so the
 * caller can branch on it, as ConnectivityService.Update does with FS_NO_LAUNCH_MON. Event
 * payloads reach the registered callback as a pointer, and the caller copies them into a struct by
 * choosing the Parse method that matches the event id.
 */
using MelraLin.Utils;
using System;
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Text;

namespace MelraLin.Collect.ForesightGC2.Usb;

public static class ForesightUsbDeviceSdk
{
    #region Constants

    /// <summary>
    /// Zero means success and every failure is negative; ThrowIfError maps most of these to
    /// exception messages.
    /// </summary>
    public const int FS_SUCCESS = 0;
    public const int FS_ERROR = -1;
    public const int FS_NOT_INITIALIZED = -2;
    public const int FS_INITIALIZE_FAILED = -3;
    public const int FS_NOT_IMPLEMENTED = -4;
    public const int FS_NO_LAUNCH_MON = -5;
    public const int FS_INVALID_ARGUMENTS = -6;
    public const int FS_TIMED_OUT = -7;
    public const int FS_CALL_BUSY = -8;
    public const int FS_INSTANCE_RUNNING = -9;

    /// <summary>
    /// Update compares StatusFlags with LM_STATUS_CONNECTED by exact equality, so a value with any
    /// other bits set counts as not connected.
    /// </summary>
    public const uint LM_STATUS_CONNECTED = 1u;
    public const uint LM_STATUS_DISCONNECTED = 2u;

    #endregion

    #region Enums and Structs
    /// <summary>
    /// Values run in order from Unknown = 0: ShotReceived 1, ScreenImpact 2, SpinReceived 3,
    /// LaunchMonitorStatusChanged 4, HmtDataReceived 5. Reordering or inserting members changes the
    /// integers compared with the id read from native memory.
    /// </summary>
    public enum SimulatorEventId
    {
        Unknown = 0,

        ShotReceived,
        ScreenImpact,

        SpinReceived,

        LaunchMonitorStatusChanged,

        HmtDataReceived
    }

    /// <summary>
    /// All three payload fields sit at offset 4 and share the same bytes; only the one that matches
    /// EventID holds meaningful data.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct SimulatorEventInfo
    {
        [FieldOffset(0)] public SimulatorEventId EventID;

        [FieldOffset(4)] public ShotData Shot;

        [FieldOffset(4)] public SpinData ShotSpin;

        [FieldOffset(4)] public ScreenImpactData ScreenImpact;
    }

    /// <summary>
    /// Pack = 1 removes padding, so the layout is 4 bytes of id, 10 doubles (80 bytes) and 2 ints
    /// (8 bytes), 92 bytes in total, read directly by ParseShotReceived.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ShotData
    {
        public SimulatorEventId EventID;
        public double XstartMeters;
        public double YstartMeters;
        public double ZstartMeters;
        public double AzimuthDegrees;
        public double ElevationDegrees;
        public double SpeedMetersPerSecond;
        public double BackSpinRpm;
        public double SideSpinRpm;
        public double TotalSpinRpm;
        public double SecondsSinceContact;
        public int ShotID;
        public int LMIndex;
    };

    /// <summary>
    /// Packed as 4 + 3 × 8 + 2 × 4 = 36 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SpinData
    {
        public SimulatorEventId EventID;
        public double BackSpinRpm;
        public double SideSpinRpm;
        public double TotalSpinRpm;
        public int ShotID;
        public int LMIndex;
    }

    /// <summary>
    /// Packed as 4 bytes of id, 20 doubles (160 bytes) and 2 ints (8 bytes), 172 bytes, decoded
    /// from HmtDataReceived events by ParseHmtReceived.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FS_HMT_DATA
    {
        public SimulatorEventId EventID;
        public double ClubSpeedMph;
        public double VerticalPathDegrees;
        public double HorizontalPathDegrees;
        public double FaceAngleDegrees;
        public double LieDegrees;
        public double LoftDegrees;
        public double HorizontalImpactMm;
        public double VerticalImpactMm;
        public double FAxisDegrees;
        public double EffectiveLoftDegrees;

        public double StableTopXMm;
        public double StableTopYMm;

        public double StableMidXMm;
        public double StableMidYMm;

        public double StableBotXMm;
        public double StableBotYMm;

        public double StableHeelXMm;
        public double StableHeelYMm;

        public double ClosingRateDegSec;
        public double ClubSpeedAtImpactMPH;
        public int ShotID;
        public int LMIndex;
    };

    /// <summary>
    /// The bool field marshals as a 4-byte Win32 BOOL by default, so the packed size is 4 + 4 + 10
    /// × 8 + 2 × 4 + 8 = 104 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ScreenImpactData
    {
        public SimulatorEventId EventID;
        public bool ImpactScreen;
        public double XPosOnScreen;
        public double YPosOnScreen;
        public double ZPosOnScreen;
        public double TimeToImpactMs;
        public double AzimuthDegreesAtScreen;
        public double ElevationDegreesAtScreen;
        public double SpeedMetersPerSecondAtScreen;
        public double BackSpinRpm;
        public double SideSpinRpm;
        public double TotalSpinRpm;
        public int ShotID;
        public int LMIndex;
        public double TimeFromContactToScreenMs;
    };

    /// <summary>
    /// Eight packed doubles; passed by value to FS_GetBallFlight and through a pointer to
    /// FS_StartBallFlight.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BallFlightStart
    {
        public double XstartPosMeters;
        public double YstartPosMeters;
        public double ZstartPosMeters;
        public double BallSpeedMeterPerSec;
        public double ElevationDeg;
        public double AzimuthDeg;
        public double BackSpinRpm;
        public double SideSpinRpm;

        public override string ToString()
        {
            return
                $"({XstartPosMeters},{YstartPosMeters},{ZstartPosMeters}): speed={BallSpeedMeterPerSec}, el={ElevationDeg}, az={AzimuthDeg}, bs={BackSpinRpm}, ss={SideSpinRpm}";
        }
    }

    /// <summary>
    /// The trailing bool is marshalled as a 4-byte BOOL, like ImpactScreen above.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReplayPacket
    {
        public double XstartPosMeters;
        public double YstartPosMeters;
        public double ZstartPosMeters;
        public double BallSpeedMeterPerSec;
        public double ElevationDeg;
        public double AzimuthDeg;
        public double BackSpinAtLaunchRpm;
        public double SideSpinAtLaunchRpm;
        public double BackSpinInFlightRpm;
        public double SideSpinInFlightRpm;
        public double TimeSpinReceivedSec;
        public bool IsFlightSpinAvailable;

        public override string ToString()
        {
            return
                $"({XstartPosMeters},{YstartPosMeters},{ZstartPosMeters}): " +
                $"speed={BallSpeedMeterPerSec}, el={ElevationDeg}, " +
                $"az={AzimuthDeg}, bs1={BackSpinAtLaunchRpm}, ss1={SideSpinAtLaunchRpm}, bs2={BackSpinInFlightRpm}, ss2={SideSpinInFlightRpm}, " +
                $"spinTime={TimeSpinReceivedSec} - {(IsFlightSpinAvailable ? "fligh spin valid" : "flight spin not present")}";
        }
    }

    /// <summary>
    /// One sample of a flight path: a double time, seven floats and two ushorts, 40 bytes packed;
    /// arrays of these are filled by the flight and replay segment calls.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BallPosition
    {
        public double Time;
        public float X;
        public float Y;
        public float Z;
        public float Vx;
        public float Vy;
        public float Vz;
        public float S;
        public ushort Spin;
        public ushort InUse;
    }

    /// <summary>
    /// ByValTStr embeds a fixed 40-character buffer inline; with the struct's default ANSI
    /// character set that is 40 bytes before the doubles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SimulatorDynamicAdjustment
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string LmSerialNum;

        public double NewAzimuthAdjust;
        public double NewElevationAdjust;
        public double NewRotateAdjust;
    }

    /// <summary>
    /// The three strings are fixed inline buffers of 20, 30 and 10 ANSI characters, so StatusFlags
    /// starts at byte 60; the native side fills the struct through the ref parameter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LaunchMonitorStatus
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string FirmwareVers;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
        public string SerialNum;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
        public string HardwareVers;

        public uint StatusFlags;
        public int LMIndex;
    }

    #endregion

    #region Delegates

    /// <summary>
    /// The native library stores a function pointer for this delegate, so the managed delegate must
    /// stay referenced for as long as it is registered.
    /// </summary>
    public delegate int FsEventCallback(IntPtr pEventInfo, IntPtr pContext);

    #endregion

    #region Functions

    /// <summary>
    /// Unicode declarations pass the StringBuilder contents as UTF-16; the other imports use the
    /// default marshalling.
    /// </summary>
    [DllImport("ForesightAccessDLL.dll", CharSet = CharSet.Unicode)]
    private static extern int FS_GetForesightVersion(StringBuilder version, int maxLength);

    [DllImport("ForesightAccessDLL.dll")]
    private static extern int FS_SetEventCallback(FsEventCallback eventCallback, IntPtr pContext);

    [DllImport("ForesightAccessDLL.dll", CharSet = CharSet.Unicode)]
    private static extern int FS_InitConfiguration(StringBuilder configDirPath);

    [DllImport("ForesightAccessDLL.dll")]
    private static extern int FS_GetLaunchMonitorStatus(int launchMonitorIndex,
        ref LaunchMonitorStatus launchMonitorStatus);

    [DllImport("ForesightAccessDLL.dll")]
    private static extern int FS_Shutdown(uint reserved);

    /// <summary>
    /// [In][Out] makes the native writes to flightDataBuffer visible in the managed array;
    /// bufferCapacity bounds how many positions may be written.
    /// </summary>
    [DllImport("ForesightAccessDLL.dll")]
    private static extern int FS_GetBallFlight(
        BallFlightStart launchConditions,
        double startingTimeSeconds,
        double timeIntervalSeconds,
        [In] [Out] BallPosition[] flightDataBuffer,
        int bufferCapacity, ref int numberOfBallPositionsGenerated);

    [DllImport("ForesightAccessDLL.dll")]
    private static extern int FS_SetBallFlightEnvironment(
        float windSpeedInMetersPerSec,
        float windDirDeg,
        float airPressure);

    [DllImport("ForesightAccessDLL.dll")]
    private static extern int FS_GetBallFlightSegment(
        double requestedStartTimeInSec,
        double timeIncrementInSec,
        [In] [Out] BallPosition[] outputArray,
        int nBallsRequested,
        ref int pNumberBallPositionsReturned);

    /// <summary>
    /// Takes a raw pointer so the native side can write into the caller's struct, which
    /// StartBallFlight then copies back.
    /// </summary>
    [DllImport("ForesightAccessDLL.dll")]
    private static extern int FS_StartBallFlight(
        IntPtr ballFlightStart);

    [DllImport("ForesightAccessDLL.dll", CharSet = CharSet.Unicode)]
    private static extern int FS_Initialize(
        System.Text.StringBuilder configDirPath,
        uint flags);

    [DllImport("ForesightAccessDLL.dll")]
    private static extern int FS_GetReplayPacket(
        ref ReplayPacket replayPacket);

    [DllImport("ForesightAccessDLL.dll")]
    private static extern int FS_StartReplay(
        ref ReplayPacket replayPacket);

    [DllImport("ForesightAccessDLL.dll")]
    private static extern int FS_GetBallReplaySegment(
        double requestedStartTimeInSec,
        double timeIncrementInSec,
        [In] [Out] BallPosition[] outputArray,
        int nBallsRequested,
        ref int pNumberBallPositionsReturned);

    #endregion

    #region Public Methods

    /// <summary>
    /// Capacity is the length of ballPositions and the count starts at zero. ThrowIfError throws on
    /// known failure codes, but FS_NOT_IMPLEMENTED and unlisted codes come back as the return
    /// value, so callers should still check it.
    /// </summary>
    public static int GetBallFlight(BallFlightStart launchConditions, double startTime, double timeStep,
        BallPosition[] ballPositions, out int numReturnedPositions)
    {
        numReturnedPositions = 0x0;
        var retVal = FS_GetBallFlight(launchConditions, startTime, timeStep, ballPositions, ballPositions.Length,
            ref numReturnedPositions);
        ThrowIfError(retVal);
        return retVal;
    }

    /// <summary>
    /// The float timeIncr is widened to double, and the incoming value of numReturnedPositions is
    /// passed through before the native call writes to it.
    /// </summary>
    public static int GetBallFlightSegment(double startTime, float timeIncr, BallPosition[] ballPositions,
        ref int numReturnedPositions)
    {
        var retVal = FS_GetBallFlightSegment(startTime, timeIncr, ballPositions, ballPositions.Length,
            ref numReturnedPositions);
        ThrowIfError(retVal);
        return retVal;
    }

    /// <summary>
    /// No ThrowIfError here, so callers get FS_NO_LAUNCH_MON as a value; Update relies on it to end
    /// its index scan instead of catching an exception.
    /// </summary>
    public static int GetLaunchMonitorStatus(
        int lmIndex, ref LaunchMonitorStatus lmStatus)
    {
        return FS_GetLaunchMonitorStatus(lmIndex, ref lmStatus);
    }

    /// <summary>
    /// Unlike ThrowIfError, any non-success code throws here, including FS_NOT_IMPLEMENTED.
    /// </summary>
    public static ReplayPacket GetReplayPacket()
    {
        var fs = new ReplayPacket();

        var retVal = FS_GetReplayPacket(ref fs);

        if (retVal != FS_SUCCESS)
        {
            throw new ForeSightException($"Error trying to retrieve replay packet: {retVal}");
        }

        return fs;
    }

    /// <summary>
    /// The buffer holds 250 characters and the same limit is passed to native code; on failure
    /// version is null despite its non-nullable type, so check the return code first.
    /// </summary>
    public static int GetVersionString(out string version)
    {
        var sb = new StringBuilder(250);
        var retVal = FS_GetForesightVersion(sb, 250);
        if (retVal == FS_SUCCESS)
        {
            version = sb.ToString();
            return retVal;
        }
        else
        {
            version = null!;
            return retVal;
        }
    }

    /// <summary>
    /// The path is wrapped in a StringBuilder only to match the native signature; the raw code is
    /// returned unchecked.
    /// </summary>
    public static int InitConfigurationFile(string configFile)
    {
        return FS_InitConfiguration(new StringBuilder(configFile));
    }

    public static int Initialize(string configDir, uint flags)
    {
        return FS_Initialize(new StringBuilder(configDir), flags);
    }

    /// <summary>
    /// None of the Parse methods checks the event id; calling one that does not match the event
    /// reinterprets the bytes as the wrong layout.
    /// </summary>
    public static FS_HMT_DATA ParseHmtReceived(IntPtr pEventInfo)
    {
        return Marshal.PtrToStructure<FS_HMT_DATA>(pEventInfo);
    }

    public static ScreenImpactData ParseImpactReceived(IntPtr pEventInfo)
    {
        return Marshal.PtrToStructure<ScreenImpactData>(pEventInfo);
    }

    public static ShotData ParseShotReceived(IntPtr pEventInfo)
    {
        return Marshal.PtrToStructure<ShotData>(pEventInfo);
    }

    public static SpinData ParseSpinReceived(IntPtr pEventInfo)
    {
        return Marshal.PtrToStructure<SpinData>(pEventInfo);
    }

    public static int SetBallFlightEnvironment(float windSpeedInMetersPerSec, float windDirDeg, float airPressure)
    {
        return FS_SetBallFlightEnvironment(windSpeedInMetersPerSec, windDirDeg, airPressure);
    }

    /// <summary>
    /// Passes a constant context value with the callback; UsbCallback ignores its context argument.
    /// The raw result is returned, and ConnectivityService logs anything other than FS_SUCCESS.
    /// </summary>
    public static int SetEventCallback(FsEventCallback eventCallback)
    {
        IntPtr pContext = new(23);

        return FS_SetEventCallback(eventCallback, pContext);
    }

    /// <summary>
    /// The reserved argument is always 0 and the code is returned unchecked.
    /// </summary>
    public static int ShutDown()
    {
        return FS_Shutdown(0);
    }

    /// <summary>
    /// The struct is wrapped in a PinObject whose Ptr goes to native code, and Obj is copied back
    /// into the ref argument. If ThrowIfError throws, the copy-back is skipped and the using
    /// declaration still disposes the wrapper.
    /// </summary>
    public static int StartBallFlight(ref BallFlightStart initialBallStart)
    {
        using var pim = new PinObject<BallFlightStart>() { Obj = initialBallStart };
        var retVal = FS_StartBallFlight(pim.Ptr);
        ThrowIfError(retVal);
        initialBallStart = pim.Obj;
        return retVal;
    }

    /// <summary>
    /// Any non-success code throws, so a normal return is always FS_SUCCESS.
    /// </summary>
    public static int StartReplay(ReplayPacket replayPacket)
    {
        var retVal = FS_StartReplay(ref replayPacket);
        if (retVal != FS_SUCCESS)
        {
            throw new ForeSightException($"Error trying to initialize replay: {retVal}");
        }

        return retVal;
    }
    #endregion

    #region Internal methods

    /// <summary>
    /// The native parameter receiving numPointsToRequest is named as the count returned, while the
    /// capacity passed is the length of ballPosition.
    /// </summary>
    internal static int GetBallReplaySegment(
        double requestTime,
        float timeIncr,
        BallPosition[] ballPosition,
        ref int numPointsToRequest)
    {
        var retVal =
            FS_GetBallReplaySegment(requestTime, timeIncr, ballPosition, ballPosition.Length, ref numPointsToRequest);
        ThrowIfError(retVal);
        return retVal;
    }

    #endregion

    #region Private/Helper Methods

    /// <summary>
    /// Throws ForeSightException for eight listed codes. FS_SUCCESS, FS_NOT_IMPLEMENTED and any
    /// unlisted value return normally, so a wrapper that calls this can still return a non-zero
    /// code.
    /// </summary>
    public static void ThrowIfError(int retVal)
    {
        switch (retVal)
        {
            case FS_SUCCESS:
                break;
            case FS_NO_LAUNCH_MON:
                throw new ForeSightException("Launch Monitor not connected");
            case FS_ERROR:
                throw new ForeSightException("Generic error obtaining ball flight path");
            case FS_NOT_INITIALIZED:
                throw new ForeSightException("Launch Monitor not initialized");
            case FS_INITIALIZE_FAILED:
                throw new ForeSightException("Initialization failed");
            case FS_INVALID_ARGUMENTS:
                throw new ForeSightException("Invalid argument");
            case FS_TIMED_OUT:
                throw new ForeSightException("SDK timed out");
            case FS_CALL_BUSY:
                throw new ForeSightException("SDK is busy");
            case FS_INSTANCE_RUNNING:
                throw new ForeSightException("More than one instance of Launch Monitor SDK initialized");
            case FS_NOT_IMPLEMENTED:
                break;
        }
    }

    #endregion
}
