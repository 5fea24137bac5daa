/*
 * Copies a native golf partial result, which arrives through interop with byte-array text fields
 * and three-element coefficient arrays, into the managed GolfPartialResult. It can also render a
 * managed result as readable multi-line text. GolfPartialResultFromNative handles incoming data:
 * it decodes the two text fields, copies the scalar values and their Available flags field by
 * field, and gives the managed value arrays of its own. GolfPartialResultToString only reads the
 * managed value, so it relies on the three-element arrays that the conversion creates.
 */
using System.Text;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf;

/// <summary>
/// Contains helper functions for converting a GolfPartialResult between the native struct to the managed struct.
/// </summary>
public static class GolfPartialResultHelper
{

    /// <summary>
    /// Converts a GolfPartialResult from the native sturct to the managed struct.
    /// </summary>
    /// <param name="native">GolfPartialResult native struct</param>
    /// <param name="managed">GolfPartialResult managed struct</param>
    public static void GolfPartialResultFromNative(NativeGolfPartialResult native, out GolfPartialResult managed)
    {
        // Initialize output variable
        managed = default(GolfPartialResult);

        // The decoder is built with throwOnInvalidBytes set to false, so malformed bytes in the
        // native buffer become U+FFFD replacement characters instead of raising an exception. The
        // first flag only concerns the preamble written when encoding, so it does not change this
        // decode. GetString throws ArgumentNullException if a native byte array is null.
        var utf8 = new UTF8Encoding(true,false);
        // The whole byte array is decoded and then NUL characters are trimmed from both ends, so
        // the bytes 'A','B',0,0 become "AB". A NUL in the middle is kept, along with everything
        // after it.
        managed.Guid = utf8.GetString(native.Guid).Trim('\0');
        // The trigger time stays text and no date parsing happens here, so its format is whatever
        // the native side wrote.
        managed.TriggerDateTime = utf8.GetString(native.TriggerDateTime).Trim('\0');
        // Each measured value is paired with an Available flag that is copied next to it. The flag
        // passes through untouched, and the value is copied even when the flag is false, so
        // readers must check the flag before trusting the number.
        managed.SensorModel = native.SensorModel;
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
        // One SwingPlaneAvailable flag covers both the tilt and the rotation angles.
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
        // A single flag covers both SpinRpm and SpinIsEstimate; SpinFromRctProcessing is copied
        // without any flag of its own.
        managed.SpinRpmAndEstimateAvailable = native.SpinRpmAndEstimateAvailable;
        managed.SpinRpm = native.SpinRpm;
        managed.SpinIsEstimate = native.SpinIsEstimate;
        managed.SpinFromRctProcessing = native.SpinFromRctProcessing;
        managed.SpinLoftDegAvailable = native.SpinLoftDegAvailable;
        managed.SpinLoftDeg = native.SpinLoftDeg;
        managed.PreClubTimeAvailable = native.PreClubTimeAvailable;
        managed.PreClubTime = native.PreClubTime;
        managed.PostClubTimeAvailable = native.PostClubTimeAvailable;
        managed.PostClubTime = native.PostClubTime;

        // New arrays keep the managed result from sharing storage with the native struct, so later
        // changes to one side do not show up in the other.
        managed.PreClubPolyX = new float[3];
        managed.PostClubPolyX = new float[3];
        managed.PreClubPolyY = new float[3];
        managed.PostClubPolyY = new float[3];
        managed.PreClubPolyZ = new float[3];
        managed.PostClubPolyZ = new float[3];

        // Copies exactly three coefficients per axis for both the pre-club and post-club sets.
        // Each native array must hold at least three elements or indexing throws
        // IndexOutOfRangeException, and any elements past index 2 are dropped.
        for (int i = 0; i < 3; i++)
        {
            managed.PreClubPolyX[i] = native.PreClubPolyX[i];
            managed.PostClubPolyX[i] = native.PostClubPolyX[i];
            managed.PreClubPolyY[i] = native.PreClubPolyY[i];
            managed.PostClubPolyY[i] = native.PostClubPolyY[i];
            managed.PreClubPolyZ[i] = native.PreClubPolyZ[i];
            managed.PostClubPolyZ[i] = native.PostClubPolyZ[i];
        }

        managed.CameraCentricResult = native.CameraCentricResult;
    }

