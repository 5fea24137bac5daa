using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelraLin.Collect.BriteTixKit;

/// <summary>
/// Serializable shot data for BriteTix Kit JSON recording.
/// </summary>
public sealed class BriteTixKitShotData
{
    /// <summary>
    /// When the shot was recorded.
    /// </summary>
    [JsonPropertyName("recordedAt")]
    public DateTime RecordedAt { get; set; }

    /// <summary>
    /// Recording format version (currently 1).
    /// </summary>
    [JsonPropertyName("version")]
    public int Version { get; set; } = 1;

    /// <summary>
    /// Optional BriteTix shot identifier.
    /// </summary>
    [JsonPropertyName("shotId")]
    public string? ShotId { get; set; }

    // Core launch metrics - SDK provides these in mph/degrees

    /// <summary>
    /// Club speed in mph.
    /// </summary>
    [JsonPropertyName("clubSpeed")]
    public double? ClubSpeed { get; set; }

    /// <summary>
    /// Ball speed in mph.
    /// </summary>
    [JsonPropertyName("ballSpeed")]
    public double? BallSpeed { get; set; }

    /// <summary>
    /// Smash factor (ball speed / club speed).
    /// </summary>
    [JsonPropertyName("smashFactor")]
    public double? SmashFactor { get; set; }

    /// <summary>
    /// Launch angle (vertical) in degrees.
    /// </summary>
    [JsonPropertyName("launchAngle")]
    public double? LaunchAngle { get; set; }

    /// <summary>
    /// Launch direction (horizontal) in degrees, negative = left.
    /// </summary>
    [JsonPropertyName("launchDirection")]
    public double? LaunchDirection { get; set; }

    /// <summary>
    /// Spin rate in rpm.
    /// </summary>
    [JsonPropertyName("spinRate")]
    public double? SpinRate { get; set; }

    /// <summary>
    /// Spin axis in degrees.
    /// </summary>
    [JsonPropertyName("spinAxis")]
    public double? SpinAxis { get; set; }

    /// <summary>
    /// Attack angle in degrees.
    /// </summary>
    [JsonPropertyName("attackAngle")]
    public double? AttackAngle { get; set; }

    /// <summary>
    /// Club path in degrees.
    /// </summary>
    [JsonPropertyName("clubPath")]
    public double? ClubPath { get; set; }

    /// <summary>
    /// Face angle in degrees.
    /// </summary>
    [JsonPropertyName("faceAngle")]
    public double? FaceAngle { get; set; }

    // Distance/landing data

    /// <summary>
    /// Carry distance in yards.
    /// </summary>
    [JsonPropertyName("carryDistance")]
    public double? CarryDistance { get; set; }

    /// <summary>
    /// Total distance (carry + roll) in yards.
    /// </summary>
    [JsonPropertyName("totalDistance")]
    public double? TotalDistance { get; set; }

    /// <summary>
    /// Side deviation in yards (where ball lands relative to target).
    /// </summary>
    [JsonPropertyName("side")]
    public double? Side { get; set; }

    /// <summary>
    /// Side total in yards.
    /// </summary>
    [JsonPropertyName("sideTotal")]
    public double? SideTotal { get; set; }

    // Optional trajectory data

    /// <summary>
    /// Ball trajectory summary from BriteTix. 
    /// Coordinates are in meters.
    /// X is positive to the right, Y is positive upward, and Z is positive forward. 
    /// This means the initial point of the shot is at the zero point of X, Y and Z, or [0,0,0].
    /// </summary>
    [JsonPropertyName("trajectory")]
    public List<TrajectoryPoint>? Trajectory { get; set; }

    /// <summary>
    /// Ball trajectory tracking point. 
    /// Coordinates are in meters.
    /// X is positive to the right, Y is positive upward, and Z is positive forward. 
    /// This means the initial point of the shot is at the zero point of X, Y and Z, or [0,0,0].
    /// </summary>
    public sealed class TrajectoryPoint
    {
        /// <summary>
        /// Point offset from shot start in seconds.
        /// </summary>
        [JsonPropertyName("offset")]
        public double Offset { get; set; }
        /// <summary>
        /// Horizontal (left/right) distance from the starting point in meters.
        /// Positive X is to the right of the initial position.
        /// </summary>
        [JsonPropertyName("x")]
        public double X { get; set; }
        /// <summary>
        /// Height (up/down) above the starting ground in meters.
        /// Positive Y is up.
        /// </summary>
        [JsonPropertyName("y")]
        public double Y { get; set; }
        /// <summary>
        /// Horizontal (forward/back) distance from the starting point in meters.
        /// Positive Z is forward of the initial position.
        /// </summary>
        [JsonPropertyName("z")]
        public double Z { get; set; }
    }

    /// <summary>
    /// Properties that are null are left out of the file, and reading them back gives null again,
    /// so a sparse shot round-trips unchanged.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Serializes this instance to JSON.
    /// </summary>
    public string ToJson()
    {
        // Every property carries an explicit JsonPropertyName, so the camel-case policy only
        // affects names without one.
        return JsonSerializer.Serialize(this, JsonOptions);
    }

    /// <summary>
    /// Deserializes from JSON.
    /// </summary>
    public static BriteTixKitShotData? FromJson(string json)
    {
        // Returns null when the JSON text is the literal null; malformed JSON throws
        // JsonException.
        return JsonSerializer.Deserialize<BriteTixKitShotData>(json, JsonOptions);
    }

    /// <summary>
    /// Saves to a file.
    /// </summary>
    public void SaveToFile(string filePath)
    {
        // A bare file name has no directory part, so creation is skipped and the file is written
        // to the current directory.
        string? dir = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // Overwrites any existing file at this path.
        File.WriteAllText(filePath, ToJson());
    }

    /// <summary>
    /// Loads from a file.
    /// </summary>
    public static BriteTixKitShotData? LoadFromFile(string filePath)
    {
        // A missing file throws instead of returning null; null comes back only from JSON that
        // holds null.
        string json = File.ReadAllText(filePath);
        return FromJson(json);
    }
}
