using DynamicData.Kernel;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.State;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Size = MelraLin.Utils.Types.Size;
using CameraAngleEnum = MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

public sealed partial class MotionCapturePlaybackModel : IMotionCapturePlaybackModel, IMotionCaptureModel
{
    private IPlaybackModel _playbackModel;
    private ISchedulers _schedulers;
    private IPoseModel _poseModel;
    private ISettingsModel _settingsModel;
    private readonly MotionCaptureFiltering.LowPassFilterConfig _filterConfig;
    private readonly object _positionDataCacheLock = new();
    private readonly Dictionary<DataVisualViewIdentifier, PositionDataCacheEntry> _positionDataCache = new();

    private const int IrregularIntervalShareDivisor = 50;
    private const int RegularIntervalToleranceDivisor = 64;
    private const int MaxSkippedCaptureIntervalMultiple = 4;
    private const int FrameCountAgreementTolerance = 2;
    private const int MinDetectionGapHalfPeriods = 3;

    public MotionCapturePlaybackModel(
        IPlaybackModel playbackModel,
        ISchedulers schedulers,
        IPoseModel poseModel,
        ISettingsModel settingsModel)
    {
        _playbackModel = playbackModel;
        _schedulers = schedulers;
        _poseModel = poseModel;
        _settingsModel = settingsModel;

        _filterConfig = MotionCaptureFiltering.LowPassFilterConfig.DefaultFilter;

        // These motion capture outputs are computed synchronously from the active take
        // (and cached PositionData), so they always report that nothing is loading.
        IsLoading = Observable.Return(false);
        IsLongLoading = Observable.Return(false);
    }

    public IObservable<Unit> OnTakeChanged(DataVisualViewIdentifier identifier)
    {
        return GetActivePlaybackObs(identifier).Select(_ => Unit.Default);
    }

    public IObservable<MotionCaptureData> CurrentSkeleton(DataVisualViewIdentifier identifier)
    {
        var activePlayback = GetActivePlaybackObs(identifier);
        var motionData = GetMotionDataObs(identifier, activePlayback);
        
        return activePlayback
            .CombineLatest(
                motionData,
                _settingsModel.MotionCaptureSettings.GetReactiveProperty(v => v.ShowMotionCapturePlayback),
                (_, motionData, showMotionCapture) => (motionData, showMotionCapture))
            .Where(w => w.showMotionCapture)
            .Where(w => w.motionData.HasValue)
            .Select(res => res.motionData.Value);
    }

    public IObservable<PoseData> CurrentFramePose(DataVisualViewIdentifier identifier)
    {
        var stateTake = GetStateTakeObs(identifier);
        // The enabled flag is read from the video source that matches this view, looked up again
        // whenever the active takes change.
        var isMotionCaptureEnabled = _playbackModel.ActivePlaybackTakes
            .Select(_ => _playbackModel.GetVideoSources((TelnoRen.Model.Interfaces.ViewPort)identifier.ViewPort).Values.FirstOrDefault(v => v.Identifier.Equals(identifier.VideoSourceIdentifier)))
            .Where(v => v != null)
            .Select(v => v!.WhenAnyValue(source => source.IsMotionCaptureEnabled))
            .Switch()
            .DistinctUntilChanged();

        var positionData = GetPositionData(identifier);

        return stateTake.CombineLatest(
                positionData,
                _settingsModel.MotionCaptureSettings.GetReactiveProperty(v => v.ShowMotionCapturePlayback),
                isMotionCaptureEnabled,
                (timeLine, positionData, showMotionCapture, isEnabled) => (timeLine, positionData, showMotionCapture, isEnabled))
            .Where(w => w.showMotionCapture)
            .Where(w => w.positionData.HasValue)
            .Select(item => _poseModel.RetrievePose(item.timeLine, item.positionData.Value, item.isEnabled));
    }

    public IObservable<IReadOnlyList<Position?>> GetPosesForCurrentTimeLine(
        DataVisualViewIdentifier identifier,
        Halpe26Keypoint joint)
    {
        var stateTake = GetStateTakeObs(identifier);
        var positionData = GetPositionData(identifier);

        return stateTake
            .CombineLatest(positionData, (timeLine, positionData) => (timeLine, positionData))
            .Where(w => w.positionData.HasValue)
            .ObserveLatestOn(TimeSpan.FromMilliseconds(33), _schedulers.Default)
            .Select(item => _poseModel.RetrievePoses(item.timeLine, item.positionData.Value, joint));
    }

