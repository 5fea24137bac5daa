/*
 * Converts a golf realtime result from its native layout into a managed GolfRealtimeResult, and
 * renders that managed result as multi-line text. GolfRealtimeResultFromNative decodes the two
 * string buffers and copies each value next to its Available flag. It also copies the three
 * polynomial coefficient series into newly allocated five-element arrays.
 * GolfRealtimeResultToString reads those arrays back by index 0 to 4, so it relies on the array
 * lengths that GolfRealtimeResultFromNative sets up.
 */
using System.Text;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf;

public static class GolfRealtimeResultHelper
{
    /// <summary>
    /// Creates a new managed object on every call. Each value is copied whether or not its
    /// Available flag is set, so only the flag tells whether the value holds a real measurement.
    /// </summary>
    public static void GolfRealtimeResultFromNative(
        NativeGolfRealtimeResult native, out GolfRealtimeResult managed
    )
    {
        managed = new();
        // Because throwOnInvalidBytes is false, malformed UTF-8 in the native buffers decodes to
        // U+FFFD instead of raising an exception. The first argument only affects preamble output,
        // not GetString.
        var nativeStrEncoding = new UTF8Encoding(true, false);
        // Trim('\0') removes NUL characters at both ends only. Bytes A, B, 0, 0 give "AB", but a
        // NUL between characters stays in the string.
        managed.Guid = nativeStrEncoding.GetString(native.Guid).Trim('\0');
        managed.TriggerDateTime = nativeStrEncoding.GetString(native.TriggerDateTime).Trim('\0');
        managed.SensorModel = native.SensorModel;
        managed.FlightTimeAvailable = native.FlightTimeAvailable;
        managed.FlightTime = native.FlightTime;
        managed.TrackTimeAvailable = native.TrackTimeAvailable;
        managed.TrackTime = native.TrackTime;
        // The managed result gets its own arrays, so it shares no array storage with the native
        // value. The loop reads native indices 0 to 4: a native array shorter than five throws
        // IndexOutOfRangeException, and elements past index 4 are dropped.
        managed.PolyX = new float[5];
        managed.PolyY = new float[5];
        managed.PolyZ = new float[5];
        for (int i = 0; i < 5; ++i)
        {
            managed.PolyX[i] = native.PolyX[i];
            managed.PolyY[i] = native.PolyY[i];
            managed.PolyZ[i] = native.PolyZ[i];
        }
        managed.StartPosition = new Vector3F();
        managed.StartPositionAvailable = native.StartPositionAvailable;
        managed.StartPosition = native.StartPosition;
        managed.BackspinRpmAvailable = native.BackspinRpmAvailable;
        managed.BackspinRpm = native.BackspinRpm;
        managed.SideSpinRpmAvailable = native.SideSpinRpmAvailable;
        managed.SideSpinRpm = native.SideSpinRpm;
        managed.SpinAxisDegAvailable = native.SpinAxisDegAvailable;
        managed.SpinAxisDeg = native.SpinAxisDeg;
        managed.MaxHeightAvailable = native.MaxHeightAvailable;
        managed.MaxHeight = native.MaxHeight;
        managed.CarryDistanceAvailable = native.CarryDistanceAvailable;
        managed.CarryDistance = native.CarryDistance;
        managed.LateralCarryDistanceAvailable = native.LateralCarryDistanceAvailable;
        managed.LateralCarryDistance = native.LateralCarryDistance;
        managed.ImpactElevDegAvailable = native.ImpactElevDegAvailable;
        managed.ImpactElevDeg = native.ImpactElevDeg;
        managed.CameraCentricResult = native.CameraCentricResult;
        return;
    }

    /// <summary>
    /// Writes one "Name: value" line per field through AppendLine. Floats use N6, which is
    /// culture-dependent, with group separators and six decimals: 1234.5 prints as 1,234.500000
    /// under en-US. Booleans print as True or False.
    /// </summary>
    public static string GolfRealtimeResultToString(GolfRealtimeResult golfRealtimeResult)
    {
        var sb = new StringBuilder();
        sb.AppendLine("Guid: " + golfRealtimeResult.Guid);
        sb.AppendLine("TriggerDateTime: " + golfRealtimeResult.TriggerDateTime);
        sb.AppendLine("SensorModel: " + golfRealtimeResult.SensorModel.ToString());
        sb.AppendLine("StartPositionAvailable: " + golfRealtimeResult.StartPositionAvailable.ToString());
        sb.AppendLine("StartPosition.X: " + $"{golfRealtimeResult.StartPosition.X:N6}");
        sb.AppendLine("StartPosition.Y: " + $"{golfRealtimeResult.StartPosition.Y:N6}");
        sb.AppendLine("StartPosition.Z: " + $"{golfRealtimeResult.StartPosition.Z:N6}");
        sb.AppendLine("CarryDistanceAvailable: " + golfRealtimeResult.CarryDistanceAvailable.ToString());
        sb.AppendLine("CarryDistance: " + $"{golfRealtimeResult.CarryDistance:N6}");
        sb.AppendLine("BackSpinRpmAvailable: " + golfRealtimeResult.BackspinRpmAvailable.ToString());
        sb.AppendLine("BackSpinRpm: " + $"{golfRealtimeResult.BackspinRpm:N6}");
        sb.AppendLine("SideSpinRpmAvailable: " + golfRealtimeResult.SideSpinRpmAvailable.ToString());
        sb.AppendLine("SideSpinRpm: " + $"{golfRealtimeResult.SideSpinRpm:N6}");
        sb.AppendLine("SpinAxisDegAvailable: " + golfRealtimeResult.SpinAxisDegAvailable.ToString());
        sb.AppendLine("SpinAxisDeg: " + $"{golfRealtimeResult.SpinAxisDeg:N6}");
        sb.AppendLine("FlightTimeAvailable: " + golfRealtimeResult.FlightTimeAvailable.ToString());
        sb.AppendLine("FlightTime: " + $"{golfRealtimeResult.FlightTime:N6}");
        sb.AppendLine("TrackTimeAvailable: " + golfRealtimeResult.TrackTimeAvailable.ToString());
        sb.AppendLine("TrackTime: " + $"{golfRealtimeResult.TrackTime:N6}");
        sb.AppendLine("LateralCarryDistanceAvailable: " + golfRealtimeResult.LateralCarryDistanceAvailable.ToString());
        sb.AppendLine("LateralCarryDistance: " + $"{golfRealtimeResult.LateralCarryDistance:N6}");
        sb.AppendLine("MaxHeightAvailable: " + golfRealtimeResult.MaxHeightAvailable.ToString());
        sb.AppendLine("MaxHeight: " + $"{golfRealtimeResult.MaxHeight:N6}");
        sb.AppendLine("ImpactElevAvailable: " + golfRealtimeResult.ImpactElevDegAvailable.ToString());
        sb.AppendLine("ImpactElevDeg: " + $"{golfRealtimeResult.ImpactElevDeg:N6}");
        sb.AppendLine("CameraCentricResult: " + golfRealtimeResult.CameraCentricResult.ToString());
        // Each row joins the X, Y and Z coefficients at one index. A null array or one shorter
        // than five throws here.
        for (int i = 0; i < 5; ++i)
        {
            sb.AppendLine("PolyX[" + i + "]: " + $"{golfRealtimeResult.PolyX[i]:N6}" +
                "\t\t Y: " + $"{golfRealtimeResult.PolyY[i]:N6}" +
                "\t\t Z:" + $"{golfRealtimeResult.PolyZ[i]:N6}");
        }
        return sb.ToString();
    }

}
