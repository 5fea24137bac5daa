/*
 * Holds the old force plate types that serialized data is redirected into on load. One is a value
 * with its unit and time; the other is a plate record holding per-channel vectors keyed by an int,
 * the person's weight and the plate type.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Common.Units;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers
{
    [Serializable]
    public struct LegacyV1_DataInfo
    {
        public double Value { get; set; }

        public LegacyV1_SIUnitTypes Unit { get; set; }

        public TimeSpan Time { get; set; }
    }

    [Serializable]
    public class LegacyV1_ForcePlateData
    {
        public IDictionary<int, LegacyV1_DataVector> ChannelData { get; set; }

        public double PersonWeight { get; set; }

        public int Count { get; protected set; }

        public LegacyV1_ForcePlateDeviceType ForcePlateType { get; set; }
    }
}