    /// <summary>
    /// Gets positional data for the current Take
    /// </summary>
    /// <param name="identifier"></param>
    /// <remarks>
    /// PositionData is computationally expensive. This returns one shared,
    /// ref-counted pipeline per view identifier: subscribers within the view
    /// share a single computation. The cache entry releases its observable
    /// once its last subscriber disposes.
    /// </remarks>
    public IObservable<Optional<PositionData>> GetPositionData(DataVisualViewIdentifier identifier)
    {
        // Subscribing counts as holding the cache entry. The count is raised under the lock before
        // the shared observable is subscribed, so a disposal running at the same time cannot evict
        // an entry that is about to gain a subscriber.
        return Observable.Create<Optional<PositionData>>(observer =>
        {
            PositionDataCacheEntry entry;

            lock (_positionDataCacheLock)
            {
                if (!_positionDataCache.TryGetValue(identifier, out var existing))
                {
                    existing = new PositionDataCacheEntry
                    {
                        Observable = BuildPositionDataObs(identifier).Replay(1).RefCount()
                    };
                    _positionDataCache[identifier] = existing;
                }

                entry = existing;
                entry.SubscriberCount++;
            }

            var subscription = entry.Observable.Subscribe(observer);

            return Disposable.Create(() =>
            {
                subscription.Dispose();

                lock (_positionDataCacheLock)
                {
                    // The entry may already have been removed and replaced by a newer one for the
                    // same identifier. The ReferenceEquals check keeps this disposal from evicting
                    // that newer entry.
                    entry.SubscriberCount--;

                    // Only evict our own (possibly already replaced) entry
                    if (entry.SubscriberCount == 0 &&
                        _positionDataCache.TryGetValue(identifier, out var current) &&
                        ReferenceEquals(current, entry))
                    {
                        _positionDataCache.Remove(identifier);
                    }
                }
            });
        });
    }

    public IObservable<bool> IsLoading { get; }

    public IObservable<bool> IsLongLoading { get; }

    /// <summary>
    /// Builds the uncached pipeline that <see cref="GetPositionData"/> shares.
    /// </summary>
    private IObservable<Optional<PositionData>> BuildPositionDataObs(DataVisualViewIdentifier identifier)
    {
        var activePlayback = GetActivePlaybackObs(identifier);

        var motionData = GetMotionDataObs(identifier, activePlayback);

        return motionData
            .Select(motionData =>
            {
                // A take without matching motion capture data clears the view instead of keeping
                // the previous take's positions.
                if (!motionData.HasValue) return Optional<PositionData>.None;

                try
                {
                    return Optional<PositionData>.ToOptional(ToPostProcessedPositionData(motionData.Value, identifier));
                }
                catch (Exception ex)
                {
                    // Post-processing failed: log the failure and keep motion capture data hidden for this take.
                    Log.Model.Warn(ex, "Failed to post-process motion capture data; data visuals stay hidden for this take");
                    return Optional<PositionData>.None;
                }
            });
    }

    /// <summary>
    /// Gets the active playback take for the identified viewport.
    /// </summary>
    /// <exception cref="System.NotImplementedException">For an unsupported viewport.</exception>
    private IObservable<PlaybackModelTakeEntry> GetActivePlaybackObs(DataVisualViewIdentifier identifier)
    {
        // Only viewports A and B are supported. Any other value throws when the method is called,
        // before anything is subscribed.
        return identifier.ViewPort switch
        {
            ViewPort.A => _playbackModel.ActivePlaybackTakeA,
            ViewPort.B => _playbackModel.ActivePlaybackTakeB,
            _ => throw new NotImplementedException()
        };
    }

    private static IObservable<Optional<MotionCaptureData>> GetMotionDataObs(
        DataVisualViewIdentifier identifier,
        IObservable<PlaybackModelTakeEntry> activePlaybackObs)
    {
        // Null when there is no take or no data list. This becomes None downstream, not an error.
        return activePlaybackObs
            .Select(entry => entry?.Take?.DataFromFiles.MotionCaptureDataList?
                .FirstOrDefault(f => f.HasSameIdentifier(identifier)))
            .Select(motionData => Optional<MotionCaptureData>.ToOptional(motionData));
    }

