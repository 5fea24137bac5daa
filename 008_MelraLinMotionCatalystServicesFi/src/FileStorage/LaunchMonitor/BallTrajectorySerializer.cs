/*
 * Converts ball trajectory points to and from a protobuf-net message, either through a file path
 * or a stream. Reading deserializes the versioned wrapper and maps each stored sample to a point.
 * Writing maps each point to a sample, wraps the list with version 1 and serializes it. The static
 * constructor prepares the protobuf-net serializer for the wrapper type before any read or write
 * runs.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using ProtoBuf;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.LaunchMonitor;

public static class BallTrajectorySerializer
{
    static BallTrajectorySerializer()
    {
        Serializer.PrepareSerializer<BallTrajectorySerializerData>();
    }

    public static IReadOnlyList<BallTrajectoryPoint> ReadFromProtobufFile(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        return ReadFromProtobuf(stream);
    }
    public static IReadOnlyList<BallTrajectoryPoint> ReadFromProtobuf(Stream stream)
    {
        // Samples is null when the message has no field 2, so the null-conditional skips the
        // mapping. The empty collection below is returned in that case, never null.
        var data = Serializer.Deserialize<BallTrajectorySerializerData>(stream).Samples?
                             .Select(x => new BallTrajectoryPoint(x.Time, x.X, x.Y, x.Z))
                             .ToList();
        return data ?? [];
    }

    public static void WriteProtobufFile(string filePath, IEnumerable<BallTrajectoryPoint> data)
    {
        ArgumentNullException.ThrowIfNull(filePath, nameof(filePath));
        // Creates any missing parent folders so File.Create can open a path in a new directory.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);

        using Stream stream = File.Create(filePath);
        WriteProtobuf(stream, data);
    }

    public static void WriteProtobuf(Stream stream, IEnumerable<BallTrajectoryPoint> data)
    {
        // The sample fields are numbered X, Y, Z, Time (1 to 4), while BallTrajectoryPoint takes
        // Time first. The mapping is by name in both directions, so the wire order and the
        // constructor order never mix.
        var file = new BallTrajectorySerializerData(data.Select(x => new BallTrajectorySerializerData.Sample {Time = x.Time, X = x.X, Y = x.Y, Z = x.Z}).ToList());
        Serializer.Serialize(stream, file);
    }
}

[ProtoContract]
internal sealed class BallTrajectorySerializerData
{
    public BallTrajectorySerializerData() { }

    public BallTrajectorySerializerData(List<Sample> samples, int version = 1)
    {
        Samples = samples ?? throw new ArgumentNullException(nameof(samples));
        Version = version;
    }

    [ProtoMember(1)]
    public int Version { get; set; }

    [ProtoMember(2)]
    public List<Sample>? Samples { get; set; }
    
    [ProtoContract]
    internal sealed class Sample
    {
        [ProtoMember(1)] public double X { get; set; }
        [ProtoMember(2)] public double Y { get; set; }
        [ProtoMember(3)] public double Z { get; set; }
        [ProtoMember(4)] public double Time { get; set; }
    }
}
