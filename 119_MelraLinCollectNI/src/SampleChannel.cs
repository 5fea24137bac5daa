using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Components;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.NI;

/// <summary>
/// Smaller channel of samples - a subset of the monitored sampled channels, including the channel index and the channel samples.
/// </summary>
/// <typeparam name="TSample">Force or torque output from a force plate.</typeparam>
internal sealed class SampleChannel<TSample>
{
    public SampleChannel(int channelIndex, IList<TimeSample<TSample>> samples)
    {
        Index = channelIndex;
        Samples = samples;
    }

    public SampleChannel()
    {
    }

    public int Index { get; set; }
    public IList<TimeSample<TSample>> Samples { get; set; }
}
