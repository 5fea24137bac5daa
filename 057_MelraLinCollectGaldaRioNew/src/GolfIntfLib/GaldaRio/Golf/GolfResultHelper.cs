/*
 * Turns a full golf shot result from its native layout into a managed GolfResult, and formats that
 * managed result as a multi-line text report. GolfResultFromNative decodes the Guid and
 * TriggerDateTime byte buffers and copies each measurement with its Available flag. It also copies
 * every series into new arrays of fixed length: trajectory and pre- and post-club polynomials,
 * club speed points and bounce-roll points. GolfResultToString prints those arrays, using the
 * point counts carried in the result to decide how many club-speed and bounce-roll rows to write.
 * Those counts must therefore stay within the array lengths that GolfResultFromNative allocates.
 */
using System.Text;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf;

public static class GolfResultHelper
{
    /// <summary>
    /// Allocates a new GolfResult on each call and fills it field by field. Values are copied
    /// whether or not their Available flag is set. Series lengths are fixed here at 5, 3, 80 and
    /// 400 elements, and each native array must be at least that long or its copy loop throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static void GolfResultFromNative(NativeGolfResult native, out GolfResult managed)
    {
        managed = new();
        // Because throwOnInvalidBytes is false, malformed UTF-8 becomes U+FFFD rather than an
        // exception. The first argument only controls preamble output and has no effect on
        // decoding.
        var nativeStrEncoding = new UTF8Encoding(true, false);
        // Trim('\0') strips NUL characters from both ends only. Bytes A, B, 0, 0 give "AB", while
        // a NUL between characters stays in the string.
        managed.Guid = nativeStrEncoding.GetString(native.Guid).Trim('\0');
        managed.TriggerDateTime = nativeStrEncoding.GetString(native.TriggerDateTime).Trim('\0');
        managed.SensorModel = native.SensorModel;
        // Epoch times are copied without conversion, and GolfResultToString prints them with the
        // default format rather than N6.
        managed.T0EpochTimeS = native.T0EpochTimeS;
        managed.TriggerEpochTimeS = native.TriggerEpochTimeS;
        managed.StartPosition = new Vector3F();
        managed.StartPositionAvailable = native.StartPositionAvailable;
        managed.StartPosition = native.StartPosition;
        managed.ClubSpeedAvailable = native.ClubSpeedAvailable;
        managed.ClubSpeed = native.ClubSpeed;
        managed.ClubSpeedPostAvailable = native.ClubSpeedPostAvailable;
        managed.ClubSpeedPost = native.ClubSpeedPost;
        managed.ClubPathDegAvailable = native.ClubPathDegAvailable;
        managed.ClubPathDeg = native.ClubPathDeg;
        managed.AttackAngleDegAvailable = native.AttackAngleDegAvailable;
        managed.AttackAngleDeg = native.AttackAngleDeg;
        managed.ClubFaceAngleDegAvailable = native.ClubFaceAngleDegAvailable;
        managed.ClubFaceAngleDeg = native.ClubFaceAngleDeg;
        managed.ClubFaceRelativeToPathDegAvailable = native.ClubFaceRelativeToPathDegAvailable;
        managed.ClubFaceRelativeToPathDeg = native.ClubFaceRelativeToPathDeg;
        managed.DynamicLoftDegAvailable = native.DynamicLoftDegAvailable;
        managed.DynamicLoftDeg = native.DynamicLoftDeg;
        managed.SwingPlaneAvailable = native.SwingPlaneAvailable;
        managed.SwingPlaneTiltDeg = native.SwingPlaneTiltDeg;
        managed.SwingPlaneRotationDeg = native.SwingPlaneRotationDeg;
        managed.ClubLowPointAvailable = native.ClubLowPointAvailable;
        managed.ClubLowPoint = native.ClubLowPoint;
        managed.LaunchSpeedAvailable = native.LaunchSpeedAvailable;
        managed.LaunchSpeed = native.LaunchSpeed;
        managed.LaunchElevDegAvailable = native.LaunchElevDegAvailable;
        managed.LaunchElevDeg = native.LaunchElevDeg;
        managed.LaunchAzimDegAvailable = native.LaunchAzimDegAvailable;
        managed.LaunchAzimDeg = native.LaunchAzimDeg;
        managed.SmashFactorAvailable = native.SmashFactorAvailable;
        managed.SmashFactor = native.SmashFactor;
        managed.CarryDistanceAvailable = native.CarryDistanceAvailable;
        managed.CarryDistance = native.CarryDistance;
        // Native and managed spellings differ here (SpinRpMandEstimateAvailable versus
        // SpinRpmAndEstimateAvailable), as they do for the sidespin members below. A search by one
        // spelling will not find the other.
        managed.SpinRpmAndEstimateAvailable = native.SpinRpMandEstimateAvailable;
        managed.SpinRpm = native.SpinRpm;
        managed.SpinIsEstimate = native.SpinIsEstimate;
        managed.SpinFromRctProcessing = native.SpinFromRctProcessing;
        managed.BackspinRpmAvailable = native.BackspinRpmAvailable;
        managed.BackspinRpm = native.BackspinRpm;
        managed.SideSpinRpmAvailable = native.SidespinRpmAvailable;
        managed.SideSpinRpm = native.SidespinRpm;
        managed.SpinAxisDegAvailable = native.SpinAxisDegAvailable;
        managed.SpinAxisDeg = native.SpinAxisDeg;
        managed.SpinLoftDegAvailable = native.SpinLoftDegAvailable;
        managed.SpinLoftDeg = native.SpinLoftDeg;
        managed.FlightTimeAvailable = native.FlightTimeAvailable;
        managed.FlightTime = native.FlightTime;
        managed.TrackTimeAvailable = native.TrackTimeAvailable;
        managed.TrackTime = native.TrackTime;
        managed.LateralCarryDistanceAvailable = native.LateralCarryDistanceAvailable;
        managed.LateralCarryDistance = native.LateralCarryDistance;
        managed.MaxHeightAvailable = native.MaxHeightAvailable;
        managed.MaxHeight = native.MaxHeight;
        managed.ImpactElevDegAvailable = native.ImpactElevDegAvailable;
        managed.ImpactElevDeg = native.ImpactElevDeg;
        managed.LandingVelocity = new Vector3F();
        managed.LandingVelocityAvailable = native.LandingVelocityAvailable;
        managed.LandingVelocity = native.LandingVelocity;
        managed.LandingSpinRpm = new Vector3F();
        managed.LandingSpinAvailable = native.LandingSpinAvailable;
        managed.LandingSpinRpm = native.LandingSpinRpm;
        // Five trajectory coefficients per axis go into new arrays, so the managed result shares
        // no array storage with the native value.
        managed.PolyX = new float[5];
        managed.PolyY = new float[5];
        managed.PolyZ = new float[5];
        for(int i = 0; i < 5; ++i)
        {
            managed.PolyX[i] = native.PolyX[i];
            managed.PolyY[i] = native.PolyY[i];
            managed.PolyZ[i] = native.PolyZ[i];
        }
        managed.PreClubTimeAvailable = native.PreClubTimeAvailable;
        managed.PreClubTime = native.PreClubTime;
        managed.PostClubTimeAvailable = native.PostClubTimeAvailable;
        managed.PostClubTime = native.PostClubTime;
        // Pre- and post-club polynomials hold three coefficients per axis. The single loop below
        // fills all six arrays at matching indices.
        managed.PreClubPolyX = new float[3];
        managed.PostClubPolyX = new float[3];
        managed.PreClubPolyY = new float[3];
        managed.PostClubPolyY = new float[3];
        managed.PreClubPolyZ = new float[3];
        managed.PostClubPolyZ = new float[3];
        for (int i = 0; i < 3; ++i)
        {
            managed.PreClubPolyX[i] = native.PreClubPolyX[i];
            managed.PostClubPolyX[i] = native.PostClubPolyX[i];
            managed.PreClubPolyY[i] = native.PreClubPolyY[i];
            managed.PostClubPolyY[i] = native.PostClubPolyY[i];
            managed.PreClubPolyZ[i] = native.PreClubPolyZ[i];
            managed.PostClubPolyZ[i] = native.PostClubPolyZ[i];
        }
        // These counts are copied unchanged and are not checked against the 80-element arrays
        // below. GolfResultToString indexes the raw arrays up to PreClubNumSpeedPoints plus
        // PostClubNumSpeedPoints, so that sum has to stay at or below 80.
        managed.ClubSpeedPointsAvailable = native.ClubSpeedPointsAvailable;
        managed.PreClubNumSpeedPoints = native.PreClubNumSpeedPoints;
        managed.PostClubNumSpeedPoints = native.PostClubNumSpeedPoints;
        managed.PreClubNumAccelPoints = native.PreClubNumAccelPoints;
        managed.PostClubNumAccelPoints = native.PostClubNumAccelPoints;
        // All 80 slots of each club-speed series are copied regardless of the counts, so slots
        // past the counted points hold whatever the native arrays held.
        managed.ClubSpeedPointsRawTime = new float[80];
        managed.ClubSpeedPointsRawSpeed = new float[80];
        managed.ClubSpeedPointsSmoothTime = new float[80];
        managed.ClubSpeedPointsSmoothSpeed = new float[80];
        managed.ClubSpeedPointsAccelTime = new float[80];
        managed.ClubSpeedPointsAcceleration = new float[80];
        for (int i = 0; i < 80; ++i)
        {
            managed.ClubSpeedPointsRawTime[i] = native.ClubSpeedPointsRawTime[i];
            managed.ClubSpeedPointsRawSpeed[i] = native.ClubSpeedPointsRawSpeed[i];
            managed.ClubSpeedPointsSmoothTime[i] = native.ClubSpeedPointsSmoothTime[i];
            managed.ClubSpeedPointsSmoothSpeed[i] = native.ClubSpeedPointsSmoothSpeed[i];
            managed.ClubSpeedPointsAccelTime[i] = native.ClubSpeedPointsAccelTime[i];
            managed.ClubSpeedPointsAcceleration[i] = native.ClubSpeedPointsAcceleration[i];
        }
        managed.RollDistanceAvailable = native.RollDistanceAvailable;
        managed.RollDistance = native.RollDistance;
        managed.TotalDistanceAvailable = native.TotalDistanceAvailable;
        managed.TotalDistance = native.TotalDistance;
        managed.LateralTotalDistanceAvailable = native.LateralTotalDistanceAvailable;
        managed.LateralTotalDistance = native.LateralTotalDistance;
        // GolfResultToString prints only the first NumBounceRollPoints of the 400 slots copied
        // below, but every slot is still copied.
        managed.NumBounceRollPoints = native.NumBounceRollPoints;
        managed.BounceRollTime = new float[400];
        managed.BounceRollX = new float[400];
        managed.BounceRollY = new float[400];
        managed.BounceRollZ = new float[400];
        for (int i = 0; i < 400; ++i)
        {
            managed.BounceRollTime[i] = native.BounceRollTime[i];
            managed.BounceRollX[i] = native.BounceRollX[i];
            managed.BounceRollY[i] = native.BounceRollY[i];
            managed.BounceRollZ[i] = native.BounceRollZ[i];
        }
        managed.RightHandedShotClassificationAvailable = native.RightHandedShotClassificationAvailable;
        managed.RightHandedShotClassification = native.RightHandedShotClassification;
        managed.CurveDistAvailable = native.CurveDistAvailable;
        managed.CurveDist = native.CurveDist;
        managed.RetardationAvailable = native.RetardationAvailable;
        managed.Retardation = native.Retardation;
        managed.ClubFaceImpactLocation = new Vector2F();
        managed.ClubFaceImpactLocationAvailable = native.ClubFaceImpactLocationAvailable;
        managed.ClubFaceImpactLocation = native.ClubFaceImpactLocation;
        managed.ClubFaceSize = new Vector2F();
        managed.ClubFaceSizeAvailable = native.ClubFaceSizeAvailable;
        managed.ClubFaceSize = native.ClubFaceSize;
        managed.LuxEstimateAtHittingLocationAvailable = native.LuxEstimateAtHittingLocationAvailable;
        managed.LuxEstimateAtHittingLocation = native.LuxEstimateAtHittingLocation;
        managed.ClubTypeEstimateFromImageAvailable = native.ClubTypeEstimateFromImageAvailable;
        managed.ClubTypeEstimateFromImage = native.ClubTypeEstimateFromImage;
        managed.FusionBallResult = native.FusionBallResult;
        managed.FusionClubResult = native.FusionClubResult;
        managed.CameraCentricResult = native.CameraCentricResult;
        return;
    }

