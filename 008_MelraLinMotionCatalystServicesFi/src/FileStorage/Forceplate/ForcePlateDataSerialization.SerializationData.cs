/*
 * Protobuf-net contract for a whole force plate recording, made of a list of samples plus header
 * fields for plate type, person weight, unit, version, rotation and serialization version. The
 * member numbers 1 to 8 fix the stored layout, so reusing or renumbering them changes what
 * existing data decodes to.
 */
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.Forceplate;

[ProtoContract]
internal sealed class ForcePlateSerializationData
{
	/// <summary>
	/// Set to 1, while the SerializationVersion field below is taken from the constructor argument
	/// and is not compared with this constant here.
	/// </summary>
	internal const int SupportedSerializationVersion = 1;
	[ProtoMember(1)]
	public List<ForcePlateSerializationDataSample> Samples = new();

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

	public ForcePlateSerializationData()
	{
	}

	/// <summary>
	/// Copies each argument into its field, and only a null samples list throws; Count is stored as
	/// given rather than taken from the list, so the two can differ.
	/// </summary>
	public ForcePlateSerializationData(int count, int forcePlateType, double personWeight, int unit, int version,
		int rotationCcw, [NotNull] List<ForcePlateSerializationDataSample> samples, int serializationVersion)
	{
		RotationCcw = rotationCcw;
		Count = count;
		ForcePlateType = forcePlateType;
		PersonWeight = personWeight;
		Unit = unit;
		Version = version;
		Samples = samples ?? throw new ArgumentNullException(nameof(samples));
		SerializationVersion = serializationVersion;
	}
}