    /// <summary>
    /// Converts MotionCaptureData to post-processed PositionData (using default settings)
    /// </summary>
    private PositionData ToPostProcessedPositionData(MotionCaptureData motionCaptureData, DataVisualViewIdentifier identifier)
    {
        // Filtering runs on the raw image coordinates first. Normalizing to the view's space comes
        // after.
        var normalizedKeyPoints = NormalizeToViewPort(
            MotionCaptureFiltering.LowPass(
                motionCaptureData,
                _settingsModel.MotionCaptureSettings.JointConfidenceThreshold,
                _filterConfig
            ),
            motionCaptureData.ImageSize.ToSize(),
            identifier.CameraAngle
        );

        FrameLookup? frameLookup = null;

        // Timestamp range and sample count over all joint streams, for the diagnostic line below.
        long spanStart = long.MaxValue;
        long spanEnd = long.MinValue;
        int keypointSampleCount = 0;

        // Streams with no samples still count toward joints, but not toward the range.
        foreach (var ds in normalizedKeyPoints.Values)
        {
            keypointSampleCount += ds.Count;

            if (ds.Count == 0) continue;

            if (ds[0].TimestampTicks < spanStart) spanStart = ds[0].TimestampTicks;
            if (ds[^1].TimestampTicks > spanEnd) spanEnd = ds[^1].TimestampTicks;
        }

        // One line per post-processing pass.
        if (spanStart != long.MaxValue)
        {
            // Timestamps are divided by 10,000 to turn .NET ticks into milliseconds.
            Log.Model.Debug($"ToPostProcessedPositionData: joints={normalizedKeyPoints.Count}, samples={keypointSampleCount}, range={spanStart / 10000.0:F1}ms-{spanEnd / 10000.0:F1}ms, duration={(spanEnd - spanStart) / 10000.0:F1}ms, detections={motionCaptureData.PersonDetections.Count}");
        }

        var imageSize = motionCaptureData.ImageSize.ToSize();

        var frameCache = BuildFrameCache(motionCaptureData, normalizedKeyPoints, imageSize);

        return new PositionData(
            normalizedKeyPoints,
            motionCaptureData.Keypoints,
            motionCaptureData.PersonDetections,
            imageSize,
            frameLookup,
            frameCache
        );
    }

    /// <summary>
    /// Pre-computes the pose of every frame on an even grid at the estimated sampling step over the
    /// joint streams' time span: per frame the nearest position of each joint and the nearest
    /// person detection. Null without a frame rate, without joint data, or when the frame count is
    /// out of range; playback then takes PoseModel's per-call path.
    /// </summary>
    private static FrameCache? BuildFrameCache(
        MotionCaptureData motionCaptureData,
        Dictionary<Halpe26Keypoint, List<Position>> normalizedKeyPoints,
        Size imageSize)
    {
        if (motionCaptureData.AverageFrameRate <= 0)
            return null;

        long lo = long.MaxValue;
        long hi = long.MinValue;

        foreach (var positions in normalizedKeyPoints.Values)
        {
            if (positions.Count == 0)
                continue;

            if (positions[0].TimestampTicks < lo) lo = positions[0].TimestampTicks;
            if (positions[^1].TimestampTicks > hi) hi = positions[^1].TimestampTicks;
        }

        if (lo == long.MaxValue || hi < lo)
            return null;

        var ticksPerFrame = (long)(TimeSpan.TicksPerSecond / motionCaptureData.AverageFrameRate);
        if (ticksPerFrame <= 0)
            return null;

        ticksPerFrame = EstimateSampleTickStep(normalizedKeyPoints, ticksPerFrame);
        if (ticksPerFrame <= 0)
            return null;

        var frameCount = (int)Math.Round((double)(hi - lo) / ticksPerFrame) + 1;
        if (frameCount <= 0 || frameCount > 1_000_000)
            return null;

        var detections = motionCaptureData.PersonDetections;
        var frames = new PoseData[frameCount];
        var nearestPositions = new KeyValuePair<Halpe26Keypoint, Position?>[normalizedKeyPoints.Count];
        var detectionCursor = 0;

        for (var frame = 0; frame < frameCount; frame++)
        {
            var target = lo + frame * ticksPerFrame;

            var j = 0;
            foreach (var (joint, positions) in normalizedKeyPoints)
                nearestPositions[j++] = new KeyValuePair<Halpe26Keypoint, Position?>(joint, FindNearestPositionForCache(positions, target));

            PersonDetection? detection = null;
            if (detections.Count > 0)
            {
                // Forward-only nearest walk, as in BuildFrameLookup (detections in timestamp order).
                while (detectionCursor < detections.Count - 1 &&
                       Math.Abs(detections[detectionCursor + 1].TimestampTicks - target) <= Math.Abs(detections[detectionCursor].TimestampTicks - target))
                {
                    detectionCursor++;
                }

                detection = detections[detectionCursor];
            }

            frames[frame] = PoseModel.CreatePoseData(nearestPositions, detection, imageSize);
        }

        return new FrameCache(frames, lo, ticksPerFrame);
    }

