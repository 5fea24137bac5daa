/*
 * Protobuf layout of a stored club trajectory: a version number and a list of samples. The
 * ProtoMember numbers fix where each value sits in the data, so renumbering them stops older files
 * from reading correctly.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.LaunchMonitor;

[ProtoContract]
internal sealed class ClubTrajectorySerializerData
{
    /// <summary>
    /// Starts with an empty sample list so an instance built without arguments never has null
    /// samples.
    /// </summary>
    public ClubTrajectorySerializerData()
    {
        Samples = new List<Sample>();
    }

    /// <summary>
    /// A null list throws at once, and the version is 1 unless a different one is given.
    /// </summary>
    public ClubTrajectorySerializerData(List<Sample> samples, int version = 1)
    {
        Samples = samples ?? throw new ArgumentNullException(nameof(samples));
        Version = version;
    }

    [ProtoMember(1)]
    public int Version { get; set; }

    [ProtoMember(2)]
    public List<Sample> Samples { get; set; }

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
        public double Speed { get; set; }

        [ProtoMember(5)]
        public double Time { get; set; }

        [ProtoMember(6)]
        public double Offset { get; set; }
    }
}
