/*
 * Defines the protocol buffer layout for saved pressure data. Each sample's grid is stored as a
 * flat row-major array, while the shared row and column counts, cell spacing and filter settings
 * are held once.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace TelnoRen.Model.Persistence.FileStorage.PressurePad
{
    [ProtoContract]
    class PressureDataSerializationData
    {
        /// <summary>
        /// Tag numbers identify fields in existing files and must stay stable.
        /// </summary>
        [ProtoMember(1)]
        public List<PressureDataSerializationDataSample> Samples = new List<PressureDataSerializationDataSample>();
        [ProtoMember(2)]
        public int Rows;
        [ProtoMember(3)]
        public int Columns;

        [ProtoMember(4)]
        public double CellSpacingMetersX;
        [ProtoMember(5)]
        public double CellSpacingMetersY;
        [ProtoMember(6)]
        public int FilterType;
        [ProtoMember(7)]
        public double[] FilterParameters;
    }

    [ProtoContract]
    class PressureDataSerializationDataSample
    {
        [ProtoMember(1)]
        public double[] Data;
        [ProtoMember(2)]
        public TimeSpan TimeStamp;
    }
}