    /// <summary>Finds the position in a joint stream whose timestamp is nearest to the target.</summary>
    private static Position? FindNearestPositionForCache(List<Position> positions, long targetTicks)
    {
        // An empty stream has no nearest position, so null is returned.
        if (positions.Count == 0)
            return null;

        // Binary search for nearest
        var left = 0;
        var right = positions.Count - 1;
        // This finds the first position at or after the target, and needs the stream sorted by
        // timestamp. Its predecessor is then compared.
        while (left < right)
        {
            var mid = left + (right - left) / 2;
            if (positions[mid].TimestampTicks < targetTicks)
                left = mid + 1;
            else
                right = mid;
        }

        // Check if left-1 is closer
        var nearestIdx = left;
        var nearestDiff = Math.Abs(positions[left].TimestampTicks - targetTicks);
        if (left > 0)
        {
            var prevDiff = Math.Abs(positions[left - 1].TimestampTicks - targetTicks);
            // Strictly less, so on an equal distance the later position wins.
            if (prevDiff < nearestDiff)
                nearestIdx = left - 1;
        }

        return positions[nearestIdx];
    }

    /// <summary>
    /// Builds the per-frame lookup: for every frame tick, the index of the nearest position in
    /// each joint stream and of the nearest person detection.
    /// </summary>
    /// <remarks>
    /// Frame ticks come from the irregular timestamp domain when one is recovered, otherwise from
    /// an even grid at the estimated sampling step.  Returns null without a frame rate, without
    /// joint data, or when the frame count is out of range.
    /// </remarks>
    internal static FrameLookup? BuildFrameLookup(
        MotionCaptureData motionCaptureData,
        Dictionary<Halpe26Keypoint, List<Position>> normalizedKeyPoints)
    {
        if (motionCaptureData.AverageFrameRate <= 0)
            return null;

        long lo = long.MaxValue;
        long hi = long.MinValue;

        foreach (var positions in normalizedKeyPoints.Values)
        {
            if (positions.Count == 0)
                continue;

            if (positions[0].TimestampTicks < lo) lo = positions[0].TimestampTicks;
            if (positions[^1].TimestampTicks > hi) hi = positions[^1].TimestampTicks;
        }

        // Without at least two distinct timestamps there is no span to place frames on.
        if (lo == long.MaxValue || hi <= lo)
            return null;

        // 10,000,000 ticks / 29.97 fps truncates to 333667 ticks per frame.
        var ticksPerFrame = (long)(TimeSpan.TicksPerSecond / motionCaptureData.AverageFrameRate);

        if (ticksPerFrame <= 0)
            return null;

        // The fallback is the file frame period. A measured step replaces it only when the two
        // agree closely.
        var samplingIntervalTicks = EstimateSampleTickStep(normalizedKeyPoints, ticksPerFrame);

        var irregularFrameTicks = TryBuildIrregularFrameTicks(normalizedKeyPoints, ticksPerFrame,
            RecordedFrameCount(motionCaptureData));

        var startTicks = lo;
        var span = hi - lo;
        // The even grid covers lo..hi inclusive. A span of 3,000,000 ticks with a step of 333333
        // rounds to 9 + 1 = 10 frames.
        var frameCount = irregularFrameTicks?.Length ?? (int)Math.Round((double)span / samplingIntervalTicks) + 1;

        // This bounds the per-frame arrays allocated below.
        if (frameCount <= 0 || frameCount > 1_000_000)
            return null;

        long[] frameTicks;

        if (irregularFrameTicks != null)
        {
            frameTicks = irregularFrameTicks;
        }
        else
        {
            frameTicks = new long[frameCount];

            for (var frame = 0; frame < frameCount; frame++)
                frameTicks[frame] = startTicks + frame * samplingIntervalTicks;
        }

        // Per joint slot, the index of the nearest position for each frame (-1 when absent).
        var jointFrameIndices = new int[28][];

        for (var slot = 0; slot < jointFrameIndices.Length; slot++)
        {
            jointFrameIndices[slot] = new int[frameCount];
            Array.Fill(jointFrameIndices[slot], -1);
        }

        foreach (var (joint, positions) in normalizedKeyPoints)
        {
            var slot = (int)joint;

            // Joints whose enum value falls outside the slot table are skipped and not indexed.
            if (slot < 0 || slot >= jointFrameIndices.Length || positions.Count == 0)
                continue;

            var indices = jointFrameIndices[slot];
            var cursor = 0;

            for (var frame = 0; frame < frameCount; frame++)
            {
                var target = frameTicks[frame];

                // The cursor only moves forward. This works because frame ticks ascend and each
                // joint stream is assumed to be ordered by timestamp. A tie (<=) moves to the
                // later position. The whole pass is O(frames + positions) per joint.
                while (cursor < positions.Count - 1 &&
                       Math.Abs(positions[cursor + 1].TimestampTicks - target) <= Math.Abs(positions[cursor].TimestampTicks - target))
                {
                    cursor++;
                }

                // Every frame gets the nearest index, even when the stream starts after or ends
                // before that frame. Only joints with no positions keep -1.
                indices[frame] = cursor;
            }
        }

        var detectionFrameIndices = new int[frameCount];
        var detections = motionCaptureData.PersonDetections;

        if (detections.Count > 0)
        {
            var cursor = 0;

            for (var frame = 0; frame < frameCount; frame++)
            {
                var target = frameTicks[frame];

                // This uses the same forward-only nearest walk as the joints, so detections must
                // be in timestamp order.
                while (cursor < detections.Count - 1 &&
                       Math.Abs(detections[cursor + 1].TimestampTicks - target) <= Math.Abs(detections[cursor].TimestampTicks - target))
                {
                    cursor++;
                }

                detectionFrameIndices[frame] = cursor;
            }
        }
        else
        {
            // -1 marks that no detection exists for any frame.
            Array.Fill(detectionFrameIndices, -1);
        }

        return new FrameLookup(frameTicks, ticksPerFrame, startTicks, jointFrameIndices, detectionFrameIndices);
    }

