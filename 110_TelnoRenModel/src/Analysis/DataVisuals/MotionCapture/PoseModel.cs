using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.TimeLine;
using MelraLin.Utils.Types;
using Microsoft.Extensions.Logging;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Types;
using TelnoRen.Utilities.Math;
using Vector3 = MelraLin.Utils.Types.Vector3;
namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
public sealed partial class PoseModel(
) : IPoseModel
{
    // Per-PositionData, per-joint track of samples sorted by timestamp, with a
    // parallel ticks array for O(log n) prefix-before queries. Zero-padded entries are
    // stored as null. Built lazily on first
    // RetrievePoses call per (joint, PositionData instance). ConditionalWeakTable so
    // the per-clip cache is released when the PositionData is garbage-collected.
    readonly ConditionalWeakTable<PositionData, ConcurrentDictionary<TrackKey, PoseTrack>> _trackCache = new();

    /// <summary>
    /// GetValue creates the per-clip dictionary at most once for each PositionData instance.
    /// </summary>
    ConcurrentDictionary<TrackKey, PoseTrack> GetTracks(PositionData positionData)
        => _trackCache.GetValue(
             positionData,
             _ => new ConcurrentDictionary<TrackKey, PoseTrack>());

    // Prefer the precomputed per-frame cache; otherwise fall back.
    public PoseData? RetrievePose(TimeLineState timeLineState, PositionData positionData, bool isEnabled)
    {
        // When disabled, return before any cache or timeline lookup.
        if (!isEnabled)
            return null;

        var target = timeLineState.Pos.Ticks;

        // Cache may be absent, in which case the fallback path is taken.
        var cached = positionData.Cache?.GetFrame(target);
        if (cached is not null)
        {
            Log.Model.Trace($"RetrievePose: cache hit, timeline={target/10000.0:F1}ms");
            return cached;
        }

        return RetrievePoseFallback(timeLineState, positionData, target);
    }

    // Without a frame cache: the stored position of each joint nearest to the timeline position
    // and the nearest person detection make up the pose.
    static PoseData? RetrievePoseFallback(TimeLineState timeLineState, PositionData positionData, long targetTicks)
    {
        var nearestPositions = positionData.FilteredAndNormalizedKeyPoints
            .Select(kv => new KeyValuePair<Halpe26Keypoint, Position?>(kv.Key, FindNearestPosition(kv.Value, targetTicks)));

        var detections = positionData.RawPersonDetections;
        PersonDetection? detection = detections.Count == 0
            ? null
            : detections[BinarySearchUtils.BinarySearchIndexOfNearestBy((IReadOnlyList<PersonDetection>)detections, d => d.TimestampTicks, targetTicks)];

        return CreatePoseData(nearestPositions, detection, positionData.ImageSize);
    }

    /// <summary>
    /// Builds one frame's pose from the nearest stored position of each joint and the nearest
    /// person detection (also used for the per-frame cache). Zero-padded positions count as not
    /// detected; null when no joint was detected.
    /// </summary>
    internal static PoseData? CreatePoseData(IEnumerable<KeyValuePair<Halpe26Keypoint, Position?>> nearestPositions, PersonDetection? detection, Size imageSize)
    {
        var buffers = _threadBuffers.Value!;
        buffers.Clear();

        foreach (var (joint, position) in nearestPositions)
        {
            if (position is not { } p || p.IsZero())
            {
                buffers.JointPositions[joint] = null;
                continue;
            }

            buffers.JointPositions[joint] = new Vector3(p.X, p.Y, p.Z);
            buffers.JointDictionary[joint] = p;
            buffers.PoseKeyPoints.Add(new System.Numerics.Vector2((float)p.X, (float)p.Y));
            buffers.PoseScores.Add(p.Confidence);
        }

        if (buffers.JointDictionary.Count == 0)
            return null;

        if (detection is { } d)
            buffers.PersonDetectionResults.Add(new MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person.PersonDetectionResult(
                (float)d.X1, (float)d.Y1, (float)d.X2, (float)d.Y2, d.Confidence, 0));

        // The scratch buffers are reused by the next call on this thread, so the pose gets copies.
        var personPoseResult = new MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.PersonPose.PersonPoseResult(
            buffers.PersonDetectionResults.ToArray(),
            new[] { new MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose.PoseDetectionResult(buffers.PoseKeyPoints.ToArray(), buffers.PoseScores.ToArray()) },
            new[] { new Dictionary<Halpe26Keypoint, MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Position>(buffers.JointDictionary) },
            detection?.IsFullDetection ?? true);

        return new PoseData
        {
            PersonPoseResult = personPoseResult,
            JointPositions = new Dictionary<Halpe26Keypoint, Vector3?>(buffers.JointPositions),
            ImageSize = imageSize,
        };
    }

    static Position? FindNearestPosition(List<Position> positions, long targetTicks)
    {
        // An empty list has no nearest entry, so null is returned before any index is read.
        if (positions.Count == 0)
            return null;

        // positions is expected to be sorted by TimestampTicks for the nearest-match search.
        var nearestIndex = BinarySearchUtils.BinarySearchIndexOfNearestBy((IReadOnlyList<Position>)positions, p => p.TimestampTicks, targetTicks);
        var nearest = positions[nearestIndex];

        // Diagnostic: log when found position is far from target
        var gap = Math.Abs(nearest.TimestampTicks - targetTicks);
        // A tick is 100 ns, so 1,000,000 ticks is 100 ms.
        if (gap > 1_000_000) // More than 100ms apart
        {
            Log.Model.Debug($"FindNearestPosition: large gap! target={targetTicks/10000.0:F1}ms, found={nearest.TimestampTicks/10000.0:F1}ms, gap={gap/10000.0:F1}ms, index={nearestIndex}/{positions.Count}");
        }

        return nearest;
    }

    // Per-thread scratch buffers reused across calls.
    sealed class ThreadBuffers
    {
        public readonly Dictionary<Halpe26Keypoint, Vector3?> JointPositions = new(26);
        public readonly List<System.Numerics.Vector2> PoseKeyPoints = new(26);
        public readonly List<float> PoseScores = new(26);
        public readonly List<MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person.PersonDetectionResult> PersonDetectionResults = new(4);
        public readonly Dictionary<Halpe26Keypoint, MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Position> JointDictionary = new(26);

        public void Clear()
        {
            JointPositions.Clear();
            PoseKeyPoints.Clear();
            PoseScores.Clear();
            PersonDetectionResults.Clear();
            JointDictionary.Clear();
        }
    }

    /// <summary>
    /// Each thread gets its own buffers, so they are reused without locking.
    /// </summary>
    static readonly ThreadLocal<ThreadBuffers> _threadBuffers = new(() => new ThreadBuffers());

    // Composite key for the per-PositionData track cache. One PoseTrack per
    // joint.
    readonly record struct TrackKey(Halpe26Keypoint Joint);

    // Immutable per-joint track. Values[] / Ticks[] are aligned and sorted
    // ascending by timestamp; null entries correspond to zero-padded detections.
    sealed class PoseTrack
    {
        readonly Position?[] _values;
        readonly long[] _ticks;

        PoseTrack(Position?[] values, long[] ticks)
        {
            _values = values;
            _ticks = ticks;
        }

        // Ticks out of order are sorted here via a permutation so
        // PrefixBefore's binary search stays valid.
        public static PoseTrack Create(Position?[] values, long[] ticks)
        {
            for (var i = 1; i < ticks.Length; i++)
            {
                // Equal neighbouring ticks count as ordered. Fully ordered input is stored as is,
                // without a copy.
                if (ticks[i] >= ticks[i - 1]) continue;

                var sortedValues = new Position?[values.Length];
                var sortedTicks = new long[ticks.Length];
                // OrderBy is a stable sort, so samples with equal ticks keep their original
                // relative order.
                var perm = Enumerable.Range(0, ticks.Length).OrderBy(idx => ticks[idx]).ToArray();
                for (var j = 0; j < perm.Length; j++)
                {
                    sortedTicks[j] = ticks[perm[j]];
                    sortedValues[j] = values[perm[j]];
                }
                return new PoseTrack(sortedValues, sortedTicks);
            }

            return new PoseTrack(values, ticks);
        }

        // Strict less-than so currentTicks=0 returns empty (the contract
        // RetrievePoses has always had).
        public ArraySegment<Position?> PrefixBefore(long currentTicks)
        {
            var lo = 0;
            // Invariant: every index below lo has ticks < currentTicks, and every index at or
            // above hi has ticks >= currentTicks. When the loop ends, lo is the count of earlier
            // samples.
            var hi = _ticks.Length;
            while (lo < hi)
            {
                var mid = (lo + hi) >> 1;
                if (_ticks[mid] < currentTicks)
                    lo = mid + 1;
                else
                    hi = mid;
            }

            if (lo == 0)
                return ArraySegment<Position?>.Empty;

            // This is a view over the track's shared array, not a copy. Its length equals the
            // number of samples with ticks strictly below the current position. Null entries stay
            // in place, so callers see gaps where the joint was not detected.
            return new ArraySegment<Position?>(_values, 0, lo);
        }

        public static readonly PoseTrack Empty = new(Array.Empty<Position?>(), Array.Empty<long>());
    }

    public IReadOnlyList<Position?> RetrievePoses(TimeLineState timeLineState, PositionData positionData, Halpe26Keypoint joint)
    {
        // The static lambda takes its inputs through the state tuple, so nothing is captured.
        // Under contention GetOrAdd may run the builder more than once, but only one track is
        // stored. Building is side-effect free, so a duplicate build is only wasted work.
        var track = GetTracks(positionData).GetOrAdd(new TrackKey(joint), static (_, state) => BuildJointTrack(state.positionData, state.joint), (positionData, joint));
        return track.PrefixBefore(timeLineState.Pos.Ticks);
    }

    // Per-joint track from detection-based FilteredAndNormalizedKeyPoints.
    static PoseTrack BuildJointTrack(PositionData positionData, Halpe26Keypoint joint)
    {
        // A missing joint and a joint with no samples both give the shared empty track, so every
        // prefix is empty.
        if (!positionData.FilteredAndNormalizedKeyPoints.TryGetValue(joint, out var jointPositions) || jointPositions.Count == 0)
            return PoseTrack.Empty;

        var values = new Position?[jointPositions.Count];
        var ticks = new long[jointPositions.Count];
        for (var i = 0; i < jointPositions.Count; i++)
        {
            var p = jointPositions[i];
            ticks[i] = p.TimestampTicks;
            // Zero points are kept as null entries rather than dropped, so values stay
            // index-aligned with ticks.
            values[i] = p.IsZero() ? null : p;
        }

        return PoseTrack.Create(values, ticks);
    }

    // Compute bounding box encompassing all detections between start and end times
    public FloatRect? GetAggregatedBoundingBox(
        PositionData positionData,
        TimeSpan? startTime,
        TimeSpan? endTime,
        float padding = 0.1f)
    {
        if (positionData.RawPersonDetections.Count == 0)
            return null;

        // A null bound leaves that side of the window open.
        var startTicks = startTime?.Ticks ?? long.MinValue;
        var endTicks = endTime?.Ticks ?? long.MaxValue;

        // Filter detections by time window
        List<PersonDetection> filteredDetections;
        if (startTime != null || endTime != null)
        {
            filteredDetections = positionData.RawPersonDetections
                .Where(pd => pd.TimestampTicks >= startTicks && pd.TimestampTicks <= endTicks)
                .ToList();
            // If the window holds no detections, the whole clip is used instead of returning null.
            if (filteredDetections.Count == 0)
                filteredDetections = positionData.RawPersonDetections;
        }
        else
        {
            filteredDetections = positionData.RawPersonDetections;
        }

        // Filter outlier detections (e.g., spectators in background)
        var detectionsToUse = FilterOutlierDetections(filteredDetections);
        // If the fence rejects every detection, fall back to the unfiltered set. This means
        // ComputeBoundingBox never receives an empty list here.
        if (detectionsToUse.Count == 0)
            detectionsToUse = filteredDetections;

        var (minX, minY, maxX, maxY) = ComputeBoundingBox(detectionsToUse);

        var boxWidth = maxX - minX;
        var boxHeight = maxY - minY;
        var padX = boxWidth * padding;
        var padY = boxHeight * padding;

        // The image size is needed to clamp the box to the image edges. Without a valid size, no
        // box is returned.
        if (positionData.ImageSize.Width <= 0 || positionData.ImageSize.Height <= 0)
            return null;

        // Example: minX=100, maxX=300, padding 0.1 gives padX=20, paddedX=80 and a wanted width of
        // 240. With an image width of 300, the width is clamped to min(220, 240)=220 so the box
        // stays inside the image.
        var paddedX = (float)Math.Max(0, minX - padX);
        var paddedY = (float)Math.Max(0, minY - padY);
        var paddedWidth = (float)Math.Max(0, Math.Min(positionData.ImageSize.Width - paddedX, boxWidth + 2 * padX));
        var paddedHeight = (float)Math.Max(0, Math.Min(positionData.ImageSize.Height - paddedY, boxHeight + 2 * padY));

        if (paddedWidth <= 0 || paddedHeight <= 0)
            return null;

        return new FloatRect(paddedX, paddedY, paddedWidth, paddedHeight);
    }

    // Filter out detections whose center lies outside the Tukey fence on
    // either axis. Removes spectators / side-line people.
    static List<PersonDetection> FilterOutlierDetections(List<PersonDetection> detections)
    {
        var n = detections.Count;
        // Fewer than three centers give no meaningful quartiles, so every detection is kept.
        if (n < 3)
            return detections; // Too few to determine outliers

        // Pull centers into parallel arrays. X and Y have different absolute
        // ranges so they need separate fences.
        var xCenters = new double[n];
        var yCenters = new double[n];
        for (var i = 0; i < n; i++)
        {
            var d = detections[i];
            xCenters[i] = (d.X1 + d.X2) / 2;
            yCenters[i] = (d.Y1 + d.Y2) / 2;
        }

        // The sorted copies are used only to compute the fences. The output loop below walks the
        // detections in their original order.
        Array.Sort(xCenters);
        Array.Sort(yCenters);

        const double iqrMultiplier = 1.5;
        const double minIqrFence = 20;

        var (xLower, xUpper) = ArrayMath.TukeyFence(xCenters, n, iqrMultiplier, minIqrFence);
        var (yLower, yUpper) = ArrayMath.TukeyFence(yCenters, n, iqrMultiplier, minIqrFence);

        var result = new List<PersonDetection>(n);
        for (var i = 0; i < n; i++)
        {
            var d = detections[i];
            var cx = (d.X1 + d.X2) / 2;
            var cy = (d.Y1 + d.Y2) / 2;
            // A detection must lie inside the fence on both axes to be kept.
            if (cx >= xLower && cx <= xUpper &&
                cy >= yLower && cy <= yUpper)
            {
                result.Add(d);
            }
        }

        return result;
    }

    static (double minX, double minY, double maxX, double maxY) ComputeBoundingBox(List<PersonDetection> detections)
    {
        // The sentinels assume a non-empty list. An empty list would return an inverted box of
        // MaxValue/MinValue.
        var minX = double.MaxValue;
        var minY = double.MaxValue;
        var maxX = double.MinValue;
        var maxY = double.MinValue;

        foreach (var d in detections)
        {
            if (d.X1 < minX) minX = d.X1;
            if (d.Y1 < minY) minY = d.Y1;
            if (d.X2 > maxX) maxX = d.X2;
            if (d.Y2 > maxY) maxY = d.Y2;
        }

        return (minX, minY, maxX, maxY);
    }
}
