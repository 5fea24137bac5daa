/*
 * Turns one XML shot message into the program's stroke model. The message is deserialized into
 * TORBENIAShotData, and speeds are converted to meters per second by the message's unit system.
 * Each distance is converted to meters by its own unit field, and the launch values pass through
 * the shared sanitizer. Trajectory points are remapped, and everything becomes one StrokeData with
 * no club trajectory. The parser holds no state between messages.
 */
using System.Xml.Serialization;
using MelraLin.Collect.Core.LaunchMonitor;
using MotionCatalyst.Logging;
using UnitsNet;

namespace MelraLin.Collect.BriteTix.BriteTixProStudio;

/// <summary>
/// XmlSerializer maps each public field to a child element of the same name, and by default the
/// root element must be named after this type.
/// </summary>
public class TORBENIAShotData
{
    public float AngleOfDescent;
    public float BackSpin;
    public float BallSpeed;
    public int ClubDataIsValid;
    public float ClubFaceLoftAngle;
    public float ClubheadSpeed;
    public float ClubOpenClosedAngle;
    public string? ClubOpenSquareClosed;
    public float ClubPathAngle;
    public string? ClubType;
    /// <summary>
    /// Decides how both speeds are read; distances ignore it and use their own unit fields.
    /// </summary>
    public TORBENIAUnitSystem CurrentUnitSystem;
    public float Dispersion;
    public TORBENIAHandedness Handedness;
    public float LaunchAngle;
    public float MaxShotHeight;
    public float OffLine;
    public TORBENIADistanceUnit OffLineUnit;
    public float SideSpin;
    public float SmashFactor;
    public float SpinAxisAngle;
    public float SpinRate;
    public float ToPin;
    public TORBENIADistanceUnit ToPinUnit;
    public float TotalCarry;
    public float TotalCarryTime;
    public TORBENIADistanceUnit TotalCarryUnit;
    public float TotalDistance;
    public TORBENIADistanceUnit TotalDistanceUnit;
    public float TotalRoll;
    public TORBENIADistanceUnit TotalRollUnit;
    public List<BallPosition>? Trajectory;
}

public enum TORBENIAHandedness
{
    Undefined,
    Right,
    Left,
}

/// <summary>
/// XmlSerializer matches enum text by member name, so these lowercase spellings must appear exactly
/// so in the message.
/// </summary>
public enum TORBENIAUnitSystem
{
    undefined,
    metric,
    imperial,
}

public enum TORBENIADistanceUnit
{
    yds,
    ft,
    m,
}

public sealed class BriteTixProStudioDataParser
{
    public StrokeData? GetProStudioData(string message)
    {
        ArgumentNullException.ThrowIfNull(message);

        TORBENIAShotData shotData;
        // Any deserialization failure, such as malformed XML or unknown enum text, yields null
        // instead of an exception.
        try { shotData = XmlDeserializeFromString<TORBENIAShotData>(message); }
        catch (Exception) { return null; }

        // Any value other than metric, including undefined, is read as miles per hour: 100 mph
        // becomes about 44.7 m/s, while 100 km/h becomes about 27.8 m/s.
        var isMetric = shotData.CurrentUnitSystem == TORBENIAUnitSystem.metric;

        var clubSpeed = isMetric
            ? Speed.FromKilometersPerHour(shotData.ClubheadSpeed).MetersPerSecond
            : Speed.FromMilesPerHour(shotData.ClubheadSpeed).MetersPerSecond;
        var ballSpeed = isMetric
            ? Speed.FromKilometersPerHour(shotData.BallSpeed).MetersPerSecond
            : Speed.FromMilesPerHour(shotData.BallSpeed).MetersPerSecond;

        var launchData = SanitizeLaunchDataForProStudio(
            clubSpeed,
            ballSpeed,
            shotData.SmashFactor,
            shotData.LaunchAngle,
            shotData.ClubFaceLoftAngle,
            shotData.ClubOpenClosedAngle,
            shotData.SpinRate,
            shotData.SpinAxisAngle,
            shotData.ClubPathAngle,
            shotData.BackSpin,
            shotData.SideSpin);

        var carry = GetProStudioDistance(shotData.TotalCarry, shotData.TotalCarryUnit);
        var total = GetProStudioDistance(shotData.TotalDistance, shotData.TotalDistanceUnit);
        var offline = GetProStudioDistance(shotData.OffLine, shotData.OffLineUnit);

        // Time, carry, offline and descent angle come from the message; the other numeric
        // arguments are passed as 0.
        var landingFlat = new LandingDataFlatImpact(
            true,
            shotData.TotalCarryTime,
            carry,
            offline,
            0,
            shotData.AngleOfDescent,
            0);

        var landingTotal = new LandingDataTotal(
            true,
            0,
            total,
            offline,
            0,
            0,
            0);

        // Trajectory must be present: the null-forgiving access throws when it is missing, and
        // this line is outside the try above, so the exception reaches the caller.
        var trajectory = shotData.Trajectory!.Select(p =>
        {
            // x is negated and y and z go to the constructor in swapped order, so each point is
            // stored as (t, -x, z, y).
            var x = -p.x;
            var z = p.z;
            var y = p.y;
            return new BallTrajectoryPoint(p.t, x, z, y);
        }).ToList();

        return new StrokeData(launchData, null, landingFlat, landingTotal, trajectory, Array.Empty<ClubTrajectoryPoint>());
    }

