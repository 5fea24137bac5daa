/*
 * Defines the JSON shape of a calibration history for Newtonsoft.Json, where each JsonProperty
 * attribute fixes the key, so renaming a C# property leaves the wire format unchanged but editing
 * an attribute string does not. A DataVisualsCalibrationHistoryDto holds a list of model
 * descriptions and a list of per-clip results. Each model nests a version record and a parameters
 * record, and each result nests its points and elapsed times. Reference and nullable members stay
 * null when their key is absent from the JSON.
 */
using System.Collections.Generic;
using MelraLin.Utils.Types;
using Newtonsoft.Json;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.PlateDetector;

public sealed record CalibrationModelVersionDto
{
    [JsonProperty("default")]
    public string? Default { get; init; }

    [JsonProperty("encoder")]
    public string? Encoder { get; init; }

    [JsonProperty("decoder")]
    public string? Decoder { get; init; }
}

public sealed record CalibrationModelParametersDto
{
    [JsonProperty("backbone")]
    public string? Backbone { get; init; }
    [JsonProperty("scoreThreshold")]
    public float? ScoreThreshold { get; init; }
    [JsonProperty("iouThreshold")]
    public float? IouThreshold { get; init; }
    [JsonProperty("maxDiagonalFraction")]
    public int? MaxDiagonalFraction { get; init; }
    [JsonProperty("batchSize")]
    public int? BatchSize { get; init; }
}

public sealed record CalibrationModelDto
{
    [JsonProperty("name")]
    public string? Name { get; init; }

    [JsonProperty("version")]
    public CalibrationModelVersionDto? Version { get; init; }

    /// <summary>
    /// The C# name differs from the JSON key, which is "parameters".
    /// </summary>
    [JsonProperty("parameters")]
    public CalibrationModelParametersDto? CalibrationModelParameters { get; init; }
}

public sealed record CalibrationElapsedTimes
{
    /// <summary>
    /// These are non-nullable longs, so a missing key reads as 0 and cannot be told apart from a
    /// measured zero.
    /// </summary>
    [JsonProperty("yoloElapsedMilliseconds")]
    public long YoloElapsedMilliseconds { get; init; }

    [JsonProperty("samEncoderElapsedMilliseconds")]
    public long SamEncoderElapsedMilliseconds { get; init; }

    [JsonProperty("samDecoderElapsedMilliseconds")]
    public long SamDecoderElapsedMilliseconds { get; init; }

    [JsonProperty("cornerDetectionElapsedMilliseconds")]
    public long CornerDetectionElapsedMilliseconds { get; init; }
}

public sealed record CalibrationResultDto
{
    [JsonProperty("videoClipId")]
    public int VideoClipID { get; init; }

    [JsonProperty("points")]
    public List<PointF>? Points { get; init; }

    [JsonProperty("elapsedTimes")]
    public CalibrationElapsedTimes? CalibrationElapsedTimes { get; init; }
}

public sealed record DataVisualsCalibrationHistoryDto
{
    /// <summary>
    /// Unlike the init-only records above, these lists use set and can be replaced after
    /// construction.
    /// </summary>
    [JsonProperty("models")]
    public List<CalibrationModelDto>? Models { get; set; }

    [JsonProperty("calibrations")]
    public List<CalibrationResultDto>? Calibrations { get; set; }
}
