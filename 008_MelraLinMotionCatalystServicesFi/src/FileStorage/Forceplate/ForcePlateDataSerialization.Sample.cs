/*
 * Protobuf-net contract for one force plate sample, holding a time offset and channel values keyed
 * by integer channel index; the numbered members fix the stored layout.
 */
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.Forceplate;

[ProtoContract]
internal sealed class ForcePlateSerializationDataSample
{
	[ProtoMember(1)]
	public TimeSpan Time;

	[ProtoMember(2)]
	public Dictionary<int, double> ChannelValues = new();

	public ForcePlateSerializationDataSample()
	{
	}

	public ForcePlateSerializationDataSample(TimeSpan time, [NotNull] Dictionary<int, double> channelValues)
	{
		Time = time;
		// A null dictionary is rejected here, while the parameterless constructor keeps the empty
		// dictionary from the field initializer.
		ChannelValues = channelValues ?? throw new ArgumentNullException(nameof(channelValues));
	}
}
