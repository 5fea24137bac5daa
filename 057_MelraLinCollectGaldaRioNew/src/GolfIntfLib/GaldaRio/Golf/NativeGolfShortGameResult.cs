using System;
using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf
{
    /// <summary>
    /// Native layout of a short-game result, mirrored by <see cref="GolfShortGameResult"/>: the
    /// same fields in the same order, with the guid and trigger time as NUL-padded 255-byte UTF-8
    /// buffers, one-byte flags, and the bounce, speed-profile and trajectory arrays at their fixed
    /// native sizes (8 and 1000), marshaled at full size whatever the counts say.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NativeGolfShortGameResult
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] Guid;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] TriggerDateTime;          // in UTC
        public byte SensorModel;

        public Double T0EpochTimeS;         // in UTC
        public Double TriggerEpochTimeS;    // in UTC

        [MarshalAs(UnmanagedType.I1)]
        public bool LaunchSpeedAvailable;
        public Single LaunchSpeed;                     // m/s

        [MarshalAs(UnmanagedType.I1)]
        public bool RollSpeedAvailable;
        public Single RollSpeed;                       // m/s

        [MarshalAs(UnmanagedType.I1)]
        public bool RollDistanceAvailable;
        public Single RollDistance;                    // meters

        [MarshalAs(UnmanagedType.I1)]
        public bool SkidDistanceAvailable;
        public Single SkidDistance;                    // meters

        [MarshalAs(UnmanagedType.I1)]
        public bool TotalDistanceAvailable;
        public Single TotalDistance;                   // meters

        [MarshalAs(UnmanagedType.I1)]
        public bool RollRetardationAvailable;
        public Single RollRetardation;                 // m/s^2

        [MarshalAs(UnmanagedType.I1)]
        public bool SkidRetardationAvailable;
        public Single SkidRetardation;                 // m/s^2

        [MarshalAs(UnmanagedType.I1)]
        public bool LaunchAzimDegAvailable;
        public Single LaunchAzimDeg;                   // degrees

        public Int32 BounceCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Single[] BounceDistances;               // meters, relative to ball start position

        [MarshalAs(UnmanagedType.I1)]
        public bool StimpDistanceAvailable;
        public Single StimpDistance;                   // meters

        [MarshalAs(UnmanagedType.I1)]
        public bool ClubHeadSpeedAvailable;
        public Single ClubHeadSpeed;                   // m/s

        [MarshalAs(UnmanagedType.I1)]
        public bool SmashAvailable;
        public Single Smash;                           // unitless

        public Int32 NumBallSpeedProfilePoints;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
        public Single[] BallSpeedProfileTime;          // seconds
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
        public Single[] BallSpeedProfileDist;          // meters
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
        public Single[] BallSpeedProfileVel;           // m/s

        public Int32 NumBallTrajectoryPoints;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
        public Single[] BallTrajectoryT;               // seconds
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
        public Single[] BallTrajectoryX;               // meters
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
        public Single[] BallTrajectoryY;               // meters
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
        public Single[] BallTrajectoryZ;               // meters

        [MarshalAs(UnmanagedType.I1)]
        public bool FusionResult;
        [MarshalAs(UnmanagedType.I1)]
        public bool CameraCentricResult;
    }
}
