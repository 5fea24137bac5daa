/*
 * Defines the protobuf-net wire layout for pressure files. One header message holds the grid size,
 * cell spacing, unit, scale, filter settings, flags and version, plus a list of samples. Each
 * sample holds a matrix flattened row by row and a timestamp. The ProtoMember numbers identify
 * fields in stored files and must stay fixed.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace TelnoRen.Model.Persistence.FileStorage.PressurePad;

[ProtoContract]
internal sealed class PressureDataSerializationData
{
	[ProtoMember(1)]
	public List<PressureDataSerializationDataSample> Samples;
	[ProtoMember(2)]
	public int Rows;
	[ProtoMember(3)]
	public int Columns;
	[ProtoMember(4)]
	public double CellSpacingMetersX;
	[ProtoMember(5)]
	public double CellSpacingMetersY;
	[ProtoMember(6)]
	public int NoiseFilterType;
	[ProtoMember(7)]
	public double[] NoiseFilterParameters;
	[ProtoMember(8)]
	public int SerializationVersion;
	[ProtoMember(9)]
	public bool Flip;
	[ProtoMember(10)]
	public bool Mirror;
	[ProtoMember(11)]
	public int Unit;
	[ProtoMember(12)]
	public double Scale;
	/// <summary>
	/// Nullable, so a file written before this field existed reads back as null, which the loader
	/// treats as "use the pad version's default".
	/// </summary>
	[ProtoMember(13),System.Runtime.Serialization.OptionalField(VersionAdded=3)]
	public int? ThresholdFilterType;
	[ProtoMember(14), System.Runtime.Serialization.OptionalField(VersionAdded = 3)]
	public double[] ThresholdFilterValues;
}

[ProtoContract]
internal sealed class PressureDataSerializationDataSample
{
	[ProtoMember(1)]
	public double[] Data;
	[ProtoMember(2)]
	public TimeSpan TimeStamp;
}
