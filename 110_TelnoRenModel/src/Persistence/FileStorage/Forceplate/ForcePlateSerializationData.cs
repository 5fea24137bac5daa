/*
 * Defines the protobuf-net contract for a stored force plate recording: plate settings plus a list
 * of time-stamped samples. The ProtoMember numbers identify fields in the serialized data, so
 * changing or reusing a number would misread files already written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;

namespace TelnoRen.Model.Persistence.FileStorage.Forceplate
{
    [ProtoContract]
    internal sealed class ForcePlateSerializationData
    {
        /// <summary>
        /// Fixed at 1; it is separate from the Version member, which the note on Unit ties to the
        /// channel mapping.
        /// </summary>
        internal const int SupportedSerializationVersion = 1;

        [ProtoMember(1)]
        public List<ForcePlateSerializationDataSample> Samples;

        [ProtoMember(2)]
        public int Count;

        [ProtoMember(3)]
        public int ForcePlateType;

        [ProtoMember(4)]
        public double PersonWeight;

        [ProtoMember(5)]
        [Obsolete("Kept for backwards compatibility. Not used for Version=2 and later, because it introduced a different channel mapping with different units such as Newton for Fx, Fy and Fz, and NewtonMeters for Mx, My and Mz. These units are defined in ForcePlateChannelUnits class.")]
        public int Unit;

        [ProtoMember(6)]
        public int Version;

        [ProtoMember(7)]
        public int RotationCcw;

        [ProtoMember(8)]
        public int SerializationVersion;

        // This is used when ProtoBuf.Serializer.Deserialize creates a new instance and populate it with data
        public ForcePlateSerializationData()
        {
        }

        public ForcePlateSerializationData(int count, int forcePlateType, double personWeight, int unit, int version,
            int rotationCcw, [NotNull] List<ForcePlateSerializationDataSample> samples, int serializationVersion)
        {
            RotationCcw = rotationCcw;
            Count = count;
            ForcePlateType = forcePlateType;
            PersonWeight = personWeight;
            Unit = unit;
            Version = version;
            // Only samples is checked for null; the other arguments are stored as given, so Count
            // is not checked against Samples.Count.
            Samples = samples ?? throw new ArgumentNullException(nameof(samples));
            SerializationVersion = serializationVersion;
        }
    }
}
