/*
 * Protobuf contract for one whole force plate recording, filled by ForcePlateDataSerializer with
 * one entry per sample plus the sample count, plate type, person weight and unit.
 */
using System.Collections.Generic;
using TelnoRen.Model.Common;
using TelnoRen.Collect.HardwareVersions;
using ProtoBuf;

namespace TelnoRen.Model.Persistence.FileStorage.ForcePlate
{
    [ProtoContract]
    internal class ForcePlateSerializationData
    {
        [ProtoMember(1)] public readonly List<ForcePlateSerializationDataSample> Samples = new List<ForcePlateSerializationDataSample>();

        [ProtoMember(2)] public int Count;

        [ProtoMember(3)] public int ForcePlateType;

        [ProtoMember(4)] public double PersonWeight;

        /// <summary>
        /// Holds a SIUnitTypes value as an int; the saver writes KiloNewton and the loader applies
        /// it to every value.
        /// </summary>
        [ProtoMember(5)] public int Unit; // SIUnitTypes
    }
}