    /// <summary>
    /// Recovers an irregular timestamp domain as its distinct values, or null when the take is
    /// regular or the domain is not consistent enough to serve as frame ticks.
    /// </summary>
    /// <remarks>
    /// When the recorded frame count exceeds the distinct timestamps by a small shortfall, the
    /// missing frames are filled into the widest gaps.
    /// </remarks>
    internal static long[]? TryBuildIrregularFrameTicks(
        Dictionary<Halpe26Keypoint, List<Position>> normalizedKeyPoints,
        long ticksPerFrame,
        int recordedFrameCount)
    {
        var total = 0;
        var maxCount = 0;

        foreach (var positions in normalizedKeyPoints.Values)
        {
            total += positions.Count;
            if (positions.Count > maxCount) maxCount = positions.Count;
        }

        if (maxCount < 3 || total > 4_000_000)
            return null;

        var all = new List<long>(total);

        foreach (var positions in normalizedKeyPoints.Values)
            foreach (var p in positions)
                all.Add(p.TimestampTicks);

        all.Sort();

        var distinct = new long[all.Count];
        var d = 0;

        foreach (var t in all)
        {
            if (d == 0 || t != distinct[d - 1]) distinct[d++] = t;
        }

        // The distinct timestamps across all joints must stay close to the longest single stream.
        // For example, maxCount 100 allows at most 150 distinct values. More than that means the
        // joint streams are not sampled on a shared clock, so no common domain is recovered.
        if (d < 3 || d > maxCount + maxCount / 2) return null;
        Array.Resize(ref distinct, d);

        var intervals = new long[d - 1];

        for (var i = 1; i < d; i++)
        {
            intervals[i - 1] = distinct[i] - distinct[i - 1];
        }

        var sorted = (long[])intervals.Clone();
        Array.Sort(sorted);
        // This is the upper median for an even count. It is the reference interval for every test
        // below.
        var sample = sorted[sorted.Length / 2];

        if (sample <= 0) return null;

        // Intervals further than this from the median count as irregular.
        var tolerance = Math.Max(1L, sample / RegularIntervalToleranceDivisor);
        var atInterval = 0;
        var maxInterval = 0L;

        foreach (var iv in intervals)
        {
            if (Math.Abs(iv - sample) > tolerance) atInterval++;
            if (iv > maxInterval) maxInterval = iv;
        }

        var span = distinct[^1] - distinct[0];
        var expected = (d - 1) * sample;

        // A take counts as irregular when either of two things holds. The first is that the total
        // span differs from count × median by more than half an interval. The second is that more
        // than 1 in 50 intervals lies outside the tolerance. With 200 intervals, 5 off-median
        // intervals already make it irregular.
        var mismatch = Math.Abs(span - expected) > sample / 2 || atInterval * IrregularIntervalShareDivisor > intervals.Length;

        if (!mismatch) return null; // regular take: the even grid applies

        // A gap of four or more median intervals is treated as skipped capture rather than jitter.
        // The irregular domain is then rejected and the even grid is used.
        if (maxInterval >= sample * MaxSkippedCaptureIntervalMultiple) return null;

        if (ticksPerFrame > 0)
        {
            // Example: a span of 10 s at 333333 ticks per frame gives 30 + 1 = 31 expected frames.
            // The distinct count must be within 2 of that.
            var expectedFrames = (int)Math.Round((double)span / ticksPerFrame) + 1;

            if (Math.Abs(d - expectedFrames) > FrameCountAgreementTolerance) return null;

            // This is 0 for a truncated take or when there is no usable duration, so no filling
            // happens then.
            var shortfall = recordedFrameCount - d;

            if (shortfall > 0 && shortfall <= FrameCountAgreementTolerance)
            {
                var filled = TryFillDetectionGaps(distinct, intervals, sample, shortfall);

                if (filled != null) return filled;
            }
        }

        // Returned without filling when there is no shortfall, when the shortfall exceeds 2, or
        // when the gaps could not absorb it.
        return distinct;
    }

