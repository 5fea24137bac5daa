/*
 * Wraps a native launch-monitor library through P/Invoke. The static constructor loads the DLL
 * before any extern entry point is reached, and each public method marshals managed strings,
 * arrays or structs into the matching native call. Results come back as integer status codes. The
 * segment and start-flight wrappers pass them through ThrowIfError, the replay packet methods
 * throw on any non-success, and the rest hand the raw code to the caller. Events reach a
 * registered callback as a raw pointer, which the Parse methods copy into ShotData, SpinData or
 * ScreenImpactData; every struct uses Pack = 1, so field order and sizes must match the native
 * definitions byte for byte.
 */
namespace TelnoRen.Collect.Devices.LaunchMonitor
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    public static class ForesightSdk
    {
        /// <summary>
        /// Zero is success and every listed failure is negative; ThrowIfError turns most of these
        /// negatives into exceptions.
        /// </summary>
        public const int FS_SUCCESS             =  0;
        public const int FS_ERROR               = -1;
        public const int FS_NOT_INITALIZED      = -2;
        public const int FS_INITIALIZE_FAILED   = -3;
        public const int FS_NOT_IMPLEMENTED     = -4;
        public const int FS_NO_LAUNCH_MON       = -5; // No LM connected or detected
        public const int FS_INVALID_ARGUMENTS   = -6; // Parameter out of range
        public const int FS_TIMED_OUT           = -7; // Functional SDK layer timed out
        public const int FS_CALL_BUSY           = -8; // Another function call active
        public const int FS_INSTANCE_RUNNING    = -9; // More than one instance of FS SDK 
        /// <summary>
        /// Single-bit masks (bit 0 and bit 1), so each can be tested on its own with a bitwise AND.
        /// </summary>
        public const uint LM_STATUS_CONNECTED = 0x00000001;
        public const uint LM_STATUS_DISCONNECTED = 0x00000002;

        /// <summary>
        /// Runs once, before the first use of any non-constant member, so the DLL is loaded ahead
        /// of the first extern call. Constants are inlined and do not trigger it. A load failure is
        /// rethrown wrapped, which callers see as a TypeInitializationException, and every later
        /// use of the class fails the same way.
        /// </summary>
        static ForesightSdk()
        {
            try
            {
                string path = @"ForeSight\ForesightAccessDLL.dll";
                Utilities.NativeLibLoader.LoadFromStandardPath(path);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to load dll. ", e);
            }

        }
        [DllImport("ForesightAccessDLL.dll", CharSet = CharSet.Unicode)]
        static extern int FS_GetForesightVersion(StringBuilder version, [In] [Out] int maxLength);

        /// <summary>
        /// Fills a 250-character buffer and assigns version only when the code is 0. On any other
        /// code version stays null and the code is returned without throwing.
        /// </summary>
        public static int GetVersionString(ref string version)
        {
            var stringBuilder = new StringBuilder(250);
            version = null;
            var retVal = FS_GetForesightVersion(stringBuilder, 250);
            if (retVal == 0)
            {
                version = stringBuilder.ToString();
            }
            return retVal;
        }
        [DllImport("ForesightAccessDLL.dll", CharSet = CharSet.Unicode)]
        static extern int FS_Initialize([In]StringBuilder configDirPath, uint flags);

        /// <summary>
        /// The extern takes a StringBuilder, so the directory is copied into one; with
        /// CharSet.Unicode it crosses as UTF-16. A null configDir gives an empty builder rather
        /// than an exception, and the status code is returned without ThrowIfError.
        /// </summary>
        public static int Initialize(string configDir, uint flags)
        {
            var sb = new StringBuilder(configDir);
            return FS_Initialize(sb, flags);
        }

        [DllImport("ForesightAccessDLL.dll", CharSet = CharSet.Unicode)]
        static extern int FS_InitConfiguration([In]StringBuilder configFilePath);

        [DllImport("ForesightAccessDLL.dll")]
        static extern int FS_Shutdown(uint reserved);
        /// <summary>
        /// Passes 0 for the reserved argument and returns the raw status code.
        /// </summary>
        public static int ShutDown()
        {
            return FS_Shutdown(0);
        }
        /// <summary>
        /// Follows the same StringBuilder pattern as Initialize and also returns the raw code
        /// without throwing.
        /// </summary>
        public static int InitConfigurationFile(string configFile)
        {
            var sb = new StringBuilder(configFile);
            return FS_InitConfiguration(sb);
        }

        /// <summary>
        /// pEventInfo is the pointer the Parse methods read from. The int result is returned to the
        /// native caller.
        /// </summary>
        public delegate int FsEventCallack(IntPtr pEventInfo, IntPtr pContext);

        [DllImport("ForesightAccessDLL.dll")]
        static extern int FS_SetEventCallback(FsEventCallack eventCallack, IntPtr pContext);
        /// <summary>
        /// Registers the delegate with the fixed context value 0x17 rather than caller data. No
        /// reference to the delegate is kept here, so the caller must hold one for as long as
        /// native code may call it; otherwise the garbage collector can reclaim it.
        /// </summary>
        public static int SetEventCallback(FsEventCallack eventCallback)
        {
            var context = new IntPtr(0x17);
            return FS_SetEventCallback(eventCallback, context);
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct LaunchMonitorStatus
        {
            /// <summary>
            /// ByValTStr fields are inline ANSI arrays of 20, 30 and 10 bytes, followed by two
            /// 4-byte integers, so the struct is 68 bytes. Longer strings are truncated when
            /// marshalled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string FirmwareVers;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
            public string SerialNum;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
            public string HardwareVers;
            public uint StausFlags;
            public int LMIndex;
        }

        // Orientation is based on picture on getting started guide
        //    from arrow out the of back of the ball (north/south?)
        //    from ball-on-tee arrow to left (east/west?)
        //    from where table goes out of the box (down/up)
        //    Altitude = z coordinate (inches)
        //    Compass Heading = y coordinate (inches)
        //    Perpendicular (parallel to table) = x coordinate (inches)
        // The value is an offset in seconds from the moment the ball is struck
        //    which is considered time 0
        // End time parameter will determine how many we will return, will return
        //	  possibly less, if all end at zero speed
        //    the counter will be set with the actual number we returned.
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BallPosition
        {
            /// <summary>
            /// Time is a double, followed by seven 4-byte floats and two 16-bit values. That makes
            /// each element 8 + 7*4 + 2*2 = 40 bytes with Pack = 1.
            /// </summary>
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

        [DllImport("ForesightAccessDLL.dll")]
        static extern int FS_GetLaunchMonitorStatus(int launchMonitorIndex, ref LaunchMonitorStatus launchMonitorStatus);
        /// <summary>
        /// The status is passed by ref, so the native call fills the caller's struct in place. The
        /// raw code is returned without ThrowIfError.
        /// </summary>
        public static int GetLaunchMonitorStatus(int lmIndex, ref LaunchMonitorStatus lmStatus)
        {
            return FS_GetLaunchMonitorStatus(lmIndex, ref lmStatus);
        }

        [DllImport("ForesightAccessDLL.dll")]
        static extern int FS_GetBallFlightSegment(double requestedStartTimeInSec, double timeIncrementInSec, 
            [In] [Out] BallPosition[] outputArray, int nBallsRequested, ref int pNumberBallPositionsReturned);

        /// <summary>
        /// The array's Length is the request count, so a 100-element array asks for 100 positions.
        /// numReturnedPositions receives the count actually written, which may be smaller. A null
        /// array throws before the native call, and timeIncr widens from float to double.
        /// </summary>
        public static int GetBallFlightSegment(double startTime, float timeIncr, BallPosition[] ballPositions, ref int numReturnedPositions)
        {
            var retVal = FS_GetBallFlightSegment(startTime, timeIncr, ballPositions, ballPositions.Length, ref numReturnedPositions);
            ThrowIfError(retVal);
            return retVal;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BallFlightStart
        {
            /// <summary>
            /// Eight doubles with Pack = 1 form a 64-byte block, which StartBallFlight copies into
            /// unmanaged memory.
            /// </summary>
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
        [DllImport("ForesightAccessDLL.dll")]
        static extern int FS_StartBallFlight(IntPtr ballFlightStart);
        /// <summary>
        /// The extern takes an IntPtr, so the struct is copied into HGlobal memory of
        /// Marshal.SizeOf bytes. The finally block frees it whether the native call returns
        /// normally or ThrowIfError throws. Passing false to StructureToPtr skips releasing earlier
        /// contents, which a freshly allocated block does not have.
        /// </summary>
        public static int StartBallFlight(BallFlightStart initialBallStart)
        {
            int size = Marshal.SizeOf(initialBallStart);
            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(initialBallStart, ptr, false);
            try
            {
                var retVal = FS_StartBallFlight(ptr);
                ThrowIfError(retVal);
                return retVal;
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// FS_SUCCESS, FS_NOT_IMPLEMENTED and any unlisted code return normally, so the wrappers
        /// that call this still pass those codes back to their callers.
        /// </summary>
        private static void ThrowIfError(int retVal)
        {

            switch (retVal)
            {
                // Only this code gets its own exception type, so callers can catch a missing
                // monitor separately from other failures.
                case FS_NO_LAUNCH_MON:
                    throw new LaunchMonitorNotConnectedException();
                case FS_ERROR:
                    throw new Exception("Generic error obtaining ball flight path");
                case FS_NOT_INITALIZED:
                    throw new Exception("Launch Monitor not initialized");
                case FS_INITIALIZE_FAILED:
                    throw new Exception("Initialization failed");
                case FS_INVALID_ARGUMENTS:
                    throw new Exception("Invalid argument");
                case FS_TIMED_OUT:
                    throw new Exception("SDK timed out");
                case FS_CALL_BUSY:
                    throw new Exception("SDK is busy");
                case FS_INSTANCE_RUNNING:
                    throw new Exception("More than one instance of Launch Monitor SDK initialized");
                // Not-implemented ends at break, so the wrapper returns -4 instead of throwing.
                case FS_NOT_IMPLEMENTED:

                    break;
            }
        }
        [DllImport("ForesightAccessDLL.dll")]
        static extern int FS_SetBallFlightEnvironment(float windSpeedInMetersPerSec, float windDirDeg, float airPressure);
        /// <summary>
        /// Returns the raw status code without ThrowIfError.
        /// </summary>
        public static int SetBallFlightEnvironment(float windSpeedInMetersPerSec, float windDirDeg, float airPressure)
        {
            return FS_SetBallFlightEnvironment(windSpeedInMetersPerSec, windDirDeg, airPressure);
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
            public double BackSpinInFlightRpm;    // This will be 0 if none received
            public double SideSpinInFlightRpm;    // This will be 0 if none received
            public double TimeSpinReceivedSec;    // This will be -1, if no in-flight spin
            /// <summary>
            /// A bool field marshals by default as a 4-byte Win32 BOOL, so the native layout is
            /// eleven doubles plus four bytes, 92 bytes in all.
            /// </summary>
            public bool IsFlightSpinAvailable;

            public override string ToString()
            {
                return string.Format("({0},{1},{2}): speed={3}, el={4}, az={5}, bs1={6}, ss1={7}, bs2={8}, ss2={9}, spinTime={10} - {11}",
                    XstartPosMeters, YstartPosMeters, ZstartPosMeters,
                    BallSpeedMeterPerSec, ElevationDeg, AzimuthDeg, BackSpinAtLaunchRpm, SideSpinAtLaunchRpm,
                    BackSpinInFlightRpm, SideSpinInFlightRpm, TimeSpinReceivedSec,
                    IsFlightSpinAvailable ? "fligh spin valid":"flight spin not present");
            }
        }

        [DllImport("ForesightAccessDLL.dll")]
        static extern int FS_GetReplayPacket(ref ReplayPacket replayPacket);
        /// <summary>
        /// Fills a zeroed packet by reference and throws, including the numeric code, on anything
        /// but FS_SUCCESS. Unlike ThrowIfError, this also makes FS_NOT_IMPLEMENTED an exception.
        /// </summary>
        public static ReplayPacket GetReplayPacket()
        {
            var replayPacket = new ReplayPacket();
            var retVal =  FS_GetReplayPacket(ref replayPacket);
            if (retVal != FS_SUCCESS)
            {
                throw new Exception(string.Format("Error trying to retrieve replay packet: {0}", retVal));
            }
            return replayPacket;
        }

        [DllImport("ForesightAccessDLL.dll")]
        static extern int FS_StartReplay(ref ReplayPacket replayPacket);
        /// <summary>
        /// replayPacket is a copy of the caller's struct, so anything the native side writes
        /// through the ref does not reach the caller. The method throws on any non-success, so it
        /// only ever returns FS_SUCCESS.
        /// </summary>
        public static int StartReplay(ReplayPacket replayPacket)
        {
            var retVal = FS_StartReplay(ref replayPacket);
            if (retVal != FS_SUCCESS)
            {
                throw new Exception(string.Format("Error trying to initialize replay: {0}", retVal));
            }
            return retVal;
        }

        [DllImport("ForesightAccessDLL.dll")]
        static extern int FS_GetBallReplaySegment(double requestedStartTimeInSec, double timeIncrementInSec,
            [In] [Out] BallPosition[] outputArray, int nBallsRequested, ref int pNumberBallPositionsReturned);
        /// <summary>
        /// Works like GetBallFlightSegment: the request count comes from the array's Length.
        /// numPointsToRequest is passed as the native returned-count output, so it holds the number
        /// of positions written after the call.
        /// </summary>
        internal static int GetBallReplaySegment(double requestTime, float timeIncr, BallPosition[] ballPosition, ref int numPointsToRequest)
        {
            var retVal = FS_GetBallReplaySegment(requestTime, timeIncr, ballPosition, ballPosition.Length, ref numPointsToRequest);
            ThrowIfError(retVal);
            return retVal;
        }

        /// <summary>
        /// Reads a ShotData from the start of the event buffer. Nothing here checks the event id,
        /// so the caller must confirm the event is a shot first.
        /// </summary>
        public static ShotData ParseShotReceived(IntPtr pEventInfo)
        {
            return (ShotData)Marshal.PtrToStructure(pEventInfo, typeof(ShotData));
        }

        /// <summary>
        /// Like ParseShotReceived, this copies from the start of the buffer without checking the
        /// event id.
        /// </summary>
        public static SpinData ParseSpinReceived(IntPtr pEventInfo)
        {
            return (SpinData)Marshal.PtrToStructure(pEventInfo, typeof(SpinData));
        }

        /// <summary>
        /// Copies the larger ScreenImpactData layout, so the buffer must really hold an impact
        /// event; otherwise the read covers unrelated bytes.
        /// </summary>
        public static ScreenImpactData ParseImpactReceived(IntPtr pEventInfo)
        {
            return (ScreenImpactData)Marshal.PtrToStructure(pEventInfo, typeof(ScreenImpactData));
        }

        //    Shot Data is received back from FSX-I when a shot is detected
        public enum SimulatorEventId
        {
            /// <summary>
            /// As a struct field this enum is a 4-byte int, so in ShotData and SpinData the first
            /// double starts at offset 4.
            /// </summary>
            Unknown = 0,
            ShotReceived = 0x0001,
            ScreenImpact = 0x0002,
            SpinReceived = 0x0003,
            LaunchMonitorStatusChanged = 0x0004
        };

        /// <summary>
        /// One 4-byte id, ten doubles and two ints give 92 bytes with Pack = 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ShotData
        {
            public SimulatorEventId EventID;
            public double XstartMeters;
            public double YstartMeters;
            public double ZstartMeters;
            public double AzimuthDegrees;      // Up (-) or down (+) based on user viewing the screen
            public double ElevationDegrees;    // Up (+) or down (-) based on user viewing the screen
            public double SpeedMetersPerSecond;
            public double BackSpinRpm;
            public double SideSpinRpm;
            public double TotalSpinRpm;
            public double SecondsSinceContact;
            public int ShotID;                 // Unique internal shot number 
            public int LMIndex;                // LM index number 
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ScreenImpactData
        {
            public SimulatorEventId EventID;           // FS_SCREEN_IMPACT
            /// <summary>
            /// The 4-byte BOOL places the first double at offset 8. The trailing
            /// TimeFromContactToScreenMs brings the struct to 104 bytes.
            /// </summary>
            public bool ImpactScreen;	// true: ball impact on screen; false: off screen/too low; XYZ & Vxyz = invalid
            public double XPosOnScreen;
            public double YPosOnScreen;
            public double ZPosOnScreen;
            public double TimeToImpactMs;	// millseconds from strike
            public double AzimuthDegreesAtScreen;
            public double ElevationDegreesAtScreen;
            public double SpeedMetersPerSecondAtScreen;
            public double BackSpinRpm;		// only when ImpactScreen is TRUE
            public double SideSpinRpm; // only when ImpactScreen is TRUE
            public double TotalSpinRpm; // only when ImpactScreen is TRUE
            public int ShotID;                     // unique internal shot number 
            public int LMIndex;                       // launch Monitor number
            public double TimeFromContactToScreenMs;      // milliseconds from strike
        }


        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SpinData
        {
            /// <summary>
            /// One id, three doubles and two ints give 4 + 24 + 8 = 36 bytes.
            /// </summary>
            public SimulatorEventId EventID;             // late spin FS_SPIN_RECEIVED
            public double BackSpinRpm;
            public double SideSpinRpm;
            public double TotalSpinRpm;
            public int ShotID;
            public int LMIndex;
        }


        /// <summary>
        /// Every overlay starts at offset 0, where its own event id lines up with EventID, so
        /// ShotData, SpinData and ScreenImpactData share memory. Only the member whose id matches
        /// EventID holds meaningful data.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct SimulatorEventInfo
        {
            /// <summary>
            /// With explicit layout all four fields overlap, so the struct is as large as its
            /// biggest overlay, ScreenImpactData at 104 bytes.
            /// </summary>
            [FieldOffset(0)]
            public SimulatorEventId EventID;
            /// <summary>
            /// ShotData itself begins with its own EventID field, so reading Shot through this
            /// overlay gives the same fields as ParseShotReceived, which reads the struct from the
            /// start of the event buffer.
            /// </summary>
            [FieldOffset(0)]
            public ShotData Shot;
            [FieldOffset(0)]
            public SpinData ShotSpin;
            [FieldOffset(0)]
            public ScreenImpactData ScreenImpact;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct SimulatorDynamicAdjustment
        {
            /// <summary>
            /// A 40-byte inline ANSI serial string followed by three doubles gives a 64-byte
            /// struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string LmSerialNum;
            public double NewAzimuthAdjust;
            public double NewElevationAdjust;
            public double NewRotateAdjust;
        }
    }
}
