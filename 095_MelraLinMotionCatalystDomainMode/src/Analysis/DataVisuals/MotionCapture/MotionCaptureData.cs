/*
 * Defines the protobuf-net contract for one video's pose capture. It holds per-keypoint detection
 * series, per-frame person boxes, timing and image size, and the names of the models that produced
 * them. The ProtoMember numbers identify fields on the wire and must stay unchanged for stored
 * data to read back.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;
using ProtoBuf;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

[ProtoContract]
public sealed class MotionCaptureData
{
    /// <summary>
    /// Each entry holds every detection of one keypoint Id. For Halpe26 data, Id is the enum's
    /// integer value, which is what GetKeypointDataFromHalpe26 matches on.
    /// </summary>
    [ProtoMember(1)] public List<KeypointData> Keypoints { get; set; } = new();
    [ProtoMember(2)] public string VideoFileName { get; set; } = string.Empty;
    [ProtoMember(3)] public long StartTimeTicks { get; set; }
    [ProtoMember(4)] public double DurationTicks { get; set; }
    [ProtoMember(5)] public float AverageFrameRate { get; set; }
    [ProtoMember(6)] public ImageSize ImageSize { get; set; }
    [ProtoMember(7)] public List<PersonDetection> PersonDetections { get; set; } = new();
    [ProtoMember(8)] public string PersonDetectionModel { get; set; } = string.Empty;
    [ProtoMember(9)] public string PoseDetectionModel { get; set; } = string.Empty;
    //Set to true if the data is truncated, such as when it was flushed during cancellation
    [ProtoMember(10)] public bool IsTruncated { get; set; }
}

[ProtoContract]
public struct ImageSize
{
    [ProtoMember(1)]
    public int Width { get; set; }

    [ProtoMember(2)]
    public int Height { get; set; }
}

[ProtoContract]
public record struct Position
{
    [ProtoMember(1)]
    public double X { get; set; } //Left-Right

    [ProtoMember(2)]
    public double Y { get; set; } //Up-Down

    [ProtoMember(3)]
    public double Z { get; set; } //Depth

    /// <summary>
    /// A position whose X, Y and Z are all zero counts as empty: NormalizePosition returns it
    /// unchanged.
    /// </summary>
    [ProtoMember(4)]
    public float Confidence { get; set; }

    /// <summary>
    /// ToPosition fills this from the Ticks of the video frame's start time.
    /// </summary>
    [ProtoMember(5)]
    public long TimestampTicks { get; set; }
}

[ProtoContract]
public sealed class KeypointData
{
    [ProtoMember(1)]
    public int Id { get; set; } //Keypoint ID

    [ProtoMember(2)]
    public List<Position> Detections { get; set; } = new(); //Descriptions of the keypoint detections
}

[ProtoContract]
public record struct PersonDetection
{
    [ProtoMember(1)]
    public double X1 { get; set; }

    [ProtoMember(2)]
    public double Y1 { get; set; }

    [ProtoMember(3)]
    public double X2 { get; set; }

    [ProtoMember(4)]
    public double Y2 { get; set; }

    [ProtoMember(5)]
    public bool IsFullDetection { get; set; }

    [ProtoMember(6)]
    public float Confidence { get; set; }

    [ProtoMember(7)]
    public long TimestampTicks { get; set; }
}