    /// <summary>
    /// Inserts evenly spaced frame ticks into the widest gaps to make up a shortfall against the
    /// recorded frame count, or null when the gaps cannot absorb it.
    /// </summary>
    private static long[]? TryFillDetectionGaps(long[] frameTicks, long[] intervals, long medianInterval, int shortfall)
    {
        // Only intervals of at least one and a half periods can hide dropped frames; they are
        // filled in descending span order.
        var candidates = new List<int>();

        for (var i = 0; i < intervals.Length; i++)
        {
            // This is integer arithmetic for interval ≥ 1.5 × median. With a median of 1000,
            // intervals of 1500 and above qualify.
            if (intervals[i] * 2 >= medianInterval * MinDetectionGapHalfPeriods)
                candidates.Add(i);
        }

        // Widest gaps come first. Equal widths keep their time order, so the result is
        // deterministic.
        candidates.Sort((a, b) => intervals[a] != intervals[b] ? intervals[b].CompareTo(intervals[a]) : a.CompareTo(b));

        // perGap[i] = number of evenly spaced frames to insert inside interval i.
        var perGap = new int[intervals.Length];
        var remaining = shortfall;

        foreach (var i in candidates)
        {
            if (remaining == 0) break;

            // A gap of 3.2 medians rounds to 3 and takes 2 frames, capped by what is still needed.
            // A candidate of exactly 1.5 medians rounds away from zero to 2 and takes 1 frame.
            var extra = Math.Min((int)Math.Round((double)intervals[i] / medianInterval,
                                     MidpointRounding.AwayFromZero) - 1,
                remaining);

            perGap[i] = extra;
            remaining -= extra;
        }

        if (remaining > 0) return null;

        var filled = new long[frameTicks.Length + shortfall];
        var write = 0;

        for (var i = 0; i < frameTicks.Length; i++)
        {
            filled[write++] = frameTicks[i];

            // There is one fewer interval than tick. The last tick has no following gap to fill
            // into.
            if (i >= intervals.Length) break;

            var insert = perGap[i];

            for (var k = 1; k <= insert; k++)
            {
                // The inserted ticks split the gap evenly. An interval of 1000 with 2 inserts
                // gives offsets 333 and 666, with integer division truncating. The output stays
                // strictly ascending.
                filled[write++] = frameTicks[i] + intervals[i] * k / (insert + 1);
            }
        }

        return filled;
    }

