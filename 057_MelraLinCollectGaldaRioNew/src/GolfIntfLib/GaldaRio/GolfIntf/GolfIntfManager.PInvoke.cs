/*
 * Wraps the exports of a native golf library in a managed class. LoadGolfLibrary looks up each
 * export by name in GolfIntfLib.dll and stores it in a static delegate field, and the public
 * methods forward their arguments to those delegates, copying strings and grids between managed
 * arrays and native buffers. Static methods need only a loaded library; instance methods also pass
 * the native Handle that the constructor gets from one of four factory exports. The constructor
 * registers six static callbacks whose context is a weak GCHandle to the object, and each callback
 * finds the object again and raises a managed event through its Dispatcher. Most wrappers check
 * Loaded and return a fixed default when the library is absent, and the finalizer releases the
 * native instance and the handle.
 */
using System;
using System.Runtime.InteropServices;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.SportIntf;
using System.Text;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.GolfIntf
{
    /// <summary>
    /// Sealed subclass of SportIntfManager that adds the golf calls. Loaded, Handle, Dispatcher,
    /// Disposing, CrashHandlerLocation, CoreApplicationReference, SetupBase, Disarm,
    /// CloseConnection and LoadSportLibrary are not declared in this class, so they come from the
    /// base. Each object owns one native golf instance. All objects share the delegates loaded into
    /// the static fields.
    /// </summary>
    public sealed class GolfIntfManager : SportIntfManager
    {
        //----------------Constants-----------------
        public const int GpmUnknown = -1;
        /// <summary>
        /// Processing-mode ids passed as plain ints to SetGolfProcessingMode, RecommendedTilt,
        /// MaxTargetRotationDeg, SensorModelDoesSupportGolfProcessingMode and
        /// GolfProcessingModeString. The values run without gaps from 0 to 16. GpmUnknown above is
        /// -1 and lies outside that range.
        /// </summary>
        public const int GpmOutdoor = 0;
        public const int GpmIndoor = 1;
        public const int GpmLongIndoor = 2;
        public const int GpmShortIndoor = 3;
        public const int GpmClubSwingOnly = 4;
        public const int GpmSimulatorChipping = 5;
        public const int GpmSimulatorPutting = 6;
        public const int GpmCaptureReferenceSpectrum = 7;
        public const int GpmSimulatorFastPutting = 8;
        public const int GpmOutdoorWithPartial = 9;
        public const int GpmEnviromentalModePutting = 10;
        public const int GpmEnviromentalModeFastPutting = 11;
        public const int GpmEnviromentalModeChipping = 12;
        public const int GpmEnviromentalModeBriteTix = 13;
        public const int GpmShortGamePutting = 14;
        public const int GpmShortGameChippingIndoor = 15;
        public const int GpmShortGameChippingOutdoor = 16;

        /// <summary>
        /// 17 equals the count of mode constants from GpmOutdoor (0) to GpmShortGameChippingOutdoor
        /// (16); GpmUnknown is not counted. A caller looping from 0 to NumberGolfProcessingModes -
        /// 1 visits exactly those seventeen ids.
        /// </summary>
        private const uint NumberOfGolfProcessingModes = 17u;
        /// <summary>
        /// Club types are plain ints in this class, with no named constants. The valid indexes are
        /// 0 to 3, and ClubTypeString asks the native library for the text of each one.
        /// </summary>
        private const uint NumberOfGolfClubTypes = 4u;
        /// <summary>
        /// Ball types are likewise bare ints, 0 and 1, passed to SetBallType and BallTypeString.
        /// BallType returns -1 when the library isn't loaded, which falls outside this range.
        /// </summary>
        private const uint NumberOfGolfBallTypes = 2u;


        //---------------Fields--------------
        #region Fields
        private static NewGolfInstanceDelegate _newGolfInstanceFunc;
        /// <summary>
        /// These delegate fields are assigned together at the end of LoadGolfLibrary, after every
        /// export has been found. Until then each is null, which is why most wrappers test Loaded
        /// before calling one. The fields are static, so every GolfIntfManager shares the single
        /// loaded library rather than loading it again.
        /// </summary>
        private static NewGolfInstanceWithCoreApplicationReferenceDelegate _newGolfInstanceWithCoreApplicationReferenceFunc;
        /// <summary>
        /// The four factory delegates differ only in their optional inputs: a core application
        /// reference, a crash handler location, both, or neither. The constructor picks one of the
        /// four from those two inherited values.
        /// </summary>
        private static NewGolfInstanceWithCrashHandlerDelegate _newGolfInstanceWithCrashHandlerFunc;
        private static NewGolfInstanceWithCoreApplicationReferenceAndCrashHandlerDelegate _newGolfInstanceWithCoreApplicationReferenceAndCrashHandlerFunc;
        /// <summary>
        /// Used only in the finalizer, where it releases the native instance whose Handle this
        /// object got from a factory.
        /// </summary>
        private static DisposeGolfInstanceDelegate _disposeGolfInstanceFunc;
        private static GetGolfControllerVersionDelegate _getGolfControllerVersionFunc;
        private static GetFusionCameraConfigurationDelegate _getFusionCameraConfigurationFunc;
        private static RecommendedTiltDelegate _recommendedTiltFunc;
        private static RecommendedMinMaxTiltDelegate _recommendedMinMaxTiltFunc;
        private static RecommendedRollDelegate _recommendedRollFunc;
        private static RecommendedRollToleranceDelegate _recommendedRollToleranceFunc;
        private static SensorModelDoesSupportGolfProcessingModeDelegate _sensorModelDoesSupportGolfProcessingModeFunc;
        private static RotateRealtimeResultToTargetDelegate _rotateRealtimeResultToTargetFunc;
        private static RotateResultNoRollToTargetDelegate _rotateResultNoRollToTargetFunc;
        private static RotateResultWithRollToTargetDelegate _rotateResultWithRollToTargetFunc;
        private static CalculateClubSpeedAndAccelerationProfilesDelegate _calculateClubSpeedAndAccelerationProfilesFunc;
        private static AirPressureBarFromAltitudeDelegate _airPressureBarFromAltitudeFunc;
        private static DefaultTemperatureDegCDelegate _defaultTemperatureDegCFunc;
        private static DefaultRelativeHumidityDelegate _defaultRelativeHumidityFunc;
        private static SpinAxisFromDPlaneDelegate _spinAxisFromDPlaneFunc;
        private static RunFlightModelDelegate _runFlightModelFunc;
        private static RunRollModelDelegate _runRollModelFunc;
        private static DriverOptimizerDistanceGridForCarryDistanceDelegate _driverOptimizerDistanceGridForCarryDistanceFunc;
        private static DriverOptimizerDistanceGridForTotalDistanceDelegate _driverOptimizerDistanceGridForTotalDistanceFunc;
        private static DriverOptimizerPosterizedDistanceGridDelegate _driverOptimizerPosterizedDistanceGridFunc;
        private static DriverOptimizerFirstLevelImprovementForCarryDistanceDelegate _driverOptimizerFirstLevelImprovementForCarryDistanceFunc;
        private static DriverOptimizerFirstLevelImprovementForTotalDistanceDelegate _driverOptimizerFirstLevelImprovementForTotalDistanceFunc;
        private static RightHandedShotClassificationStringDelegate _rightHandedShotClassificationStringFunc;
        private static RightHandedToLeftHandedShotClassificationDelegate _rightHandedToLeftHandedShotClassificationFunc;
        private static GetWorldCamParamsDelegate _getWorldCamParamsFunc;
        private static CameraCentricParametersDelegate _cameraCentricParametersFunc;
        private static MaxTargetRotationDegDelegate _maxTargetRotationDegFunc;
        private static MaxElevCalibrationAngleDegDelegate _maxElevCalibrationAngleDegFunc;
        private static GetGolfProjectionPointsDelegate _getGolfProjectionPointsFunc;
        /// <summary>
        /// From here the fields mostly come in setter and getter pairs that take the instance
        /// Handle. Static helpers such as the string lookups and the model runs don't take a
        /// handle.
        /// </summary>
        private static SetGolfProcessingModeDelegate _setGolfProcessingModeFunc;
        private static GolfProcessingModeDelegate _golfProcessingModeFunc;
        private static GolfProcessingModeStringDelegate _golfProcessingModeStringFunc;
        private static SetNoRealtimeResultDelegate _setNoRealtimeResultFunc;
        private static NoRealtimeResultDelegate _noRealtimeResultFunc;
        private static SetSensorToTeeDistanceDelegate _setSensorToTeeDistanceFunc;
        private static SensorToTeeDistanceDelegate _sensorToTeeDistanceFunc;
        private static SetTeeSurfaceHeightDelegate _setTeeSurfaceHeightFunc;
        private static TeeSurfaceHeightDelegate _teeSurfaceHeightFunc;
        private static SensorHeightDelegate _sensorHeightFunc;
        private static SetCourseModeDelegate _setCourseModeFunc;
        private static CourseModeDelegate _courseModeFunc;
        private static SetAirPressureBarDelegate _setAirPressureBarFunc;
        private static AirPressureBarDelegate _airPressureBarFunc;
        private static SetTemperatureDegCDelegate _setTemperatureDegCFunc;
        private static TemperatureDegCDelegate _temperatureDegCFunc;
        private static SetRelativeHumidityPercentageDelegate _setRelativeHumidityPercentageFunc;
        private static RelativeHumidityPercentageDelegate _relativeHumidityPercentageFunc;
        private static SetWindSpeedDelegate _setWindSpeedFunc;
        private static WindSpeedDelegate _windSpeedFunc;
        private static SetWindDirectionAzimDegDelegate _setWindDirectionAzimDegFunc;
        private static WindDirectionAzimDegDelegate _windDirectionAzimDegFunc;
        private static SetGpsCompassHeadingDelegate _setGpsCompassHeadingFunc;
        private static SetClubTypeDelegate _setClubTypeFunc;
        private static ClubTypeDelegate _clubTypeFunc;
        private static ClubTypeStringDelegate _clubTypeStringFunc;
        private static SetAllowSlowClubSpeedDelegate _setAllowSlowClubSpeedFunc;
        private static AllowSlowClubSpeedDelegate _allowSlowClubSpeedFunc;
        private static SetNoOutdoorDirectSpinProcessDelegate _setNoOutdoorDirectSpinProcessFunc;
        private static NoOutdoorDirectSpinProcessDelegate _noOutdoorDirectSpinProcessFunc;
        private static SetRangeBallsDelegate _setRangeBallsFunc;
        private static RangeBallsDelegate _rangeBallsFunc;
        private static RctBallTypeAvailableDelegate _rctBallTypeAvailableFunc;
        private static SetBallTypeDelegate _setBallTypeFunc;
        private static BallTypeDelegate _ballTypeFunc;
        private static BallTypeStringDelegate _ballTypeStringFunc;
        private static ImpactLocationAvailableDelegate _impactLocationAvailableFunc;
        private static SetLandingHeightDelegate _setLandingHeightFunc;
        private static LandingHeightDelegate _landingHeightFunc;
        private static SetSideSpinScaleDelegate _setSideSpinScaleFunc;
        private static SideSpinScaleDelegate _sideSpinScaleFunc;
        private static SetOutdoorMinimumTrackPercentageDelegate _setOutdoorMinimumTrackPercentageFunc;
        private static OutdoorMinimumTrackPercentageDelegate _outdoorMinimumTrackPercentageFunc;
        private static SetDriverTeeHeightDelegate _setDriverTeeHeightFunc;
        private static DriverTeeHeightDelegate _driverTeeHeightFunc;
        private static SetTargetRotationDegDelegate _setTargetRotationDegFunc;
        private static TargetRotationDegDelegate _targetRotationDegFunc;
        private static SetSurfaceFirmnessIndexDelegate _setSurfaceFirmnessIndexFunc;
        private static SurfaceFirmnessIndexDelegate _surfaceFirmnessIndexFunc;
        private static SetStimpDistanceDelegate _setStimpDistanceFunc;
        private static StimpDistanceDelegate _stimpDistanceFunc;
        private static SetFaceImpactCalibrationDelegate _setFaceImpactCalibrationFunc;
        private static FaceImpactCalibrationDelegate _faceImpactCalibrationFunc;
        private static SetOperatorTagBallNameDelegate _setOperatorTagBallNameFunc;
        private static GetOperatorTagBallNameDelegate _getOperatorTagBallNameFunc;
        private static SetOperatorTagClubNameDelegate _setOperatorTagClubNameFunc;
        private static GetOperatorTagClubNameDelegate _getOperatorTagClubNameFunc;
        private static SetOperatorTagPlayerNameDelegate _setOperatorTagPlayerNameFunc;
        private static GetOperatorTagPlayerNameDelegate _getOperatorTagPlayerNameFunc;
        private static SetOperatorTagPlayerIDDelegate _setOperatorTagPlayerIDFunc;
        private static GetOperatorTagPlayerIDDelegate _getOperatorTagPlayerIDFunc;
        private static SetOperatorTagPlayerHandednessDelegate _setOperatorTagPlayerHandednessFunc;
        private static GetOperatorTagPlayerHandednessDelegate _getOperatorTagPlayerHandednessFunc;
        private static SetOperatorTagMatchIDDelegate _setOperatorTagMatchIDFunc;
        private static GetOperatorTagMatchIDDelegate _getOperatorTagMatchIDFunc;
        private static SetOperatorTagRoundIDDelegate _setOperatorTagRoundIDFunc;
        private static GetOperatorTagRoundIDDelegate _getOperatorTagRoundIDFunc;
        private static SetOperatorTagHoleIDDelegate _setOperatorTagHoleIDFunc;
        private static GetOperatorTagHoleIDDelegate _getOperatorTagHoleIDFunc;
        private static SetOperatorTagBayIDDelegate _setOperatorTagBayIDFunc;
        private static GetOperatorTagBayIDDelegate _getOperatorTagBayIDFunc;
        /// <summary>
        /// The six registration delegates below are each called once per instance in the
        /// constructor. They give the native instance the function pointers that it calls back with
        /// results.
        /// </summary>
        private static SetOnGolfRealtimeResultDelegateDelegate _setOnGolfRealtimeResultDelegateFunc;
        private static SetOnGolfPartialResultDelegateDelegate _setOnGolfPartialResultDelegateFunc;
        private static SetOnGolfResultDelegateDelegate _setOnGolfResultDelegateFunc;
        private static SetOnGolfShortGameResultDelegateDelegate _setOnGolfShortGameResultDelegateFunc;
        private static SetOnGolfCaptureReferenceSpectrumCompleteDelegateDelegate _setOnGolfCaptureReferenceSpectrumCompleteDelegateFunc;
        private static SetOnGolfReprocessedFileParsedDelegateDelegate _setOnGolfReprocessedFileParsedDelegateFunc;
        #endregion


        //---------------Delegates--------------
        #region Delegates
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate nuint NewGolfInstanceDelegate(nuint context);
        /// <summary>
        /// Every export is declared Cdecl, while the result callbacks further down are StdCall.
        /// Each attribute has to match the calling convention of the native side, because on 32-bit
        /// x86 a mismatch leaves the stack unbalanced after the call.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate nuint NewGolfInstanceWithCoreApplicationReferenceDelegate(nuint context, nuint coreApplicationReference);
        /// <summary>
        /// Text goes to native as a ref byte to the first array element plus a byte count. The
        /// marshaller passes that element's address, so native sees the whole UTF-8 buffer. Native
        /// has to rely on size because the wrappers append no terminating zero.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate nuint NewGolfInstanceWithCrashHandlerDelegate(nuint context, ref byte crashHandlerLocation, int size);
        /// <summary>
        /// Combines the core application reference and crash handler inputs. The crash handler
        /// bytes follow the same ref byte plus length convention as the variant above.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate nuint NewGolfInstanceWithCoreApplicationReferenceAndCrashHandlerDelegate(nuint context, nuint coreApplicationReference, ref byte crashHandlerLocation, int size);
        /// <summary>
        /// Takes the handle returned by whichever factory created the instance. After this call the
        /// handle must not be passed to any other export.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void DisposeGolfInstanceDelegate(nuint handle);
        /// <summary>
        /// Native writes a text into a buffer supplied by the caller, which holds size bytes. The
        /// wrapper supplies a zeroed 255-byte array and passes 255 as the size.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void GetGolfControllerVersionDelegate(ref byte golfControllerVersionString, int size);
        /// <summary>
        /// [return: MarshalAs(I1)] reads the native result as a single byte, so any nonzero byte
        /// becomes true. Without it the marshaller would read a four-byte Win32 BOOL. cameraConfig
        /// and errorCode are ref, so native writes straight into the caller's variables.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool GetFusionCameraConfigurationDelegate(byte dspSensorModel, float sensorToTeeDistance, float tilt, [In] CameraParameters cameraParameters, ref CameraConfig cameraConfig, ref int errorCode);
        /// <summary>
        /// dspSensorModel is a single byte and the mode is an int taken from the Gpm constants. The
        /// result is a tilt value computed natively.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float RecommendedTiltDelegate(byte dspSensorModel, int golfProcessingMode);
        /// <summary>
        /// fusionRequired crosses as one byte because of I1. The four ref floats come back as the
        /// optimal and allowed tilt bounds.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void RecommendedMinMaxTiltDelegate(byte dspSensorModel, int golfProcessingMode, [MarshalAs(UnmanagedType.I1)] bool fusionRequired, ref float optimalMinTilt, ref float optimalMaxTilt, ref float allowedMinTilt, ref float allowedMaxTilt);
        /// <summary>
        /// Depends only on the sensor model, with no processing mode, unlike the tilt queries.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float RecommendedRollDelegate(byte dspSensorModel);
        /// <summary>
        /// Two ref outputs: the optimal and allowed roll tolerances for the given sensor model.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void RecommendedRollToleranceDelegate(byte dspSensorModel, ref float optimalRollTolerance, ref float allowedRollTolerance);
        /// <summary>
        /// One-byte bool result that reports whether the sensor model can run the given processing
        /// mode.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool SensorModelDoesSupportGolfProcessingModeDelegate(byte dspSensorModel, int golfProcessingMode);
        /// <summary>
        /// polyX, polyY and polyZ are passed by ref so native can rewrite them in place with the
        /// rotated values.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void RotateRealtimeResultToTargetDelegate(float targetRotationDeg, ref float polyX, ref float polyY, ref float polyZ);
        /// <summary>
        /// Mostly pairs of an availability flag passed by value and a value passed by ref. The flag
        /// tells native whether the value is meaningful, and ref lets native replace it with the
        /// rotated one. launchElevDeg and carryDistance are inputs only.
        /// rightHandedShotClassificationAvailable is itself ref, so native may change both the
        /// classification and whether it counts as available.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void RotateResultNoRollToTargetDelegate(float targetRotationDeg, [MarshalAs(UnmanagedType.I1)] bool launchAzimDegAvailable,
                                                                ref float launchAzimDeg,
                                                                [MarshalAs(UnmanagedType.I1)] bool launchElevDegAvailable,
                                                                float launchElevDeg,
                                                                [MarshalAs(UnmanagedType.I1)] bool carryDistanceAvailable,
                                                                float carryDistance,
                                                                [MarshalAs(UnmanagedType.I1)] bool lateralAvailable,
                                                                ref float lateral,
                                                                [MarshalAs(UnmanagedType.I1)] bool clubPathDegAvailable,
                                                                ref float clubPathDeg,
                                                                [MarshalAs(UnmanagedType.I1)] bool clubFaceAngleDegAvailable,
                                                                ref float clubFaceAngleDeg,
                                                                [MarshalAs(UnmanagedType.I1)] bool swingPlaneAvailable,
                                                                ref float swingPlaneRotationDeg,
                                                                [MarshalAs(UnmanagedType.I1)] bool landingVelocityAvailable,
                                                                ref Vector3F landingVelocity,
                                                                ref bool rightHandedShotClassificationAvailable,
                                                                ref byte rightHandedShotClassification,
                                                                [MarshalAs(UnmanagedType.I1)] bool flightTimeAvailable,
                                                                ref float polyX,
                                                                ref float polyY,
                                                                ref float polyZ,
                                                                [MarshalAs(UnmanagedType.I1)] bool preClubTimeAvailable,
                                                                [MarshalAs(UnmanagedType.I1)] bool postClubTimeAvailable,
                                                                ref float preClubPolyX,
                                                                ref float postClubPolyX,
                                                                ref float preClubPolyY,
                                                                ref float postClubPolyY,
                                                                ref float preClubPolyZ,
                                                                ref float postClubPolyZ);
        /// <summary>
        /// Starts like the no-roll variant but also takes a flightTime value. surfaceFirmnessIndex
        /// and backspinRpm follow as roll inputs. The trailing ref parameters receive roll, total
        /// and lateral total distances with their flags, the bounce/roll point count, and the
        /// bounce/roll time and X/Y/Z values.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void RotateResultWithRollToTargetDelegate(float targetRotationDeg,
                                                                    [MarshalAs(UnmanagedType.I1)] bool launchAzimDegAvailable,
                                                                ref float launchAzimDeg,
                                                                [MarshalAs(UnmanagedType.I1)] bool launchElevDegAvailable,
                                                                float launchElevDeg,
                                                                [MarshalAs(UnmanagedType.I1)] bool carryDistanceAvailable,
                                                                float carryDistance,
                                                                [MarshalAs(UnmanagedType.I1)] bool lateralCarryDistanceAvailable,
                                                                ref float lateralCarryDistance,
                                                                [MarshalAs(UnmanagedType.I1)] bool clubPathDegAvailable,
                                                                ref float clubPathDeg,
                                                                [MarshalAs(UnmanagedType.I1)] bool clubFaceAngleDegAvailable,
                                                                ref float clubFaceAngleDeg,
                                                                [MarshalAs(UnmanagedType.I1)] bool swingPlaneAvailable,
                                                                ref float swingPlaneRotationDeg,
                                                                [MarshalAs(UnmanagedType.I1)] bool landingVelocityAvailable,
                                                                ref Vector3F landingVelocity,
                                                                ref bool rightHandedShotClassificationAvailable,
                                                                ref byte rightHandedShotClassification,
                                                                [MarshalAs(UnmanagedType.I1)] bool flightTimeAvailable,
                                                                float flightTime,
                                                                ref float polyX,
                                                                ref float polyY,
                                                                ref float polyZ,
                                                                [MarshalAs(UnmanagedType.I1)] bool preClubTimeAvailable,
                                                                [MarshalAs(UnmanagedType.I1)] bool postClubTimeAvailable,
                                                                ref float preClubPolyX,
                                                                ref float postClubPolyX,
                                                                ref float preClubPolyY,
                                                                ref float postClubPolyY,
                                                                ref float preClubPolyZ,
                                                                ref float postClubPolyZ,
                                                                int surfaceFirmnessIndex,
                                                                float backspinRpm,
                                                                ref bool rollDistanceAvailable,
                                                                ref float rollDistance,
                                                                ref bool totalDistanceAvailable,
                                                                ref float totalDistance,
                                                                ref bool lateralTotalDistanceAvailable,
                                                                ref float lateralTotalDistance,
                                                                ref int numBounceRollPoints,
                                                                ref float bounceRollTime,
                                                                ref float bounceRollX,
                                                                ref float bounceRollY,
                                                                ref float bounceRollZ);
        /// <summary>
        /// Input goes by value and output by ref, so native fills the caller's output struct
        /// directly.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void CalculateClubSpeedAndAccelerationProfilesDelegate(GolfSmoothClubSpeedAndAccelerationInput input, ref GolfSmoothClubSpeedAndAccelerationOutput output);
        /// <summary>
        /// Static conversion from altitude to air pressure in bar. No instance handle is involved.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float AirPressureBarFromAltitudeDelegate(float altitude);
        /// <summary>
        /// Takes no arguments and returns the library's default temperature in degrees Celsius.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float DefaultTemperatureDegCDelegate();
        /// <summary>
        /// Takes no arguments and returns the library's default relative humidity.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float DefaultRelativeHumidityDelegate();
        /// <summary>
        /// Computes a spin axis from face angle, dynamic loft, club path and attack angle. All four
        /// are passed by value.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float SpinAxisFromDPlaneDelegate(float clubFaceAngleDeg, float dynamicLoftDeg, float clubPathDeg, float attackAngleDeg);
        /// <summary>
        /// Vector3F start position and the launch, spin and weather inputs go by value. The model
        /// result comes back through ref result, and the one-byte return reports whether the run
        /// succeeded.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool RunFlightModelDelegate(Vector3F startPosition, float launchSpeed, float launchAzimDeg, float launchElevDeg, float backspinRpm, float sideSpinRpm, float airPressureBar, float temperatureDegC, float relativeHumidity, float landingHeight, float windSpeed, float windDirectionAzimDeg, bool rangeBall, ref GolfIndoorModelResult result);
        /// <summary>
        /// Runs the roll model from landing spin, velocity and position on the given surface
        /// firmness index. It fills ref result and returns success as one byte.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool RunRollModelDelegate(int surfaceFirmnessIndex, Vector3F landingSpin, Vector3F landingVelocity, Vector3F landingPosition, ref GolfRollModelResult result);
        /// <summary>
        /// distanceGrid is a raw pointer to an unmanaged block that the wrapper allocates. Native
        /// fills launchElevDegPixelCount × backspinRpmPixelCount floats there. The two eval counts
        /// pass through unchanged and play no part in sizing the buffer on the managed side.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool DriverOptimizerDistanceGridForCarryDistanceDelegate(float launchSpeed, float minLaunchElevDeg, float maxLaunchElevDeg, int launchElevDegEvalCount, int launchElevDegPixelCount, float minBackspinRpm, float maxBackspinRpm, int backspinRpmEvalCount, int backspinRpmPixelCount, float airPressureBar, float temperatureDegC, float relativeHumidity, float landingHeight, float windSpeed, float windDirectionAzimDeg, bool rangeBall, IntPtr distanceGrid);
        /// <summary>
        /// Same as the carry version, with surfaceFirmnessIndex inserted before the grid pointer.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool DriverOptimizerDistanceGridForTotalDistanceDelegate(float launchSpeed, float minLaunchElevDeg, float maxLaunchElevDeg, int launchElevDegEvalCount, int launchElevDegPixelCount, float minBackspinRpm, float maxBackspinRpm, int backspinRpmEvalCount, int backspinRpmPixelCount, float airPressureBar, float temperatureDegC, float relativeHumidity, float landingHeight, float windSpeed, float windDirectionAzimDeg, bool rangeBall, int surfaceFirmnessIndex, IntPtr distanceGrid);
        /// <summary>
        /// The distance grid is a managed float[], which the marshaller passes as a pointer to its
        /// elements. The colour indexes are written to the unmanaged nint buffer that the wrapper
        /// allocates.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void DriverOptimizerPosterizedDistanceGridDelegate(float[]  distanceGrid, int launchElevDegPixelCount, int backspinRpmPixelCount, nint colorIndexes);
        /// <summary>
        /// Returns an improved launch elevation and backspin through the two trailing ref floats.
        /// The export has no success flag.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void DriverOptimizerFirstLevelImprovementForCarryDistanceDelegate(float launchSpeed, float launchElevDeg, float backspinRpm, float airPressureBar, float temperatureDegC, float relativeHumidity, float landingHeight, float windSpeed, float windDirectionAzimDeg, bool rangeBall, ref float improvedLaunchElevDeg, ref float improvedBackspinRpm);
        /// <summary>
        /// Total-distance version of the improvement call, which also takes surfaceFirmnessIndex.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void DriverOptimizerFirstLevelImprovementForTotalDistanceDelegate(float launchSpeed, float launchElevDeg, float backspinRpm, float airPressureBar, float temperatureDegC, float relativeHumidity, float landingHeight, float windSpeed, float windDirectionAzimDeg, bool rangeBall, int surfaceFirmnessIndex, ref float improvedLaunchElevDeg, ref float improvedBackspinRpm);
        /// <summary>
        /// Writes the text for a classification byte into a caller buffer of size bytes.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void RightHandedShotClassificationStringDelegate(byte rightHandedClassification, ref byte classificationString, int size);
        /// <summary>
        /// Maps a right-handed classification byte to its left-handed counterpart, one byte in and
        /// one byte out.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate byte RightHandedToLeftHandedShotClassificationDelegate(byte rightHandedClassification);
        /// <summary>
        /// Returns a nuint from native that this class neither interprets nor frees. Its first
        /// argument is named camParamsAntenna here.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate nuint GetWorldCamParamsDelegate(nuint camParamsAntenna, float sensorToTeeDistance, float sensorHeight, float tilt, float roll);
        /// <summary>
        /// Takes the instance handle and fills the caller's CameraParameters by ref.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void CameraCentricParametersDelegate(nuint handle, ref CameraParameters camParams);
        /// <summary>
        /// Per sensor model and processing mode limit, returned as a float.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float MaxTargetRotationDegDelegate(byte dspSensorModel, int golfProcessingMode);
        /// <summary>
        /// Per sensor model and processing mode limit for the elevation calibration angle.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float MaxElevCalibrationAngleDegDelegate(byte dspSensorModel, int golfProcessingMode);
        /// <summary>
        /// Each ref Vector2F after flagTop is the first element of a caller array. Native treats it
        /// as the start of pointCount points, so every one of those arrays must hold at least
        /// pointCount entries.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool GetGolfProjectionPointsDelegate(nuint camParamsWorld, byte dspSensorModel, float teeSurfaceHeight, float targetRotationDeg, float elevCalibrationAngleDeg, float flagDistance, int pointCount,
                                                               ref Vector2F flagBottom, ref Vector2F flagTop, ref Vector2F targetLinePoints, ref Vector2F ballPoints,
                                                               ref Vector2F hittingMatLeftLinePoints, ref Vector2F hittingMatTopLinePoints, ref Vector2F hittingMatRightLinePoints, ref Vector2F hittingMatBottomLinePoints);
        /// <summary>
        /// From here on most exports take the native instance handle first. They read or change
        /// that one instance's settings, not state shared by all instances.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetGolfProcessingModeDelegate(nuint handle, int golfProcessingMode);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int GolfProcessingModeDelegate(nuint handle);
        /// <summary>
        /// Static string lookup for a mode id. It uses the same buffer and size pattern as the
        /// other text exports and needs no handle.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void GolfProcessingModeStringDelegate(int golfProcessingMode, ref byte golfProcessingModeString, int size);
        /// <summary>
        /// The flag crosses as one byte because of I1, matching the one-byte return of the getter
        /// below.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetNoRealtimeResultDelegate(nuint handle, [MarshalAs(UnmanagedType.I1)] bool noRealtimeResult);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool NoRealtimeResultDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetSensorToTeeDistanceDelegate(nuint handle, float sensorToTeeDistance);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float SensorToTeeDistanceDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetTeeSurfaceHeightDelegate(nuint handle, float teeSurfaceHeight);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float TeeSurfaceHeightDelegate(nuint handle);
        /// <summary>
        /// Read-only: the library exports no setter for sensor height.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float SensorHeightDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetCourseModeDelegate(nuint handle, [MarshalAs(UnmanagedType.I1)] bool courseMode);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool CourseModeDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetAirPressureBarDelegate(nuint handle, float airPressureBar);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float AirPressureBarDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetTemperatureDegCDelegate(nuint handle, float temperatureDegC);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float TemperatureDegCDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetRelativeHumidityPercentageDelegate(nuint handle, float relativeHumidityPercentage);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float RelativeHumidityPercentageDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetWindSpeedDelegate(nuint handle, float windSpeed);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float WindSpeedDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetWindDirectionAzimDegDelegate(nuint handle, float windDirectionAzimDeg);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float WindDirectionAzimDegDelegate(nuint handle);
        /// <summary>
        /// Declared to return a float, unlike the other setters, and takes GPS latitude and
        /// longitude plus two compass headings.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float SetGpsCompassHeadingDelegate(nuint handle, float gpsLatitude, float gpsLongitude, float radarCompassHeading, float windCompassHeading);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetClubTypeDelegate(nuint handle, int clubType);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int ClubTypeDelegate(nuint handle);
        /// <summary>
        /// Static text lookup for a club type index; no handle is needed.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void ClubTypeStringDelegate(int clubType, ref byte clubTypeString, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetAllowSlowClubSpeedDelegate(nuint handle, [MarshalAs(UnmanagedType.I1)] bool allowSlowClubSpeed);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool AllowSlowClubSpeedDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetNoOutdoorDirectSpinProcessDelegate(nuint handle, [MarshalAs(UnmanagedType.I1)] bool noOutdoorDirectSpinProcess);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool NoOutdoorDirectSpinProcessDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetRangeBallsDelegate(nuint handle, [MarshalAs(UnmanagedType.I1)] bool rangeBalls);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool RangeBallsDelegate(nuint handle);
        /// <summary>
        /// Queries whether the instance reports the ball type as available, as a one-byte bool.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool RctBallTypeAvailableDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetBallTypeDelegate(nuint handle, int ballType);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int BallTypeDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void BallTypeStringDelegate(int ballType, ref byte ballTypeString, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal delegate bool ImpactLocationAvailableDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetLandingHeightDelegate(nuint handle, float landingHeight);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float LandingHeightDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetSideSpinScaleDelegate(nuint handle, float sideSpinScale);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float SideSpinScaleDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOutdoorMinimumTrackPercentageDelegate(nuint handle, float outdoorMinimumTrackPercentage);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float OutdoorMinimumTrackPercentageDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetDriverTeeHeightDelegate(nuint handle, float teeHeight);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float DriverTeeHeightDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetTargetRotationDegDelegate(nuint handle, float targetRotationDeg);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float TargetRotationDegDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetSurfaceFirmnessIndexDelegate(nuint handle, int surfaceFirmnessIndex);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int SurfaceFirmnessIndexDelegate(nuint handle);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetStimpDistanceDelegate(nuint handle, float stimpDistance);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate float StimpDistanceDelegate(nuint handle);
        /// <summary>
        /// Takes lateral and height calibration values together in one call.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetFaceImpactCalibrationDelegate(nuint handle, float lateralCalibration, float heightCalibration);
        /// <summary>
        /// Returns both calibration values through ref floats in a single call.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void FaceImpactCalibrationDelegate(nuint handle, ref float lateralCalibration, ref float heightCalibration);
        /// <summary>
        /// Every operator-tag setter and getter from here down uses the same ref byte plus size
        /// shape. Setters pass an encoded string and its byte length; getters pass an empty buffer
        /// and its capacity.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOperatorTagBallNameDelegate(nuint handle, ref byte ballName, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void GetOperatorTagBallNameDelegate(nuint handle, ref byte ballName, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOperatorTagClubNameDelegate(nuint handle, ref byte clubName, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void GetOperatorTagClubNameDelegate(nuint handle, ref byte clubName, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOperatorTagPlayerNameDelegate(nuint handle, ref byte playerName, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void GetOperatorTagPlayerNameDelegate(nuint handle, ref byte playerName, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOperatorTagPlayerIDDelegate(nuint handle, ref byte playerID, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void GetOperatorTagPlayerIDDelegate(nuint handle, ref byte playerID, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOperatorTagPlayerHandednessDelegate(nuint handle, ref byte playerHandedness, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void GetOperatorTagPlayerHandednessDelegate(nuint handle, ref byte playerHandedness, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOperatorTagMatchIDDelegate(nuint handle, ref byte matchID, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void GetOperatorTagMatchIDDelegate(nuint handle, ref byte matchID, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOperatorTagRoundIDDelegate(nuint handle, ref byte roundID, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void GetOperatorTagRoundIDDelegate(nuint handle, ref byte roundID, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOperatorTagHoleIDDelegate(nuint handle, ref byte holeID, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void GetOperatorTagHoleIDDelegate(nuint handle, ref byte holeID, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOperatorTagBayIDDelegate(nuint handle, ref byte bayID, int size);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void GetOperatorTagBayIDDelegate(nuint handle, ref byte bayID, int size);
        /// <summary>
        /// The result callbacks are StdCall while the registration exports are Cdecl. Native calls
        /// these with the context it received at creation, followed by the result struct passed by
        /// value.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        internal delegate void NativeGolfRealtimeResultDelegate(nuint context, NativeGolfRealtimeResult golfRealtimeResult);
        /// <summary>
        /// Registers the realtime callback for one instance. The delegate passed here is turned
        /// into a function pointer that native keeps.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOnGolfRealtimeResultDelegateDelegate(nuint handle, NativeGolfRealtimeResultDelegate golfRealtimeResultDelegate);
        /// <summary>
        /// Callback shape for partial results: the context plus a NativeGolfPartialResult passed by
        /// value.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        internal delegate void NativeGolfPartialResultDelegate(nuint context, NativeGolfPartialResult golfPartialResult);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOnGolfPartialResultDelegateDelegate(nuint handle, NativeGolfPartialResultDelegate golfPartialResultDelegate);
        /// <summary>
        /// Callback shape for final results: the context plus a NativeGolfResult passed by value.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        internal delegate void NativeGolfResultDelegate(nuint context, NativeGolfResult golfResult);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOnGolfResultDelegateDelegate(nuint handle, NativeGolfResultDelegate golfResultDelegate);
        /// <summary>
        /// Callback shape for short-game results: the context plus a NativeGolfShortGameResult
        /// passed by value.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        internal delegate void NativeGolfShortGameResultDelegate(nuint context, NativeGolfShortGameResult golfShortGameResult);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOnGolfShortGameResultDelegateDelegate(nuint handle, NativeGolfShortGameResultDelegate golfResultDelegate);
        /// <summary>
        /// Completion signal with no payload apart from the context.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        internal delegate void NativeGolfCaptureReferenceSpectrumCompleteDelegate(nuint context);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOnGolfCaptureReferenceSpectrumCompleteDelegateDelegate(nuint handle, NativeGolfCaptureReferenceSpectrumCompleteDelegate golfCaptureReferenceSpectrumCompleteDelegate);
        /// <summary>
        /// Reports the settings read from a reprocessed file as individual scalars. The three bools
        /// are one byte each because of I1.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        internal delegate void NativeGolfReprocessedFileParsedDelegate(nuint context, int processingMode, float sensorToTeeDistance, float teeSurfaceHeight, float airPressureBar, float temperatureDegC, float relativeHumidityPercentage, float windSpeed, float windDirectionAzimDeg, int clubType, [MarshalAs(UnmanagedType.I1)] bool allowSlowClubSpeed, [MarshalAs(UnmanagedType.I1)] bool noOutdoorDirectSpinProcess, [MarshalAs(UnmanagedType.I1)] bool rangeBall, int ballType, float landingHeight, float driverTeeHeight, float targetRotationDeg);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SetOnGolfReprocessedFileParsedDelegateDelegate(nuint handle, NativeGolfReprocessedFileParsedDelegate golfReprocessedFileParsedDelegate);
        #endregion

        #region Events
        /// <summary>
        /// Public handler types. Each passes the manager as the first argument, so one handler
        /// attached to several managers can tell which one fired.
        /// </summary>
        public delegate void GolfRealtimeResultDelegate(GolfIntfManager golfIntfManager, GolfRealtimeResult golfRealtimeResult);
        /// <summary>
        /// Raised only inside GolfRealtimeResult, which hands it to Dispatcher.Invoke. Subscribers
        /// receive managed results that have already been converted from native.
        /// </summary>
        public event GolfRealtimeResultDelegate OnGolfRealtimeResultEvent;

        /// <summary>
        /// Partial results reach subscribers through the same Dispatcher path as realtime results.
        /// </summary>
        public delegate void GolfPartialResultDelegate(GolfIntfManager golfIntfManager, GolfPartialResult golfPartialResult);
        public event GolfPartialResultDelegate OnGolfPartialResultEvent;

        /// <summary>
        /// Final shot results reach subscribers through the same path, converted by
        /// GolfResultHelper before dispatch.
        /// </summary>
        public delegate void GolfResultDelegate(GolfIntfManager golfIntfManager, GolfResult golfResult);
        public event GolfResultDelegate OnGolfResultEvent;

        /// <summary>
        /// Short-game results reach subscribers through the same path, converted by
        /// GolfShortGameResultHelper.
        /// </summary>
        public delegate void GolfShortGameResultDelegate(GolfIntfManager golfIntfManager, GolfShortGameResult golfShortGameResult);
        public event GolfShortGameResultDelegate OnGolfShortGameResultEvent;

        /// <summary>
        /// Carries no data beyond the sender. It reports that native finished capturing a reference
        /// spectrum.
        /// </summary>
        public delegate void GolfCaptureReferenceSpectrumCompleteDelegate(GolfIntfManager golfIntfManager);
        public event GolfCaptureReferenceSpectrumCompleteDelegate OnGolfCaptureReferenceSpectrumCompleteEvent;

        /// <summary>
        /// Mirrors the native parsed-file callback, with the context replaced by the manager.
        /// GolfReprocessedFileParsed forwards the values by position, so this parameter list has to
        /// keep the same order as NativeGolfReprocessedFileParsedDelegate.
        /// </summary>
        public delegate void GolfReprocessedFileParsedDelegate(GolfIntfManager golfIntfManager, int processingMode, float sensorToTeeDistance, float teeSurfaceHeight, float airPressureBar, float temperatureDegC, float relativeHumidityPercentage, float windSpeed, float windDirectionAzimDeg, int clubType, bool allowSlowClubSpeed, bool noOutdoorDirectSpinProcess, bool rangeBall, int ballType, float landingHeight, float driverTeeHeight, float targetRotationDeg);
        public event GolfReprocessedFileParsedDelegate OnGolfReprocessedFileParsedEvent;
        #endregion


        //--------------Properties-------------
        #region Properties
        public uint NumberGolfProcessingModes => NumberOfGolfProcessingModes;
        public uint NumberGolfClubTypes => NumberOfGolfClubTypes;
        public uint NumberGolfBallTypes => NumberOfGolfBallTypes;
        #endregion


        //--------------Methods---------------
        #region Methods
        public static void GetGolfControllerVersion(out string golfControllerVersionString)
        {
            // A zeroed 255-byte buffer receives the native text, and the same 255 is passed as its
            // size. There is no Loaded check here: the delegate stays null until LoadGolfLibrary
            // succeeds, so the call throws NullReferenceException before that.
            byte[] golfControllerVersionBytes = new byte[255];
            // The second constructor argument turns off throwing on invalid bytes, so malformed
            // UTF-8 decodes to U+FFFD instead of raising. The first argument only affects
            // GetPreamble, which isn't used here.
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _getGolfControllerVersionFunc(ref golfControllerVersionBytes[0], 255);
            // GetString decodes all 255 bytes, so the unused zero bytes turn into NUL characters,
            // and Trim('\0') removes them from both ends. For a three-byte text, for example, the
            // buffer holds 3 bytes followed by 252 zeros, and the result is a three-character
            // string.
            golfControllerVersionString = utf8type.GetString(golfControllerVersionBytes).Trim('\0');
        }
        /// <summary>
        /// Both outputs are set before the call because C# requires out parameters to be assigned,
        /// and they then go to native by ref. Native fills cameraConfig and errorCode, and the bool
        /// reports success. errorCode starts at 0, so it reads 0 if native leaves it unchanged.
        /// There is no Loaded check.
        /// </summary>
        public static bool GetFusionCameraConfiguration(byte dspSensorModel, float sensorToTeeDistance, float tilt, CameraParameters cameraParameters, out CameraConfig cameraConfig, out int errorCode)
        {
            cameraConfig = new CameraConfig();
            errorCode = 0;
            return _getFusionCameraConfigurationFunc(dspSensorModel, sensorToTeeDistance, tilt, cameraParameters, ref cameraConfig, ref errorCode);
        }
        /// <summary>
        /// Direct pass-through with no Loaded check. It needs a successful LoadGolfLibrary first.
        /// </summary>
        public static float RecommendedTilt(byte dspSensorModel, int golfProcessingMode)
        {
            return _recommendedTiltFunc(dspSensorModel, golfProcessingMode);
        }
        /// <summary>
        /// The four refs go to native as is. Whatever the caller put in them can be overwritten
        /// with the optimal and allowed tilt bounds for the given sensor, mode and fusion
        /// requirement.
        /// </summary>
        public static void RecommendedMinMaxTilt(byte dspSensorModel, int golfProcessingMode, bool fusionRequired, ref float optimalMinTilt, ref float optimalMaxTilt, ref float allowedMinTilt, ref float allowedMaxTilt)
        {
            _recommendedMinMaxTiltFunc(dspSensorModel, golfProcessingMode, fusionRequired, ref optimalMinTilt, ref optimalMaxTilt, ref allowedMinTilt, ref allowedMaxTilt);
        }
        /// <summary>
        /// Direct pass-through, depending on the sensor model only.
        /// </summary>
        public static float RecommendedRoll(byte dspSensorModel)
        {
            return _recommendedRollFunc(dspSensorModel);
        }
        /// <summary>
        /// The caller's two floats are replaced in place with the optimal and allowed roll
        /// tolerances.
        /// </summary>
        public static void RecommendedRollTolerance(byte dspSensorModel, ref float optimalRollTolerance, ref float allowedRollTolerance)
        {
            _recommendedRollToleranceFunc(dspSensorModel, ref optimalRollTolerance, ref allowedRollTolerance);
        }
        /// <summary>
        /// Direct pass-through returning the native one-byte answer as a bool. Unguarded, like the
        /// other sensor queries above.
        /// </summary>
        public static bool SensorModelDoesSupportGolfProcessingMode(byte dspSensorModel, int golfProcessingMode)
        {
            return _sensorModelDoesSupportGolfProcessingModeFunc(dspSensorModel, golfProcessingMode);
        }
        /// <summary>
        /// Rotates the three realtime values in place. The caller's variables hold the rotated
        /// values after the call returns.
        /// </summary>
        public static void RotateRealtimeResultToTarget(float targetRotationDeg, ref float polyX, ref float polyY, ref float polyZ)
        {
            _rotateRealtimeResultToTargetFunc(targetRotationDeg, ref polyX, ref polyY, ref polyZ);
        }
        /// <summary>
        /// The no-roll variant takes a flightTimeAvailable flag but no flightTime value. The pre-
        /// and post-club values alternate by axis: preX, postX, preY, postY, preZ, postZ. Both the
        /// wrapper and the delegate depend on that order.
        /// </summary>
        public static void RotateResultNoRollToTarget(float targetRotationDeg, 
                                                      bool launchAzimDegAvailable,
                                                      ref float launchAzimDeg, 
                                                      bool launchElevDegAvailable,
                                                      float launchElevDeg, 
                                                      bool carryDistanceAvailable, 
                                                      float carryDistance,
                                                      bool lateralAvailable,
                                                      ref float lateral,
                                                      bool clubPathDegAvailable,
                                                      ref float clubPathDeg, 
                                                      bool clubFaceAngleDegAvailable, 
                                                      ref float clubFaceAngleDeg, 
                                                      bool swingPlaneAvailable,
                                                      ref float swingPlaneRotationDeg, 
                                                      bool landingVelocityAvailable,
                                                      ref Vector3F landingVelocity, 
                                                      ref bool rightHandedShotClassificationAvailable, 
                                                      ref byte rightHandedShotClassification, 
                                                      bool flightTimeAvailable,
                                                      ref float polyX, 
                                                      ref float polyY, 
                                                      ref float polyZ,
                                                      bool preClubTimeAvailable,
                                                      bool postClubTimeAvailable,
                                                      ref float preClubPolyX,
                                                      ref float postClubPolyX,
                                                      ref float preClubPolyY,
                                                      ref float postClubPolyY,
                                                      ref float preClubPolyZ,
                                                      ref float postClubPolyZ)
        {
            // Forwards every argument in declaration order without checking Loaded. Because so
            // many neighbouring parameters are ref float, reordering any of them here or in the
            // delegate would swap values without a compile error.
            _rotateResultNoRollToTargetFunc(targetRotationDeg, launchAzimDegAvailable, ref launchAzimDeg, launchElevDegAvailable, launchElevDeg, carryDistanceAvailable, carryDistance, lateralAvailable, ref lateral, clubPathDegAvailable, ref clubPathDeg, clubFaceAngleDegAvailable, ref clubFaceAngleDeg, swingPlaneAvailable, ref swingPlaneRotationDeg, landingVelocityAvailable, ref landingVelocity, ref rightHandedShotClassificationAvailable, ref rightHandedShotClassification, flightTimeAvailable, ref polyX, ref polyY, ref polyZ, preClubTimeAvailable, postClubTimeAvailable, ref preClubPolyX, ref postClubPolyX, ref preClubPolyY, ref postClubPolyY, ref preClubPolyZ, ref postClubPolyZ);
        }
        /// <summary>
        /// On top of the no-roll inputs it takes flightTime, surfaceFirmnessIndex and backspinRpm.
        /// It returns roll, total and lateral total distances, each with its own ref availability
        /// flag, plus the bounce/roll point count and the bounce/roll time and X/Y/Z values. The
        /// surface firmness used here is the argument, not the instance setting from
        /// SetSurfaceFirmnessIndex.
        /// </summary>
        public static void RotateResultWithRollToTarget(float targetRotationDeg,
                                                        bool launchAzimDegAvailable,
                                                        ref float launchAzimDeg,
                                                        bool launchElevDegAvailable,
                                                        float launchElevDeg,
                                                        bool carryDistanceAvailable,
                                                        float carryDistance,
                                                        bool lateralCarryDistanceAvailable,
                                                        ref float lateralCarryDistance, bool clubPathDegAvailable,
                                                        ref float clubPathDeg, bool clubFaceAngleDegAvailable,
                                                        ref float clubFaceAngleDeg, bool swingPlaneAvailable,
                                                        ref float swingPlaneRotationDeg, bool landingVelocityAvailable,
                                                        ref Vector3F landingVelocity,
                                                        ref bool rightHandedShotClassificationAvailable,
                                                        ref byte rightHandedShotClassification, 
                                                        bool flightTimeAvailable,
                                                        float flightTime,
                                                        ref float polyX,
                                                        ref float polyY,
                                                        ref float polyZ,
                                                        bool preClubTimeAvailable,
                                                        bool postClubTimeAvailable,
                                                        ref float preClubPolyX,
                                                        ref float postClubPolyX,
                                                        ref float preClubPolyY,
                                                        ref float postClubPolyY,
                                                        ref float preClubPolyZ,
                                                        ref float postClubPolyZ,
                                                        int surfaceFirmnessIndex,
                                                        float backspinRpm,
                                                        ref bool rollDistanceAvailable,
                                                        ref float rollDistance,
                                                        ref bool totalDistanceAvailable,
                                                        ref float totalDistance,
                                                        ref bool lateralTotalDistanceAvailable,
                                                        ref float lateralTotalDistance,
                                                        ref int numBounceRollPoints,
                                                        ref float bounceRollTime,
                                                        ref float bounceRollX,
                                                        ref float bounceRollY,
                                                        ref float bounceRollZ)
        {
            // Unguarded pass-through. The argument order must match
            // RotateResultWithRollToTargetDelegate exactly, including where flightTime sits just
            // before polyX.
            _rotateResultWithRollToTargetFunc(targetRotationDeg,
                                              launchAzimDegAvailable,
                                              ref launchAzimDeg,
                                              launchElevDegAvailable,
                                              launchElevDeg,
                                              carryDistanceAvailable,
                                              carryDistance,
                                              lateralCarryDistanceAvailable,
                                              ref lateralCarryDistance, clubPathDegAvailable,
                                              ref clubPathDeg, clubFaceAngleDegAvailable,
                                              ref clubFaceAngleDeg, swingPlaneAvailable,
                                              ref swingPlaneRotationDeg, landingVelocityAvailable,
                                              ref landingVelocity,
                                              ref rightHandedShotClassificationAvailable,
                                              ref rightHandedShotClassification, flightTimeAvailable,
                                              flightTime,
                                              ref polyX,
                                              ref polyY,
                                              ref polyZ,
                                              preClubTimeAvailable,
                                              postClubTimeAvailable,
                                              ref preClubPolyX,
                                              ref postClubPolyX,
                                              ref preClubPolyY,
                                              ref postClubPolyY,
                                              ref preClubPolyZ,
                                              ref postClubPolyZ,
                                              surfaceFirmnessIndex,
                                              backspinRpm,
                                              ref rollDistanceAvailable,
                                              ref rollDistance,
                                              ref totalDistanceAvailable,
                                              ref totalDistance,
                                              ref lateralTotalDistanceAvailable,
                                              ref lateralTotalDistance,
                                              ref numBounceRollPoints,
                                              ref bounceRollTime,
                                              ref bounceRollX,
                                              ref bounceRollY,
                                              ref bounceRollZ);
        }
        /// <summary>
        /// output starts as a default struct so the out parameter is assigned, then native fills it
        /// through ref. There is no success flag, so the caller can't tell a failed calculation
        /// from a result that stayed at its defaults.
        /// </summary>
        public static void CalculateClubSpeedAndAccelerationProfiles(GolfSmoothClubSpeedAndAccelerationInput input, out GolfSmoothClubSpeedAndAccelerationOutput output)
        {
            output = new GolfSmoothClubSpeedAndAccelerationOutput();
            _calculateClubSpeedAndAccelerationProfilesFunc(input, ref output);
        }
        /// <summary>
        /// Guarded by Loaded and returns 0.0f when the library is absent. Callers can't tell that
        /// 0.0f from a native result without checking Loaded themselves.
        /// </summary>
        public static float AirPressureBarFromAltitude(float altitude)
        {
            if (Loaded)
                return _airPressureBarFromAltitudeFunc(altitude);
            return 0.0f;
        }
        /// <summary>
        /// Same guard pattern: native default when loaded, 0.0f otherwise.
        /// </summary>
        public static float DefaultTemperatureDegC()
        {
            if (Loaded)
                return _defaultTemperatureDegCFunc();
            return 0.0f;
        }
        /// <summary>
        /// Same guard pattern for the default relative humidity.
        /// </summary>
        public static float DefaultRelativeHumidity()
        {
            if (Loaded)
                return _defaultRelativeHumidityFunc();
            return 0.0f;
        }
        /// <summary>
        /// Guarded. The four angles go to native as is and the spin axis comes back as a float, or
        /// 0.0f when unloaded.
        /// </summary>
        public static float SpinAxisFromDPlane(float clubFaceAngleDeg, float dynamicLoftDeg, float clubPathDeg, float attackAngleDeg)
        {
            if (Loaded)
                return _spinAxisFromDPlaneFunc(clubFaceAngleDeg, dynamicLoftDeg, clubPathDeg, attackAngleDeg);
            return 0.0f;
        }
        /// <summary>
        /// result starts as a default GolfIndoorModelResult and native fills it through ref. When
        /// the call returns false, result holds whatever native left in it. Unguarded, so it needs
        /// a loaded library.
        /// </summary>
        public static bool RunFlightModel(Vector3F startPosition, float launchSpeed, float launchAzimDeg, float launchElevDeg, float backspinRpm, float sidespinRpm, float airPressureBar, float temperatureDegC, float relativeHumidity, float landingHeight, float windSpeed, float windDirectionAzimDeg, bool rangeBall, out GolfIndoorModelResult result)
        {
            result = new GolfIndoorModelResult();
            return _runFlightModelFunc(startPosition, launchSpeed, launchAzimDeg, launchElevDeg, backspinRpm, sidespinRpm, airPressureBar, temperatureDegC, relativeHumidity, landingHeight, windSpeed, windDirectionAzimDeg, rangeBall, ref result);
        }
        /// <summary>
        /// Same shape as RunFlightModel: default result, filled by ref, bool success. Unguarded.
        /// </summary>
        public static bool RunRollModel(int surfaceFirmnessIndex, Vector3F landingSpin, Vector3F landingVelocity, Vector3F landingPosition, out GolfRollModelResult result)
        {
            result = new GolfRollModelResult();
            return _runRollModelFunc(surfaceFirmnessIndex, landingSpin, landingVelocity, landingPosition, ref result);
        }
        /// <summary>
        /// Carry-distance grid. Its size is launchElevDegPixelCount × backspinRpmPixelCount: with
        /// 200 × 100 pixels the managed array holds 20,000 floats and the unmanaged buffer 80,000
        /// bytes. The products use int arithmetic, so very large counts overflow before allocation.
        /// </summary>
        public static bool DriverOptimizerDistanceGridForCarryDistance(float launchSpeed, float minLaunchElevDeg, float maxLaunchElevDeg, int launchElevDegEvalCount, int launchElevDegPixelCount, float minBackspinRpm, float maxBackspinRpm, int backspinRpmEvalCount, int backspinRpmPixelCount, float airPressureBar, float temperatureDegC, float relativeHumidity, float landingHeight, float windSpeed, float windDirectionAzimDeg, bool rangeBall, out float[] distanceGrid)
        {
            // The managed array is allocated before the call, so a caller still gets a zero-filled
            // array of the full size when native reports failure.
            distanceGrid = new float[launchElevDegPixelCount * backspinRpmPixelCount];

            // Native writes into an unmanaged block rather than the managed array. AllocHGlobal
            // memory is not moved by the garbage collector, so the pointer stays valid for the
            // whole call.
            var distanceGridPtr = Marshal.AllocHGlobal(sizeof(float) * launchElevDegPixelCount * backspinRpmPixelCount);

            var success = _driverOptimizerDistanceGridForCarryDistanceFunc(launchSpeed, minLaunchElevDeg, maxLaunchElevDeg, launchElevDegEvalCount, launchElevDegPixelCount, minBackspinRpm, maxBackspinRpm, backspinRpmEvalCount, backspinRpmPixelCount, airPressureBar, temperatureDegC, relativeHumidity, landingHeight, windSpeed, windDirectionAzimDeg, rangeBall, distanceGridPtr);

            // The grid is copied only on success, so on failure distanceGrid stays all zeros.
            if (success)
            {
                Marshal.Copy(distanceGridPtr, distanceGrid, 0, launchElevDegPixelCount * backspinRpmPixelCount);
            }

            // Released on both the success and failure paths, after any copy has taken the data
            // out.
            Marshal.FreeHGlobal(distanceGridPtr);

            return success;
        }
        /// <summary>
        /// Unlike the carry version, the caller passes distanceGrid in, and it must already hold at
        /// least launchElevDegPixelCount × backspinRpmPixelCount elements, or Marshal.Copy throws
        /// ArgumentOutOfRangeException. When native reports failure, the array keeps its earlier
        /// contents.
        /// </summary>
        public static bool DriverOptimizerDistanceGridForTotalDistance(float launchSpeed, float minLaunchElevDeg, float maxLaunchElevDeg, int launchElevDegEvalCount, int launchElevDegPixelCount, float minBackspinRpm, float maxBackspinRpm, int backspinRpmEvalCount, int backspinRpmPixelCount, float airPressureBar, float temperatureDegC, float relativeHumidity, float landingHeight, float windSpeed, float windDirectionAzimDeg, bool rangeBall, int surfaceFirmnessIndex, float[] distanceGrid)
        {

            // Same unmanaged buffer sizing as the carry version, in bytes: element count times
            // four.
            var distanceGridPtr = Marshal.AllocHGlobal(sizeof(float) * launchElevDegPixelCount * backspinRpmPixelCount);

            var success = _driverOptimizerDistanceGridForTotalDistanceFunc(launchSpeed, minLaunchElevDeg, maxLaunchElevDeg, launchElevDegEvalCount, launchElevDegPixelCount, minBackspinRpm, maxBackspinRpm, backspinRpmEvalCount, backspinRpmPixelCount, airPressureBar, temperatureDegC, relativeHumidity, landingHeight, windSpeed, windDirectionAzimDeg, rangeBall, surfaceFirmnessIndex, distanceGridPtr);

            // Copies into the caller's array starting at index 0, only when native returned true.
            if (success)
            {
                Marshal.Copy(distanceGridPtr, distanceGrid, 0, launchElevDegPixelCount * backspinRpmPixelCount);
            }

            // The unmanaged buffer is freed on both outcomes. The managed array is the only result
            // that remains.
            Marshal.FreeHGlobal(distanceGridPtr);

            return success;
        }
        /// <summary>
        /// colorIndexes must hold at least launchElevDegPixelCount × backspinRpmPixelCount ints.
        /// distanceGrid goes to native directly as a managed array, while the colour indexes go
        /// through an unmanaged buffer.
        /// </summary>
        public static void DriverOptimizerPosterizedDistanceGrid(float[] distanceGrid, int launchElevDegPixelCount, int backspinRpmPixelCount, int[] colorIndexes)
        {
            // Sized in bytes for one int per grid cell. With 50 × 40 cells that is 2,000 ints, or
            // 8,000 bytes.
            var colorIndexesPtr = Marshal.AllocHGlobal(sizeof(int) * launchElevDegPixelCount * backspinRpmPixelCount);

            // The native call returns nothing, so there is no success flag to test before copying.
            _driverOptimizerPosterizedDistanceGridFunc(distanceGrid, launchElevDegPixelCount, backspinRpmPixelCount, colorIndexesPtr);

            // Copied unconditionally. Whatever native wrote, or whatever the fresh AllocHGlobal
            // block held if native wrote nothing, ends up in colorIndexes.
            Marshal.Copy(colorIndexesPtr, colorIndexes, 0, launchElevDegPixelCount * backspinRpmPixelCount);

            // Frees the colour buffer once its contents are in the managed array.
            Marshal.FreeHGlobal(colorIndexesPtr);
        }
        /// <summary>
        /// Both out values start at 0.0f and go to native by ref. If native leaves them unchanged
        /// the caller sees zeros; there is no separate failure signal.
        /// </summary>
        public static void DriverOptimizerFirstLevelImprovementForCarryDistance(float launchSpeed, float launchElevDeg, float backspinRpm, float airPressureBar, float temperatureDegC, float relativeHumidity, float landingHeight, float windSpeed, float windDirectionAzimDeg, bool rangeBall, out float improvedLaunchElevDeg, out float improvedBackspinRpm)
        {
            improvedLaunchElevDeg = 0.0f;
            improvedBackspinRpm = 0.0f;

            _driverOptimizerFirstLevelImprovementForCarryDistanceFunc(launchSpeed, launchElevDeg, backspinRpm, airPressureBar, temperatureDegC, relativeHumidity, landingHeight, windSpeed, windDirectionAzimDeg, rangeBall, ref improvedLaunchElevDeg, ref improvedBackspinRpm);
        }
        /// <summary>
        /// Total-distance counterpart, which also passes surfaceFirmnessIndex. The outputs start at
        /// zero in the same way.
        /// </summary>
        public static void DriverOptimizerFirstLevelImprovementForTotalDistance(float launchSpeed, float launchElevDeg, float backspinRpm, float airPressureBar, float temperatureDegC, float relativeHumidity, float landingHeight, float windSpeed, float windDirectionAzimDeg, bool rangeBall, int surfaceFirmnessIndex, out float improvedLaunchElevDeg, out float improvedBackspinRpm)
        {
            improvedLaunchElevDeg = 0.0f;
            improvedBackspinRpm = 0.0f;

            _driverOptimizerFirstLevelImprovementForTotalDistanceFunc(launchSpeed, launchElevDeg, backspinRpm, airPressureBar, temperatureDegC, relativeHumidity, landingHeight, windSpeed, windDirectionAzimDeg, rangeBall, surfaceFirmnessIndex, ref improvedLaunchElevDeg, ref improvedBackspinRpm);
        }
        /// <summary>
        /// Same 255-byte decode and trim as the version string, but here the size comes from the
        /// buffer's Length rather than a repeated literal.
        /// </summary>
        public static void RightHandedShotClassificationString(byte rightHandedClassification, out string classificationString)
        {
            byte[] classificationStringBytes = new byte[255];
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _rightHandedShotClassificationStringFunc(rightHandedClassification, ref classificationStringBytes[0], classificationStringBytes.Length);
            classificationString = utf8type.GetString(classificationStringBytes).Trim('\0');
        }
        /// <summary>
        /// Direct byte-to-byte mapping with no Loaded check.
        /// </summary>
        public static byte RightHandedToLeftHandedShotClassification(byte rightHandedClassification)
        {
            return _rightHandedToLeftHandedShotClassificationFunc(rightHandedClassification);
        }
        /// <summary>
        /// localCamParams is passed as the export's camParamsAntenna argument. The returned nuint
        /// is handed back to the caller without being interpreted or released here.
        /// </summary>
        public static nuint GetWorldCamParams(nuint localCamParams, float sensorToTeeDistance, float sensorHeight, float tilt, float roll)
        {
            return _getWorldCamParamsFunc(localCamParams, sensorToTeeDistance, sensorHeight, tilt, roll);
        }
        /// <summary>
        /// An instance method because the export needs Handle. camParams is a default
        /// CameraParameters when the library isn't loaded, and native fills it otherwise.
        /// </summary>
        public void CameraCentricParameters(out CameraParameters camParams)
        {
            camParams = new CameraParameters();
            if (!Loaded)
                return;
            _cameraCentricParametersFunc(Handle, ref camParams);
        }
        /// <summary>
        /// Guarded; returns 0.0f when the library isn't loaded.
        /// </summary>
        public static float MaxTargetRotationDeg(byte dspSensorModel, int golfProcessingMode)
        {
            if (Loaded)
                return _maxTargetRotationDegFunc(dspSensorModel, golfProcessingMode);
            return 0.0f;
        }
        /// <summary>
        /// Guarded in the same way; 0.0f means unloaded unless the caller has checked Loaded.
        /// </summary>
        public static float MaxElevCalibrationAngleDeg(byte dspSensorModel, int golfProcessingMode)
        {
            if (Loaded)
                return _maxElevCalibrationAngleDegFunc(dspSensorModel, golfProcessingMode);
            return 0.0f;
        }
        /// <summary>
        /// Unguarded. Each of the six point arrays is sized to pointCount before the call, so
        /// native can write that many points into each one. A pointCount of 0 makes
        /// targetLinePoints[0] throw IndexOutOfRangeException, and a negative count throws
        /// OverflowException when the arrays are created.
        /// </summary>
        public static bool GetGolfProjectionPoints(nuint worldCamParams, byte dspSensorModel, float teeSurfaceHeight, float targetRotationDeg, float elevCalibrationAngleDeg, float flagDistance, int pointCount,
                                                   out Vector2F flagBottom, out Vector2F flagTop, out Vector2F[] targetLinePoints, out Vector2F[] ballPoints, out Vector2F[] hittingMatLeftLinePoints,
                                                   out Vector2F[] hittingMatTopLinePoints, out Vector2F[] hittingMatRightLinePoints, out Vector2F[] hittingMatBottomLinePoints)
        {
            // The flag points are single values returned through ref, not arrays.
            flagBottom = new Vector2F();
            flagTop = new Vector2F();
            // With pointCount 20, for example, each array holds 20 Vector2F values, and native
            // receives the address of element 0 of each.
            targetLinePoints = new Vector2F[pointCount];
            ballPoints = new Vector2F[pointCount];
            hittingMatLeftLinePoints = new Vector2F[pointCount];
            hittingMatRightLinePoints = new Vector2F[pointCount];
            hittingMatTopLinePoints = new Vector2F[pointCount];
            hittingMatBottomLinePoints = new Vector2F[pointCount];
            // The hitting-mat arrays are allocated in the order left, right, top, bottom but
            // passed in the order left, top, right, bottom. Only the argument order here has to
            // match the delegate.
            return _getGolfProjectionPointsFunc(worldCamParams, dspSensorModel, teeSurfaceHeight, targetRotationDeg, elevCalibrationAngleDeg, flagDistance, pointCount, ref flagBottom, ref flagTop, ref targetLinePoints[0], ref ballPoints[0], ref hittingMatLeftLinePoints[0], ref hittingMatTopLinePoints[0], ref hittingMatRightLinePoints[0], ref hittingMatBottomLinePoints[0]);
        }
        /// <summary>
        /// Does nothing when unloaded, so a setting made before the library loads is lost rather
        /// than queued.
        /// </summary>
        public void SetGolfProcessingMode(int golfProcessingMode)
        {
            if (!Loaded)
                return;
            _setGolfProcessingModeFunc(Handle, golfProcessingMode);
        }
        /// <summary>
        /// Returns 0 when unloaded, which has the same value as GpmOutdoor. Only Loaded tells the
        /// two cases apart.
        /// </summary>
        public int GolfProcessingMode()
        {
            if (Loaded)
                return _golfProcessingModeFunc(Handle);
            return 0;
        }
        /// <summary>
        /// Static, with no handle. The out string is set to "" first, so an unloaded library yields
        /// an empty name rather than an unassigned output.
        /// </summary>
        public static void GolfProcessingModeString(int golfProcessingMode, out string golfProcessingModeString)
        {
            golfProcessingModeString = "";
            if (!Loaded)
                return;
            byte[] golfProcessingModeStringBytes = new byte[255];
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _golfProcessingModeStringFunc(golfProcessingMode, ref golfProcessingModeStringBytes[0], golfProcessingModeStringBytes.Length);
            golfProcessingModeString = utf8type.GetString(golfProcessingModeStringBytes).Trim('\0');
        }
        /// <summary>
        /// Silently skipped when the library isn't loaded.
        /// </summary>
        public void SetNoRealtimeResult(bool noRealtimeResult)
        {
            if (!Loaded)
                return;
            _setNoRealtimeResultFunc(Handle, noRealtimeResult);
        }
        /// <summary>
        /// &amp;&amp; short-circuits, so the null delegate is never touched while unloaded and the
        /// result is false.
        /// </summary>
        public bool NoRealtimeResult()
        {
            return Loaded && _noRealtimeResultFunc(Handle);
        }
        /// <summary>
        /// Silently skipped when unloaded, like the other setters in this class.
        /// </summary>
        public void SetSensorToTeeDistance(float sensorToTeeDistance)
        {
            if (!Loaded)
                return;
            _setSensorToTeeDistanceFunc(Handle, sensorToTeeDistance);
        }
        /// <summary>
        /// Reads the instance's current sensor-to-tee distance; 0.0f when unloaded.
        /// </summary>
        public float SensorToTeeDistance()
        {
            if (Loaded)
                return _sensorToTeeDistanceFunc(Handle);
            return 0.0f;
        }
        /// <summary>
        /// Forwards the tee surface height to this instance only.
        /// </summary>
        public void SetTeeSurfaceHeight(float teeSurfaceHeight)
        {
            if (!Loaded)
                return;
            _setTeeSurfaceHeightFunc(Handle, teeSurfaceHeight);
        }
        /// <summary>
        /// 0.0f doubles as the unloaded default here.
        /// </summary>
        public float TeeSurfaceHeight()
        {
            if (Loaded)
                return _teeSurfaceHeightFunc(Handle);
            return 0.0f;
        }
        /// <summary>
        /// Read-only value from native; this class has no matching setter.
        /// </summary>
        public float SensorHeight()
        {
            if (Loaded)
                return _sensorHeightFunc(Handle);
            return 0.0f;
        }
        /// <summary>
        /// The course-mode flag crosses as one byte because of I1.
        /// </summary>
        public void SetCourseMode(bool courseMode)
        {
            if (!Loaded)
                return;
            _setCourseModeFunc(Handle, courseMode);
        }
        /// <summary>
        /// Short-circuit guard: false when unloaded, otherwise the native flag.
        /// </summary>
        public bool CourseMode()
        {
            return Loaded && _courseModeFunc(Handle);
        }
        /// <summary>
        /// Sets this instance's air pressure in bar. This is separate from the static
        /// AirPressureBarFromAltitude conversion, which stores nothing.
        /// </summary>
        public void SetAirPressureBar(float airPressureBar)
        {
            if (!Loaded)
                return;
            _setAirPressureBarFunc(Handle, airPressureBar);
        }
        /// <summary>
        /// Returns the instance's air pressure; 0.0f when unloaded.
        /// </summary>
        public float AirPressureBar()
        {
            if (Loaded)
                return _airPressureBarFunc(Handle);
            return 0.0f;
        }
        /// <summary>
        /// Instance temperature, independent of DefaultTemperatureDegC, which only reports the
        /// library default.
        /// </summary>
        public void SetTemperatureDegC(float temperatureDegC)
        {
            if (!Loaded)
                return;
            _setTemperatureDegCFunc(Handle, temperatureDegC);
        }
        /// <summary>
        /// 0.0f when unloaded.
        /// </summary>
        public float TemperatureDegC()
        {
            if (Loaded)
                return _temperatureDegCFunc(Handle);
            return 0.0f;
        }
        /// <summary>
        /// Takes the value as a percentage, matching the name of the native setter.
        /// </summary>
        public void SetRelativeHumidityPercentage(float relativeHumidityPercentage)
        {
            if (!Loaded)
                return;
            _setRelativeHumidityPercentageFunc(Handle, relativeHumidityPercentage);
        }
        /// <summary>
        /// Returns the stored percentage; 0.0f when unloaded.
        /// </summary>
        public float RelativeHumidityPercentage()
        {
            if (Loaded)
                return _relativeHumidityPercentageFunc(Handle);
            return 0.0f;
        }
        /// <summary>
        /// Stores the wind speed that OutdoorWindSpeed reads back from the same instance.
        /// </summary>
        public void SetWindSpeed(float windSpeed)
        {
            if (!Loaded)
                return;
            _setWindSpeedFunc(Handle, windSpeed);
        }
        /// <summary>
        /// Reads through the windSpeed export, the pair of SetWindSpeed, despite the different
        /// name.
        /// </summary>
        public float OutdoorWindSpeed()
        {
            if (Loaded)
                return _windSpeedFunc(Handle);
            return 0.0f;
        }
        /// <summary>
        /// Direction is an azimuth in degrees, stored per instance.
        /// </summary>
        public void SetWindDirectionAzimDeg(float windDirectionAzimDeg)
        {
            if (!Loaded)
                return;
            _setWindDirectionAzimDegFunc(Handle, windDirectionAzimDeg);
        }
        /// <summary>
        /// 0.0f when unloaded, which is also a valid azimuth, so only Loaded tells them apart.
        /// </summary>
        public float WindDirectionAzimDeg()
        {
            if (Loaded)
                return _windDirectionAzimDegFunc(Handle);
            return 0.0f;
        }
        /// <summary>
        /// Forwards all four values in one call. The float returned by the export is not handed
        /// back to the caller.
        /// </summary>
        public void SetGpsCompassHeading(float gpsLatitude, float gpsLongitude, float radarCompassHeading, float windCompassHeading)
        {
            if (!Loaded)
                return;
            _setGpsCompassHeadingFunc(Handle, gpsLatitude, gpsLongitude, radarCompassHeading, windCompassHeading);
        }
        /// <summary>
        /// The index is passed unchecked; NumberGolfClubTypes gives its range as 0 to 3.
        /// </summary>
        public void SetClubType(int clubType)
        {
            if (!Loaded)
                return;
            _setClubTypeFunc(Handle, clubType);
        }
        /// <summary>
        /// Returns -1 when unloaded, unlike GolfProcessingMode's 0, so this getter's sentinel can't
        /// be mistaken for a real club index.
        /// </summary>
        public int ClubType()
        {
            if (!Loaded)
                return -1;
            return _clubTypeFunc(Handle);
        }
        /// <summary>
        /// Static lookup. Returns "" when unloaded, otherwise the native name decoded from a
        /// 255-byte buffer.
        /// </summary>
        public static void ClubTypeString(int clubType, out string clubTypeString)
        {
            clubTypeString = "";
            if (!Loaded)
                return;
            byte[] clubTypeStringBytes = new byte[255];
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _clubTypeStringFunc(clubType, ref clubTypeStringBytes[0], clubTypeStringBytes.Length);
            clubTypeString = utf8type.GetString(clubTypeStringBytes).Trim('\0');
        }
        /// <summary>
        /// Sends the flag as one byte and does nothing when the library is absent.
        /// </summary>
        public void SetAllowSlowClubSpeed(bool allowSlowClubSpeed)
        {
            if (!Loaded)
                return;
            _setAllowSlowClubSpeedFunc(Handle, allowSlowClubSpeed);
        }
        /// <summary>
        /// False both when unloaded and when native reports the flag as off.
        /// </summary>
        public bool AllowSlowClubSpeed()
        {
            return Loaded && _allowSlowClubSpeedFunc(Handle);
        }
        /// <summary>
        /// One-byte flag, applied to this instance only.
        /// </summary>
        public void SetNoOutdoorDirectSpinProcess(bool noOutdoorDirectSpinProcess)
        {
            if (!Loaded)
                return;
            _setNoOutdoorDirectSpinProcessFunc(Handle, noOutdoorDirectSpinProcess);
        }
        /// <summary>
        /// Short-circuit guard in the same pattern as the other bool getters.
        /// </summary>
        public bool NoOutdoorDirectSpinProcess()
        {
            return Loaded && _noOutdoorDirectSpinProcessFunc(Handle);
        }
        /// <summary>
        /// Per-instance flag. RunFlightModel and the optimizer calls take their own rangeBall
        /// argument and don't read this setting.
        /// </summary>
        public void SetRangeBalls(bool rangeBalls)
        {
            if (!Loaded)
                return;
            _setRangeBallsFunc(Handle, rangeBalls);
        }
        /// <summary>
        /// False when unloaded.
        /// </summary>
        public bool RangeBalls()
        {
            return Loaded && _rangeBallsFunc(Handle);
        }
        /// <summary>
        /// A read-only availability query with no setter. It reports false when the library isn't
        /// loaded.
        /// </summary>
        public bool RctBallTypeAvailable()
        {
            return Loaded && _rctBallTypeAvailableFunc(Handle);
        }
        /// <summary>
        /// The index is passed unchecked; NumberGolfBallTypes gives its range as 0 to 1.
        /// </summary>
        public void SetBallType(int ballType)
        {
            if (!Loaded)
                return;
            _setBallTypeFunc(Handle, ballType);
        }
        /// <summary>
        /// Returns -1 when unloaded, outside the valid ball type range.
        /// </summary>
        public int BallType()
        {
            if (!Loaded)
                return -1;
            return _ballTypeFunc(Handle);
        }
        /// <summary>
        /// Same empty-default and 255-byte decode pattern as ClubTypeString.
        /// </summary>
        public static void BallTypeString(int ballType, out string ballTypeString)
        {
            ballTypeString = "";
            if (!Loaded)
                return;
            byte[] ballTypeStringBytes = new byte[255];
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _ballTypeStringFunc(ballType, ref ballTypeStringBytes[0], ballTypeStringBytes.Length);
            ballTypeString = utf8type.GetString(ballTypeStringBytes).Trim('\0');
        }
        /// <summary>
        /// Written as an explicit if, but behaves the same as the short-circuit getters: false when
        /// unloaded.
        /// </summary>
        public bool ImpactLocationAvailable()
        {
            if (!Loaded)
                return false;
            return _impactLocationAvailableFunc(Handle);
        }
        /// <summary>
        /// Per-instance landing height. The model and optimizer calls take their own landingHeight
        /// argument instead.
        /// </summary>
        public void SetLandingHeight(float landingHeight)
        {
            if (!Loaded)
                return;
            _setLandingHeightFunc(Handle, landingHeight);
        }
        /// <summary>
        /// 0.0f when unloaded.
        /// </summary>
        public float LandingHeight()
        {
            if (Loaded)
                return _landingHeightFunc(Handle);
            return 0.0f;
        }
        /// <summary>
        /// Forwards to the setSidespinScale export. The method and field names differ only in
        /// capitalisation.
        /// </summary>
        public void SetSidespinScale(float sidespinScale)
        {
            if (!Loaded)
                return;
            _setSideSpinScaleFunc(Handle, sidespinScale);
        }
        /// <summary>
        /// Returns the stored scale; 0.0f when unloaded.
        /// </summary>
        public float SidespinScale()
        {
            if (Loaded)
                return _sideSpinScaleFunc(Handle);
            return 0.0f;
        }
        /// <summary>
        /// Stores a percentage threshold on this instance.
        /// </summary>
        public void SetOutdoorMinimumTrackPercentage(float outdoorMinimumTrackPercentage)
        {
            if (!Loaded)
                return;
            _setOutdoorMinimumTrackPercentageFunc(Handle, outdoorMinimumTrackPercentage);
        }
        /// <summary>
        /// 0.0f when unloaded.
        /// </summary>
        public float OutdoorMinimumTrackPercentage()
        {
            if (Loaded)
                return _outdoorMinimumTrackPercentageFunc(Handle);
            return 0.0f;
        }
        /// <summary>
        /// The parameter is called teeHeight here but is forwarded unchanged to the driver tee
        /// height setter.
        /// </summary>
        public void SetDriverTeeHeight(float teeHeight)
        {
            if (!Loaded)
                return;
            _setDriverTeeHeightFunc(Handle, teeHeight);
        }
        /// <summary>
        /// Returns the driver tee height; 0.0f when unloaded.
        /// </summary>
        public float DriverTeeHeight()
        {
            if (Loaded)
                return _driverTeeHeightFunc(Handle);
            return 0.0f;
        }
        /// <summary>
        /// Stored on the instance. The static rotation helpers take targetRotationDeg as an
        /// argument and don't read this value.
        /// </summary>
        public void SetTargetRotationDeg(float targetRotationDeg)
        {
            if (!Loaded)
                return;
            _setTargetRotationDegFunc(Handle, targetRotationDeg);
        }
        /// <summary>
        /// Guard written as an early return; same 0.0f default as the other float getters.
        /// </summary>
        public float TargetRotationDeg()
        {
            if (!Loaded)
                return 0.0f;
            return _targetRotationDegFunc(Handle);
        }
        /// <summary>
        /// An int index stored per instance. RunRollModel, RotateResultWithRollToTarget and the
        /// total-distance optimizers each take their own index argument instead.
        /// </summary>
        public void SetSurfaceFirmnessIndex(int surfaceFirmnessIndex)
        {
            if (!Loaded)
                return;
            _setSurfaceFirmnessIndexFunc(Handle, surfaceFirmnessIndex);
        }
        /// <summary>
        /// Returns 0 when unloaded, which could also be a real index value.
        /// </summary>
        public int SurfaceFirmnessIndex()
        {
            if (Loaded)
                return _surfaceFirmnessIndexFunc(Handle);
            return 0;
        }
        /// <summary>
        /// Forwards the stimp distance to this instance.
        /// </summary>
        public void SetStimpDistance(float stimpDistance)
        {
            if (!Loaded)
                return;
            _setStimpDistanceFunc(Handle, stimpDistance);
        }
        /// <summary>
        /// Early-return guard with a 0.0f default.
        /// </summary>
        public float StimpDistance()
        {
            if (!Loaded)
                return 0.0f;
            return _stimpDistanceFunc(Handle);
        }
        /// <summary>
        /// Sends both values to the export named setFaceImpactCalibration, even though the method
        /// is called SetFaceImpactLocation.
        /// </summary>
        public void SetFaceImpactLocation(float lateralCalibration, float heightCalibration)
        {
            if (!Loaded)
                return;
            _setFaceImpactCalibrationFunc(Handle, lateralCalibration, heightCalibration);
        }
        /// <summary>
        /// Both outputs are zeroed first, so they are assigned even when the library isn't loaded.
        /// Native then overwrites them through ref.
        /// </summary>
        public void FaceImpactLocation(out float lateralCalibration, out float heightCalibration)
        {
            lateralCalibration = 0.0f;
            heightCalibration = 0.0f;
            if (!Loaded)
                return;
            _faceImpactCalibrationFunc(Handle, ref lateralCalibration, ref heightCalibration);
        }
        /// <summary>
        /// The string is encoded to UTF-8 and its byte count sent; no terminating zero is added. A
        /// null string makes GetBytes throw ArgumentNullException. An empty string gives a
        /// zero-length array, so ballNameBytes[0] throws IndexOutOfRangeException before native is
        /// reached.
        /// </summary>
        public void SetOperatorTagBallName(string ballName)
        {
            if (!Loaded)
                return;
            // The true argument only affects GetPreamble; GetBytes adds no byte-order mark. For
            // example "é" becomes two bytes, so the length sent counts bytes, not characters.
            var utf8type = new System.Text.UTF8Encoding(true);
            byte[] ballNameBytes = utf8type.GetBytes(ballName);
            // The address of element 0 gives native the whole array, and Length tells it where the
            // text ends.
            _setOperatorTagBallNameFunc(Handle, ref ballNameBytes[0], ballNameBytes.Length);
        }
        /// <summary>
        /// Returns string.Empty when unloaded. Otherwise it decodes a 255-byte buffer and trims the
        /// NUL padding.
        /// </summary>
        public string GetOperatorTagBallName()
        {
            if (!Loaded)
                return string.Empty;
            byte[] ballNameBytes = new byte[255];
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _getOperatorTagBallNameFunc(Handle, ref ballNameBytes[0], ballNameBytes.Length);
            return utf8type.GetString(ballNameBytes).Trim('\0');
        }
        /// <summary>
        /// Same encoding and edge cases as SetOperatorTagBallName: null or empty input throws
        /// before the native call.
        /// </summary>
        public void SetOperatorTagClubName(string clubName)
        {
            if (!Loaded)
                return;
            var utf8type = new System.Text.UTF8Encoding(true);
            byte[] clubNameBytes = utf8type.GetBytes(clubName);
            _setOperatorTagClubNameFunc(Handle, ref clubNameBytes[0], clubNameBytes.Length);
        }
        /// <summary>
        /// Same 255-byte buffer, decode and trim as the other tag getters.
        /// </summary>
        public string GetOperatorTagClubName()
        {
            if (!Loaded)
                return string.Empty;
            byte[] clubNameBytes = new byte[255];
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _getOperatorTagClubNameFunc(Handle, ref clubNameBytes[0], clubNameBytes.Length);
            return utf8type.GetString(clubNameBytes).Trim('\0');
        }
        /// <summary>
        /// Forwards to the setGolfOperatorTagPlayerName export, whose name carries an extra Golf
        /// prefix. Null or empty input throws as in the other tag setters.
        /// </summary>
        public void SetOperatorTagPlayerName(string playerName)
        {
            if (!Loaded)
                return;
            var utf8type = new System.Text.UTF8Encoding(true);
            byte[] playerNameBytes = utf8type.GetBytes(playerName);
            _setOperatorTagPlayerNameFunc(Handle, ref playerNameBytes[0], playerNameBytes.Length);
        }
        /// <summary>
        /// Returns an empty string when unloaded; otherwise the player name, with NUL padding
        /// removed from both ends.
        /// </summary>
        public string GetOperatorTagPlayerName()
        {
            if (!Loaded)
                return string.Empty;
            byte[] playerNameBytes = new byte[255];
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _getOperatorTagPlayerNameFunc(Handle, ref playerNameBytes[0], playerNameBytes.Length);
            return utf8type.GetString(playerNameBytes).Trim('\0');
        }
        /// <summary>
        /// UTF-8 bytes plus their count, with the same null and empty-string exceptions.
        /// </summary>
        public void SetOperatorTagPlayerID(string playerID)
        {
            if (!Loaded)
                return;
            var utf8type = new System.Text.UTF8Encoding(true);
            byte[] playerIDBytes = utf8type.GetBytes(playerID);
            _setOperatorTagPlayerIDFunc(Handle, ref playerIDBytes[0], playerIDBytes.Length);
        }
        /// <summary>
        /// Reads the player ID through a 255-byte buffer.
        /// </summary>
        public string GetOperatorTagPlayerID()
        {
            if (!Loaded)
                return string.Empty;
            byte[] playerIDBytes = new byte[255];
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _getOperatorTagPlayerIDFunc(Handle, ref playerIDBytes[0], playerIDBytes.Length);
            return utf8type.GetString(playerIDBytes).Trim('\0');
        }
        /// <summary>
        /// Handedness is sent as free text, not a coded value.
        /// </summary>
        public void SetOperatorTagPlayerHandedness(string playerHandedness)
        {
            if (!Loaded)
                return;
            var utf8type = new System.Text.UTF8Encoding(true);
            byte[] playerHandednessBytes = utf8type.GetBytes(playerHandedness);
            _setOperatorTagPlayerHandednessFunc(Handle, ref playerHandednessBytes[0], playerHandednessBytes.Length);
        }
        /// <summary>
        /// Returns the handedness text as native stored it, trimmed of NUL padding.
        /// </summary>
        public string GetOperatorTagPlayerHandedness()
        {
            if (!Loaded)
                return string.Empty;
            byte[] playerHandednessBytes = new byte[255];
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _getOperatorTagPlayerHandednessFunc(Handle, ref playerHandednessBytes[0], playerHandednessBytes.Length);
            return utf8type.GetString(playerHandednessBytes).Trim('\0');
        }
        /// <summary>
        /// Same encode-and-send pattern as the other tag setters for the match ID.
        /// </summary>
        public void SetOperatorTagMatchID(string matchID)
        {
            if (!Loaded)
                return;
            var utf8type = new System.Text.UTF8Encoding(true);
            byte[] matchIDBytes = utf8type.GetBytes(matchID);
            _setOperatorTagMatchIDFunc(Handle, ref matchIDBytes[0], matchIDBytes.Length);
        }
        /// <summary>
        /// The 255-byte buffer sets the longest text this getter can return.
        /// </summary>
        public string GetOperatorTagMatchID()
        {
            if (!Loaded)
                return string.Empty;
            byte[] matchIDBytes = new byte[255];
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _getOperatorTagMatchIDFunc(Handle, ref matchIDBytes[0], matchIDBytes.Length);
            return utf8type.GetString(matchIDBytes).Trim('\0');
        }
        /// <summary>
        /// Sends the round ID as UTF-8 bytes with an explicit length.
        /// </summary>
        public void SetOperatorTagRoundID(string roundID)
        {
            if (!Loaded)
                return;
            var utf8type = new System.Text.UTF8Encoding(true);
            byte[] roundIDBytes = utf8type.GetBytes(roundID);
            _setOperatorTagRoundIDFunc(Handle, ref roundIDBytes[0], roundIDBytes.Length);
        }
        /// <summary>
        /// Returns the round ID, or string.Empty when unloaded.
        /// </summary>
        public string GetOperatorTagRoundID()
        {
            if (!Loaded)
                return string.Empty;
            byte[] roundIDBytes = new byte[255];
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _getOperatorTagRoundIDFunc(Handle, ref roundIDBytes[0], roundIDBytes.Length);
            return utf8type.GetString(roundIDBytes).Trim('\0');
        }
        /// <summary>
        /// Sends the hole ID with the same encoding and edge cases as the other tag setters.
        /// </summary>
        public void SetOperatorTagHoleID(string holeID)
        {
            if (!Loaded)
                return;
            var utf8type = new System.Text.UTF8Encoding(true);
            byte[] holeIDBytes = utf8type.GetBytes(holeID);
            _setOperatorTagHoleIDFunc(Handle, ref holeIDBytes[0], holeIDBytes.Length);
        }
        /// <summary>
        /// Returns the hole ID decoded from the zero-initialised buffer.
        /// </summary>
        public string GetOperatorTagHoleID()
        {
            if (!Loaded)
                return string.Empty;
            byte[] holeIDBytes = new byte[255];
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _getOperatorTagHoleIDFunc(Handle, ref holeIDBytes[0], holeIDBytes.Length);
            return utf8type.GetString(holeIDBytes).Trim('\0');
        }
        /// <summary>
        /// Sends the bay ID, the last of the operator tags.
        /// </summary>
        public void SetOperatorTagBayID(string bayID)
        {
            if (!Loaded)
                return;
            var utf8type = new System.Text.UTF8Encoding(true);
            byte[] bayIDBytes = utf8type.GetBytes(bayID);
            _setOperatorTagBayIDFunc(Handle, ref bayIDBytes[0], bayIDBytes.Length);
        }
        /// <summary>
        /// Returns the bay ID, or string.Empty when the library isn't loaded.
        /// </summary>
        public string GetOperatorTagBayID()
        {
            if (!Loaded)
                return string.Empty;
            byte[] bayIDBytes = new byte[255];
            var utf8type = new System.Text.UTF8Encoding(true, false);
            _getOperatorTagBayIDFunc(Handle, ref bayIDBytes[0], bayIDBytes.Length);
            return utf8type.GetString(bayIDBytes).Trim('\0');
        }
        #endregion


        //-------------Lifecycle------------
        #region Lifecycle

        static readonly NativeGolfRealtimeResultDelegate FOnGolfRealtimeResultDelegate = OnGolfRealtimeResult;
        /// <summary>
        /// The static readonly field above keeps one delegate instance alive for the whole program.
        /// Native holds only a function pointer made from it, and that pointer would become invalid
        /// if the delegate were collected. The method is static so one pointer serves every
        /// instance, and context selects which instance receives the result.
        /// </summary>
        private static unsafe void OnGolfRealtimeResult(nuint context, NativeGolfRealtimeResult nativeRealtimeResult)
        {
            // The native struct is converted to a managed result before the target is looked up,
            // so the conversion runs even when the result is then dropped.
            GolfRealtimeResultHelper.GolfRealtimeResultFromNative(nativeRealtimeResult, out GolfRealtimeResult realtimeResult);

            // context carries the weak GCHandle made in the constructor from GCHandle.Alloc(this).
            // Converting it back recovers the same managed object, so the native side never needs
            // a real object pointer.
            GCHandle handle = GCHandle.FromIntPtr((IntPtr)context.ToPointer());

            // as GolfIntfManager yields null when the weak handle's object has already been
            // collected.
            var target = handle.Target as GolfIntfManager;

            // Drops results for an object that is being finalized. Disposing is set first thing in
            // the finalizer.
            if (target != null && target.Disposing)
                return;
            // ?. skips delivery when the target is gone, so a late callback for a collected object
            // does nothing.
            target?.GolfRealtimeResult(realtimeResult);
        }
        /// <summary>
        /// Does nothing when there is no Dispatcher or no subscriber. Otherwise it passes the event
        /// delegate, sender and result to Dispatcher.Invoke instead of invoking the event here.
        /// </summary>
        private void GolfRealtimeResult(GolfRealtimeResult realtimeResult)
        {
            if (Dispatcher != null && OnGolfRealtimeResultEvent != null)
                Dispatcher.Invoke(OnGolfRealtimeResultEvent, this, realtimeResult);
        }
        /// <summary>
        /// Kept alive by a static field for the same reason as the realtime callback delegate.
        /// </summary>
        static readonly NativeGolfPartialResultDelegate FOnGolfPartialResultDelegate = OnGolfPartialResult;
        /// <summary>
        /// Same shape as the realtime callback: convert, find the object through the weak handle,
        /// skip it if disposing, then deliver.
        /// </summary>
        private static unsafe void OnGolfPartialResult(nuint context, NativeGolfPartialResult nativePartialResult)
        {
            // GolfPartialResultHelper turns the native struct into the managed GolfPartialResult
            // before dispatch.
            GolfPartialResultHelper.GolfPartialResultFromNative(nativePartialResult, out GolfPartialResult partialResult);

            GCHandle handle = GCHandle.FromIntPtr((IntPtr)context.ToPointer());

            // Null here means the object was collected while native still held its context.
            var target = handle.Target as GolfIntfManager;

            // A disposing object gets no further partial results.
            if (target != null && target.Disposing)
                return;
            target?.GolfPartialResult(partialResult);
        }
        /// <summary>
        /// Hands the partial result to the Dispatcher only when both a Dispatcher and a subscriber
        /// exist.
        /// </summary>
        private void GolfPartialResult(GolfPartialResult partialResult)
        {
            if (Dispatcher != null && OnGolfPartialResultEvent != null)
                Dispatcher.Invoke(OnGolfPartialResultEvent, this, partialResult);
        }
        /// <summary>
        /// Static delegate kept alive for the final-result registration.
        /// </summary>
        static readonly NativeGolfResultDelegate FOnGolfResultDelegate = OnGolfResult;
        /// <summary>
        /// Final-result callback, following the same steps as the other result callbacks.
        /// </summary>
        private static unsafe void OnGolfResult(nuint context, NativeGolfResult nativeGolfResult)
        {
            // Conversion through GolfResultHelper happens first, whatever the state of the target.
            GolfResultHelper.GolfResultFromNative(nativeGolfResult, out GolfResult golfResult);

            GCHandle handle = GCHandle.FromIntPtr((IntPtr)context.ToPointer());

            // Recovers the manager behind the context; null once it has been collected.
            var target = handle.Target as GolfIntfManager;

            // Skips delivery during finalization, after Disposing has been set.
            if (target != null && target.Disposing)
                return;
            target?.GolfResult(golfResult);
        }
        /// <summary>
        /// No Dispatcher or no subscriber means the final result is dropped.
        /// </summary>
        private void GolfResult(GolfResult golfResult)
        {
            if (Dispatcher != null && OnGolfResultEvent != null)
                Dispatcher.Invoke(OnGolfResultEvent, this, golfResult);
        }
        /// <summary>
        /// Static delegate kept alive for the short-game registration.
        /// </summary>
        static readonly NativeGolfShortGameResultDelegate FOnGolfShortGameResultDelegate = OnGolfShortGameResult;
        /// <summary>
        /// Short-game callback, following the same convert, resolve, check and deliver steps.
        /// </summary>
        private static unsafe void OnGolfShortGameResult(nuint context, NativeGolfShortGameResult nativeGolfShortGameResult)
        {
            // Converted with GolfShortGameResultHelper before the target is looked up.
            GolfShortGameResultHelper.GolfShortGameResultFromNative(nativeGolfShortGameResult, out GolfShortGameResult golfShortGameResult);

            GCHandle handle = GCHandle.FromIntPtr((IntPtr)context.ToPointer());

            // as returns null when the weak target is gone.
            var target = handle.Target as GolfIntfManager;

            // Returns early for an object that is being torn down.
            if (target != null && target.Disposing)
                return;
            target?.GolfShortGameResult(golfShortGameResult);
        }
        /// <summary>
        /// Dispatches the short-game event only when a Dispatcher and a subscriber are present.
        /// </summary>
        private void GolfShortGameResult(GolfShortGameResult golfShortGameResult)
        {
            if (Dispatcher != null && OnGolfShortGameResultEvent != null)
                Dispatcher.Invoke(OnGolfShortGameResultEvent, this, golfShortGameResult);
        }
        /// <summary>
        /// Static delegate kept alive for the capture-complete registration.
        /// </summary>
        static readonly NativeGolfCaptureReferenceSpectrumCompleteDelegate FOnGolfCaptureReferenceSpectrumCompleteDelegate = OnGolfCaptureReferenceSpectrumComplete;
        /// <summary>
        /// Carries no payload, so there is nothing to convert before the target is looked up.
        /// </summary>
        private static unsafe void OnGolfCaptureReferenceSpectrumComplete(nuint context)
        {
            GCHandle handle = GCHandle.FromIntPtr((IntPtr)context.ToPointer());

            // Same weak-handle lookup as the result callbacks.
            var target = handle.Target as GolfIntfManager;

            // A disposing object ignores the completion signal.
            if (target != null && target.Disposing)
                return;
            target?.GolfCaptureReferenceSpectrumComplete();
        }
        /// <summary>
        /// Invokes the event with only the sender, since the native signal carries no data.
        /// </summary>
        private void GolfCaptureReferenceSpectrumComplete()
        {
            if (Dispatcher != null && OnGolfCaptureReferenceSpectrumCompleteEvent != null)
                Dispatcher.Invoke(OnGolfCaptureReferenceSpectrumCompleteEvent, this);
        }
        /// <summary>
        /// Static delegate kept alive for the parsed-file registration.
        /// </summary>
        static readonly NativeGolfReprocessedFileParsedDelegate FOnGolfReprocessedFileParsedDelegate = OnGolfReprocessedFileParsed;
        /// <summary>
        /// Marshalling for this callback is defined by NativeGolfReprocessedFileParsedDelegate, the
        /// delegate type native calls through. The values are passed on unchanged to the instance
        /// method.
        /// </summary>
        private static unsafe void OnGolfReprocessedFileParsed(nuint context, int processingMode, float sensorToTeeDistance, float teeSurfaceHeight, float airPressureBar, float temperatureDegC, float relativeHumidityPercentage, float windSpeed, float windDirectionAzimDeg, int clubType, [MarshalAs(UnmanagedType.I1)] bool allowSlowClubSpeed, [MarshalAs(UnmanagedType.I1)] bool noOutdoorDirectSpinProcess, [MarshalAs(UnmanagedType.I1)] bool rangeBall, int ballType, float landingHeight, float driverTeeHeight, float targetRotationDeg)
        {
            // Recovers the weak GCHandle from the context value that native passes back.
            GCHandle handle = GCHandle.FromIntPtr((IntPtr)context.ToPointer());

            var target = handle.Target as GolfIntfManager;

            // A disposing object ignores the parsed settings.
            if (target != null && target.Disposing)
                return;
            // Forwards all sixteen values after the context in the same order.
            target?.GolfReprocessedFileParsed(processingMode, sensorToTeeDistance, teeSurfaceHeight, airPressureBar, temperatureDegC, relativeHumidityPercentage, windSpeed, windDirectionAzimDeg, clubType, allowSlowClubSpeed, noOutdoorDirectSpinProcess, rangeBall, ballType, landingHeight, driverTeeHeight, targetRotationDeg);
        }
        /// <summary>
        /// Invokes the public event with the sender followed by the values in their callback order.
        /// A change to the order here must be made in the event delegate as well.
        /// </summary>
        private void GolfReprocessedFileParsed(int processingMode, float sensorToTeeDistance, float teeSurfaceHeight, float airPressureBar, float temperatureDegC, float relativeHumidityPercentage, float windSpeed, float windDirectionAzimDeg, int clubType, bool allowSlowClubSpeed, bool noOutdoorDirectSpinProcess, bool rangeBall, int ballType, float landingHeight, float driverTeeHeight, float targetRotationDeg)
        {
            if (Dispatcher != null && OnGolfReprocessedFileParsedEvent != null)
                Dispatcher.Invoke(OnGolfReprocessedFileParsedEvent, this, processingMode, sensorToTeeDistance, teeSurfaceHeight, airPressureBar, temperatureDegC, relativeHumidityPercentage, windSpeed, windDirectionAzimDeg, clubType, allowSlowClubSpeed, noOutdoorDirectSpinProcess, rangeBall, ballType, landingHeight, driverTeeHeight, targetRotationDeg);
        }
        /// <summary>
        /// Weak handle to this object. Its IntPtr form is the context the native instance passes
        /// back to every callback. Because the handle is weak it doesn't keep the object reachable,
        /// so the finalizer can still run.
        /// </summary>
        private GCHandle _clientHandle;
        /// <summary>
        /// The order matters: load the library, allocate the context handle, create the native
        /// instance, set up the base, then register the callbacks. Each step after creation uses
        /// Handle, so it must be assigned before SetupBase and before any registration.
        /// </summary>
        public unsafe GolfIntfManager(IDispatcher dispatcher) : base(dispatcher)
        {
            // The return value isn't checked. If loading fails, the factory delegates stay null
            // and the factory call below throws.
            if (!Loaded)
                LoadGolfLibrary();

            // Allocated before the native instance exists, because the factories take the context
            // value as their first argument.
            _clientHandle = GCHandle.Alloc(this, GCHandleType.Weak);
            // GCHandle.ToIntPtr gives an opaque IntPtr, which is cast through a pointer to nuint.
            // The callbacks reverse the same casts with GCHandle.FromIntPtr.
            nuint handleClient = (nuint)GCHandle.ToIntPtr(_clientHandle).ToPointer();

            // A non-empty crash handler location chooses the two factories that accept it.
            // Otherwise the plain pair is used.
            if (!string.IsNullOrEmpty(CrashHandlerLocation))
            {
                // The location is encoded as UTF-8 without a byte-order mark or terminating zero,
                // and its byte length is passed alongside.
                var utf8Encoding = new System.Text.UTF8Encoding(true);
                byte[] message = utf8Encoding.GetBytes(CrashHandlerLocation);
                // UIntPtr.Zero means no core application reference, so the factory without that
                // argument is chosen.
                if (CoreApplicationReference == System.UIntPtr.Zero)
                    Handle = _newGolfInstanceWithCrashHandlerFunc(handleClient, ref message[0], message.Length);
                else
                    Handle = _newGolfInstanceWithCoreApplicationReferenceAndCrashHandlerFunc(handleClient, CoreApplicationReference, ref message[0], message.Length);
            }
            else
            {
                // Same reference test for the factories without a crash handler.
                if (CoreApplicationReference == System.UIntPtr.Zero)
                    Handle = _newGolfInstanceFunc(handleClient);
                else
                    Handle = _newGolfInstanceWithCoreApplicationReferenceFunc(handleClient, CoreApplicationReference);
            }
            // Runs after Handle has been assigned.
            SetupBase();

            // Registers all six callbacks with the native instance. Each passes a static delegate
            // that lives for the whole program, so the function pointer native keeps stays valid
            // after the constructor returns.
            _setOnGolfRealtimeResultDelegateFunc(Handle, FOnGolfRealtimeResultDelegate);
            _setOnGolfPartialResultDelegateFunc(Handle, FOnGolfPartialResultDelegate);
            _setOnGolfResultDelegateFunc(Handle, FOnGolfResultDelegate);
            _setOnGolfShortGameResultDelegateFunc(Handle, FOnGolfShortGameResultDelegate);
            _setOnGolfCaptureReferenceSpectrumCompleteDelegateFunc(Handle, FOnGolfCaptureReferenceSpectrumCompleteDelegate);
            _setOnGolfReprocessedFileParsedDelegateFunc(Handle, FOnGolfReprocessedFileParsedDelegate);
        }
        /// <summary>
        /// The only cleanup path in this class; there is no Dispose method here. It runs when the
        /// garbage collector finalizes the object, which the weak context handle allows.
        /// </summary>
        ~GolfIntfManager()
        {
            // Set first, so any callback that still finds this object returns early instead of
            // raising events during teardown.
            Disposing = true;

            // With no library loaded there are no delegates to call. In that case the method
            // returns without freeing _clientHandle.
            if (!Loaded)
                return;
            // Calls the base Disarm and CloseConnection before the native golf instance is
            // released.
            Disarm();
            CloseConnection();
            // Releases the native instance while the context handle is still allocated. A callback
            // that arrives during disposal can still resolve its context.
            _disposeGolfInstanceFunc(Handle);
            // Freed last, and only if it was allocated, so a constructor that failed before
            // GCHandle.Alloc doesn't cause a second error here.
            if (_clientHandle.IsAllocated)
                _clientHandle.Free();
        }
        #endregion

        //------------Other--------------
        #region other

        private const string DllFilename = "GolfIntfLib.dll";
        /// <summary>
        /// Resolves every export in ten groups. After each group, if any pointer is IntPtr.Zero, it
        /// frees the library and returns false. Only after all groups pass are the delegates
        /// created, so a failed load never leaves some fields filled and others null. A second call
        /// while Loaded is already true returns immediately.
        /// </summary>
        public static bool LoadGolfLibrary()
        {
            // Lets the constructor and callers call this repeatedly without loading the library
            // again.
            if (Loaded)
                return true;
            IntPtr pBase;
            // If the base loader fails, this returns Loaded, which was false when the check above
            // ran.
            if (!LoadSportLibrary(DllFilename, out pBase))
                return Loaded;
            // Export names are passed to GetProcAddress as exact strings. Renaming a C# member
            // doesn't change them, and a misspelt string makes the whole load fail.
            var pNewGolfInstance = UnsafeNativeMethods.GetProcAddress(pBase, "NewGolfInstance");
            var pNewGolfInstanceWithCoreApplicationReference = UnsafeNativeMethods.GetProcAddress(pBase, "NewGolfInstanceWithCoreApplicationReference");
            var pNewGolfInstanceWithCrashHandler = UnsafeNativeMethods.GetProcAddress(pBase, "NewGolfInstanceWithCrashHandler");
            var pNewGolfInstanceWithCoreApplicationReferenceAndCrashHandler = UnsafeNativeMethods.GetProcAddress(pBase, "NewGolfInstanceWithCoreApplicationReferenceAndCrashHandler");
            var pDisposeGolfInstance = UnsafeNativeMethods.GetProcAddress(pBase, "DisposeGolfInstance");
            var pGetGolfControllerVersion = UnsafeNativeMethods.GetProcAddress(pBase, "getGolfControllerVersion");
            var pGetFusionCameraConfiguration = UnsafeNativeMethods.GetProcAddress(pBase, "getFusionCameraConfiguration");
            var pRecommendedTilt = UnsafeNativeMethods.GetProcAddress(pBase, "recommendedTilt");
            var pRecommendedMinMaxTilt = UnsafeNativeMethods.GetProcAddress(pBase, "recommendedMinMaxTilt");
            var pRecommendedRoll = UnsafeNativeMethods.GetProcAddress(pBase, "recommendedRoll");
            var pRecommendedRollTolerance = UnsafeNativeMethods.GetProcAddress(pBase, "recommendedRollTolerance");
            // Any missing export in this group stops the load. pBase is a local here, so clearing
            // it after FreeLibrary affects only this method.
            if (pNewGolfInstance == IntPtr.Zero ||
               pNewGolfInstanceWithCoreApplicationReference == IntPtr.Zero ||
               pNewGolfInstanceWithCrashHandler == IntPtr.Zero ||
               pNewGolfInstanceWithCoreApplicationReferenceAndCrashHandler == IntPtr.Zero ||
               pDisposeGolfInstance == IntPtr.Zero ||
               pGetGolfControllerVersion == IntPtr.Zero ||
               pGetFusionCameraConfiguration == IntPtr.Zero ||
               pRecommendedTilt == IntPtr.Zero ||
               pRecommendedMinMaxTilt == IntPtr.Zero ||
               pRecommendedRoll == IntPtr.Zero ||
               pRecommendedRollTolerance == IntPtr.Zero
               )
            {
                // Unloads the module whose base address LoadSportLibrary returned, since nothing
                // will call into it.
                UnsafeNativeMethods.FreeLibrary(pBase);
                pBase = IntPtr.Zero;
                return false;
            }
            // Second group: rotation, club speed profile and the altitude conversion exports.
            var pSensorModelDoesSupportGolfProcessingMode = UnsafeNativeMethods.GetProcAddress(pBase, "sensorModelDoesSupportGolfProcessingMode");
            var pRotateRealtimeResultToTarget = UnsafeNativeMethods.GetProcAddress(pBase, "rotateRealtimeResultToTarget");
            var pRotateResultNoRollToTarget = UnsafeNativeMethods.GetProcAddress(pBase, "rotateResultNoRollToTarget");
            var pRotateResultWithRollToTarget = UnsafeNativeMethods.GetProcAddress(pBase, "rotateResultWithRollToTarget");
            var pCalculateClubSpeedAndAccelerationProfiles = UnsafeNativeMethods.GetProcAddress(pBase, "calculateClubSpeedAndAccelerationProfiles");
            // The export is named golfAirPressureBarFromAltitude, with a golf prefix that the C#
            // member doesn't carry.
            var pAirPressureBarFromAltitude = UnsafeNativeMethods.GetProcAddress(pBase, "golfAirPressureBarFromAltitude");
            if (pSensorModelDoesSupportGolfProcessingMode == IntPtr.Zero ||
                pRotateRealtimeResultToTarget == IntPtr.Zero ||
                pRotateResultNoRollToTarget == IntPtr.Zero ||
                pRotateResultWithRollToTarget == IntPtr.Zero ||
                pCalculateClubSpeedAndAccelerationProfiles == IntPtr.Zero ||
                pAirPressureBarFromAltitude == IntPtr.Zero
                )
            {
                UnsafeNativeMethods.FreeLibrary(pBase);
                pBase = IntPtr.Zero;
                return false;
            }
            // Third group: environment defaults, the flight and roll models, and the driver
            // optimizer exports.
            var pDefaultTemperatureDegC = UnsafeNativeMethods.GetProcAddress(pBase, "golfDefaultTemperatureDegC");
            var pDefaultRelativeHumidity = UnsafeNativeMethods.GetProcAddress(pBase, "golfDefaultRelativeHumidity");
            var pSpinAxisFromDPlane = UnsafeNativeMethods.GetProcAddress(pBase, "spinAxisFromDPlane");
            var pRunFlightModel = UnsafeNativeMethods.GetProcAddress(pBase, "runFlightModel");
            var pRunRollModel = UnsafeNativeMethods.GetProcAddress(pBase, "runRollModel");
            var pDriverOptimizerDistanceGridForCarryDistance = UnsafeNativeMethods.GetProcAddress(pBase, "driverOptimizerDistanceGridForCarryDistance");
            var pDriverOptimizerDistanceGridForTotalDistance = UnsafeNativeMethods.GetProcAddress(pBase, "driverOptimizerDistanceGridForTotalDistance");
            var pDriverOptimizerPosterizedDistanceGrid = UnsafeNativeMethods.GetProcAddress(pBase, "driverOptimizerPosterizedDistanceGrid");
            var pDriverOptimizerFirstLevelImprovementForCarryDistance = UnsafeNativeMethods.GetProcAddress(pBase, "driverOptimizerFirstLevelImprovementForCarryDistance");
            var pDriverOptimizerFirstLevelImprovementForTotalDistance = UnsafeNativeMethods.GetProcAddress(pBase, "driverOptimizerFirstLevelImprovementForTotalDistance");
            if (pDefaultTemperatureDegC == IntPtr.Zero ||
                pDefaultRelativeHumidity == IntPtr.Zero ||
                pSpinAxisFromDPlane == IntPtr.Zero ||
                pRunFlightModel == IntPtr.Zero ||
                pRunRollModel == IntPtr.Zero ||
                pDriverOptimizerDistanceGridForCarryDistance == IntPtr.Zero ||
                pDriverOptimizerDistanceGridForTotalDistance == IntPtr.Zero ||
                pDriverOptimizerPosterizedDistanceGrid == IntPtr.Zero ||
                pDriverOptimizerFirstLevelImprovementForCarryDistance == IntPtr.Zero ||
                pDriverOptimizerFirstLevelImprovementForTotalDistance == IntPtr.Zero
                )
            {
                UnsafeNativeMethods.FreeLibrary(pBase);
                pBase = IntPtr.Zero;
                return false;
            }
            // Fourth group: the two shot classification exports, each tested before the camera
            // group.
            var pRightHandedShotClassificationString = UnsafeNativeMethods.GetProcAddress(pBase, "rightHandedShotClassificationString");
            var pRightHandedToLeftHandedShotClassification = UnsafeNativeMethods.GetProcAddress(pBase, "rightHandedToLeftHandedShotClassification");
            if (pRightHandedShotClassificationString == IntPtr.Zero ||
                pRightHandedToLeftHandedShotClassification == IntPtr.Zero
                )
            {
                UnsafeNativeMethods.FreeLibrary(pBase);
                pBase = IntPtr.Zero;
                return false;
            }
            // Fifth group: camera parameters, rotation and elevation limits, and the projection
            // points. The check below also re-tests the classification pointer from the previous
            // group.
            var pGetWorldCamParams = UnsafeNativeMethods.GetProcAddress(pBase, "getWorldCamParams");
            var pCameraCentricParameters = UnsafeNativeMethods.GetProcAddress(pBase, "cameraCentricParameters");
            var pMaxTargetRotationDeg = UnsafeNativeMethods.GetProcAddress(pBase, "maxTargetRotationDeg");
            var pMaxElevationCalibrationAngleDeg = UnsafeNativeMethods.GetProcAddress(pBase, "maxElevCalibrationAngleDeg");
            var pGetGolfProjectionPoints = UnsafeNativeMethods.GetProcAddress(pBase, "getGolfProjectionPoints");
            if (pGetWorldCamParams == IntPtr.Zero ||
                pCameraCentricParameters == IntPtr.Zero ||
                pRightHandedToLeftHandedShotClassification == IntPtr.Zero ||
                pMaxTargetRotationDeg == IntPtr.Zero ||
                pMaxElevationCalibrationAngleDeg == IntPtr.Zero ||
                pGetGolfProjectionPoints == IntPtr.Zero
                )
            {
                UnsafeNativeMethods.FreeLibrary(pBase);
                pBase = IntPtr.Zero;
                return false;
            }

            // Sixth group: the per-instance mode, realtime result, distance, height and
            // course-mode exports.
            var pSetGolfProcessingMode = UnsafeNativeMethods.GetProcAddress(pBase, "setGolfProcessingMode");
            var pGolfProcessingMode = UnsafeNativeMethods.GetProcAddress(pBase, "golfProcessingMode");
            var pGolfProcessingModeString = UnsafeNativeMethods.GetProcAddress(pBase, "golfProcessingModeString");
            var pSetNoRealtimeResult = UnsafeNativeMethods.GetProcAddress(pBase, "setNoRealtimeResult");
            var pNoRealtimeResult = UnsafeNativeMethods.GetProcAddress(pBase, "noRealtimeResult");
            // Several names use a golf prefix that the C# side omits, such as
            // setGolfSensorToTeeDistance and golfSensorToTeeDistance.
            var pSetSensorToTeeDistance = UnsafeNativeMethods.GetProcAddress(pBase, "setGolfSensorToTeeDistance");
            var pSensorToTeeDistance = UnsafeNativeMethods.GetProcAddress(pBase, "golfSensorToTeeDistance");
            var pSetTeeSurfaceHeight = UnsafeNativeMethods.GetProcAddress(pBase, "setTeeSurfaceHeight");
            var pTeeSurfaceHeight = UnsafeNativeMethods.GetProcAddress(pBase, "teeSurfaceHeight");
            var pSensorHeight = UnsafeNativeMethods.GetProcAddress(pBase, "sensorHeight");
            var pSetCourseMode = UnsafeNativeMethods.GetProcAddress(pBase, "setCourseMode");
            var pCourseMode = UnsafeNativeMethods.GetProcAddress(pBase, "courseMode");
            if (pSetGolfProcessingMode == IntPtr.Zero ||
                pGolfProcessingMode == IntPtr.Zero ||
                pGolfProcessingModeString == IntPtr.Zero ||
                pSetNoRealtimeResult == IntPtr.Zero ||
                pNoRealtimeResult == IntPtr.Zero ||
                pSetSensorToTeeDistance == IntPtr.Zero ||
                pSensorToTeeDistance == IntPtr.Zero ||
                pSetTeeSurfaceHeight == IntPtr.Zero ||
                pTeeSurfaceHeight == IntPtr.Zero ||
                pSensorHeight == IntPtr.Zero ||
                pSetCourseMode == IntPtr.Zero ||
                pCourseMode == IntPtr.Zero
                )
            {
                UnsafeNativeMethods.FreeLibrary(pBase);
                pBase = IntPtr.Zero;
                return false;
            }
            // Seventh group: weather and GPS exports. The GPS setter's export is spelled
            // setGPSCompassHeading.
            var psetGolfAirPressureBar = UnsafeNativeMethods.GetProcAddress(pBase, "setGolfAirPressureBar");
            var pGolfAirPressureBar = UnsafeNativeMethods.GetProcAddress(pBase, "golfAirPressureBar");
            var psetGolfTemperatureDegC = UnsafeNativeMethods.GetProcAddress(pBase, "setGolfTemperatureDegC");
            var pGolfTemperatureDegC = UnsafeNativeMethods.GetProcAddress(pBase, "golfTemperatureDegC");
            var psetGolfRelativeHumidityPercentage = UnsafeNativeMethods.GetProcAddress(pBase, "setGolfRelativeHumidityPercentage");
            var pGolfRelativeHumidityPercentage = UnsafeNativeMethods.GetProcAddress(pBase, "golfRelativeHumidityPercentage");
            var pSetWindSpeed = UnsafeNativeMethods.GetProcAddress(pBase, "setWindSpeed");
            var pWindSpeed = UnsafeNativeMethods.GetProcAddress(pBase, "windSpeed");
            var pSetWindDirectionAzimDeg = UnsafeNativeMethods.GetProcAddress(pBase, "setWindDirectionAzimDeg");
            var pWindDirectionAzimDeg = UnsafeNativeMethods.GetProcAddress(pBase, "windDirectionAzimDeg");
            var psetGolfGpsCompassHeading = UnsafeNativeMethods.GetProcAddress(pBase, "setGPSCompassHeading");
            if (
                psetGolfAirPressureBar == IntPtr.Zero ||
                pGolfAirPressureBar == IntPtr.Zero ||
                psetGolfTemperatureDegC == IntPtr.Zero ||
                pGolfTemperatureDegC == IntPtr.Zero ||
                psetGolfRelativeHumidityPercentage == IntPtr.Zero ||
                pGolfRelativeHumidityPercentage == IntPtr.Zero ||
                pSetWindSpeed == IntPtr.Zero ||
                pWindSpeed == IntPtr.Zero ||
                pSetWindDirectionAzimDeg == IntPtr.Zero ||
                pWindDirectionAzimDeg == IntPtr.Zero ||
				psetGolfGpsCompassHeading == IntPtr.Zero
				)
            {
                UnsafeNativeMethods.FreeLibrary(pBase);
                pBase = IntPtr.Zero;
                return false;
            }
            // Eighth group: club and ball settings, availability queries and landing height.
            var pSetClubType = UnsafeNativeMethods.GetProcAddress(pBase, "setClubType");
            var pClubType = UnsafeNativeMethods.GetProcAddress(pBase, "clubType");
            // The club-type text export is named golfClubTypeString, while the ball-type one is
            // plain ballTypeString.
            var pClubTypeString = UnsafeNativeMethods.GetProcAddress(pBase, "golfClubTypeString");
            var pSetAllowSlowClubSpeed = UnsafeNativeMethods.GetProcAddress(pBase, "setAllowSlowClubSpeed");
            var pAllowSlowClubSpeed = UnsafeNativeMethods.GetProcAddress(pBase, "allowSlowClubSpeed");
            var pSetNoOutdoorDirectSpinProcess = UnsafeNativeMethods.GetProcAddress(pBase, "setNoOutdoorDirectSpinProcess");
            var pNoOutdoorDirectSpinProcess = UnsafeNativeMethods.GetProcAddress(pBase, "noOutdoorDirectSpinProcess");
            var pSetRangeBalls = UnsafeNativeMethods.GetProcAddress(pBase, "setRangeBalls");
            var pRangeBalls = UnsafeNativeMethods.GetProcAddress(pBase, "rangeBalls");
            var pRctBallTypeAvailable = UnsafeNativeMethods.GetProcAddress(pBase, "rctBallTypeAvailable");
            var pSetBallType = UnsafeNativeMethods.GetProcAddress(pBase, "setBallType");
            var pBallType = UnsafeNativeMethods.GetProcAddress(pBase, "ballType");
            var pBallTypeString = UnsafeNativeMethods.GetProcAddress(pBase, "ballTypeString");
            var pImpactLocationAvailable = UnsafeNativeMethods.GetProcAddress(pBase, "impactLocationAvailable");
            var pSetLandingHeight = UnsafeNativeMethods.GetProcAddress(pBase, "setLandingHeight");
            var pLandingHeight = UnsafeNativeMethods.GetProcAddress(pBase, "landingHeight");
            if (
                pSetClubType == IntPtr.Zero ||
                pClubType == IntPtr.Zero ||
                pClubTypeString == IntPtr.Zero ||
                pSetAllowSlowClubSpeed == IntPtr.Zero ||
                pAllowSlowClubSpeed == IntPtr.Zero ||
                pSetNoOutdoorDirectSpinProcess == IntPtr.Zero ||
                pNoOutdoorDirectSpinProcess == IntPtr.Zero ||
                pSetRangeBalls == IntPtr.Zero ||
                pRangeBalls == IntPtr.Zero ||
                pRctBallTypeAvailable == IntPtr.Zero ||
                pSetBallType == IntPtr.Zero ||
                pBallType == IntPtr.Zero ||
                pBallTypeString == IntPtr.Zero ||
                pImpactLocationAvailable == IntPtr.Zero ||
                pSetLandingHeight == IntPtr.Zero ||
                pLandingHeight == IntPtr.Zero
                )
            {
                UnsafeNativeMethods.FreeLibrary(pBase);
                pBase = IntPtr.Zero;
                return false;
            }
            // Ninth group: spin scale, tracking threshold, tee height, target rotation, surface,
            // stimp and face calibration.
            var pSetSideSpinScale = UnsafeNativeMethods.GetProcAddress(pBase, "setSidespinScale");
            var pSideSpinScale = UnsafeNativeMethods.GetProcAddress(pBase, "sidespinScale");
            var pSetOutdoorMinimumTrackPercentage = UnsafeNativeMethods.GetProcAddress(pBase, "setOutdoorMinimumTrackPercentage");
            var pOutdoorMinimumTrackPercentage = UnsafeNativeMethods.GetProcAddress(pBase, "outdoorMinimumTrackPercentage");
            var pSetDriverTeeHeight = UnsafeNativeMethods.GetProcAddress(pBase, "setDriverTeeHeight");
            var pDriverTeeHeight = UnsafeNativeMethods.GetProcAddress(pBase, "driverTeeHeight");
            var pSetTargetRotationDeg = UnsafeNativeMethods.GetProcAddress(pBase, "setTargetRotationDeg");
            var pTargetRotationDeg = UnsafeNativeMethods.GetProcAddress(pBase, "targetRotationDeg");
            // The surface firmness exports carry the golf prefix: setGolfSurfaceFirmnessIndex and
            // golfSurfaceFirmnessIndex.
            var pSetSurfaceFirmnessIndex = UnsafeNativeMethods.GetProcAddress(pBase, "setGolfSurfaceFirmnessIndex");
            var pSurfaceFirmnessIndex = UnsafeNativeMethods.GetProcAddress(pBase, "golfSurfaceFirmnessIndex");
            var pSetStimpDistance = UnsafeNativeMethods.GetProcAddress(pBase, "setStimpDistance");
            var pStimpDistance = UnsafeNativeMethods.GetProcAddress(pBase, "stimpDistance");
            var pSetFaceImpactCalibration = UnsafeNativeMethods.GetProcAddress(pBase, "setFaceImpactCalibration");
            var pFaceImpactCalibration = UnsafeNativeMethods.GetProcAddress(pBase, "faceImpactCalibration");
            if (
                pSetSideSpinScale == IntPtr.Zero ||
                pSideSpinScale == IntPtr.Zero ||
                pSetOutdoorMinimumTrackPercentage == IntPtr.Zero ||
                pOutdoorMinimumTrackPercentage == IntPtr.Zero ||
                pSetDriverTeeHeight == IntPtr.Zero ||
                pDriverTeeHeight == IntPtr.Zero ||
                pSetTargetRotationDeg == IntPtr.Zero ||
                pTargetRotationDeg == IntPtr.Zero ||
                pSetSurfaceFirmnessIndex == IntPtr.Zero ||
                pSurfaceFirmnessIndex == IntPtr.Zero ||
                pSetStimpDistance == IntPtr.Zero ||
                pStimpDistance == IntPtr.Zero ||
                pSetFaceImpactCalibration == IntPtr.Zero ||
                pFaceImpactCalibration == IntPtr.Zero
                )
            {
                UnsafeNativeMethods.FreeLibrary(pBase);
                pBase = IntPtr.Zero;
                return false;
            }
            // Tenth group: the operator tag pairs and the six callback registration exports.
            var pSetOperatorTagBallName = UnsafeNativeMethods.GetProcAddress(pBase, "setOperatorTagBallName");
            var pGetOperatorTagBallName = UnsafeNativeMethods.GetProcAddress(pBase, "getOperatorTagBallName");
            var pSetOperatorTagClubName = UnsafeNativeMethods.GetProcAddress(pBase, "setOperatorTagClubName");
            var pGetOperatorTagClubName = UnsafeNativeMethods.GetProcAddress(pBase, "getOperatorTagClubName");
            // Player name is the one tag with Golf in its export names.
            var pSetOperatorTagPlayerName = UnsafeNativeMethods.GetProcAddress(pBase, "setGolfOperatorTagPlayerName");
            var pGetOperatorTagPlayerName = UnsafeNativeMethods.GetProcAddress(pBase, "getGolfOperatorTagPlayerName");
            var pSetOperatorTagPlayerID = UnsafeNativeMethods.GetProcAddress(pBase, "setOperatorTagPlayerID");
            var pGetOperatorTagPlayerID = UnsafeNativeMethods.GetProcAddress(pBase, "getOperatorTagPlayerID");
            var pSetOperatorTagPlayerHandedness = UnsafeNativeMethods.GetProcAddress(pBase, "setOperatorTagPlayerHandedness");
            var pGetOperatorTagPlayerHandedness = UnsafeNativeMethods.GetProcAddress(pBase, "getOperatorTagPlayerHandedness");
            var pSetOperatorTagMatchID = UnsafeNativeMethods.GetProcAddress(pBase, "setOperatorTagMatchID");
            var pGetOperatorTagMatchID = UnsafeNativeMethods.GetProcAddress(pBase, "getOperatorTagMatchID");
            var pSetOperatorTagRoundID = UnsafeNativeMethods.GetProcAddress(pBase, "setOperatorTagRoundID");
            var pGetOperatorTagRoundID = UnsafeNativeMethods.GetProcAddress(pBase, "getOperatorTagRoundID");
            var pSetOperatorTagHoleID = UnsafeNativeMethods.GetProcAddress(pBase, "setOperatorTagHoleID");
            var pGetOperatorTagHoleID = UnsafeNativeMethods.GetProcAddress(pBase, "getOperatorTagHoleID");
            var pSetOperatorTagBayID = UnsafeNativeMethods.GetProcAddress(pBase, "setOperatorTagBayID");
            var pGetOperatorTagBayID = UnsafeNativeMethods.GetProcAddress(pBase, "getOperatorTagBayID");
            // The registration exports begin with an uppercase S, unlike most of the exports
            // above.
            var pSetOnGolfRealtimeResultDelegate = UnsafeNativeMethods.GetProcAddress(pBase, "SetOnGolfRealtimeResultDelegate");
            var pSetOnGolfPartialResultDelegate = UnsafeNativeMethods.GetProcAddress(pBase, "SetOnGolfPartialResultDelegate");
            var pSetOnGolfResultDelegate = UnsafeNativeMethods.GetProcAddress(pBase, "SetOnGolfResultDelegate");
            var pSetOnGolfShortGameResultDelegate = UnsafeNativeMethods.GetProcAddress(pBase, "SetOnGolfShortGameResultDelegate");
            var pSetOnGolfCaptureReferenceSpectrumCompleteDelegate = UnsafeNativeMethods.GetProcAddress(pBase, "SetOnGolfCaptureReferenceSpectrumCompleteDelegate");
            var pSetOnGolfReprocessedFileParsedDelegate = UnsafeNativeMethods.GetProcAddress(pBase, "SetOnGolfReprocessedFileParsedDelegate");
            // The last gate. Passing it means every one of the 111 exports was found.
            if (
                pSetOperatorTagBallName == IntPtr.Zero ||
                pGetOperatorTagBallName == IntPtr.Zero ||
                pSetOperatorTagClubName == IntPtr.Zero ||
                pGetOperatorTagClubName == IntPtr.Zero ||
                pSetOperatorTagPlayerName == IntPtr.Zero ||
                pGetOperatorTagPlayerName == IntPtr.Zero ||
                pSetOperatorTagPlayerID == IntPtr.Zero ||
                pGetOperatorTagPlayerID == IntPtr.Zero ||
                pSetOperatorTagPlayerHandedness == IntPtr.Zero ||
                pGetOperatorTagPlayerHandedness == IntPtr.Zero ||
                pSetOperatorTagMatchID == IntPtr.Zero ||
                pGetOperatorTagMatchID == IntPtr.Zero ||
                pSetOperatorTagRoundID == IntPtr.Zero ||
                pGetOperatorTagRoundID == IntPtr.Zero ||
                pSetOperatorTagHoleID == IntPtr.Zero ||
                pGetOperatorTagHoleID == IntPtr.Zero ||
                pSetOperatorTagBayID == IntPtr.Zero ||
                pGetOperatorTagBayID == IntPtr.Zero ||
                pSetOnGolfRealtimeResultDelegate == IntPtr.Zero ||
                pSetOnGolfPartialResultDelegate == IntPtr.Zero ||
                pSetOnGolfResultDelegate == IntPtr.Zero ||
                pSetOnGolfShortGameResultDelegate == IntPtr.Zero ||
                pSetOnGolfCaptureReferenceSpectrumCompleteDelegate == IntPtr.Zero ||
                pSetOnGolfReprocessedFileParsedDelegate == IntPtr.Zero
                )
            {
                UnsafeNativeMethods.FreeLibrary(pBase);
                pBase = IntPtr.Zero;
                return false;
            }

            // Each pointer becomes a delegate of its declared type. Here the calling convention
            // and marshalling attributes of the delegate types decide how every later call crosses
            // into native code.
            _newGolfInstanceFunc = Marshal.GetDelegateForFunctionPointer<NewGolfInstanceDelegate>(pNewGolfInstance);
            _newGolfInstanceWithCoreApplicationReferenceFunc = Marshal.GetDelegateForFunctionPointer<NewGolfInstanceWithCoreApplicationReferenceDelegate>(pNewGolfInstanceWithCoreApplicationReference);
            _newGolfInstanceWithCrashHandlerFunc = Marshal.GetDelegateForFunctionPointer<NewGolfInstanceWithCrashHandlerDelegate>(pNewGolfInstanceWithCrashHandler);
            _newGolfInstanceWithCoreApplicationReferenceAndCrashHandlerFunc = Marshal.GetDelegateForFunctionPointer<NewGolfInstanceWithCoreApplicationReferenceAndCrashHandlerDelegate>(pNewGolfInstanceWithCoreApplicationReferenceAndCrashHandler);
            _disposeGolfInstanceFunc = Marshal.GetDelegateForFunctionPointer<DisposeGolfInstanceDelegate>(pDisposeGolfInstance);
            _getGolfControllerVersionFunc = Marshal.GetDelegateForFunctionPointer<GetGolfControllerVersionDelegate>(pGetGolfControllerVersion);
            _getFusionCameraConfigurationFunc = Marshal.GetDelegateForFunctionPointer<GetFusionCameraConfigurationDelegate>(pGetFusionCameraConfiguration);
            _recommendedTiltFunc = Marshal.GetDelegateForFunctionPointer<RecommendedTiltDelegate>(pRecommendedTilt);
            _recommendedMinMaxTiltFunc = Marshal.GetDelegateForFunctionPointer<RecommendedMinMaxTiltDelegate>(pRecommendedMinMaxTilt);
            _recommendedRollFunc = Marshal.GetDelegateForFunctionPointer<RecommendedRollDelegate>(pRecommendedRoll);
            _recommendedRollToleranceFunc = Marshal.GetDelegateForFunctionPointer<RecommendedRollToleranceDelegate>(pRecommendedRollTolerance);
            _sensorModelDoesSupportGolfProcessingModeFunc = Marshal.GetDelegateForFunctionPointer<SensorModelDoesSupportGolfProcessingModeDelegate>(pSensorModelDoesSupportGolfProcessingMode);
            _rotateRealtimeResultToTargetFunc = Marshal.GetDelegateForFunctionPointer<RotateRealtimeResultToTargetDelegate>(pRotateRealtimeResultToTarget);
            _rotateResultNoRollToTargetFunc = Marshal.GetDelegateForFunctionPointer<RotateResultNoRollToTargetDelegate>(pRotateResultNoRollToTarget);
            _rotateResultWithRollToTargetFunc = Marshal.GetDelegateForFunctionPointer<RotateResultWithRollToTargetDelegate>(pRotateResultWithRollToTarget);
            _calculateClubSpeedAndAccelerationProfilesFunc = Marshal.GetDelegateForFunctionPointer<CalculateClubSpeedAndAccelerationProfilesDelegate>(pCalculateClubSpeedAndAccelerationProfiles);
            _airPressureBarFromAltitudeFunc = Marshal.GetDelegateForFunctionPointer<AirPressureBarFromAltitudeDelegate>(pAirPressureBarFromAltitude);
            _defaultTemperatureDegCFunc = Marshal.GetDelegateForFunctionPointer<DefaultTemperatureDegCDelegate>(pDefaultTemperatureDegC);
            _defaultRelativeHumidityFunc = Marshal.GetDelegateForFunctionPointer<DefaultRelativeHumidityDelegate>(pDefaultRelativeHumidity);
            _spinAxisFromDPlaneFunc = Marshal.GetDelegateForFunctionPointer<SpinAxisFromDPlaneDelegate>(pSpinAxisFromDPlane);
            _runFlightModelFunc = Marshal.GetDelegateForFunctionPointer<RunFlightModelDelegate>(pRunFlightModel);
            _runRollModelFunc = Marshal.GetDelegateForFunctionPointer<RunRollModelDelegate>(pRunRollModel);
            _driverOptimizerDistanceGridForCarryDistanceFunc = Marshal.GetDelegateForFunctionPointer<DriverOptimizerDistanceGridForCarryDistanceDelegate>(pDriverOptimizerDistanceGridForCarryDistance);
            _driverOptimizerDistanceGridForTotalDistanceFunc = Marshal.GetDelegateForFunctionPointer<DriverOptimizerDistanceGridForTotalDistanceDelegate>(pDriverOptimizerDistanceGridForTotalDistance);
            _driverOptimizerPosterizedDistanceGridFunc = Marshal.GetDelegateForFunctionPointer<DriverOptimizerPosterizedDistanceGridDelegate>(pDriverOptimizerPosterizedDistanceGrid);
            _driverOptimizerFirstLevelImprovementForCarryDistanceFunc = Marshal.GetDelegateForFunctionPointer<DriverOptimizerFirstLevelImprovementForCarryDistanceDelegate>(pDriverOptimizerFirstLevelImprovementForCarryDistance);
            _driverOptimizerFirstLevelImprovementForTotalDistanceFunc = Marshal.GetDelegateForFunctionPointer<DriverOptimizerFirstLevelImprovementForTotalDistanceDelegate>(pDriverOptimizerFirstLevelImprovementForTotalDistance);
            _rightHandedShotClassificationStringFunc = Marshal.GetDelegateForFunctionPointer<RightHandedShotClassificationStringDelegate>(pRightHandedShotClassificationString);
            _rightHandedToLeftHandedShotClassificationFunc = Marshal.GetDelegateForFunctionPointer<RightHandedToLeftHandedShotClassificationDelegate>(pRightHandedToLeftHandedShotClassification);
            _getWorldCamParamsFunc = Marshal.GetDelegateForFunctionPointer<GetWorldCamParamsDelegate>(pGetWorldCamParams);
            _cameraCentricParametersFunc = Marshal.GetDelegateForFunctionPointer<CameraCentricParametersDelegate>(pCameraCentricParameters);
            _maxTargetRotationDegFunc = Marshal.GetDelegateForFunctionPointer<MaxTargetRotationDegDelegate>(pMaxTargetRotationDeg);
            _maxElevCalibrationAngleDegFunc = Marshal.GetDelegateForFunctionPointer<MaxElevCalibrationAngleDegDelegate>(pMaxElevationCalibrationAngleDeg);
            _getGolfProjectionPointsFunc = Marshal.GetDelegateForFunctionPointer<GetGolfProjectionPointsDelegate>(pGetGolfProjectionPoints);
            _setGolfProcessingModeFunc = Marshal.GetDelegateForFunctionPointer<SetGolfProcessingModeDelegate>(pSetGolfProcessingMode);
            _golfProcessingModeFunc = Marshal.GetDelegateForFunctionPointer<GolfProcessingModeDelegate>(pGolfProcessingMode);
            _golfProcessingModeStringFunc = Marshal.GetDelegateForFunctionPointer<GolfProcessingModeStringDelegate>(pGolfProcessingModeString);
            _setNoRealtimeResultFunc = Marshal.GetDelegateForFunctionPointer<SetNoRealtimeResultDelegate>(pSetNoRealtimeResult);
            _noRealtimeResultFunc = Marshal.GetDelegateForFunctionPointer<NoRealtimeResultDelegate>(pNoRealtimeResult);
            _setSensorToTeeDistanceFunc = Marshal.GetDelegateForFunctionPointer<SetSensorToTeeDistanceDelegate>(pSetSensorToTeeDistance);
            _sensorToTeeDistanceFunc = Marshal.GetDelegateForFunctionPointer<SensorToTeeDistanceDelegate>(pSensorToTeeDistance);
            _setTeeSurfaceHeightFunc = Marshal.GetDelegateForFunctionPointer<SetTeeSurfaceHeightDelegate>(pSetTeeSurfaceHeight);
            _teeSurfaceHeightFunc = Marshal.GetDelegateForFunctionPointer<TeeSurfaceHeightDelegate>(pTeeSurfaceHeight);
            _sensorHeightFunc = Marshal.GetDelegateForFunctionPointer<SensorHeightDelegate>(pSensorHeight);
            _setCourseModeFunc = Marshal.GetDelegateForFunctionPointer<SetCourseModeDelegate>(pSetCourseMode);
            _courseModeFunc = Marshal.GetDelegateForFunctionPointer<CourseModeDelegate>(pCourseMode);
            _setAirPressureBarFunc = Marshal.GetDelegateForFunctionPointer<SetAirPressureBarDelegate>(psetGolfAirPressureBar);
            _airPressureBarFunc = Marshal.GetDelegateForFunctionPointer<AirPressureBarDelegate>(pGolfAirPressureBar);
            _setTemperatureDegCFunc = Marshal.GetDelegateForFunctionPointer<SetTemperatureDegCDelegate>(psetGolfTemperatureDegC);
            _temperatureDegCFunc = Marshal.GetDelegateForFunctionPointer<TemperatureDegCDelegate>(pGolfTemperatureDegC);
            _setRelativeHumidityPercentageFunc = Marshal.GetDelegateForFunctionPointer<SetRelativeHumidityPercentageDelegate>(psetGolfRelativeHumidityPercentage);
            _relativeHumidityPercentageFunc = Marshal.GetDelegateForFunctionPointer<RelativeHumidityPercentageDelegate>(pGolfRelativeHumidityPercentage);
            _setWindSpeedFunc = Marshal.GetDelegateForFunctionPointer<SetWindSpeedDelegate>(pSetWindSpeed);
            _windSpeedFunc = Marshal.GetDelegateForFunctionPointer<WindSpeedDelegate>(pWindSpeed);
            _setWindDirectionAzimDegFunc = Marshal.GetDelegateForFunctionPointer<SetWindDirectionAzimDegDelegate>(pSetWindDirectionAzimDeg);
            _windDirectionAzimDegFunc = Marshal.GetDelegateForFunctionPointer<WindDirectionAzimDegDelegate>(pWindDirectionAzimDeg);
            _setGpsCompassHeadingFunc = Marshal.GetDelegateForFunctionPointer<SetGpsCompassHeadingDelegate>(psetGolfGpsCompassHeading);
            _setClubTypeFunc = Marshal.GetDelegateForFunctionPointer<SetClubTypeDelegate>(pSetClubType);
            _clubTypeFunc = Marshal.GetDelegateForFunctionPointer<ClubTypeDelegate>(pClubType);
            _clubTypeStringFunc = Marshal.GetDelegateForFunctionPointer<ClubTypeStringDelegate>(pClubTypeString);
            _setAllowSlowClubSpeedFunc = Marshal.GetDelegateForFunctionPointer<SetAllowSlowClubSpeedDelegate>(pSetAllowSlowClubSpeed);
            _allowSlowClubSpeedFunc = Marshal.GetDelegateForFunctionPointer<AllowSlowClubSpeedDelegate>(pAllowSlowClubSpeed);
            _setNoOutdoorDirectSpinProcessFunc = Marshal.GetDelegateForFunctionPointer<SetNoOutdoorDirectSpinProcessDelegate>(pSetNoOutdoorDirectSpinProcess);
            _noOutdoorDirectSpinProcessFunc = Marshal.GetDelegateForFunctionPointer<NoOutdoorDirectSpinProcessDelegate>(pNoOutdoorDirectSpinProcess);
            _setRangeBallsFunc = Marshal.GetDelegateForFunctionPointer<SetRangeBallsDelegate>(pSetRangeBalls);
            _rangeBallsFunc = Marshal.GetDelegateForFunctionPointer<RangeBallsDelegate>(pRangeBalls);
            _rctBallTypeAvailableFunc = Marshal.GetDelegateForFunctionPointer<RctBallTypeAvailableDelegate>(pRctBallTypeAvailable);
            _setBallTypeFunc = Marshal.GetDelegateForFunctionPointer<SetBallTypeDelegate>(pSetBallType);
            _ballTypeFunc = Marshal.GetDelegateForFunctionPointer<BallTypeDelegate>(pBallType);
            _ballTypeStringFunc = Marshal.GetDelegateForFunctionPointer<BallTypeStringDelegate>(pBallTypeString);
            _impactLocationAvailableFunc = Marshal.GetDelegateForFunctionPointer<ImpactLocationAvailableDelegate>(pImpactLocationAvailable);
            _setLandingHeightFunc = Marshal.GetDelegateForFunctionPointer<SetLandingHeightDelegate>(pSetLandingHeight);
            _landingHeightFunc = Marshal.GetDelegateForFunctionPointer<LandingHeightDelegate>(pLandingHeight);
            _setSideSpinScaleFunc = Marshal.GetDelegateForFunctionPointer<SetSideSpinScaleDelegate>(pSetSideSpinScale);
            _sideSpinScaleFunc = Marshal.GetDelegateForFunctionPointer<SideSpinScaleDelegate>(pSideSpinScale);
            _setOutdoorMinimumTrackPercentageFunc = Marshal.GetDelegateForFunctionPointer<SetOutdoorMinimumTrackPercentageDelegate>(pSetOutdoorMinimumTrackPercentage);
            _outdoorMinimumTrackPercentageFunc = Marshal.GetDelegateForFunctionPointer<OutdoorMinimumTrackPercentageDelegate>(pOutdoorMinimumTrackPercentage);
            _setDriverTeeHeightFunc = Marshal.GetDelegateForFunctionPointer<SetDriverTeeHeightDelegate>(pSetDriverTeeHeight);
            _driverTeeHeightFunc = Marshal.GetDelegateForFunctionPointer<DriverTeeHeightDelegate>(pDriverTeeHeight);
            _setTargetRotationDegFunc = Marshal.GetDelegateForFunctionPointer<SetTargetRotationDegDelegate>(pSetTargetRotationDeg);
            _targetRotationDegFunc = Marshal.GetDelegateForFunctionPointer<TargetRotationDegDelegate>(pTargetRotationDeg);
            _setSurfaceFirmnessIndexFunc = Marshal.GetDelegateForFunctionPointer<SetSurfaceFirmnessIndexDelegate>(pSetSurfaceFirmnessIndex);
            _surfaceFirmnessIndexFunc = Marshal.GetDelegateForFunctionPointer<SurfaceFirmnessIndexDelegate>(pSurfaceFirmnessIndex);
            _setStimpDistanceFunc = Marshal.GetDelegateForFunctionPointer<SetStimpDistanceDelegate>(pSetStimpDistance);
            _stimpDistanceFunc = Marshal.GetDelegateForFunctionPointer<StimpDistanceDelegate>(pStimpDistance);
            _setFaceImpactCalibrationFunc = Marshal.GetDelegateForFunctionPointer<SetFaceImpactCalibrationDelegate>(pSetFaceImpactCalibration);
            _faceImpactCalibrationFunc = Marshal.GetDelegateForFunctionPointer<FaceImpactCalibrationDelegate>(pFaceImpactCalibration);
            _setOperatorTagBallNameFunc = Marshal.GetDelegateForFunctionPointer<SetOperatorTagBallNameDelegate>(pSetOperatorTagBallName);
            _getOperatorTagBallNameFunc = Marshal.GetDelegateForFunctionPointer<GetOperatorTagBallNameDelegate>(pGetOperatorTagBallName);
            _setOperatorTagClubNameFunc = Marshal.GetDelegateForFunctionPointer<SetOperatorTagClubNameDelegate>(pSetOperatorTagClubName);
            _getOperatorTagClubNameFunc = Marshal.GetDelegateForFunctionPointer<GetOperatorTagClubNameDelegate>(pGetOperatorTagClubName);
            _setOperatorTagPlayerNameFunc = Marshal.GetDelegateForFunctionPointer<SetOperatorTagPlayerNameDelegate>(pSetOperatorTagPlayerName);
            _getOperatorTagPlayerNameFunc = Marshal.GetDelegateForFunctionPointer<GetOperatorTagPlayerNameDelegate>(pGetOperatorTagPlayerName);
            _setOperatorTagPlayerIDFunc = Marshal.GetDelegateForFunctionPointer<SetOperatorTagPlayerIDDelegate>(pSetOperatorTagPlayerID);
            _getOperatorTagPlayerIDFunc = Marshal.GetDelegateForFunctionPointer<GetOperatorTagPlayerIDDelegate>(pGetOperatorTagPlayerID);
            _setOperatorTagPlayerHandednessFunc = Marshal.GetDelegateForFunctionPointer<SetOperatorTagPlayerHandednessDelegate>(pSetOperatorTagPlayerHandedness);
            _getOperatorTagPlayerHandednessFunc = Marshal.GetDelegateForFunctionPointer<GetOperatorTagPlayerHandednessDelegate>(pGetOperatorTagPlayerHandedness);
            _setOperatorTagMatchIDFunc = Marshal.GetDelegateForFunctionPointer<SetOperatorTagMatchIDDelegate>(pSetOperatorTagMatchID);
            _getOperatorTagMatchIDFunc = Marshal.GetDelegateForFunctionPointer<GetOperatorTagMatchIDDelegate>(pGetOperatorTagMatchID);
            _setOperatorTagRoundIDFunc = Marshal.GetDelegateForFunctionPointer<SetOperatorTagRoundIDDelegate>(pSetOperatorTagRoundID);
            _getOperatorTagRoundIDFunc = Marshal.GetDelegateForFunctionPointer<GetOperatorTagRoundIDDelegate>(pGetOperatorTagRoundID);
            _setOperatorTagHoleIDFunc = Marshal.GetDelegateForFunctionPointer<SetOperatorTagHoleIDDelegate>(pSetOperatorTagHoleID);
            _getOperatorTagHoleIDFunc = Marshal.GetDelegateForFunctionPointer<GetOperatorTagHoleIDDelegate>(pGetOperatorTagHoleID);
            _setOperatorTagBayIDFunc = Marshal.GetDelegateForFunctionPointer<SetOperatorTagBayIDDelegate>(pSetOperatorTagBayID);
            _getOperatorTagBayIDFunc = Marshal.GetDelegateForFunctionPointer<GetOperatorTagBayIDDelegate>(pGetOperatorTagBayID);
            _setOnGolfRealtimeResultDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnGolfRealtimeResultDelegateDelegate>(pSetOnGolfRealtimeResultDelegate);
            _setOnGolfPartialResultDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnGolfPartialResultDelegateDelegate>(pSetOnGolfPartialResultDelegate);
            _setOnGolfResultDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnGolfResultDelegateDelegate>(pSetOnGolfResultDelegate);
            _setOnGolfShortGameResultDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnGolfShortGameResultDelegateDelegate>(pSetOnGolfShortGameResultDelegate);
            _setOnGolfCaptureReferenceSpectrumCompleteDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnGolfCaptureReferenceSpectrumCompleteDelegateDelegate>(pSetOnGolfCaptureReferenceSpectrumCompleteDelegate);
            _setOnGolfReprocessedFileParsedDelegateFunc = Marshal.GetDelegateForFunctionPointer<SetOnGolfReprocessedFileParsedDelegateDelegate>(pSetOnGolfReprocessedFileParsedDelegate);
            // Returns the inherited Loaded value rather than a literal true. Loaded is not set
            // anywhere in this class.
            return Loaded;
        }
        #endregion
    }
}
