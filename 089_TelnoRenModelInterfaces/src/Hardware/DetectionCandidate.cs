/*
 * Holds one sensor plate version proposed during detection, together with its instance count,
 * match quality and the number of devices it accounts for.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Interfaces.Hardware;

public sealed record DetectionCandidate
{
    public required ISensorPlateVersion Version { get; init; }
    public required int InstanceCount { get; init; }
    public required MatchQuality MatchQuality { get; init; }
    public required int ConsumedDeviceCount { get; init; }
}