    /// <summary>
    /// The take-wide recorded frame count, or 0 when it cannot be trusted.
    /// </summary>
    /// <remarks>
    /// A truncated take covers only the head of the recording while the metadata still describes
    /// all of it, so its count is not used.
    /// </remarks>
    internal static int RecordedFrameCount(MotionCaptureData motionCaptureData)
    {
        if (motionCaptureData.IsTruncated)
            return 0;

        var expected = Math.Round(motionCaptureData.AverageFrameRate * motionCaptureData.DurationTicks /
                                  (double)TimeSpan.TicksPerSecond);

        // Example: 30 fps over 10 s (100,000,000 ticks) gives 300. Zero, negative and out-of-int
        // results all become 0, which callers read as "unknown".
        return expected is > 0 and <= int.MaxValue ? (int)expected : 0;
    }

    /// <summary>
    /// The median positive consecutive timestamp delta across all joint streams, when it agrees
    /// with the frame period; otherwise the fallback step.
    /// </summary>
    internal static long EstimateSampleTickStep(
        Dictionary<Halpe26Keypoint, List<Position>> normalizedKeyPoints,
        long fallbackStep)
    {
        var deltas = new List<long>();

        foreach (var positions in normalizedKeyPoints.Values)
        {
            for (var i = 1; i < positions.Count; i++)
            {
                var d = positions[i].TimestampTicks - positions[i - 1].TimestampTicks;

                // Duplicate and backward timestamps are ignored so they cannot pull the median to
                // zero.
                if (d > 0)
                    deltas.Add(d);
            }
        }

        // With no positive deltas, the frame period is used as the step.
        if (deltas.Count == 0)
            return fallbackStep;

        deltas.Sort();
        var median = deltas[deltas.Count / 2];

        // The median delta only makes a sampling step when it agrees with the file rate to within 5%.
        if (Math.Abs(median - fallbackStep) * 20 <= fallbackStep)
            return median;

        return fallbackStep;
    }

    /// <summary>
    /// Normalizes all joint coordinates to the requested viewport's coordinate space.
    /// </summary>
    private static Dictionary<Halpe26Keypoint, List<Position>> NormalizeToViewPort(
        Dictionary<Halpe26Keypoint, List<Position>> joints,
        Size imageSize,
        CameraAngleEnum angle)
    {
        // This builds new lists, so the input dictionary and its lists are left unchanged.
        return joints.ToDictionary(
            kvp => kvp.Key,
            kvp => kvp.Value.Select(pos => pos.NormalizePosition(imageSize, angle)).ToList()
        );
    }

    /// <summary>
    /// Gets the timeline State observable for the identified viewport.
    /// </summary>
    /// <exception cref="System.NotImplementedException">For an unsupported viewport.</exception>
    private IObservable<TimeLineState> GetStateTakeObs(DataVisualViewIdentifier identifier)
    {
        return identifier.ViewPort switch
        {
            ViewPort.A => _playbackModel.StateTakeA,
            ViewPort.B => _playbackModel.StateTakeB,
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// A cached <see cref="GetPositionData"/> pipeline for one
    /// <see cref="DataVisualViewIdentifier"/>: the shared, ref-counted observable
    /// plus how many subscribers currently hold it.
    /// </summary>
    private sealed class PositionDataCacheEntry
    {
        public required IObservable<Optional<PositionData>> Observable { get; init; }

        /// <summary>
        /// A plain field so it can be incremented in place. It is only changed under
        /// _positionDataCacheLock.
        /// </summary>
        public int SubscriberCount;
    }
}
