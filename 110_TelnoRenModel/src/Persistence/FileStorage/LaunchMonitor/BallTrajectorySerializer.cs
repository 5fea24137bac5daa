/*
 * Converts ball trajectory points to and from a protobuf-net message that wraps a version number
 * and a list of time-stamped X, Y, Z samples. The file methods open or create the file and pass
 * the stream to the stream methods. The stream methods map between the domain points and the
 * nested Sample type. The static constructor prepares the protobuf-net serializer for the wrapper
 * type once, before the first read or write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelraLin.Collect.Core.LaunchMonitor;
using ProtoBuf;

namespace TelnoRen.Model.Persistence.FileStorage.LaunchMonitor;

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
        // Reading ignores Version. An empty sample list is written as no field, so it comes back
        // with Samples null, and the ?? [] below turns that into an empty list.
        var data = Serializer.Deserialize<BallTrajectorySerializerData>(stream);
        var points =
            data.Samples?
            .Select(x => new BallTrajectoryPoint(x.Time, x.X, x.Y, x.Z))
            .ToList();

        return points ?? [];
    }

    public static void WriteProtobufFile(string filePath, IEnumerable<BallTrajectoryPoint> data)
    {
        ArgumentNullException.ThrowIfNull(filePath, nameof(filePath));
        // Creates any missing parent folders; File.Create then replaces an existing file.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);

        using var stream = File.Create(filePath);
        WriteProtobuf(stream, data);
    }

    public static void WriteProtobuf(Stream stream, IEnumerable<BallTrajectoryPoint> data)
    {
        // ToList enumerates the whole input before anything is serialized, and the wrapper's
        // Version defaults to 1.
        var data_ = new BallTrajectorySerializerData
        (
            data
            .Select(x => new BallTrajectorySerializerData.Sample
            {
                Time = x.Time,
                X = x.X,
                Y = x.Y,
                Z = x.Z
            })
            .ToList()
        );

        Serializer.Serialize(stream, data_);
    }
}

[ProtoContract]
internal sealed class BallTrajectorySerializerData
{
    public BallTrajectorySerializerData()
    {

    }

    public BallTrajectorySerializerData
    (
        List<Sample> samples,
        int version = 1
    )
    {
        Samples = samples ?? throw new ArgumentNullException(nameof(samples));
        Version = version;
    }

    /// <summary>
    /// The ProtoMember numbers are the field tags stored on disk, so changing them makes existing
    /// files read wrongly.
    /// </summary>
    [ProtoMember(1)]
    public int Version { get; set; }


    [ProtoMember(2)]
    public List<Sample>? Samples { get; set; }


    [ProtoContract]
    internal sealed class Sample
    {
        [ProtoMember(1)]
        public double X { get; set; }

        [ProtoMember(2)]
        public double Y { get; set; }

        [ProtoMember(3)]
        public double Z { get; set; }

        [ProtoMember(4)]
        public double Time { get; set; }
    }
}
