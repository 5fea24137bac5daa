/*
 * Force plate recording: timed values per integer channel key, plus sample count, device type and
 * person weight.
 */
namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.LegacyDeserializers;

public sealed record LegacyV1_ForcePlateData
{
    public required Dictionary<int, List<LegacyV1_DataInfo>> ChannelData { get; init; }
    public required int Count { get; init; }
    public required LegacyV1_ForcePlateDeviceType ForcePlateType { get; init; }
    public required double PersonWeight { get; init; }
}
