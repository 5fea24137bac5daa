/*
 * Converts club trajectory points to and from protobuf data, either on an open stream or on a file
 * path. The file methods only open or create the file and pass the stream to the stream methods.
 * Each point is copied field by field into the contract type and back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelraLin.Collect.Core.LaunchMonitor;
using ProtoBuf;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.LaunchMonitor;

public static class ClubTrajectorySerializer
{
    static ClubTrajectorySerializer()
    {
        // Builds the protobuf-net model for the contract once, before any read or write, rather
        // than on first use.
        Serializer.PrepareSerializer<ClubTrajectorySerializerData>();
    }

    public static IReadOnlyList<ClubTrajectoryPoint> ReadFromProtobufFile(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        return ReadFromProtobuf(stream);
    }

    public static IReadOnlyList<ClubTrajectoryPoint> ReadFromProtobuf(Stream stream)
    {
        var samples = Serializer.Deserialize<ClubTrajectorySerializerData>(stream).Samples;

        // If the data holds no samples, an empty list is returned instead of null.
        return samples?
                   .Select(x => new ClubTrajectoryPoint(x.Speed, x.Time, x.X, x.Y, x.Z, x.Offset))
                   .ToList()
               ?? new List<ClubTrajectoryPoint>();
    }

    public static void WriteProtobufFile(string filePath, IEnumerable<ClubTrajectoryPoint> data)
    {
        ArgumentNullException.ThrowIfNull(filePath);

        // Creates any missing parent folders so File.Create does not fail; folders that already
        // exist are left as they are.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath));

        using var stream = File.Create(filePath);
        WriteProtobuf(stream, data);
    }

    public static void WriteProtobuf(Stream stream, IEnumerable<ClubTrajectoryPoint> data)
    {
        // ToList runs the whole sequence before writing, and each file is stamped with version 1.
        var serializerData = new ClubTrajectorySerializerData(
            data.Select(x => new ClubTrajectorySerializerData.Sample
            {
                X = x.X,
                Y = x.Y,
                Z = x.Z,
                Time = x.Time,
                Offset = x.Offset,
                Speed = x.Speed,
            }).ToList(),
            1);

        Serializer.Serialize(stream, serializerData);
    }
}