    /// <summary>
    /// Builds the report with one "Name: value" line per field. Floats use N6, which is
    /// culture-dependent, with group separators and six decimals: 1234.5 prints as 1,234.500000
    /// under en-US. Booleans print as True or False. Some labels differ from the property names
    /// (T0EpochTime_s, BackspinRPM, SpinFromRCTProcessing), so code that parses this text must
    /// match the labels written here.
    /// </summary>
    public static string GolfResultToString(GolfResult golfResult)
    {
        var sb = new StringBuilder();
        sb.AppendLine("Guid: " + golfResult.Guid);
        sb.AppendLine("TriggerDateTime: " + golfResult.TriggerDateTime);
        sb.AppendLine("SensorModel: " + golfResult.SensorModel.ToString());
        // Default ToString is used here instead of N6, so these values print without group
        // separators and without padding to six decimals.
        sb.AppendLine("T0EpochTime_s: " + golfResult.T0EpochTimeS.ToString());
        sb.AppendLine("TriggerEpochTime_s: " + golfResult.TriggerEpochTimeS.ToString());
        sb.AppendLine("StartPositionAvailable: " + golfResult.StartPositionAvailable.ToString());
        sb.AppendLine("StartPosition.X: " + $"{golfResult.StartPosition.X:N6}");
        sb.AppendLine("StartPosition.Y: " + $"{golfResult.StartPosition.Y:N6}");
        sb.AppendLine("StartPosition.Z: " + $"{golfResult.StartPosition.Z:N6}");
        sb.AppendLine("ClubSpeedAvailable: " + golfResult.ClubSpeedAvailable.ToString());
        sb.AppendLine("ClubSpeed: " + $"{golfResult.ClubSpeed:N6}");
        sb.AppendLine("ClubSpeedPostAvailable: " + golfResult.ClubSpeedPostAvailable.ToString());
        sb.AppendLine("ClubSpeedPost: " + $"{golfResult.ClubSpeedPost:N6}");
        sb.AppendLine("ClubPathAvailable: " + golfResult.ClubPathDegAvailable.ToString());
        sb.AppendLine("ClubPathDeg: " + $"{golfResult.ClubPathDeg:N6}");
        sb.AppendLine("AttackAngleAvailable: " + golfResult.AttackAngleDegAvailable.ToString());
        sb.AppendLine("AttackAngleDeg: " + $"{golfResult.AttackAngleDeg:N6}");
        sb.AppendLine("ClubFaceAngleAvailable: " + golfResult.ClubFaceAngleDegAvailable.ToString());
        sb.AppendLine("ClubFaceAngleDeg: " + $"{golfResult.ClubFaceAngleDeg:N6}");
        sb.AppendLine("ClubFaceRelativeToPathAvailable: " + golfResult.ClubFaceRelativeToPathDegAvailable.ToString());
        sb.AppendLine("ClubFaceRelativeToPathDeg: " + $"{golfResult.ClubFaceRelativeToPathDeg:N6}");
        sb.AppendLine("DynamicLoftAvailable: " + golfResult.DynamicLoftDegAvailable.ToString());
        sb.AppendLine("DynamicLoftDeg: " + $"{golfResult.DynamicLoftDeg:N6}");
        sb.AppendLine("SwingPlaneAvailable: " + golfResult.SwingPlaneAvailable.ToString());
        sb.AppendLine("SwingPlaneTiltDeg: " + $"{golfResult.SwingPlaneTiltDeg:N6}");
        sb.AppendLine("SwingPlaneRotationDeg: " + $"{golfResult.SwingPlaneRotationDeg:N6}");
        sb.AppendLine("ClubLowPointAvailable: " + golfResult.ClubLowPointAvailable.ToString());
        sb.AppendLine("ClubLowPoint: " + $"{golfResult.ClubLowPoint:N6}");
        sb.AppendLine("LaunchSpeedAvailable: " + golfResult.LaunchSpeedAvailable.ToString());
        sb.AppendLine("LaunchSpeed: " + $"{golfResult.LaunchSpeed:N6}");
        sb.AppendLine("LaunchElevAvailable: " + golfResult.LaunchElevDegAvailable.ToString());
        sb.AppendLine("LaunchElevDeg: " + $"{golfResult.LaunchElevDeg:N6}");
        sb.AppendLine("LaunchAzimAvailable: " + golfResult.LaunchAzimDegAvailable.ToString());
        sb.AppendLine("LaunchAzimDeg: " + $"{golfResult.LaunchAzimDeg:N6}");
        sb.AppendLine("SmashFactorAvailable: " + golfResult.SmashFactorAvailable.ToString());
        sb.AppendLine("SmashFactor: " + $"{golfResult.SmashFactor:N6}");
        sb.AppendLine("CarryDistanceAvailable: " + golfResult.CarryDistanceAvailable.ToString());
        sb.AppendLine("CarryDistance: " + $"{golfResult.CarryDistance:N6}");
        sb.AppendLine("SpinRpmAndEstimateAvailable: " + golfResult.SpinRpmAndEstimateAvailable.ToString());
        sb.AppendLine("SpinRpm: " + $"{golfResult.SpinRpm:N6}");
        sb.AppendLine("SpinIsEstimate: " + golfResult.SpinIsEstimate.ToString());
        sb.AppendLine("SpinFromRCTProcessing: " + golfResult.SpinFromRctProcessing.ToString());
        sb.AppendLine("BackspinRPMAvailable: " + golfResult.BackspinRpmAvailable.ToString());
        sb.AppendLine("BackspinRPM: " + $"{golfResult.BackspinRpm:N6}");
        sb.AppendLine("SideSpinRpmAvailable: " + golfResult.SideSpinRpmAvailable.ToString());
        sb.AppendLine("SideSpinRpm: " + $"{golfResult.SideSpinRpm:N6}");
        sb.AppendLine("SpinAxisDegAvailable: " + golfResult.SpinAxisDegAvailable.ToString());
        sb.AppendLine("SpinAxisDeg: " + $"{golfResult.SpinAxisDeg:N6}");
        sb.AppendLine("SpinLoftDegAvailable: " + golfResult.SpinLoftDegAvailable.ToString());
        sb.AppendLine("SpinLoftDeg: " + $"{golfResult.SpinLoftDeg:N6}");
        sb.AppendLine("FlightTimeAvailable: " + golfResult.FlightTimeAvailable.ToString());
        sb.AppendLine("FlightTime: " + $"{golfResult.FlightTime:N6}");
        sb.AppendLine("TrackTimeAvailable: " + golfResult.TrackTimeAvailable.ToString());
        sb.AppendLine("TrackTime: " + $"{golfResult.TrackTime:N6}");
        sb.AppendLine("LateralCarryDistanceAvailable: " + golfResult.LateralCarryDistanceAvailable.ToString());
        sb.AppendLine("LateralCarryDistance: " + $"{golfResult.LateralCarryDistance:N6}");
        sb.AppendLine("MaxHeightAvailable: " + golfResult.MaxHeightAvailable.ToString());
        sb.AppendLine("MaxHeight: " + $"{golfResult.MaxHeight:N6}");
        sb.AppendLine("ImpactElevDegAvailable: " + golfResult.ImpactElevDegAvailable.ToString());
        sb.AppendLine("ImpactElevDeg: " + $"{golfResult.ImpactElevDeg:N6}");
        sb.AppendLine("LandingVelocityAvailable: " + golfResult.LandingVelocityAvailable.ToString());
        sb.AppendLine("LandingVelocity.X: " + $"{golfResult.LandingVelocity.X:N6}");
        sb.AppendLine("LandingVelocity.Y: " + $"{golfResult.LandingVelocity.Y:N6}");
        sb.AppendLine("LandingVelocity.Z: " + $"{golfResult.LandingVelocity.Z:N6}");
        sb.AppendLine("LandingSpinAvailable: " + golfResult.LandingSpinAvailable.ToString());
        sb.AppendLine("LandingSpinRPM.X: " + $"{golfResult.LandingSpinRpm.X:N6}");
        sb.AppendLine("LandingSpinRPM.Y: " + $"{golfResult.LandingSpinRpm.Y:N6}");
        sb.AppendLine("LandingSpinRPM.Z: " + $"{golfResult.LandingSpinRpm.Z:N6}");
        // Five rows, one per coefficient index, each joining X, Y and Z. The Z label has no space
        // after its colon, which matters to anything that splits these rows.
        for (int i = 0; i < 5; ++i)
        {
            sb.AppendLine("PolyX[" + i + "]: " + $"{golfResult.PolyX[i]:N6}" +
                "\t\t Y: " + $"{golfResult.PolyY[i]:N6}" +
                "\t\t Z:" + $"{golfResult.PolyZ[i]:N6}");
        }
        sb.AppendLine("PreClubTimeAvailable: " + golfResult.PreClubTimeAvailable.ToString());
        sb.AppendLine("PreClubTime: " + $"{golfResult.PreClubTime:N6}");
        sb.AppendLine("PostClubTimeAvailable: " + golfResult.PostClubTimeAvailable.ToString());
        sb.AppendLine("PostClubTime: " + $"{golfResult.PostClubTime:N6}");
        for (int i = 0; i < 3; ++i)
        {
            // X uses the default float format while Y and Z use N6. An X of 0.5 prints as 0.5,
            // next to a Y of 0.5 printed as 0.500000.
            sb.AppendLine("PreClubPolyX[" + i + "] X: " + golfResult.PreClubPolyX[i].ToString() +
                          "\t\t Y: " + $"{golfResult.PreClubPolyY[i]:N6}" + 
                          "\t\t Z: " + $"{golfResult.PreClubPolyZ[i]:N6}");
        }
        for (int i = 0; i < 3; ++i)
        {
            sb.AppendLine("PostClubPolyX[" + i + "] X: " + golfResult.PostClubPolyX[i].ToString() +
                          "\t\t Y: " + $"{golfResult.PostClubPolyY[i]:N6}" +
                          "\t\t Z: " + $"{golfResult.PostClubPolyZ[i]:N6}");
        }
        sb.AppendLine("ClubSpeedPointsAvailable: " + golfResult.ClubSpeedPointsAvailable.ToString());
        sb.AppendLine("PreClubNumSpeedPoints: " + golfResult.PreClubNumSpeedPoints.ToString());
        sb.AppendLine("PostClubNumSpeedPoints: " + golfResult.PostClubNumSpeedPoints.ToString());
        // The raw club-speed arrays hold pre-club points first, then post-club points. With
        // PreClubNumSpeedPoints = 30 this loop prints indices 0 to 29; a count of zero or below
        // prints nothing.
        for (int i = 0; i < golfResult.PreClubNumSpeedPoints; ++i)
        {
            sb.AppendLine("Pre-ClubSpeedPoints_Time[" + i + "] " + $"{golfResult.ClubSpeedPointsRawTime[i]:N6}" +
                          "\t\t Speed: " + $"{golfResult.ClubSpeedPointsRawSpeed[i]:N6}");
        }
        // Post-club points start right after the pre-club ones and are labelled with that absolute
        // index. With 30 pre and 20 post points this prints indices 30 to 49. A sum above 80
        // throws IndexOutOfRangeException on arrays filled by GolfResultFromNative. Only raw time
        // and speed are written here.
        for (int i = 0; i < golfResult.PostClubNumSpeedPoints; ++i)
        {
            sb.AppendLine("POST ClubSpeedPoints_Time[" + (i + golfResult.PreClubNumSpeedPoints) + "] " +
                          $"{golfResult.ClubSpeedPointsRawTime[i + golfResult.PreClubNumSpeedPoints]:N6}" +
                          "\t\t Speed: " + $"{golfResult.ClubSpeedPointsRawSpeed[i + golfResult.PreClubNumSpeedPoints]:N6}");
        }
        sb.AppendLine("RollDistanceAvailable: " + golfResult.RollDistanceAvailable.ToString());
        sb.AppendLine("RollDistance: " + $"{golfResult.RollDistance:N6}");
        sb.AppendLine("TotalDistanceAvailable: " + golfResult.TotalDistanceAvailable.ToString());
        sb.AppendLine("TotalDistance: " + $"{golfResult.TotalDistance:N6}");
        sb.AppendLine("LateralTotalDistanceAvailable: " + golfResult.LateralTotalDistanceAvailable.ToString());
        sb.AppendLine("LateralTotalDistance: " + $"{golfResult.LateralTotalDistance:N6}");
        sb.AppendLine("NumBounceRollPoints: " + golfResult.NumBounceRollPoints.ToString());
        // Only the first NumBounceRollPoints slots are printed, in X, Y, Z, T order. A count above
        // 400 throws IndexOutOfRangeException, and zero or below prints nothing.
        for (int i = 0; i < golfResult.NumBounceRollPoints; ++i)
        {
            sb.AppendLine("BounceRoll_X[" + i + "] " + $"{golfResult.BounceRollX[i]:N6}" +
                                    "\t\t Y: " + $"{golfResult.BounceRollY[i]:N6}" +
                                    "\t\t Z:" + $"{golfResult.BounceRollZ[i]:N6}" +
                                    "\t\t T:" + $"{golfResult.BounceRollTime[i]:N6}");
        }          
        sb.AppendLine("RightHandedShotClassificationAvailable: " + golfResult.RightHandedShotClassificationAvailable.ToString());
        // X2 prints uppercase hexadecimal padded to at least two digits, so 10 prints as 0A. This
        // format needs an integral type and throws FormatException for a floating-point one.
        sb.AppendLine("RightHandedShotClassification: " + $"{golfResult.RightHandedShotClassification:X2}");
        sb.AppendLine("CurveDistAvailable: " + golfResult.CurveDistAvailable.ToString());
        sb.AppendLine("CurveDist: " + $"{golfResult.CurveDist:N6}");
        sb.AppendLine("RetardationAvailable: " + golfResult.RetardationAvailable.ToString());
        sb.AppendLine("Retardation: " + $"{golfResult.Retardation:N6}");
        sb.AppendLine("ClubFaceImpactLocationAvailable: " + golfResult.ClubFaceImpactLocationAvailable.ToString());
        sb.AppendLine("ClubFaceImpactLocation.X: " + $"{golfResult.ClubFaceImpactLocation.X:N6}");
        sb.AppendLine("ClubFaceImpactLocation.Y: " + $"{golfResult.ClubFaceImpactLocation.Y:N6}");
        sb.AppendLine("ClubFaceSizeAvailable: " + golfResult.ClubFaceSizeAvailable.ToString());
        sb.AppendLine("ClubFaceSize.X: " + $"{golfResult.ClubFaceSize.X:N6}");
        sb.AppendLine("ClubFaceSize.Y: " + $"{golfResult.ClubFaceSize.Y:N6}");
        sb.AppendLine("LuxEstimateAtHittingLocationAvailable: " + golfResult.LuxEstimateAtHittingLocationAvailable.ToString());
        sb.AppendLine("LuxEstimateAtHittingLocation: " + $"{golfResult.LuxEstimateAtHittingLocation:N6}");
        sb.AppendLine("ClubTypeEstimateFromImageAvailable: " + golfResult.ClubTypeEstimateFromImageAvailable.ToString());
        sb.AppendLine("ClubTypeEstimateFromImage: " + $"{golfResult.ClubTypeEstimateFromImage:N6}");
        // These values print through their own ToString, so their text depends on their types.
        sb.AppendLine("FusionBallResult: " + golfResult.FusionBallResult.ToString());
        sb.AppendLine("FusionClubResult: " + golfResult.FusionClubResult.ToString());
        sb.AppendLine("CameraCentricResult: " + golfResult.CameraCentricResult.ToString());

        // Every line, the last included, is added by AppendLine, so the returned text ends with a
        // line break.
        return sb.ToString();
    }

}
