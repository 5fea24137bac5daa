/*
 * Wraps the native Foresight access library for managed callers: the P/Invoke declarations stay
 * private and public static methods forward to them. Results come back as int codes. The
 * ball-flight, segment, replay-segment and start-flight wrappers pass them through ThrowIfError,
 * the replay wrappers throw on any nonzero code, and the other forwarding methods return the code
 * unchecked. Events arrive through a registered callback as a raw pointer, which the Parse methods
 * read into the packed structs declared here. These structs mirror native memory byte for byte, so
 * field order, types and packing must match the native layout.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using MelraLin.Utils.NetFx;

namespace MelraLin.Collect.LaunchMonitor.Foresight.Usb
{
    public static class ForesightUsbDeviceSdk
    {
        /// <summary>
        /// Result codes returned by the native calls: zero is success and each failure is a
        /// distinct negative value, which ThrowIfError maps to ForeSightException messages.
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
        /// Bit values for LaunchMonitorStatus.StatusFlags.
        /// </summary>
        public const uint LM_STATUS_CONNECTED = 0x00000001;
        public const uint LM_STATUS_DISCONNECTED = 0x00000002;

        /// <summary>
        /// Signature of the native event hook: pEventInfo addresses the event record that the Parse
        /// methods decode, and pContext is the value given in SetEventCallback.
        /// </summary>
        public delegate int FsEventCallback(IntPtr pEventInfo, IntPtr pContext);

        /// <summary>
        /// Values count up from zero in declaration order (ShotReceived is 1, HmtDataReceived is 5)
        /// and are read from native memory as a 4-byte int, so inserting or reordering members
        /// changes what each native event id decodes to.
        /// </summary>
        public enum SimulatorEventId
        {
            Unknown,
            ShotReceived,
            ScreenImpact,
            SpinReceived,
            LaunchMonitorStatusChanged,
            HmtDataReceived
        };

        /// <summary>
        /// Pack = 1 leaves no padding, so one element is 8 + 7×4 + 2×2 = 40 bytes; the flight and
        /// segment calls fill arrays of these in place.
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
                return string.Format("({0},{1},{2}): speed={3}, el={4}, az={5}, bs={6}, ss={7}",
                    XstartPosMeters, YstartPosMeters, ZstartPosMeters,
                    BallSpeedMeterPerSec, ElevationDeg, AzimuthDeg, BackSpinRpm, SideSpinRpm);
            }
        }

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
            /// <summary>
            /// As a struct field without MarshalAs, bool is marshaled as a 4-byte value rather than
            /// 1 byte, and the native layout has to agree with that width.
            /// </summary>
            public bool IsFlightSpinAvailable;


            public override string ToString()
            {
                return string.Format("({0},{1},{2}): speed={3}, el={4}, az={5}, bs1={6}, ss1={7}, bs2={8}, ss2={9}, spinTime={10} - {11}",
                    XstartPosMeters, YstartPosMeters, ZstartPosMeters,
                    BallSpeedMeterPerSec, ElevationDeg, AzimuthDeg, BackSpinAtLaunchRpm, SideSpinAtLaunchRpm,
                    BackSpinInFlightRpm, SideSpinInFlightRpm, TimeSpinReceivedSec, IsFlightSpinAvailable ? "fligh spin valid" : "flight spin not present");
            }
        }

        /// <summary>
        /// The ByValTStr strings are fixed inline buffers of 20, 30 and 10 characters under the
        /// default ANSI charset, so they take 60 bytes ahead of StatusFlags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LaunchMonitorStatus
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string FirmwareVers;  //!< Firmware version string.
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
            public string SerialNum; //!< Serial number string of the specified launch monitor.
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
            public string HardwareVers;  //!< Hardware version string.
            public uint StatusFlags;  //!< Launch monitor status flags, LM_STATUS_CONNECTED or LM_STATUS_DISCONNECTED.
            public int LMIndex;  //!< Index identifying which launch monitor this status message applies to.
        }

        /// <summary>
        /// Each event payload repeats EventID as its first field, so a pointer to the start of an
        /// event record can be read straight into this struct by ParseShotReceived.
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
        }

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
        }

        /// <summary>
        /// Overlays the three payloads at byte 4, right after the shared EventID, so they occupy
        /// the same memory and only the one matching EventID holds meaningful values; because each
        /// payload starts with its own EventID, that copy sits at byte 4.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct SimulatorEventInfo
        {
            [FieldOffset(0)]
            public SimulatorEventId EventID;
            [FieldOffset(4)]
            public ShotData Shot;
            [FieldOffset(4)]
            public SpinData ShotSpin;
            [FieldOffset(4)]
            public ScreenImpactData ScreenImpact;
        }

        /// <summary>
        /// A fixed 40-character serial buffer followed by three doubles, with packing removing any
        /// padding between them.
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
        /// Decoded from an HmtDataReceived event by ParseHmtReceived; like the other payloads it
        /// begins with EventID.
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
        }

        /// <summary>
        /// The delegate is marshaled to a native function pointer that the library calls back
        /// through.
        /// </summary>
        [DllImport("ForesightAccessDLL.dll")]
        private static extern int FS_SetEventCallback(FsEventCallback eventCallback, IntPtr pContext);

        /// <summary>
        /// CharSet.Unicode makes the StringBuilder arguments UTF-16 buffers on the native side; the
        /// same applies to the version and configuration imports.
        /// </summary>
        [DllImport("ForesightAccessDLL.dll", CharSet = CharSet.Unicode)]
        private static extern int FS_Initialize(StringBuilder configDirPath, UInt32 flags);

        [DllImport("ForesightAccessDLL.dll")]
        private static extern int FS_Shutdown(UInt32 reserved);

        [DllImport("ForesightAccessDLL.dll")]
        private static extern int FS_StartBallFlight(IntPtr ballFlightStart);

        /// <summary>
        /// launchConditions is passed by value, while the [In][Out] array is copied to native
        /// memory and back so the filled positions reach the caller.
        /// </summary>
        [DllImport("ForesightAccessDLL.dll", EntryPoint = "FS_GetBallFlight")]
        private static extern int FS_GetBallFlight(BallFlightStart launchConditions, double startingTimeSeconds,
            double timeIntervalSeconds, [In] [Out] BallPosition[] flightDataBuffer, int bufferCapacity, ref int numberOfBallPositionsGenerated);

        [DllImport("ForesightAccessDLL.dll", EntryPoint = "FS_SetBallFlightEnvironment")]
        private static extern int FS_SetBallFlightEnvironment(float windSpeedInMetersPerSec, float windDirDeg, float airPressure);

        [DllImport("ForesightAccessDLL.dll", EntryPoint = "FS_GetBallFlightSegment")]
        private static extern int FS_GetBallFlightSegment(double requestedStartTimeInSec, double timeIncrementInSec, [In] [Out] BallPosition[] outputArray, int nBallsRequested, ref int pNumberBallPositionsReturned);

        [DllImport("ForesightAccessDLL.dll", EntryPoint = "FS_GetLaunchMonitorStatus")]
        private static extern int FS_GetLaunchMonitorStatus(int launchMonitorIndex, ref LaunchMonitorStatus launchMonitorStatus);

        [DllImport("ForesightAccessDLL.dll", CharSet = CharSet.Unicode)]
        private static extern int FS_GetForesightVersion(StringBuilder version, int maxLength);

        /// <summary>
        /// The buffer capacity is the array's length, so the array must be non-null and pre-sized.
        /// numReturnedPositions is zeroed first because it travels by ref and receives the count
        /// written. A failure code throws through ThrowIfError unless it is FS_NOT_IMPLEMENTED,
        /// which is returned.
        /// </summary>
        public static int GetBallFlight(BallFlightStart launchConditions, double startTime, double timeStep,
            BallPosition[] ballPositions, out int numReturnedPositions)
        {
            numReturnedPositions = 0;
            int ret = FS_GetBallFlight(launchConditions, startTime, timeStep, ballPositions, ballPositions.Length,
                ref numReturnedPositions);

            ThrowIfError(ret);

            return ret;
        }

        /// <summary>
        /// timeIncr is widened from float to double for the native call; unlike GetBallFlight, the
        /// caller's numReturnedPositions is passed in as it stands before the native side writes
        /// the count.
        /// </summary>
        public static int GetBallFlightSegment(double startTime, float timeIncr, BallPosition[] ballPositions,
            ref int numReturnedPositions)
        {
            int ret = FS_GetBallFlightSegment(startTime, timeIncr, ballPositions, ballPositions.Length,
                ref numReturnedPositions);

            ThrowIfError(ret);
            return ret;
        }

        /// <summary>
        /// Returns the native code without checking it; on success lmStatus holds the decoded
        /// strings and flags for monitor lmIndex.
        /// </summary>
        public static int GetLaunchMonitorStatus(int lmIndex, ref LaunchMonitorStatus lmStatus)
        {
            int ret = FS_GetLaunchMonitorStatus(lmIndex, ref lmStatus);
            return ret;
        }

        [DllImport("ForesightAccessDLL.dll")]
        private static extern int FS_GetReplayPacket(ref ReplayPacket replayPacket);

        [DllImport("ForesightAccessDLL.dll")]
        private static extern int FS_StartReplay(ref ReplayPacket replayPacket);

        /// <summary>
        /// Any nonzero code throws here, including FS_NOT_IMPLEMENTED, which ThrowIfError would let
        /// through; otherwise the struct filled by the native call is returned.
        /// </summary>
        public static ReplayPacket GetReplayPacket()
        {
            ReplayPacket replayPacket = new ReplayPacket();

            int ret = FS_GetReplayPacket(ref replayPacket);

            if (ret != FS_SUCCESS)
            {
                throw new ForeSightException($"Error trying to retrieve replay packet: {ret}");
            }

            return replayPacket;
        }

        /// <summary>
        /// The builder's capacity and the maxLength argument are both 250, so the native side is
        /// told the size of the buffer it gets. On failure version is null and the code is
        /// returned, so callers must check the result before using the string.
        /// </summary>
        public static int GetVersionString(out string version)
        {
            StringBuilder verSb = new StringBuilder(250);

            int ret = FS_GetForesightVersion(verSb, 250);

            if (ret == FS_SUCCESS)
            {
                version = verSb.ToString();
                return ret;
            }

            version = null;

            return ret;
        }

        [DllImport("ForesightAccessDLL.dll", CharSet = CharSet.Unicode)]
        private static extern int FS_InitConfiguration(StringBuilder configDirPath);

        /// <summary>
        /// Wraps the path in a StringBuilder to match the native signature and returns the code
        /// unchecked.
        /// </summary>
        public static int InitConfigurationFile(string configFile)
        {
            return FS_InitConfiguration(new StringBuilder(configFile));
        }


        /// <summary>
        /// Same pattern as InitConfigurationFile: flags pass through unchanged and the result is
        /// not checked.
        /// </summary>
        public static int Initialize(string configDir, uint flags)
        {
            return FS_Initialize(new StringBuilder(configDir), flags);
        }

        /// <summary>
        /// PtrToStructure copies the record out of native memory without looking at EventID, so
        /// callers must pick the Parse method that matches the event's id.
        /// </summary>
        public static FS_HMT_DATA ParseHmtReceived(IntPtr pEventInfo)
        {
            FS_HMT_DATA launchMonitorHmtEvent = (FS_HMT_DATA) Marshal.PtrToStructure(pEventInfo, typeof(FS_HMT_DATA));
            return launchMonitorHmtEvent;
        }

        public static ScreenImpactData ParseImpactReceived(IntPtr pEventInfo)
        {
            ScreenImpactData screenImpact = (ScreenImpactData) Marshal.PtrToStructure(pEventInfo, typeof(ScreenImpactData));
            return screenImpact;
        }

        /// <summary>
        /// The leading EventID in ShotData lets the event pointer be used unchanged; the same holds
        /// for the spin and impact parsers.
        /// </summary>
        public static ShotData ParseShotReceived(IntPtr pEventInfo)
        {
            ShotData shotData = (ShotData)Marshal.PtrToStructure(pEventInfo, typeof(ShotData));
            return shotData;
        }

        public static SpinData ParseSpinReceived(IntPtr pEventInfo)
        {
            SpinData spinData = (SpinData)Marshal.PtrToStructure(pEventInfo, typeof(SpinData));
            return spinData;
        }

        /// <summary>
        /// Forwards wind speed, wind direction and air pressure as given, with no range checks, and
        /// returns the code unchecked.
        /// </summary>
        public static int SetBallFlightEnvironment(float windSpeedInMetersPerSec, float windDirDeg, float airPressure)
        {
            return FS_SetBallFlightEnvironment(windSpeedInMetersPerSec, windDirDeg, airPressure);
        }

        // Set up the event callback.  This subroutine gets called from an separate thread level
        // by the Foresight Systems DLL whenever an event is generated.
        public static int SetEventCallback(FsEventCallback eventCallback)
        {
            // The same fixed context value is passed on every registration and comes back
            // unchanged as pContext on each callback.
            IntPtr context = new IntPtr(0x17);
            int ret = FS_SetEventCallback(eventCallback, context);
            return ret;
        }

        public static int ShutDown()
        {
            // The reserved argument is passed as zero.
            return FS_Shutdown(0);
        }

        /// <summary>
        /// The launch conditions are placed in the pinned holder and its pointer goes to the native
        /// call; the holder's value is then written back, so the caller's struct reflects what the
        /// native side left there. If ThrowIfError throws, the write-back is skipped and the using
        /// block still disposes the holder.
        /// </summary>
        public static int StartBallFlight(ref BallFlightStart initialBallStart)
        {
            using (var pinner = new PinObject<BallFlightStart>())
            {
                pinner.Obj = initialBallStart;
                int ret = FS_StartBallFlight(pinner.Ptr);
                ThrowIfError(ret);
                initialBallStart = pinner.Obj;
                return ret;
            }
        }

        /// <summary>
        /// The packet is received by value, so the ref given to FS_StartReplay points at this
        /// method's copy and the caller's struct is not updated; any nonzero code throws.
        /// </summary>
        public static int StartReplay(ReplayPacket replayPacket)
        {
            int ret = FS_StartReplay(ref replayPacket);

            if (ret != FS_SUCCESS)
            {
                throw new ForeSightException($"Error trying to initialize replay: {ret}");
            }
            return ret;
        }

        [DllImport("ForesightAccessDLL.dll")]
        private static extern int FS_GetBallReplaySegment(double requestedStartTimeInSec, double timeIncrementInSec,
            [In] [Out] BallPosition[] outputArray, int nBallsRequested, ref int pNumberBallPositionsReturned);

        /// <summary>
        /// The count requested is the array's length, and numPointsToRequest receives the number of
        /// positions the native call returned. Errors go through ThrowIfError as in the flight
        /// segment call.
        /// </summary>
        internal static int GetBallReplaySegment(double requestTime, float timeIncr, BallPosition[] ballPosition,
            ref int numPointsToRequest)
        {
            int ret = FS_GetBallReplaySegment(requestTime, timeIncr, ballPosition, ballPosition.Length, ref numPointsToRequest);
            ThrowIfError(ret);
            return ret;
        }

        /// <summary>
        /// Codes not listed, including FS_SUCCESS and any positive value, fall through without
        /// throwing.
        /// </summary>
        private static void ThrowIfError(int retVal)
        {
            switch (retVal)
            {
                case FS_NO_LAUNCH_MON:
                    throw new ForeSightException("Launch Monitor not connected");
                case FS_ERROR:
                    // The same message is used whichever call produced FS_ERROR, including the
                    // segment and start-flight calls.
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
                // FS_NOT_IMPLEMENTED returns normally, so the wrappers hand it back as their
                // result rather than throwing.
                case FS_NOT_IMPLEMENTED:
                    break;
            }
        }
    }
}
