using System;
using System.Runtime.InteropServices;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf
{
	/// <summary>
	/// Golf partial result
	/// </summary>
	public struct GolfPartialResult
	{
		/// <summary>
		/// This is the managed form of NativeGolfPartialResult. Guid and TriggerDateTime are
		/// strings here instead of fixed byte buffers. Each value counts only when its matching
		/// Available flag is true, and the value is otherwise undefined.
		/// </summary>
		public string Guid;
		public string TriggerDateTime;	// in UTC
		public byte SensorModel;

		public bool ClubSpeedAvailable;
		public Single ClubSpeed;                       // m/s
		public bool ClubSpeedPostAvailable;
		public Single ClubSpeedPost;                   // m/s
		public bool ClubPathDegAvailable;
		public Single ClubPathDeg;                     // degree
		public bool AttackAngleDegAvailable;
		public Single AttackAngleDeg;                  // degree
		public bool ClubFaceAngleDegAvailable;
		public Single ClubFaceAngleDeg;                // degree
		public bool ClubFaceRelativeToPathDegAvailable;
		public Single ClubFaceRelativeToPathDeg;       // degree
		public bool DynamicLoftDegAvailable;
		public Single DynamicLoftDeg;                  // degree
		public bool SwingPlaneAvailable;
		public Single SwingPlaneTiltDeg;               // degree
		public Single SwingPlaneRotationDeg;           // degree
		public bool ClubLowPointAvailable;
		public Single ClubLowPoint;                    // meter - relative to ball start location

		public bool LaunchSpeedAvailable;
		public Single LaunchSpeed;                     // m/s
		public bool LaunchElevDegAvailable;
		public Single LaunchElevDeg;                   // degree
		public bool LaunchAzimDegAvailable;
		public Single LaunchAzimDeg;                   // degree

		public bool SmashFactorAvailable;
		public Single SmashFactor;                     // unitless

		/// <summary>
		/// SpinRpm counts only when this flag is true and SpinRpm is not zero.
		/// </summary>
		public bool SpinRpmAndEstimateAvailable;				// True => spin_rpm and spin_is_estimate are both valid
		public int SpinRpm;										// Even if SpinRpmAvailable=true, SpinRpm could be zero. If that's the case, treat spin_rpm as UNAVAILABLE!
		public bool SpinIsEstimate;                             // If this value is true, treat spin as an estimate (typically from BST) 
		/// <summary>
		/// Read SpinFromRctProcessing only when SpinIsEstimate is true.
		/// </summary>
		public bool SpinFromRctProcessing;                      // This can be ignored unless SpinIsEstimate is true. 
																// If SpinFromRctProcessing is true, the estimate was from RCT (ie sv2_v3) processing.
																// Otherwise, if SpinFromRctProcessing is false, the estimate was from BST (ie swing_batter) processing.

		public bool SpinLoftDegAvailable;
		public Single SpinLoftDeg;                     // degree

		public bool PreClubTimeAvailable;
		public Single PreClubTime;                     // seconds
		public bool PostClubTimeAvailable;
		public Single PostClubTime;                    // seconds
		/// <summary>
		/// The native side supplies three coefficients per axis here, fixed by SizeConst in
		/// NativeGolfPartialResult.
		/// </summary>
		public Single[] PreClubPolyX;          // coefficients for polynomial function with dimension 3 relative to ball start position, in meter.
		public Single[] PostClubPolyX;         // coefficients for polynomial function with dimension 3 relative to ball start position, in meter.
		public Single[] PreClubPolyY;          // coefficients for polynomial function with dimension 3 relative to ball start position, in meter.
		public Single[] PostClubPolyY;         // coefficients for polynomial function with dimension 3 relative to ball start position, in meter.
		public Single[] PreClubPolyZ;          // coefficients for polynomial function with dimension 3 relative to ball start position, in meter.
		public Single[] PostClubPolyZ;         // coefficients for polynomial function with dimension 3 relative to ball start position, in meter.

		public bool CameraCentricResult;                // To be used with downswing camera images for graphical display.
	}

	/// <summary>
	/// Golf real-time results
	/// </summary>
	public struct GolfRealtimeResult
	{
		/// <summary>
		/// This is the managed form of NativeGolfRealtimeResult. Each value is meaningful only when
		/// its Available flag is set.
		/// </summary>
		public string Guid;
		public string TriggerDateTime;	// in UTC
		public byte SensorModel;

		public bool FlightTimeAvailable;
		public Single FlightTime;                       // seconds
		public bool TrackTimeAvailable;
		public Single TrackTime;                        // seconds
		/// <summary>
		/// The native side supplies five coefficients per axis here.
		/// </summary>
		public Single[] PolyX;					// coefficients for polynomial function with dimension 5 relative to ball start position, in meter.
		public Single[] PolyY;					// coefficients for polynomial function with dimension 5 relative to ball start position, in meter.
		public Single[] PolyZ;					// coefficients for polynomial function with dimension 5 relative to ball start position, in meter.

		public bool StartPositionAvailable;
		public Sport.Vector3F StartPosition;       // meter - FLM in-flight coordinate system, with x=0 at ball location, i.e., rel to ball start position

		public bool BackspinRpmAvailable;
		public int BackspinRpm;                         // RPM
		public bool SideSpinRpmAvailable;
		/// <summary>
		/// SideSpinRpm is a Single here, matching NativeGolfRealtimeResult, while GolfResult holds
		/// it as an int.
		/// </summary>
		public Single SideSpinRpm;                      // RPM
		public bool SpinAxisDegAvailable;
		public Single SpinAxisDeg;        // degree

		public bool MaxHeightAvailable;
		public Single MaxHeight;                        // meter
		public bool CarryDistanceAvailable;
		public Single CarryDistance;                   // meter
		public bool LateralCarryDistanceAvailable;
		public Single LateralCarryDistance;            // meter

		public bool ImpactElevDegAvailable;
		public Single ImpactElevDeg;                    // degree

		public bool CameraCentricResult;                // To be used with in-flight camera images for graphical display.
	}

	/// <summary>
	/// Golf results
	/// </summary>
	public struct GolfResult
	{
		/// <summary>
		/// This is the managed form of NativeGolfResult. The native Guid buffer is 255 bytes long,
		/// so no longer text fits.
		/// </summary>
		public string Guid;						// up to 255 characters in length
		public string TriggerDateTime;          // in UTC
		public byte SensorModel;

		/// <summary>
		/// Both epoch times are doubles, seconds since the epoch.
		/// </summary>
		public Double T0EpochTimeS;			// in UTC
		public Double TriggerEpochTimeS;	// in UTC

		public bool StartPositionAvailable;
		public Sport.Vector3F StartPosition;       // meter - FLM in-flight coordinate system, with x=0 at ball location, i.e., rel to ball start position

		public bool ClubSpeedAvailable;
		public Single ClubSpeed;                       // m/s
		public bool ClubSpeedPostAvailable;
		public Single ClubSpeedPost;                    // m/s
		public bool ClubPathDegAvailable;
		public Single ClubPathDeg;                     // degrees
		public bool AttackAngleDegAvailable;
		public Single AttackAngleDeg;                  // degrees
		public bool ClubFaceAngleDegAvailable;
		public Single ClubFaceAngleDeg;                // degrees
		public bool ClubFaceRelativeToPathDegAvailable;
		public Single ClubFaceRelativeToPathDeg;       // degrees
		public bool DynamicLoftDegAvailable;
		public Single DynamicLoftDeg;                  // degrees
		public bool SwingPlaneAvailable;
		public Single SwingPlaneTiltDeg;               // degrees
		public Single SwingPlaneRotationDeg;           // degrees
		public bool ClubLowPointAvailable;
		public Single ClubLowPoint;                    // meter - relative to ball start location

		public bool LaunchSpeedAvailable;
		public Single LaunchSpeed;                      // m/s
		public bool LaunchElevDegAvailable;
		public Single LaunchElevDeg;                   // degrees
		public bool LaunchAzimDegAvailable;
		public Single LaunchAzimDeg;                   // degrees
		public bool SmashFactorAvailable;
		public Single SmashFactor;                     // unitless

		public bool CarryDistanceAvailable;
		public Single CarryDistance;                   // meter

		public bool SpinRpmAndEstimateAvailable;				// True => spin_rpm and spin_is_estimate are both valid
		/// <summary>
		/// A SpinRpm of zero is treated as unavailable even when SpinRpmAndEstimateAvailable is
		/// true.
		/// </summary>
		public int SpinRpm;								// Even if SpinRpmAvailable=true, SpinRpm could be zero. If that's the case, treat spin_rpm as UNAVAILABLE!
		public bool SpinIsEstimate;                             // If this value is true, treat spin as an estimate (typically from BST) 
		public bool SpinFromRctProcessing;                      // This can be ignored unless SpinIsEstimate is true. 
																// If SpinFromRctProcessing is true, the estimate was from RCT (ie sv2_v3) processing.
																// Otherwise, if SpinFromRctProcessing is false, the estimate was from BST (ie swing_batter) processing.
		public bool BackspinRpmAvailable;
		public int BackspinRpm;                         // RPM
		public bool SideSpinRpmAvailable;
		public int SideSpinRpm;                         // RPM
		public bool SpinAxisDegAvailable;
		public Single SpinAxisDeg;        // degrees
		public bool SpinLoftDegAvailable;
		public Single SpinLoftDeg;        // degrees

		public bool FlightTimeAvailable;
		public Single FlightTime;                      // seconds
		public bool TrackTimeAvailable;
		public Single TrackTime;                       // seconds
		public bool LateralCarryDistanceAvailable;
		public Single LateralCarryDistance;            // meter
		public bool MaxHeightAvailable ;
		public Single MaxHeight;                       // meter
		public bool ImpactElevDegAvailable;
		public Single ImpactElevDeg;                   // degrees

		public bool LandingVelocityAvailable;
		public Sport.Vector3F LandingVelocity;     // m/s at landing
		public bool LandingSpinAvailable;
		public Sport.Vector3F LandingSpinRpm;      // x=signed Roll Rpm, y=signed Pitch Rpm, z=signed Yaw Rpm at landing

		/// <summary>
		/// The native side supplies five coefficients per axis here.
		/// </summary>
		public Single[] PolyX;                 // coefficients for polynomial function with dimension 5 relative to ball start position, in meter.
		public Single[] PolyY;                 // coefficients for polynomial function with dimension 5 relative to ball start position, in meter.
		public Single[] PolyZ;                 // coefficients for polynomial function with dimension 5 relative to ball start position, in meter.

		public bool PreClubTimeAvailable;
		public Single PreClubTime;                     // seconds
		public bool PostClubTimeAvailable;
		public Single PostClubTime;                    // seconds
		/// <summary>
		/// The native side supplies three coefficients per axis here.
		/// </summary>
		public Single[] PreClubPolyX;                        // coefficients for polynomial function with dimension 3 relative to ball start position, in meter.
		public Single[] PostClubPolyX;                       // coefficients for polynomial function with dimension 3 relative to ball start position, in meter.
		public Single[] PreClubPolyY;                        // coefficients for polynomial function with dimension 3 relative to ball start position, in meter.
		public Single[] PostClubPolyY;                       // coefficients for polynomial function with dimension 3 relative to ball start position, in meter.
		public Single[] PreClubPolyZ;                        // coefficients for polynomial function with dimension 3 relative to ball start position, in meter.
		public Single[] PostClubPolyZ;                       // coefficients for polynomial function with dimension 3 relative to ball start position, in meter.

		public bool ClubSpeedPointsAvailable;  // True indicates PreClubNumSpeedPoints, PreClubNumAccelPoints, ClubSpeedPointsRaw*, 
		                                       //                ClubSpeedPointsSmooth*, ClubSpeedPointsAccel* are all valid.
		public Int32 PreClubNumSpeedPoints;    // Number of valid data points for ClubSpeedPointsSmooth*
		public Int32 PostClubNumSpeedPoints;   // Number of valid data points for ClubSpeedPointsSmooth*
		public Single[] ClubSpeedPointsRawTime;			// Max array size = 80
        public Single[] ClubSpeedPointsRawSpeed;		// Max array size = 80
        public Single[] ClubSpeedPointsSmoothTime;		// Max array size = 80
        public Single[] ClubSpeedPointsSmoothSpeed;		// Max array size = 80
        /// <summary>
        /// The acceleration counts cover ClubSpeedPointsAccelTime and ClubSpeedPointsAcceleration,
        /// not the speed arrays.
        /// </summary>
        public int PreClubNumAccelPoints;      // Number of valid data points for ClubSpeedPointsAccel*
        public int PostClubNumAccelPoints;     // Number of valid data points for ClubSpeedPointsAccel*
        public Single[] ClubSpeedPointsAccelTime;		// Max array size = 80
        public Single[] ClubSpeedPointsAcceleration;	// Max array size = 80

        public bool RollDistanceAvailable;
		public Single RollDistance;                     // meter
        public bool TotalDistanceAvailable;
		public Single TotalDistance;                    // meter
		public bool LateralTotalDistanceAvailable;
		public Single LateralTotalDistance;            // meter

		/// <summary>
		/// NumBounceRollPoints gives the valid prefix length of the four parallel BounceRoll
		/// arrays, up to 400. Zero means there are no points.
		/// </summary>
		public int NumBounceRollPoints;
		public Single[] BounceRollTime;		// Max array size = 400
		public Single[] BounceRollX;        // x - downrange,    meter
		public Single[] BounceRollY;        // y - lateral/cross range, meter
		public Single[] BounceRollZ;        // z - altitude,      meter

		public bool RightHandedShotClassificationAvailable;
		/// <summary>
		/// This is kept as a raw byte. It is not mapped to a managed enum here.
		/// </summary>
		public byte RightHandedShotClassification;       // GaldaRio::RightHandedShotClassification_t

		public bool CurveDistAvailable;
		public Single CurveDist;                                  // meter -- how far the ball curved over what the MBR would have predicted.

		public bool RetardationAvailable;
		public Single Retardation;                                // meter -- how far the ball retarded over what the MBR would have predicted.

		public bool ClubFaceImpactLocationAvailable;
		public Sport.Vector2F ClubFaceImpactLocation;      // x=toe/heel (meter), y=high/low (meter) relative to club head center. Heel and high are positive, toe and low are negative.
		public bool ClubFaceSizeAvailable;
		public Sport.Vector2F ClubFaceSize;                // x=width (meter), y=height (meter).

		public bool LuxEstimateAtHittingLocationAvailable;
		public Single LuxEstimateAtHittingLocation;       // LUX - an estimate of the light level at the ball impact location

		public bool ClubTypeEstimateFromImageAvailable;
		/// <summary>
		/// This is a raw int holding the native enum value.
		/// </summary>
		public int ClubTypeEstimateFromImage;     // An enum value from GaldaRio::ClubType_t

		// The following members should be IGNORED unless both SensorModel == GraspCore AND GaldaRio::GraspCoreDeviceType = GaldaRio::FusionInterpolator
		public bool FusionBallResult;
		public bool FusionClubResult;

		public bool CameraCentricResult;            // To be used with in-flight camera images for graphical display.
	}

	/// <summary>
	/// Golf short game results
	/// </summary>
	public struct GolfShortGameResult
	{
		/// <summary>
		/// Short-game results have no native counterpart in this file.
		/// </summary>
		public string Guid;						// up to 255 characters in length
		public string TriggerDateTime;          // in UTC
		public byte SensorModel;

		/// <summary>
		/// Both epoch times are doubles, seconds since the epoch.
		/// </summary>
		public double T0EpochTimeS;			// in UTC
		public double TriggerEpochTimeS;	// in UTC

		public bool LaunchSpeedAvailable;
		public Single LaunchSpeed;                     // m/s

		public bool RollSpeedAvailable;
		public Single RollSpeed;                       // m/s

		public bool RollDistanceAvailable;
		public Single RollDistance;                    // meters

		public bool SkidDistanceAvailable;
		public Single SkidDistance;                    // meters

		public bool TotalDistanceAvailable;
		public Single TotalDistance;                   // meters

		public bool RollRetardationAvailable;
		public Single RollRetardation;                 // m/s^2

		public bool SkidRetardationAvailable;
		public Single SkidRetardation;                 // m/s^2

		public bool LaunchAzimDegAvailable;
		public Single LaunchAzimDeg;                   // degrees

		public int BounceCount ;
		/// <summary>
		/// BounceCount gives how many leading entries of BounceDistances are valid.
		/// </summary>
		public Single[] BounceDistances;	// max 30 (max 29 should be relevant) relative to ball start position, in meter.

		public bool StimpDistanceAvailable;
		public Single StimpDistance;                   // meters

		public bool ClubHeadSpeedAvailable;
		public Single ClubHeadSpeed;					// m/s - impact speed*

		public bool SmashAvailable;
		/// <summary>
		/// Smash is launch speed divided by impact speed. For example, 3.0 m/s over 2.0 m/s gives
		/// 1.5.
		/// </summary>
		public Single Smash;							// unitless - launch speed/impact speed

		/// <summary>
		/// NumBallSpeedProfilePoints gives the valid prefix of the three parallel profile arrays,
		/// where index i is one sample.
		/// </summary>
		public int NumBallSpeedProfilePoints;
		public Single[] BallSpeedProfileTime;	// seconds
		public Single[] BallSpeedProfileDist;	// meters
		public Single[] BallSpeedProfileVel;	// m/s

		/// <summary>
		/// NumBallTrajectoryPoints gives the valid prefix of the four parallel trajectory arrays.
		/// </summary>
		public int NumBallTrajectoryPoints;
		public Single[] BallTrajectoryT;		// seconds
		public Single[] BallTrajectoryX;        // meters - x
		public Single[] BallTrajectoryY;		// meters - y
		public Single[]	BallTrajectoryZ;		// meters - z

		public bool FusionResult;

		public bool CameraCentricResult;                // To be used with in-flight camera images for graphical display.

		/*
		note:
		*impact speed is green card speed if radar exists
		*/
	}

	/// <summary>
	/// Native golf partial result
	/// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NativeGolfPartialResult
    {
        /// <summary>
        /// The field order, types and fixed sizes of this struct must match the native
        /// partial-result layout exactly. Sequential layout means every field lands at the next
        /// aligned offset, so inserting, removing or reordering a member shifts all later offsets
        /// and the native data is read into the wrong fields. This struct is the exchange form;
        /// GolfPartialResult is the managed form that holds the same values.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] Guid;
        /// <summary>
        /// Like Guid, this is a fixed 255-byte ANSI buffer rather than a string, so the layout size
        /// does not depend on the text. Any text shorter than 255 bytes is padded. Converting it to
        /// a string has to stop at the first zero byte, or the padding ends up in the text.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] TriggerDateTime;	// in UTC
        /// <summary>
        /// A single byte at this offset is followed by a one-byte bool and then a Single. Under
        /// sequential layout, padding is inserted before each Single to align it to four bytes, and
        /// the native side has to use the same packing.
        /// </summary>
        public byte SensorModel;

        /// <summary>
        /// UnmanagedType.I1 marshals this bool as one byte. The default for bool in a marshaled
        /// struct is a four-byte value, so dropping this attribute on any bool changes the size of
        /// the struct and every offset after it.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool ClubSpeedAvailable;
        public Single ClubSpeed;                       // m/s
        [MarshalAs(UnmanagedType.I1)]
        public bool ClubSpeedPostAvailable;
        public Single ClubSpeedPost;                    // m/s
        [MarshalAs(UnmanagedType.I1)]
        public bool ClubPathDegAvailable;
        public Single ClubPathDeg;                     // degrees
        [MarshalAs(UnmanagedType.I1)]
        public bool AttackAngleDegAvailable;
        public Single AttackAngleDeg;                  // degrees
        [MarshalAs(UnmanagedType.I1)]
        public bool ClubFaceAngleDegAvailable;
        public Single ClubFaceAngleDeg;                // degrees
        [MarshalAs(UnmanagedType.I1)]
        public bool ClubFaceRelativeToPathDegAvailable;
        public Single ClubFaceRelativeToPathDeg;       // degrees
        [MarshalAs(UnmanagedType.I1)]
        public bool DynamicLoftDegAvailable;
        public Single DynamicLoftDeg;                  // degrees
        [MarshalAs(UnmanagedType.I1)]
        public bool SwingPlaneAvailable;
        public Single SwingPlaneTiltDeg;               // degrees
        public Single SwingPlaneRotationDeg;           // degrees
        [MarshalAs(UnmanagedType.I1)]
        public bool ClubLowPointAvailable;
        public Single ClubLowPoint;                    // meter - relative to ball start location

        [MarshalAs(UnmanagedType.I1)]
        public bool LaunchSpeedAvailable;
        public Single LaunchSpeed;                      // m/s
        [MarshalAs(UnmanagedType.I1)]
        public bool LaunchElevDegAvailable;
        public Single LaunchElevDeg;                   // degrees
        [MarshalAs(UnmanagedType.I1)]
        public bool LaunchAzimDegAvailable;
        public Single LaunchAzimDeg;                   // degrees
        [MarshalAs(UnmanagedType.I1)]
        public bool SmashFactorAvailable;
        public Single SmashFactor;                     // unitless

        [MarshalAs(UnmanagedType.I1)]
        public bool SpinRpmAndEstimateAvailable;	// True => spin_rpm and spin_is_estimate are both valid
        /// <summary>
        /// SpinRpm is only meaningful when SpinRpmAndEstimateAvailable is true and the value is not
        /// zero. A zero here has to be treated the same as unavailable, even when the flag is set.
        /// </summary>
        public Int32 SpinRpm;						// Even if SpinRpmAvailable=true, SpinRpm could be zero. If that's the case, treat spin_rpm as UNAVAILABLE!
        [MarshalAs(UnmanagedType.I1)]
        public bool SpinIsEstimate;					// If this value is true, treat spin as an estimate (typically from BST) 
        [MarshalAs(UnmanagedType.I1)]
        public bool SpinFromRctProcessing;			// This can be ignored unless SpinIsEstimate is true. 
                                                    // If SpinFromRctProcessing is true, the estimate was from RCT (ie sv2_v3) processing.
                                                    // Otherwise, if SpinFromRctProcessing is false, the estimate was from BST (ie swing_batter) processing.
        [MarshalAs(UnmanagedType.I1)]
        public bool SpinLoftDegAvailable;
        public Single SpinLoftDeg;                     // degrees

        [MarshalAs(UnmanagedType.I1)]
        public bool PreClubTimeAvailable;
        public Single PreClubTime;                     // seconds
        [MarshalAs(UnmanagedType.I1)]
        public bool PostClubTimeAvailable;
        public Single PostClubTime;                    // seconds
        /// <summary>
        /// SizeConst = 3 fixes exactly three coefficients per axis for the pre-club and post-club
        /// polynomials. When the managed array is marshaled out, it must have at least three
        /// elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Single[] PreClubPolyX;                  // with dimension 3
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Single[] PostClubPolyX;                 // with dimension 3
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Single[] PreClubPolyY;                  // with dimension 3
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Single[] PostClubPolyY;                 // with dimension 3
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Single[] PreClubPolyZ;                  // with dimension 3
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Single[] PostClubPolyZ;                 // with dimension 3

        /// <summary>
        /// This is the last field, so its offset depends on every field above it.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool CameraCentricResult;			// To be used with downswing camera images for graphical display.
    }

	/// <summary>
	/// Native golf real-time result
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct NativeGolfRealtimeResult
{
    /// <summary>
    /// This is the native real-time-result layout, mirrored by GolfRealtimeResult, and the same
    /// rules apply: the order, the I1 bools and the 255-byte ANSI buffers must all match the native
    /// definition.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
    public byte[] Guid;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
    public byte[] TriggerDateTime;	// in UTC
    public byte SensorModel;

    [MarshalAs(UnmanagedType.I1)]
    public bool FlightTimeAvailable;
    public Single FlightTime;                       // seconds
    [MarshalAs(UnmanagedType.I1)]
    public bool TrackTimeAvailable;
    public Single TrackTime;                        // seconds

    /// <summary>
    /// The flight polynomial has five coefficients per axis, fixed by SizeConst. That is different
    /// from the three used for the club-path polynomials.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
    public Single[] PolyX;							// with dimension 5
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
    public Single[] PolyY;							// with dimension 5
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
    public Single[] PolyZ;							// with dimension 5
    [MarshalAs(UnmanagedType.I1)]
    public bool StartPositionAvailable;
    /// <summary>
    /// Vector3F is embedded inline, so its own layout becomes part of this struct's layout.
    /// Changing Vector3F changes this struct too.
    /// </summary>
    public Sport.Vector3F StartPosition;            // meter - FLM in-flight coordinate system, with x=0 at ball location, i.e., rel to ball start position

    [MarshalAs(UnmanagedType.I1)]
    public bool BackspinRpmAvailable;
    /// <summary>
    /// BackspinRpm is an Int32 here, while SideSpinRpm below is a Single. The native types have to
    /// stay in step with these.
    /// </summary>
    public Int32 BackspinRpm;                       // RPM
    [MarshalAs(UnmanagedType.I1)]
    public bool SideSpinRpmAvailable;
    public Single SideSpinRpm;                      // RPM
    [MarshalAs(UnmanagedType.I1)]
    public bool SpinAxisDegAvailable;
    public Single SpinAxisDeg;                      // degree

    [MarshalAs(UnmanagedType.I1)]
    public bool MaxHeightAvailable;
    public Single MaxHeight;                        // meter
    [MarshalAs(UnmanagedType.I1)]
    public bool CarryDistanceAvailable;
    public Single CarryDistance;                    // meter
    [MarshalAs(UnmanagedType.I1)]
    public bool LateralCarryDistanceAvailable;
    public Single LateralCarryDistance;             // meter

    [MarshalAs(UnmanagedType.I1)]
    public bool ImpactElevDegAvailable;
    public Single ImpactElevDeg;                    // degree

    [MarshalAs(UnmanagedType.I1)]
    public bool CameraCentricResult;                // To be used with in-flight camera images for graphical display.
}

	/// <summary>
	/// Native golf results
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NativeGolfResult
    {
        /// <summary>
        /// This is the native full-result layout, mirrored by GolfResult. It is by far the largest
        /// struct, because of the fixed 80-element and 400-element arrays. Every array is always
        /// marshaled at full size, whatever the count fields say.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] Guid;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] TriggerDateTime;          // in UTC
        public byte SensorModel;

        /// <summary>
        /// Two doubles follow a single byte, so sequential layout pads before them to align each to
        /// eight bytes. This is the first eight-byte field in the struct, and it affects the
        /// alignment of the whole struct.
        /// </summary>
        public Double T0EpochTimeS;			// in UTC
        public Double TriggerEpochTimeS;	// in UTC

        [MarshalAs(UnmanagedType.I1)]
        public bool StartPositionAvailable;
        public Sport.Vector3F StartPosition;		// meter - FLM in-flight coordinate system, with x=0 at ball location, i.e., rel to ball start position

        [MarshalAs(UnmanagedType.I1)]
        public bool ClubSpeedAvailable;
        public Single ClubSpeed;                        // m/s
        [MarshalAs(UnmanagedType.I1)]
        public bool ClubSpeedPostAvailable;
        public Single ClubSpeedPost;                    // m/s
        [MarshalAs(UnmanagedType.I1)]
        public bool ClubPathDegAvailable;
        public Single ClubPathDeg;       // degrees
        [MarshalAs(UnmanagedType.I1)]
        public bool AttackAngleDegAvailable;
        public Single AttackAngleDeg;                   // degrees
        [MarshalAs(UnmanagedType.I1)]
        public bool ClubFaceAngleDegAvailable;
        public Single ClubFaceAngleDeg;                // degrees
        [MarshalAs(UnmanagedType.I1)]
        public bool ClubFaceRelativeToPathDegAvailable;
        public Single ClubFaceRelativeToPathDeg;        // deg
        [MarshalAs(UnmanagedType.I1)]
        public bool DynamicLoftDegAvailable;
        public Single DynamicLoftDeg;                   // deg
        [MarshalAs(UnmanagedType.I1)]
        public bool SwingPlaneAvailable;
        public Single SwingPlaneTiltDeg;                // deg
        public Single SwingPlaneRotationDeg;            // deg
        [MarshalAs(UnmanagedType.I1)]
        public bool ClubLowPointAvailable;
        public Single ClubLowPoint;                     // meter - relative to ball start location

        [MarshalAs(UnmanagedType.I1)]
        public bool LaunchSpeedAvailable;
        public Single LaunchSpeed;                      // m/s
        [MarshalAs(UnmanagedType.I1)]
        public bool LaunchElevDegAvailable;
        public Single LaunchElevDeg;                    // deg
        [MarshalAs(UnmanagedType.I1)]
        public bool LaunchAzimDegAvailable;
        public Single LaunchAzimDeg;                    // deg
        [MarshalAs(UnmanagedType.I1)]
        public bool SmashFactorAvailable;
        public Single SmashFactor;                      // unitless

        [MarshalAs(UnmanagedType.I1)]
        public bool CarryDistanceAvailable;
        public Single CarryDistance;                    // meter

        [MarshalAs(UnmanagedType.I1)]
        public bool SpinRpMandEstimateAvailable;			// True => spin_rpm and spin_is_estimate are both valid
        public Int32 SpinRpm;								// Even if SpinRpmAvailable=true, SpinRpm could be zero. If that's the case, treat spin_rpm as UNAVAILABLE!
        [MarshalAs(UnmanagedType.I1)]
        public bool SpinIsEstimate;							// If this value is true, treat spin as an estimate (typically from BST) 
        [MarshalAs(UnmanagedType.I1)]
        public bool SpinFromRctProcessing;					// This can be ignored unless SpinIsEstimate is true. 
                                                            // If SpinFromRctProcessing is true, the estimate was from RCT (ie sv2_v3) processing.
                                                            // Otherwise, if SpinFromRctProcessing is false, the estimate was from BST (ie swing_batter) processing.
        [MarshalAs(UnmanagedType.I1)]
        public bool BackspinRpmAvailable;
        public Int32 BackspinRpm;                     // RPM
        [MarshalAs(UnmanagedType.I1)]
        public bool SidespinRpmAvailable;
        public Int32 SidespinRpm;                     // RPM
        [MarshalAs(UnmanagedType.I1)]
        public bool SpinAxisDegAvailable;
        public Single SpinAxisDeg;                      // degree
        [MarshalAs(UnmanagedType.I1)]
        public bool SpinLoftDegAvailable;               
        public Single SpinLoftDeg;                      // degree

        [MarshalAs(UnmanagedType.I1)]
        public bool FlightTimeAvailable;
        public Single FlightTime;                       // seconds
        [MarshalAs(UnmanagedType.I1)]
        public bool TrackTimeAvailable;
        public Single TrackTime;                        // seconds
        [MarshalAs(UnmanagedType.I1)]
        public bool LateralCarryDistanceAvailable;
        public Single LateralCarryDistance;             // meter
        [MarshalAs(UnmanagedType.I1)]
        public bool MaxHeightAvailable;
        public Single MaxHeight;                        // meter
        [MarshalAs(UnmanagedType.I1)]
        public bool ImpactElevDegAvailable;
        public Single ImpactElevDeg;                    // degrees
        [MarshalAs(UnmanagedType.I1)]
        public bool LandingVelocityAvailable;
        public Sport.Vector3F LandingVelocity;      // m/s at landing
        [MarshalAs(UnmanagedType.I1)]
        public bool LandingSpinAvailable;
        public Sport.Vector3F LandingSpinRpm;       // x=signed Roll (spin) Rpm, y=signed Pitch (spin) Rpm, z=signed Yaw (spin) Rpm % at landing

        /// <summary>
        /// The five-coefficient flight polynomials come first, followed by the three-coefficient
        /// pre-club and post-club polynomials. Their order must match the native struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public Single[] PolyX;							// with dimension 5
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public Single[] PolyY;							// with dimension 5
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public Single[] PolyZ;							// with dimension 5

        [MarshalAs(UnmanagedType.I1)]
        public bool PreClubTimeAvailable;
        public Single PreClubTime;                      // seconds
        [MarshalAs(UnmanagedType.I1)]
        public bool PostClubTimeAvailable;
        public Single PostClubTime;                     // seconds
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Single[] PreClubPolyX;					// with dimension 3
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Single[] PostClubPolyX;					// with dimension 3
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Single[] PreClubPolyY;					// with dimension 3
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Single[] PostClubPolyY;					// with dimension 3
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Single[] PreClubPolyZ;					// with dimension 3
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Single[] PostClubPolyZ;					// with dimension 3

        [MarshalAs(UnmanagedType.I1)]
        public bool ClubSpeedPointsAvailable;  // True indicates PreClubNumSpeedPoints, PreClubNumAccelPoints, ClubSpeedPointsRaw*, 
                                               //                ClubSpeedPointsSmooth*, ClubSpeedPointsAccel* are all valid.
        public Int32 PreClubNumSpeedPoints;    // Number of valid data points for ClubSpeedPointsSmooth*
        public Int32 PostClubNumSpeedPoints;   // Number of valid data points for ClubSpeedPointsSmooth*
        /// <summary>
        /// All four speed arrays are fixed at 80 elements. Only the leading entries indicated by
        /// the counts carry data, and the remainder is unspecified.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
        public Single[] ClubSpeedPointsRawTime;						// Max array size = 80
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
        public Single[] ClubSpeedPointsRawSpeed;					// Max array size = 80
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
        public Single[] ClubSpeedPointsSmoothTime;					// Max array size = 80
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
        public Single[] ClubSpeedPointsSmoothSpeed;					// Max array size = 80
        /// <summary>
        /// The acceleration points have their own counts, separate from the speed counts, and they
        /// index ClubSpeedPointsAccelTime and ClubSpeedPointsAcceleration.
        /// </summary>
        public Int32 PreClubNumAccelPoints;					// Number of valid data points for ClubSpeedPointsAccel*
        public Int32 PostClubNumAccelPoints;				// Number of valid data points
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
        public Single[] ClubSpeedPointsAccelTime;					// Max array size = 80
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
        public Single[] ClubSpeedPointsAcceleration;				// Max array size = 80

        [MarshalAs(UnmanagedType.I1)]
        public bool RollDistanceAvailable;
        public Single RollDistance;                     // meter
        [MarshalAs(UnmanagedType.I1)]
        public bool TotalDistanceAvailable;
        public Single TotalDistance;                    // meter
        [MarshalAs(UnmanagedType.I1)]
        public bool LateralTotalDistanceAvailable;
        public Single LateralTotalDistance;             // meter

        /// <summary>
        /// NumBounceRollPoints gives how many leading entries of the four BounceRoll arrays are
        /// valid. It is bounded by their fixed size of 400. There is no availability flag, so a
        /// count of zero means there are no bounce-roll points.
        /// </summary>
        public Int32 NumBounceRollPoints;
        /// <summary>
        /// The four arrays run in parallel, so index i in Time, X, Y and Z describes the same
        /// sample.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 400)]
        public Single[] BounceRollTime;					// Max number of element = 400
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 400)]
        public Single[] BounceRollX;					// Max number of element = 400, x - downrange,    meter
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 400)]
        public Single[] BounceRollY;					// Max number of element = 400, y - lateral /cross range, meter
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 400)]
        public Single[] BounceRollZ;					// Max number of element = 400, z - altitude,      meter

        [MarshalAs(UnmanagedType.I1)]
        public bool RightHandedShotClassificationAvailable;
        /// <summary>
        /// This is a raw byte holding a native enum value. It is kept as a byte so that it keeps
        /// its one-byte size in the layout.
        /// </summary>
        public Byte RightHandedShotClassification;       // GaldaRio::RightHandedShotClassification_t

        [MarshalAs(UnmanagedType.I1)]
        public bool CurveDistAvailable;
        public Single CurveDist;                                  // meter -- how far the ball curved over what the MBR would have predicted.

        [MarshalAs(UnmanagedType.I1)]
        public bool RetardationAvailable;
        public Single Retardation;                                // meter -- how far the ball retarded over what the MBR would have predicted.

        [MarshalAs(UnmanagedType.I1)]
        public bool ClubFaceImpactLocationAvailable;
        /// <summary>
        /// Vector2F is inline, so its layout is part of this struct.
        /// </summary>
        public Sport.Vector2F ClubFaceImpactLocation;    // x=toe/heel (meter), y=high/low (meter) relative to club head center. Heel and high are positive, toe and low are negative.
        [MarshalAs(UnmanagedType.I1)]
        public bool ClubFaceSizeAvailable;
        public Sport.Vector2F ClubFaceSize;              // x=width (meter), y=height (meter).

        [MarshalAs(UnmanagedType.I1)]
        public bool LuxEstimateAtHittingLocationAvailable;
        public Single LuxEstimateAtHittingLocation;       // LUX - an estimate of the light level at the ball impact location

        [MarshalAs(UnmanagedType.I1)]
        public bool ClubTypeEstimateFromImageAvailable;
        /// <summary>
        /// This is an Int32 holding a native enum value. Keeping it at four bytes preserves the
        /// offset of the Fusion flags that follow.
        /// </summary>
        public Int32 ClubTypeEstimateFromImage;     // An enum value from GaldaRio::ClubType_t

        // The following members should be IGNORED unless both SensorModel == GraspCore AND GaldaRio::GraspCoreDeviceType = GaldaRio::FusionInterpolator
        [MarshalAs(UnmanagedType.I1)]
        public bool FusionBallResult;
        [MarshalAs(UnmanagedType.I1)]
        public bool FusionClubResult;
        // End of members that are only if GaldaRio::GraspCoreDeviceType = GaldaRio::FusionInterpolator

        [MarshalAs(UnmanagedType.I1)]
        public bool CameraCentricResult;					// To be used with in-flight camera images for graphical display.
    }
}