    /// <summary>
    /// Converts any distance, not only carry, to meters: 10 yds and 30 ft both give 9.144, while
    /// meters pass through. Unlisted enum values log an error and return 0.
    /// </summary>
    private static float GetProStudioDistance(double totalCarry, TORBENIADistanceUnit distanceUnit)
    {
        switch (distanceUnit)
        {
            case TORBENIADistanceUnit.yds: return (float)Length.FromYards(totalCarry).Meters;
            case TORBENIADistanceUnit.ft: return (float)Length.FromFeet(totalCarry).Meters;
            case TORBENIADistanceUnit.m: return (float)totalCarry;
            default:
                Log.Collect.Error($"TORBENIADistanceUnit not implemented: {distanceUnit}");
                return 0;
        }
    }

    /// <summary>
    /// Reads the whole string through a StringReader; errors from Deserialize propagate to the
    /// caller, which turns them into null.
    /// </summary>
    private static T XmlDeserializeFromString<T>(string objectData)
    {
        var serializer = new XmlSerializer(typeof(T));
        object result;
        using (TextReader reader = new StringReader(objectData)) result = serializer.Deserialize(reader)!;
        return (T)result;
    }

    /// <summary>
    /// Each supplied value goes through LaunchMonitorDataSanitizer.Sanitize, and fields with no
    /// matching input are set to null.
    /// </summary>
    public static LaunchData SanitizeLaunchDataForProStudio(
        double clubSpeed,
        double ballSpeed,
        float smashFactor,
        float launchAngle,
        float clubFaceLoftAngle,
        float clubOpenClosedAngle,
        float spinRate,
        float spinAxisAngle,
        float clubPathAngle,
        float backSpin,
        float sideSpin)
    {
        return new LaunchData
        {
            ClubSpeed = LaunchMonitorDataSanitizer.Sanitize(clubSpeed),
            BallSpeed = LaunchMonitorDataSanitizer.Sanitize(ballSpeed),
            SmashFactor = LaunchMonitorDataSanitizer.Sanitize(smashFactor),
            BallHorizontalAngle = null,
            BallVerticalAngle = LaunchMonitorDataSanitizer.Sanitize(launchAngle),
            DynamicLoft = LaunchMonitorDataSanitizer.Sanitize(clubFaceLoftAngle),
            FaceAngle = LaunchMonitorDataSanitizer.Sanitize(clubOpenClosedAngle),
            SpinRate = LaunchMonitorDataSanitizer.Sanitize(spinRate),
            SpinAxisHorizontal = null,
            SpinAxisVertical = LaunchMonitorDataSanitizer.Sanitize(spinAxisAngle),
            ClubPath = LaunchMonitorDataSanitizer.Sanitize(clubPathAngle),
            AttackAngle = null,
            SwingPlaneHorizontal = null,
            SwingPlaneVertical = null,
            DCOR = null,
            BackspinMagnitude = LaunchMonitorDataSanitizer.Sanitize(backSpin),
            SidespinMagnitude = LaunchMonitorDataSanitizer.Sanitize(sideSpin),
            ImpactElevation = null,
        };
    }
}
