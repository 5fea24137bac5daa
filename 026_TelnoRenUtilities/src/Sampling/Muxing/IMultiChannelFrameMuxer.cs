using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Utilities.Sampling.Muxing
{
    /// <summary>
    /// Merges per-channel queues of time samples into combined frames.
    /// </summary>
    public interface IMultiChannelFrameMuxer<TSample> where TSample : ITimeSample
    {
        /// <summary>
        /// Enqueues a batch of samples at the end of the specified channel's queue
        /// </summary>
        void EnqueueChannelSamples(int channelIndex, IEnumerable<TSample> samples);

        /// <summary>
        /// Constructs multiple frames based on all the current queued samples for each channel
        /// </summary>
        IReadOnlyList<FrameData<TSample>> Mux(MissingFrameMuxStrategy missingFrameStrategy);

        /// <summary>
        /// Clears the internal state
        /// </summary>
        void Clear();

        /// <summary>
        /// Gets the current number of queued samples for the specified channel
        /// </summary>
        int GetSampleCount(int channelIndex);

        /// <summary>
        /// Returns all queued samples for the specified channel for review
        /// </summary>
        ReadOnlyCollection<TSample> PeekChannel(int channelIndex);
    }
}
