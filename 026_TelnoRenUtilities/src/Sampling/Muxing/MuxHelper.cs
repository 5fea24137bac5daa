/*
 * Turns per-channel sample buffers into time-aligned frames and hands unused samples back to the
 * muxer. Mux works on a copy and picks one of two paths: exact-timestamp matching, or, with a
 * positive sync tolerance, nearest-sample matching around the lowest-numbered channel. Each path
 * that builds frames ends by clearing the muxer and re-enqueueing whatever did not go into a
 * returned frame, so the next call resumes from there. The missing-frame strategy decides whether
 * a time with an absent channel is dropped or filled from the previous frame.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Utilities.Sampling.Muxing;

public static class MuxHelper<TSample> where TSample : ITimeSample
{
    public static IReadOnlyList<FrameData<TSample>> Mux(
        MissingFrameMuxStrategy missingFrameStrategy,
        Dictionary<int, List<TSample>> channelIndexToSamples,
        IMultiChannelFrameMuxer<TSample> muxer,
        TimeSpan syncTolerance = default)
    {
        // Clone to avoid mutating input
        var copy = channelIndexToSamples.ToDictionary(pair => pair.Key, pair => pair.Value.ToList());
        // An empty channel rules out any full frame, so nothing is returned and the muxer is not
        // touched. With no channels at all, the exact path finds no timestamps and also returns
        // empty before clearing.
        if (copy.Any(pair => pair.Value.Count == 0))
            return Array.Empty<FrameData<TSample>>();

        // If a sync tolerance is given, use tolerance-based merging; otherwise use exact-timestamp merging.
        var toleranceTicks = syncTolerance.Ticks;
        // A zero or negative tolerance falls through to exact matching.
        if (toleranceTicks > 0)
            return MuxWithTolerance(missingFrameStrategy, copy, muxer, toleranceTicks);

        return MuxExact(missingFrameStrategy, copy, muxer);
    }

    /// <summary>
    /// Example: channel 0 at times 1,2,3,4 and channel 1 at 1,3,5 give counts 2,1,2,1,1, so 1 and 3
    /// are full. With DuplicatePrevious the frames are 1, a copy of frame 1 stamped 2, and 3. The
    /// muxer then keeps 4 on channel 0 and 5 on channel 1.
    /// </summary>
    private static IReadOnlyList<FrameData<TSample>> MuxExact(
        MissingFrameMuxStrategy missingFrameStrategy,
        Dictionary<int, List<TSample>> copy,
        IMultiChannelFrameMuxer<TSample> muxer)
    {
        // IMPORTANT: Do not mutate input!
        var allTimestampsOrdered = GetDistinctOrderedTimestamps(copy);
        // Create maps for O(1) lookup
        var channelTimeIndex = new Dictionary<int, Dictionary<TimeSpan, TSample>>(copy.Count);
        foreach (var pair in copy)
        {
            var map = new Dictionary<TimeSpan, TSample>(pair.Value.Count);
            foreach (var sample in pair.Value)
                map.TryAdd(sample.Time, sample);
            channelTimeIndex[pair.Key] = map;
        }

        var timeCounter = new Dictionary<TimeSpan, int>();
        foreach (var pair in channelTimeIndex)
            foreach (var time in pair.Value.Keys)
            {
                timeCounter.TryGetValue(time, out var existingCount);
                timeCounter[time] = existingCount + 1;
            }

        // Only timestamps present on every channel qualify. The ascending order carries over, so
        // First and Last are the earliest and latest full-frame times.
        var safeToMuxTimestamps = allTimestampsOrdered.Where(t => timeCounter[t] == copy.Count).ToList();
        if (safeToMuxTimestamps.Count == 0)
            return Array.Empty<FrameData<TSample>>();

        var firstFullFrameTime = safeToMuxTimestamps.First();
        var lastFullFrameTime = safeToMuxTimestamps.Last();

        var newFrames = GetFullFrames(missingFrameStrategy, allTimestampsOrdered, firstFullFrameTime, lastFullFrameTime, timeCounter, copy, channelTimeIndex);

        // Only samples strictly after the last full frame survive. Partial timestamps before the
        // first full frame, and duplicates up to the last one, are dropped.
        var remainingSamplesByChannel = GetRemainingSamplesAfterLastFullFrame(lastFullFrameTime, copy);
        // Clearing before re-enqueueing leaves the frames just built unaffected, since every step
        // above read only the copy.
        muxer.Clear();
        foreach (var pair in remainingSamplesByChannel)
            muxer.EnqueueChannelSamples(pair.Key, pair.Value);
        return newFrames;
    }

    private static IReadOnlyList<FrameData<TSample>> MuxWithTolerance(
        MissingFrameMuxStrategy missingFrameStrategy,
        Dictionary<int, List<TSample>> copy,
        IMultiChannelFrameMuxer<TSample> muxer,
        long toleranceTicks)
    {
        // Anchor on the first channel; for each sample, find the nearest sample within tolerance on each other channel.
        var channelsOrdered = copy.Keys.OrderBy(k => k).ToArray();
        // With fewer than two channels this returns before the muxer is cleared, so its buffers
        // stay as they were.
        if (channelsOrdered.Length < 2)
            return Array.Empty<FrameData<TSample>>();

        // Every frame takes its time from an anchor sample. The skip loop and the early break
        // below assume each channel's samples are in ascending time order.
        var anchorChannel = channelsOrdered[0];
        var anchorSamples = copy[anchorChannel];
        var newFrames = new List<FrameData<TSample>>();

        // Track consumed indices per non-anchor channel (samples before last match are consumed)
        var consumedIndices = new Dictionary<int, int>();
        foreach (var ch in channelsOrdered)
            if (ch != anchorChannel) consumedIndices[ch] = 0;

        // Walk forward through anchor samples
        int lastMatchedAnchorIndex = -1;
        int framesAtLastMatch = 0;
        for (int i = 0; i < anchorSamples.Count; i++)
        {
            var sample = anchorSamples[i];
            var anchorTicks = sample.Time.Ticks;

            // Try to find a matching sample on every other channel within tolerance
            var frameSamples = new Dictionary<int, TSample> { [anchorChannel] = sample };
            var matchedIndices = new Dictionary<int, int>();
            bool allMatched = true;

            foreach (var ch in channelsOrdered)
            {
                if (ch == anchorChannel) continue;

                var otherSamples = copy[ch];
                // The scan resumes just past the last sample used in a match. The skip below is
                // not recorded unless this anchor ends up fully matched.
                int startIdx = consumedIndices[ch];

                // Skip samples that are too far before the anchor
                while (startIdx < otherSamples.Count && otherSamples[startIdx].Time.Ticks < anchorTicks - toleranceTicks)
                    startIdx++;

                // Search forward for the nearest sample within tolerance
                TSample best = default!;
                long bestDelta = long.MaxValue;
                int bestIdx = -1;

                // Example with a tolerance of 10 ticks and the anchor at 100, with other samples
                // at 88, 95, 104 and 115. The skip passes 88. Then 95 (delta 5) is beaten by 104
                // (delta 4), and 115 (delta 15) breaks the scan. So 104 is chosen, and consumption
                // moves past it.
                for (int j = startIdx; j < otherSamples.Count; j++)
                {
                    var deltaTicks = System.Math.Abs(otherSamples[j].Time.Ticks - anchorTicks);
                    if (deltaTicks > toleranceTicks) break;

                    // Strict less-than keeps the earlier sample when two are equally close.
                    if (deltaTicks < bestDelta)
                    {
                        bestDelta = deltaTicks;
                        best = otherSamples[j];
                        bestIdx = j;
                    }
                }

                if (bestIdx >= 0)
                {
                    frameSamples[ch] = best;
                    matchedIndices[ch] = bestIdx + 1; // consume past the matched sample
                }
                else
                {
                    allMatched = false;
                    // One channel without a match abandons this anchor, and the consumption
                    // gathered in matchedIndices is discarded.
                    break;
                }
            }

            if (allMatched)
            {
                // The frame is stamped with the anchor time, while the samples from other channels
                // keep their own times.
                var frameData = new FrameData<TSample>(sample.Time, new FrameData<TSample>(sample.Time, frameSamples));
                newFrames.Add(frameData);
                lastMatchedAnchorIndex = i;
                // Synthetic frames added after this count stay only if a later anchor matches;
                // trailing ones are cut off after the loop.
                framesAtLastMatch = newFrames.Count;
                foreach (var m in matchedIndices)
                    consumedIndices[m.Key] = m.Value;
            }
            else if (missingFrameStrategy == MissingFrameMuxStrategy.DuplicatePrevious && newFrames.Count > 0)
            {
                // Build a synthetic frame: anchor at current timestamp, others from previous frame
                var last = newFrames[^1];
                // Every entry, the anchor channel included, is copied from the previous frame, and
                // only Time takes the current anchor timestamp. Any other strategy simply drops
                // unmatched anchors on this path.
                var timedSamples = new FrameData<TSample>(sample.Time, last);
                newFrames.Add(timedSamples);
            }
            // else: skip this anchor sample entirely
        }

        // Anchor samples after the last match are retained, so frames built from them wait too.
        newFrames.RemoveRange(framesAtLastMatch, newFrames.Count - framesAtLastMatch);

        // Retain unconsumed samples: anchor from last match + 1, others from their consumed position
        muxer.Clear();
        // Anchor samples up to the last match are discarded, and so are non-anchor samples before
        // their consumed index, including unmatched ones between matches.
        if (lastMatchedAnchorIndex >= 0)
        {
            var remainingAnchor = anchorSamples.Skip(lastMatchedAnchorIndex + 1);
            muxer.EnqueueChannelSamples(anchorChannel, remainingAnchor);
            foreach (var ch in channelsOrdered)
            {
                if (ch == anchorChannel) continue;
                var consumed = consumedIndices[ch];
                var remaining = copy[ch].Skip(consumed);
                muxer.EnqueueChannelSamples(ch, remaining);
            }
        }
        else
        {
            // No matches at all — retain everything
            foreach (var pair in copy)
                muxer.EnqueueChannelSamples(pair.Key, pair.Value);
        }

        return newFrames;
    }

    /// <summary>
    /// A deferred query: each enumeration, both the filter in MuxExact and the walk in
    /// GetFullFrames, re-runs the flatten, distinct and sort.
    /// </summary>
    private static IOrderedEnumerable<TimeSpan> GetDistinctOrderedTimestamps(Dictionary<int, List<TSample>> channelIndexToSamples) =>
        channelIndexToSamples
                .SelectMany(pair => pair.Value)
                .Select(sample => sample.Time)
                .Distinct()
                .OrderBy(t => t);

    private static Dictionary<int, IEnumerable<TSample>> GetRemainingSamplesAfterLastFullFrame(TimeSpan lastFullFrameTime, Dictionary<int, List<TSample>> channelIndexToSamples) =>
        channelIndexToSamples.ToDictionary(
            pair => pair.Key,
            pair => pair.Value.Where(sample => sample.Time > lastFullFrameTime));

    /// <summary>
    /// The first timestamp that is not skipped is the first full frame itself, so prevFrame is
    /// already set before any partial timestamp is handled.
    /// </summary>
    private static List<FrameData<TSample>> GetFullFrames(
        MissingFrameMuxStrategy missingFrameStrategy,
        IEnumerable<TimeSpan> allTimestampsOrdered,
        TimeSpan firstFullFrameTime,
        TimeSpan lastFullFrameTime,
        Dictionary<TimeSpan, int> timeCounter,
        Dictionary<int, List<TSample>> channelIndexToSamples,
        Dictionary<int, Dictionary<TimeSpan, TSample>> channelTimeIndex)
    {
        var newFrames = new List<FrameData<TSample>>();
        FrameData<TSample>? prevFrame = null;
        foreach (var time in allTimestampsOrdered)
        {
            if (time < firstFullFrameTime)
                continue; // skip samples before the first full frame
            if (time > lastFullFrameTime)
                return newFrames; // stop processing after the last full frame

            if (timeCounter[time] == channelIndexToSamples.Count)
                prevFrame = HandleFullFrame(time, newFrames, channelTimeIndex);
            else
                HandlePartialFrameWithinFullFrameRange(missingFrameStrategy, prevFrame, newFrames, time);
        }

        return newFrames;
    }

    private static FrameData<TSample> HandleFullFrame(
        TimeSpan time,
        List<FrameData<TSample>> newFrames,
        Dictionary<int, Dictionary<TimeSpan, TSample>> channelTimeIndex)
    {
        var channelToSample = new Dictionary<int, TSample>(channelTimeIndex.Count);
        foreach (var pair in channelTimeIndex)
            channelToSample[pair.Key] = pair.Value[time];

        var muxedSample = new FrameData<TSample>(time, new FrameData<TSample>(time, channelToSample));
        newFrames.Add(muxedSample);
        return muxedSample;
    }

    private static void HandlePartialFrameWithinFullFrameRange(
        MissingFrameMuxStrategy missingFrameStrategy,
        FrameData<TSample>? prevFrame,
        List<FrameData<TSample>> newFrames,
        TimeSpan time)
    {
        // Skip drops the timestamp. DuplicatePrevious adds the previous full frame's entries
        // stamped with this time. Any other strategy throws, but only when a partial timestamp
        // lies between two full frames.
        switch (missingFrameStrategy)
        {
            case MissingFrameMuxStrategy.Skip:
                break;
            case MissingFrameMuxStrategy.DuplicatePrevious:
                if (prevFrame != null)
                    newFrames.Add(new FrameData<TSample>(time, prevFrame));
                break;
            default:
                throw new NotImplementedException($"MissingFrameMuxStrategy: {missingFrameStrategy}");
        }
    }
}
