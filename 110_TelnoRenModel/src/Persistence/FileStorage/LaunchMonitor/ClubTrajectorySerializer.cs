/*
 * Converts club trajectory points, each holding speed, time, X, Y, Z and offset, to and from a
 * protobuf-net message. It follows the same path as the ball serializer: the file methods hand a
 * stream to the stream methods, which map between points and the nested Sample type. The static
 * constructor prepares the serializer for the wrapper type once, before first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelraLin.Collect.Core.LaunchMonitor;
using ProtoBuf;

namespace TelnoRen.Model.Persistence.FileStorage.LaunchMonitor;

public static class ClubTrajectorySerializer
{
    static ClubTrajectorySerializer()
    {
        Serializer.PrepareSerializer<ClubTrajectorySerializerData>();
    }

    public static IReadOnlyList<ClubTrajectoryPoint> ReadFromProtobufFile(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        return ReadFromProtobuf(stream);
    }

    public static IReadOnlyList<ClubTrajectoryPoint> ReadFromProtobuf(Stream stream)
    {
        // A file with no samples leaves Samples null, so the ?? [] below returns an empty list
        // instead.
        var data = Serializer.Deserialize<ClubTrajectorySerializerData>(stream);
        // The point constructor takes speed first, then time, position and offset.
        var points =
            data.Samples?
            .Select(x => new ClubTrajectoryPoint(x.Speed, x.Time, x.X, x.Y, x.Z, x.Offset))
            .ToList();

        return points ?? [];
    }

    public static void WriteProtobufFile(string filePath, IEnumerable<ClubTrajectoryPoint> data)
    {
        ArgumentNullException.ThrowIfNull(filePath, nameof(filePath));
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);

        using var stream = File.Create(filePath);
        WriteProtobuf(stream, data);
    }

    public static void WriteProtobuf(Stream stream, IEnumerable<ClubTrajectoryPoint> data)
    {
        var data_ = new ClubTrajectorySerializerData
        (
            data
            .Select(x => new ClubTrajectorySerializerData.Sample
            {
                X = x.X,
                Y = x.Y,
                Z = x.Z,
                Time = x.Time,
                Offset = x.Offset,
                Speed = x.Speed
            })
            .ToList()
        );

        Serializer.Serialize(stream, data_);
    }
}
