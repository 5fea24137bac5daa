using ProtoBuf;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// ProtoBuf-serializable data structure for zero set/baseline data.
/// Used for persisting correction data to files or transmission between applications.
/// </summary>
[ProtoContract]
public sealed class PressureZeroSetSerializationData
{
    /// <summary>
    /// Serialization format version for backward compatibility
    /// </summary>
    [ProtoMember(1)]
    public int SerializationVersion { get; set; }

    /// <summary>
    /// Device identifier that baseline data corresponds to
    /// </summary>
    [ProtoMember(2)]
    public string DeviceIdentifier { get; set; } = string.Empty;

    /// <summary>
    /// Device type for validating baseline compatibility (cast from BaselineDeviceType enum value)
    /// </summary>
    [ProtoMember(3)]
    public int DeviceType { get; set; }

    /// <summary>
    /// Baseline matrix rows for validation
    /// </summary>
    [ProtoMember(4)]
    public int Rows { get; set; }

    /// <summary>
    /// Baseline matrix columns for validation
    /// </summary>
    [ProtoMember(5)]
    public int Columns { get; set; }

    /// <summary>
    /// Baseline pressure data stored as flat array (row-major order)
    /// </summary>
    [ProtoMember(6)]
    public int[] BaselineData { get; set; } = null!;

    /// <summary>
    /// Timestamp when baseline was captured
    /// </summary>
    [ProtoMember(7)]
    public DateTime CaptureTime { get; set; }

    /// <summary>
    /// Zero set capture type (cast from ZeroSetCaptureType enum value)
    /// </summary>
    [ProtoMember(8)]
    public int ZeroSetType { get; set; }

    /// <summary>
    /// Optional metadata about the capture conditions
    /// </summary>
    [ProtoMember(9)]
    public string? CaptureMetadata { get; set; }
}