    /// <summary>
    /// Builds one "Name: value" line per field, in the same order as the conversion, with
    /// Environment.NewLine endings. Floating values use the N6 format: six decimals plus the
    /// current culture's group separators, so 1234.5 prints as 1,234.500000 under en-US. Indexes 0
    /// to 2 of all six poly arrays are read, so each must be non-null with at least three elements,
    /// as a result from GolfPartialResultFromNative has.
    /// </summary>
    public static string GolfPartialResultToString(GolfPartialResult golfPartialResult)
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("Guid: " + golfPartialResult.Guid);
        stringBuilder.AppendLine("TriggerDateTime: " + golfPartialResult.TriggerDateTime);
        stringBuilder.AppendLine("SensorModel: " + golfPartialResult.SensorModel.ToString());
        stringBuilder.AppendLine("ClubSpeedAvailable: " + golfPartialResult.ClubSpeedAvailable.ToString());
        stringBuilder.AppendLine("ClubSpeed: " + $"{golfPartialResult.ClubSpeed:N6}");
        stringBuilder.AppendLine("ClubSpeedPostAvailable: " + golfPartialResult.ClubSpeedPostAvailable.ToString());
        stringBuilder.AppendLine("ClubSpeedPost: " + $"{golfPartialResult.ClubSpeedPost:N6}");
        stringBuilder.AppendLine("ClubPathAvailable: " + golfPartialResult.ClubPathDegAvailable.ToString());
        stringBuilder.AppendLine("ClubPathDeg: " + $"{golfPartialResult.ClubPathDeg:N6}");
        stringBuilder.AppendLine("AttackAngleAvailable: " + golfPartialResult.AttackAngleDegAvailable.ToString());
        stringBuilder.AppendLine("AttackAngleDeg: " + $"{golfPartialResult.AttackAngleDeg:N6}");
        stringBuilder.AppendLine("ClubFaceAngleAvailable: " + golfPartialResult.ClubFaceAngleDegAvailable.ToString());
        stringBuilder.AppendLine("ClubFaceAngleDeg: " + $"{golfPartialResult.ClubFaceAngleDeg:N6}");
        stringBuilder.AppendLine("ClubFaceRelativeToPathAvailable: " + golfPartialResult.ClubFaceRelativeToPathDegAvailable.ToString());
        stringBuilder.AppendLine("ClubFaceRelativeToPathDeg: " + $"{golfPartialResult.ClubFaceRelativeToPathDeg:N6}");
        stringBuilder.AppendLine("DynamicLoftAvailable: " + golfPartialResult.DynamicLoftDegAvailable.ToString());
        stringBuilder.AppendLine("DynamicLoftDeg: " + $"{golfPartialResult.DynamicLoftDeg:N6}");
        stringBuilder.AppendLine("SwingPlaneAvailable: " + golfPartialResult.SwingPlaneAvailable.ToString());
        stringBuilder.AppendLine("SwingPlaneTiltDeg: " + $"{golfPartialResult.SwingPlaneTiltDeg:N6}");
        stringBuilder.AppendLine("SwingPlaneRotationDeg: " + $"{golfPartialResult.SwingPlaneRotationDeg:N6}");
        stringBuilder.AppendLine("ClubLowPointAvailable: " + golfPartialResult.ClubLowPointAvailable.ToString());
        stringBuilder.AppendLine("ClubLowPoint: " + $"{golfPartialResult.ClubLowPoint:N6}");
        stringBuilder.AppendLine("LaunchSpeedAvailable: " + golfPartialResult.LaunchSpeedAvailable.ToString());
        stringBuilder.AppendLine("LaunchSpeed: " + $"{golfPartialResult.LaunchSpeed:N6}");
        stringBuilder.AppendLine("LaunchElevAvailable: " + golfPartialResult.LaunchElevDegAvailable.ToString());
        stringBuilder.AppendLine("LaunchElevDeg: " + $"{golfPartialResult.LaunchElevDeg:N6}");
        stringBuilder.AppendLine("LaunchAzimAvailable: " + golfPartialResult.LaunchAzimDegAvailable.ToString());
        stringBuilder.AppendLine("LaunchAzimDeg: " + $"{golfPartialResult.LaunchAzimDeg:N6}");
        stringBuilder.AppendLine("SmashFactorAvailable: " + golfPartialResult.SmashFactorAvailable.ToString());
        stringBuilder.AppendLine("SmashFactor: " + $"{golfPartialResult.SmashFactor:N6}");
        stringBuilder.AppendLine("SpinRpmAndEstimateAvailable: " + golfPartialResult.SpinRpmAndEstimateAvailable.ToString());
        stringBuilder.AppendLine("SpinRpm: " + $"{golfPartialResult.SpinRpm:N6}");
        stringBuilder.AppendLine("SpinIsEstimate: " + golfPartialResult.SpinIsEstimate.ToString());
        stringBuilder.AppendLine("SpinFromRctProcessing: " + golfPartialResult.SpinFromRctProcessing.ToString());
        stringBuilder.AppendLine("SpinLoftDegAvailable: " + golfPartialResult.SpinLoftDegAvailable.ToString());
        stringBuilder.AppendLine("SpinLoftDeg: " + $"{golfPartialResult.SpinLoftDeg:N6}");
        stringBuilder.AppendLine("PreClubTimeAvailable: " + golfPartialResult.PreClubTimeAvailable.ToString());
        stringBuilder.AppendLine("PreClubTime: " + $"{golfPartialResult.PreClubTime:N6}");
        stringBuilder.AppendLine("PostClubTimeAvailable: " + golfPartialResult.PostClubTimeAvailable.ToString());
        stringBuilder.AppendLine("PostClubTime: " + $"{golfPartialResult.PostClubTime:N6}");
        // Each line joins one index of the X, Y and Z arrays, separated by tabs. X uses the
        // default float format, while Y and Z use N6.
        for (int i = 0; i < 3; i++)
        {
            stringBuilder.AppendLine("PreClubPolyX[" + i + "] X: " + golfPartialResult.PreClubPolyX[i].ToString() + "\t\t Y: " + $"{golfPartialResult.PreClubPolyY[i]:N6}" + "\t\t Z: " + $"{golfPartialResult.PreClubPolyZ[i]:N6}");
        }
        for (int i = 0; i < 3; i++)
        {
            stringBuilder.AppendLine("PostClubPolyX[" + i + "] X: " + golfPartialResult.PostClubPolyX[i].ToString() + "\t\t Y: " + $"{golfPartialResult.PostClubPolyY[i]:N6}" + "\t\t Z: " + $"{golfPartialResult.PostClubPolyZ[i]:N6}");
        }
        // Camera-centric data is written last and uses its own ToString.
        stringBuilder.AppendLine("cameraCentricResult: " + golfPartialResult.CameraCentricResult.ToString());
        return stringBuilder.ToString();
    }
}
