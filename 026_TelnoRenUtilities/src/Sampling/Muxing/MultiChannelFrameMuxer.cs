/*
 * Buffers time samples per channel under one lock and lets MuxHelper turn them into frames. Mux
 * holds the lock while it passes the live buffer dictionary and this instance to the helper. The
 * helper then calls Clear and EnqueueChannelSamples on this instance from the same thread, which
 * System.Threading.Lock allows because it is reentrant.
 */
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Utilities.Sampling.Muxing;

public sealed class MultiChannelFrameMuxer<TSample> : IMultiChannelFrameMuxer<TSample> where TSample : ITimeSample
{
    private readonly Dictionary<int, List<TSample>> _channelIndexToSamples = new();
    private readonly Lock _syncRoot = new();

    public void EnqueueChannelSamples(int channelIndex, IEnumerable<TSample> samples)
    {
        if (samples == null || !samples.Any())
            return;

        using (_syncRoot.EnterScope())
        {
            if (!_channelIndexToSamples.TryGetValue(channelIndex, out var channelSamples))
                channelSamples = _channelIndexToSamples[channelIndex] = new List<TSample>();

            channelSamples.AddRange(samples);
        }
    }

    public IReadOnlyList<FrameData<TSample>> Mux(MissingFrameMuxStrategy missingFrameStrategy)
    {
        using (_syncRoot.EnterScope())
        {
            var channelIndexToSamples = _channelIndexToSamples;
            return MuxHelper<TSample>.Mux(missingFrameStrategy, channelIndexToSamples, this);
        }
    }

    /// <summary>
    /// Channel keys stay, each with an empty list. MuxHelper returns nothing while any channel is
    /// empty, so a channel left with no leftovers blocks muxing until it gets new samples.
    /// </summary>
    public void Clear()
    {
        using (_syncRoot.EnterScope())
        {
            foreach (var pair in _channelIndexToSamples)
                pair.Value.Clear();
        }
    }

    public int GetSampleCount(int channelIndex)
    {
        using (_syncRoot.EnterScope())
        {
            return _channelIndexToSamples.TryGetValue(channelIndex, out var channelSamples) ? channelSamples.Count : 0;
        }
    }

    public ReadOnlyCollection<TSample> PeekChannel(int channelIndex)
    {
        using (_syncRoot.EnterScope())
        {
            // An unknown channel throws here, while GetSampleCount returns 0 for it.
            return _channelIndexToSamples[channelIndex].AsReadOnly();
        }
    }
}
