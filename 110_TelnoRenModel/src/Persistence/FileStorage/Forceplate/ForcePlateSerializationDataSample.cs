/*
 * Holds one force plate sample for protobuf-net: its time and a map from channel number to value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;

namespace TelnoRen.Model.Persistence.FileStorage.Forceplate
{
    [ProtoContract]
    internal sealed class ForcePlateSerializationDataSample
    {
        /// <summary>
        /// Declared before Time but numbered 2; the ProtoMember numbers, not declaration order,
        /// identify the stored fields.
        /// </summary>
        [ProtoMember(2)]
        public Dictionary<int, double> ChannelValues;

        [ProtoMember(1)]
        public TimeSpan Time;

        // This is used when ProtoBuf.Serializer.Deserialize creates a new instance and populates it with data
        public ForcePlateSerializationDataSample()
        {
        }

        public ForcePlateSerializationDataSample(TimeSpan time, [NotNull] Dictionary<int, double> channelValues)
        {
            Time = time;
            ChannelValues = channelValues ?? throw new ArgumentNullException(nameof(channelValues));
        }
    }
}
