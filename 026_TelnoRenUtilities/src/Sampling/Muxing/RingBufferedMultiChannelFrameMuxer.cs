/*
 * Buffers timestamped samples per channel in ring queues with a fixed capacity and combines them
 * into frames on request. The set of channels is fixed at construction. EnqueueChannelSamples
 * appends samples. Mux snapshots every queue and passes the snapshots, this muxer and the sync
 * tolerance to MuxHelper. Each method that reads or writes the queues takes _syncRoot, so these
 * operations never interleave.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Utilities.Sampling.Muxing;

public sealed class RingBufferedMultiChannelFrameMuxer<TSample> :
    IMultiChannelFrameMuxer<TSample>
    where TSample : ITimeSample
{
    private readonly TimeSpan _syncTolerance;
    private readonly Dictionary<int, ThreadSafeRingQueue<TSample>> _channelIndexToSamples = new();
    private readonly Lock _syncRoot = new();


    public RingBufferedMultiChannelFrameMuxer(
        int bufferLength,
        IEnumerable<int> channelIndices,
        TimeSpan syncTolerance = default)
    {
        if (bufferLength <= 0) throw new ArgumentException("Must be larger than zero.", nameof(bufferLength));

        // Because default(TimeSpan) is zero, an omitted tolerance reaches MuxHelper as zero.
        _syncTolerance = syncTolerance;
        foreach (var channelId in channelIndices)
        {
            // Uses indexer assignment rather than Add, so a repeated channel index replaces its
            // queue instead of throwing.
            _channelIndexToSamples[channelId] = new ThreadSafeRingQueue<TSample>(bufferLength);
        }
    }

    public void EnqueueChannelSamples(int channelIndex, IEnumerable<TSample> samples)
    {
        // Null or empty input does nothing and never takes the lock, even for an unregistered
        // channel.
        if (samples == null || !samples.Any()) return;
        using var _ = _syncRoot.EnterScope();
        
        // This call will throw if the channelIndex doesn't exist inside _channelIndexToSamples.
        // Channels are not added dynamically: having the channels enumerated in the
        // constructor makes it clear that we want a fixed set of capacities upon construction.
        if (!_channelIndexToSamples.TryGetValue(channelIndex, out var deque))
        {
            throw new InvalidOperationException(
                $"Channel index [{channelIndex}] does not exist. " +
                $"It must be passed in as part of the 'channelIndices' argument of the constructor. " +
                $"This is to help prevent bugs by explicitly allocating channel indices before adding samples to it.");
        }
        deque.EnqueueRange(samples);
    }

    public IReadOnlyList<FrameData<TSample>> Mux(MissingFrameMuxStrategy missingFrameStrategy)
    {
        using var _ = _syncRoot.EnterScope();
        
        // Create accurate snapshots for all queues.
        // This way, timestamps do not change mid-iteration.
        var queueSnapshots = _channelIndexToSamples.ToDictionary(
            pair => pair.Key, 
            pair => pair.Value.PeekAll());
        // The lock is held until the method returns, so no enqueue or clear can run while
        // MuxHelper works.
        return MuxHelper<TSample>.Mux(missingFrameStrategy, queueSnapshots, this, _syncTolerance);
    }
    
    public int GetSampleCount(int channelIndex)
    {
        using var _ = _syncRoot.EnterScope();
        // The dictionary indexer throws KeyNotFoundException for an unknown channel, whereas
        // EnqueueChannelSamples throws InvalidOperationException.
        return _channelIndexToSamples[channelIndex].Count;
    }
    
    public void Clear()
    {
        using var _ = _syncRoot.EnterScope();
        foreach (var kvp in _channelIndexToSamples)
        {
            // DequeueAll is called only to empty each queue, and its result is discarded. The
            // channels stay registered.
            kvp.Value.DequeueAll();
        }
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<TSample> PeekChannel(int channelIndex)
    {
        using var _ = _syncRoot.EnterScope();
        // An unknown channel index throws here in the same way as in GetSampleCount.
        return _channelIndexToSamples[channelIndex].PeekAll().AsReadOnly();
    }
}
