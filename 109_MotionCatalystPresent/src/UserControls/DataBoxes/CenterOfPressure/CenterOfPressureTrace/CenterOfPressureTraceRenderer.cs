/*
 * Turns centre-of-pressure paths measured in meters into WPF drawings. The constructor converts
 * every sample to pixels once and builds one frame record per sample holding path, global and
 * local indexes. RenderFrame uses those stored pixel paths to build a frozen DrawingGroup for a
 * frame: played parts use one pen, unplayed parts another, and a gradient trail ends at the
 * current sample. RenderDirectToContext makes the same split by sample time directly into a
 * DrawingContext, and IsPointNearPath hit-tests a path in pixel space. Pens are memoized, and
 * directional gradient brushes are cached in static state that all instances share under a lock.
 */
using System.Buffers;
using System.Windows;
using System.Windows.Media;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Present.Utilities;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.CenterOfPressureTrace;

/// <summary>
/// An instance holds a snapshot of the host's data and styling taken at construction, so later
/// changes on the host need a new renderer.
/// </summary>
internal sealed class CenterOfPressureTraceRenderer
{
    /// <summary>
    /// Pens and brushes are cloned and frozen, so the renderer's copies can be read from any thread
    /// and are unaffected by later edits to the host's objects.
    /// </summary>
    public CenterOfPressureTraceRenderer(CenterOfPressureTraceVisualHost centerOfPressureTraceVisualHost, Size renderSize)
    {
        RenderSize = renderSize;

        var data = centerOfPressureTraceVisualHost.CenterOfPressureTraceData;
        CopPaths = data.CopPaths;
        AreaRect = data.AreaRect;

        PhaseStanceLinePen = CloneAndFreeze(centerOfPressureTraceVisualHost.PhaseStanceLinePen);
        MaxTrailDuration = centerOfPressureTraceVisualHost.MaxTrailDuration;
        PlayedPathBrush = CloneAndFreeze(centerOfPressureTraceVisualHost.PlayedPathBrush);
        NotPlayedPathBrush = CloneAndFreeze(centerOfPressureTraceVisualHost.NotPlayedPathBrush);
        TrailHeadColor = centerOfPressureTraceVisualHost.TrailHeadColor;
        TrailTailColor = centerOfPressureTraceVisualHost.TrailTailColor;
        IsMouseOverPath = centerOfPressureTraceVisualHost.IsMouseOverPath;

        {
            var gradientStopCollection = new GradientStopCollection(new[]
            {
                new GradientStop(TrailTailColor, 0.0),
                new GradientStop(TrailHeadColor, 1.0),
            });
            var trailGradient = new LinearGradientBrush(gradientStopCollection)
            {
                StartPoint = new Point(0, 0.5),
                EndPoint = new Point(1, 0.5),
            };
            trailGradient.Freeze();
        }

        // Only the pen thickness from GetCopSizes is used here, and it is derived from the render
        // height, so both path pens are tied to this render size.
        DrawingHelpers.GetCopSizes(RenderSize.Height, out _, out var penThickness, out _, out _, out _);
        // The lookup goes through the shared memo keyed on the (brush, thickness) pair, so a
        // matching pair reuses a stored frozen pen instead of building another.
        _playedTrimmedPathPen = GetOrCreatePenMemoized((PlayedPathBrush, penThickness));
        _notPlayedTrimmedPathPen = GetOrCreatePenMemoized((NotPlayedPathBrush, penThickness));

        // With no paths, InterFrameData still gets one empty point path and FrameData stays empty
        // rather than null. RenderFrame then skips that path because it has fewer than 20 points.
        if (CopPaths is null || CopPaths.Length == 0)
        {
            InterFrameData = new CopInterframeData(
                [
                    new CopPointPath(0, [])
                ]);
            FrameData = [];
            return;
        }

        var paths = new CopPointPath[CopPaths.Length];
        for (var i = 0; i < CopPaths.Length; i++)
        {
            var path = CopPaths[i];

            var metersData = path.CopSamples;
            var pixelSamples = new TimeSample<Point>[metersData.Length];
            for (var j = 0; j < metersData.Length; j++)
            {
                var sample = metersData[j];
                var pixelPoint = sample.Data.PositionToPixels(AreaRect, renderSize);
                pixelSamples[j] = new TimeSample<Point>(sample.Time, pixelPoint);
            }

            // GlobalStartIndex is kept so that frame indexes counted across all paths can be
            // compared with this path's range.
            paths[i] = new CopPointPath(path.GlobalStartIndex, pixelSamples);
        }

        InterFrameData = new CopInterframeData(paths);

        FrameData = ToPresentationData(CopPaths);
    }

    public Pen PhaseStanceLinePen { get; }
    public CopPath[] CopPaths { get; }
    public RectWithUnits AreaRect { get; }

    /// <summary>
    /// Holds one record per sample across all paths, in path order, so a record's position equals
    /// its global sample index.
    /// </summary>
    public IReadOnlyList<TimeSample<CopFrameData>> FrameData { get; }
    /// <summary>
    /// Pixel-space copies of CopPaths in the same order, converted with the constructor's render
    /// size.
    /// </summary>
    public CopInterframeData InterFrameData { get; }
    public TimeSpan MaxTrailDuration { get; }
    public Brush NotPlayedPathBrush { get; }
    public Brush PlayedPathBrush { get; }
    public Size RenderSize { get; }
    public Color TrailHeadColor { get; }
    public Color TrailTailColor { get; }
    public bool IsMouseOverPath { get; }

    /// <summary>
    /// Draw trail from position samples in meters - converts them to pixels, then draws
    /// </summary>
    public void DrawTrailFromSamples(DrawingContext dc, IReadOnlyList<TimeSample<Length2d>> trailSamples)
    {
        // Fewer than two samples cannot form a line, so nothing is drawn.
        if (trailSamples == null || trailSamples.Count < 2)
        {
            return;
        }

        // Convert all samples to pixels first
        var pixelPoints = ArrayPool<Point>.Shared.Rent(trailSamples.Count);
        // The rented array may be longer than Count, so only the first Count points are passed on.
        // The finally block returns the array even if drawing throws.
        try
        {
            var idx = 0;
            for (var i = 0; i < trailSamples.Count; i++)
            {
                var sample = trailSamples[i];
                pixelPoints[idx] = sample.Data.PositionToPixels(AreaRect, RenderSize);
                idx++;
            }

            // Draw the pixel geometry using the pixel points
            // Using startIndex = 0 since we've already converted all samples
            DrawTrailPath(dc, pixelPoints, 0, trailSamples.Count);
        }
        finally
        {
            ArrayPool<Point>.Shared.Return(pixelPoints);
        }
    }

    /// <summary>
    /// Returns null when frame data, interframe data or its point paths are missing. Otherwise
    /// frameData.GlobalSampleIndex decides, for each path, whether it is drawn wholly played,
    /// wholly unplayed, or split at frameData.CurrentSampleIndex.
    /// </summary>
    public DrawingGroup? RenderFrame(Size renderSize, CopFrameData frameData, CopInterframeData interframeData)
    {
        if (frameData is null || interframeData is null || interframeData.PointPaths.IsNullOrEmpty())
        {
            return null;
        }

        var paths = interframeData.PointPaths;
        var playedPathDrawingGroup = new DrawingGroup();
        using (var dc = playedPathDrawingGroup.Open())
        {
            for (var i = 0; i < paths.Length; i++)
            {
                var path = paths[i];

                // draw only for valid region
                if (path.PixelPoints.Length < 20)
                {
                    // A path with fewer than 20 points is skipped entirely: its played and
                    // unplayed lines and its trail are all left out.
                    continue;
                }

                var points = path.PixelPoints;

                // only draw if the path within the bounds of the current frame
                var index = frameData.CurrentSampleIndex.Clamp(0, points.Length);
                // The strict comparisons send a frame exactly at GlobalStartIndex to the wholly
                // unplayed branch. For example, a path that starts at 100 with 50 points, at
                // global index 120 and current index 20, draws points 0..20 played and 20..49
                // unplayed; the two parts share point 20, so the line has no gap.
                if (frameData.GlobalSampleIndex > path.GlobalStartIndex &&
                    frameData.GlobalSampleIndex < path.GlobalStartIndex + path.PixelPoints.Length)
                {
                    var trailGeometry1 = GetPathGeometry(points, 0, index + 1);
                    if (trailGeometry1 is not null)
                    {
                        dc.DrawGeometry(null, _playedTrimmedPathPen, trailGeometry1);
                    }

                    var rulerFrameIndex = index;
                    var frameCount = points.Length - rulerFrameIndex;
                    var trailGeometry2 = GetPathGeometry(points, rulerFrameIndex, frameCount);
                    if (trailGeometry2 is not null)
                    {
                        dc.DrawGeometry(null, _notPlayedTrimmedPathPen, trailGeometry2);
                    }
                }
                else if (frameData.GlobalSampleIndex <= path.GlobalStartIndex)
                {
                    var trailGeometry = GetPathGeometry(points, 0, points.Length);
                    if (trailGeometry is not null)
                    {
                        dc.DrawGeometry(null, _notPlayedTrimmedPathPen, trailGeometry);
                    }
                }
                else if (frameData.GlobalSampleIndex >= path.GlobalStartIndex + path.PixelPoints.Length)
                {
                    // Every sample of this path comes before the current frame, so the whole path
                    // takes the played pen.
                    var trailGeometry = GetPathGeometry(points, 0, points.Length);
                    if (trailGeometry is not null)
                    {
                        dc.DrawGeometry(null, _playedTrimmedPathPen, trailGeometry);
                    }
                }

                // Only the path that holds the current frame gets a trail, and CurrentSampleIndex
                // is an index within that path.
                if (frameData.CopPathIndex == i && frameData.CurrentSampleIndex < points.Length)
                {
                    // The trail starts at the first sample whose time is no more than
                    // MaxTrailDuration before the frame time.
                    var trailStartIndex = path.PixelPointsWithTime.FirstIndexBy(
                        s => s.Time >= frameData.Time - MaxTrailDuration);

                    // Clamping to 0..index keeps the start at or before the head whatever
                    // FirstIndexBy returns. Example: a frame time of 2.0 s, a 0.5 s trail and
                    // samples every 0.1 s from 0 give a start of 15; at index 20 that is six
                    // points.
                    trailStartIndex = trailStartIndex.Clamp(0, index);
                    var trailCount = index - trailStartIndex + 1;
                    // A single point cannot be stroked as a trail.
                    if (trailCount >= 2)
                    {
                        DrawTrailPath(dc, points, trailStartIndex, trailCount);
                    }
                }
            }
        }

        // Freezing makes the returned group immutable and readable from any thread.
        playedPathDrawingGroup.Freeze();
        return playedPathDrawingGroup;
    }

    /// <summary>
    /// Direct rendering for live scenarios - takes DrawingContext and position
    /// </summary>
    public void RenderDirectToContext(DrawingContext dc, TimeSpan position)
    {
        // Unlike RenderFrame, this compares each sample's time with position instead of using
        // frame indexes, and it skips only paths with fewer than two samples.
        if (CopPaths is null || CopPaths.Length == 0 || dc is null)
        {
            return;
        }

        foreach (var copPath in CopPaths)
        {
            if (copPath.CopSamples.Length < 2)
            {
                continue;
            }

            // Find which pixel points to show based on position
            var pixelPoints = new Point[0];
            // Set only when the points come from the pool, so that only rented arrays are
            // returned.
            var shouldReconvert = false;

            // Find the InterFrameData path that matches this CopPath's GlobalStartIndex
            var correspondingInterPath = InterFrameData.PointPaths.FirstOrDefault(p => p.GlobalStartIndex == copPath.GlobalStartIndex);

            // Check if we have valid pre-calculated pixel points with matching length
            if (correspondingInterPath.PixelPoints is not null && correspondingInterPath.PixelPoints.Length == copPath.CopSamples.Length)
            {
                // Use pre-calculated values
                pixelPoints = correspondingInterPath.PixelPoints;
            }
            else
            {
                // Re-convert meters to pixels for this path
                pixelPoints = ArrayPool<Point>.Shared.Rent(copPath.CopSamples.Length);
                // The rented array can be longer than the sample count, so every draw below passes
                // CopSamples.Length instead of the array length.
                shouldReconvert = true;

                for (var i = 0; i < copPath.CopSamples.Length; i++)
                {
                    pixelPoints[i] = copPath.CopSamples[i].Data.PositionToPixels(AreaRect, RenderSize);
                }
            }

            try
            {
                // Find index at current position
                var currentIndex = Array.FindIndex(copPath.CopSamples, s => s.Time >= position);

                // FindIndex returns -1 when every sample is earlier than position, which means the
                // whole path has been played.
                if (currentIndex < 0)
                {
                    // Entire path is in the past

                    var wholePathGeometry = GetPathGeometry(pixelPoints, 0, copPath.CopSamples.Length);
                    if (wholePathGeometry is not null)
                    {
                        dc.DrawGeometry(null, _playedTrimmedPathPen, wholePathGeometry);
                    }
                }
                else if (currentIndex == 0 && copPath.CopSamples[0].Time > position)
                {
                    // Entire path is in the future
                    var wholePathGeometry = GetPathGeometry(pixelPoints, 0, copPath.CopSamples.Length);
                    if (wholePathGeometry is not null)
                    {
                        dc.DrawGeometry(null, _notPlayedTrimmedPathPen, wholePathGeometry);
                    }
                }
                else if (currentIndex > 0)
                {
                    // Position is within this path
                    currentIndex = Math.Min(currentIndex, copPath.CopSamples.Length - 1);

                    // Draw path up to current position (played)
                    var playedGeometry = GetPathGeometry(pixelPoints, 0, currentIndex + 1);
                    if (playedGeometry is not null)
                    {
                        dc.DrawGeometry(null, _playedTrimmedPathPen, playedGeometry);
                    }

                    // Draw path beyond current position (unplayed)
                    if (currentIndex < copPath.CopSamples.Length - 1)
                    {
                        // The unplayed part starts at currentIndex, so it shares that point with
                        // the played part. With 10 samples and index 4, points 0..4 are drawn
                        // played and points 4..9, six of them, unplayed.
                        var unplayedGeometry = GetPathGeometry(pixelPoints, currentIndex, copPath.CopSamples.Length - currentIndex);
                        if (unplayedGeometry is not null)
                        {
                            dc.DrawGeometry(null, _notPlayedTrimmedPathPen, unplayedGeometry);
                        }
                    }

                    // Draw trail leading up to current position
                    var trailStartIndex = Array.FindIndex(copPath.CopSamples,
                        s => s.Time >= position - MaxTrailDuration);

                    // The trail is drawn only when it starts strictly before the current sample.
                    // trailCount includes both ends, so a start of 3 and a current index of 7 give
                    // 5 points.
                    if (trailStartIndex >= 0 && trailStartIndex < currentIndex)
                    {
                        // Create a temporary path geometry for the trail
                        var trailCount = currentIndex - trailStartIndex + 1;
                        DrawTrailPath(dc, pixelPoints, trailStartIndex, trailCount);
                    }
                }
            }
            finally
            {
                // Arrays taken from InterFrameData belong to it and must not go to the pool.
                if (shouldReconvert)
                {
                    ArrayPool<Point>.Shared.Return(pixelPoints);
                }
            }
        }
    }

    /// <summary>
    /// Flattens all paths into one array, one record per sample, so the array index equals the
    /// record's global index; each record also carries its path index and its index within that
    /// path. For example, paths of 3 and 2 samples give global indexes 0..4, and the second path's
    /// records hold local indexes 0 and 1.
    /// </summary>
    private static TimeSample<CopFrameData>[] ToPresentationData(CopPath[] paths)
    {
        var length = paths.Select(v => v.CopSamples).Sum(v => v.Length);
        var presentationData = new TimeSample<CopFrameData>[length];
        var globalIndex = 0;
        for (var copPathIndex = 0; copPathIndex < paths.Length; copPathIndex++)
        {
            var copPath = paths[copPathIndex];
            for (var copPointIndex = 0; copPointIndex < copPath.CopSamples.Length; copPointIndex++)
            {
                var copSample = copPath.CopSamples[copPointIndex];
                var frameData = new CopFrameData(
                    copPathIndex,
                    globalIndex,
                    copPointIndex,
                    copSample.Time);

                presentationData[globalIndex] = new TimeSample<CopFrameData>(copSample.Time, frameData);
                globalIndex++;
            }
        }

        return presentationData;
    }

    /// <summary>
    /// Strokes points startIndex..startIndex+count-1 with a gradient that runs from the tail colour
    /// at the first point to the head colour at the last. A window out of range, or one with fewer
    /// than two points, draws nothing. A new Pen is built on each call around a brush that may come
    /// from the cache.
    /// </summary>
    private void DrawTrailPath(DrawingContext dc, IList<Point> trailPoints, int startIndex, int count)
    {
        if (dc is null || count < 2 || startIndex < 0 || startIndex + count > trailPoints.Count)
        {
            return;
        }

        var geometry = GetPathGeometry(trailPoints, startIndex, count);
        if (geometry is null)
        {
            return;
        }

        // Create directional gradient brush based on trail direction, with caching
        var startPoint = trailPoints[startIndex];
        var endPoint = trailPoints[startIndex + count - 1];
        var gradientBrush = CreateDirectionalGradientBrush(startPoint, endPoint, TrailTailColor, TrailHeadColor);

        DrawingHelpers.GetCopSizes(RenderSize.Height, out _, out var penThickness, out var otherThickness, out _, out _);
        // The trail thickness is the mean of the path pen thickness and the other thickness from
        // GetCopSizes. Round caps and joins round off its ends and corners.
        var pen = new Pen(gradientBrush, (otherThickness + penThickness) / 2)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round
        };
        dc.DrawGeometry(null, pen, geometry);
    }

    /// <summary>
    /// Converts the path's samples with the given area and size rather than using a renderer's
    /// stored points, so it works as a static call with no instance.
    /// </summary>
    public static bool IsPointNearPath(CopPath path, Point point, double tolerance, RectWithUnits areaRect, Size renderSize)
    {
        if (path.CopSamples.Length == 0)
        {
            return false;
        }

        // Convert samples to screen pixels for distance calculation
        var screenPoints = ArrayPool<Point>.Shared.Rent(path.CopSamples.Length);
        // The pooled array may be longer than the sample count, so the sample count is passed
        // along with it; the finally block returns the array even on failure.
        try
        {
            for (var i = 0; i < path.CopSamples.Length; i++)
            {
                screenPoints[i] = path.CopSamples[i].Data.PositionToPixels(areaRect, renderSize);
            }

            return IsPointNearPathInternal(screenPoints, path.CopSamples.Length, point, tolerance);
        }
        finally
        {
            ArrayPool<Point>.Shared.Return(screenPoints);
        }
    }

    /// <summary>
    /// Returns true when the point lies within tolerance of any segment, of evenly spaced points
    /// along long segments, or of any sample. Fewer than two points always return false.
    /// </summary>
    private static bool IsPointNearPathInternal(Point[] screenPoints, int count, Point point, double tolerance)
    {
        if (count < 2)
        {
            return false;
        }

        // Check for gaps in the path (fast jumps in movement)
        var hasGaps = false;
        var maxSegmentLength = 0.0;

        for (var i = 0; i < count - 1; i++)
        {
            var segmentLength = (screenPoints[i + 1] - screenPoints[i]).Length;
            maxSegmentLength = Math.Max(maxSegmentLength, segmentLength);

            // If a segment is much longer than typical, it might be a gap
            // We'll use a threshold based on tolerance - segments longer than tolerance * 2 are suspicious
            if (segmentLength > tolerance * 2)
            {
                // A segment longer than twice the tolerance marks the path as having gaps, which
                // turns on the extra sampling below.
                hasGaps = true;
            }
        }

        // Check distance to each line segment
        for (var i = 0; i < count - 1; i++)
        {
            var p1 = screenPoints[i];
            var p2 = screenPoints[i + 1];

            // Check distance to line segment
            if (IsPointNearLineSegment(point, p1, p2, tolerance))
            {
                return true;
            }

            // Additional check: if we detected gaps, also check intermediate points
            if (hasGaps)
            {
                // Example: a 25 px segment with a tolerance of 5 is split into 6 parts, and the
                // points at 1/6 to 5/6 of its length are tested.
                var segmentLength = (p2 - p1).Length;
                if (segmentLength > tolerance * 2)
                {
                    // Create intermediate point checks for gaps
                    var numIntermediateChecks = (int)(segmentLength / tolerance) + 1;
                    for (var j = 1; j < numIntermediateChecks; j++)
                    {
                        var t = (double)j / numIntermediateChecks;
                        var intermediatePoint = new Point(
                            p1.X + t * (p2.X - p1.X),
                            p1.Y + t * (p2.Y - p1.Y));

                        // Check distance to this intermediate point
                        var distance = (point - intermediatePoint).Length;
                        if (distance <= tolerance)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        // Also check distance to individual points for safety
        for (var i = 0; i < count; i++)
        {
            var distance = (point - screenPoints[i]).Length;
            if (distance <= tolerance)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Projects the point onto the segment and clamps the projection parameter to 0..1, so the
    /// nearest point stays between the ends; then it compares the distance. For segment
    /// (0,0)-(10,0) and point (15,3), t is 1.5, clamped to 1, so the nearest point is (10,0) and
    /// the distance is about 5.83.
    /// </summary>
    private static bool IsPointNearLineSegment(Point point, Point lineStart, Point lineEnd, double tolerance)
    {
        // Vector from line start to line end
        var lineVec = lineEnd - lineStart;
        var lineLength = lineVec.Length;

        // A zero-length segment would cause a division by zero in the projection below.
        if (lineLength == 0)
        {
            // Start and end points are the same, just check distance to the point
            return (point - lineStart).Length <= tolerance;
        }

        // Vector from line start to our test point
        var pointVec = point - lineStart;

        // Project pointVec onto lineVec to get the parameter t
        // t = (pointVec . lineVec) / (lineLength * lineLength)
        var t = Math.Max(0, Math.Min(1, Vector.Multiply(pointVec, lineVec) / (lineLength * lineLength)));

        // Calculate the closest point on the line segment
        var closestPoint = lineStart + t * lineVec;

        // Check distance from our test point to the closest point on the line
        var distance = (point - closestPoint).Length;
        return distance <= tolerance;
    }

    /// <summary>
    /// Builds a frozen open polyline through points startIndex..startIndex+count-1. It returns null
    /// when count is not positive or the window does not fit in the list. A single point gives a
    /// figure with only a start point. The rest of the window is passed as an ArraySegmentList
    /// view, so the points are not copied.
    /// </summary>
    private StreamGeometry? GetPathGeometry(IList<Point> points, int startIndex, int count)
    {
        // Validate input
        ArgumentNullException.ThrowIfNull(points);

        if (count <= 0 || startIndex < 0 || startIndex >= points.Count || startIndex + count > points.Count)
        {
            return null;
        }

        var firstPoint = points[startIndex];
        var pathGeometry = new StreamGeometry();

        using (var context = pathGeometry.Open())
        {
            // isFilled has no visible effect here, because every DrawGeometry call in this class
            // passes a null brush.
            context.BeginFigure(firstPoint, isFilled: true, isClosed: false);

            if (count > 1)
            {
                var remainingPoints = new ArraySegmentList<Point>(points, startIndex + 1, count - 1);

                context.PolyLineTo(remainingPoints, isStroked: true, isSmoothJoin: true);
            }
        }

        pathGeometry.Freeze();
        return pathGeometry;
    }

    /// <summary>
    /// Cloning first leaves the caller's object unfrozen and editable; the clone is frozen and cast
    /// back to T.
    /// </summary>
    public static T CloneAndFreeze<T>(T input) where T : Freezable
    {
        Freezable freezable = input.Clone();
        freezable.Freeze();
        return (T)freezable;
    }

    /// <summary>
    /// Serves as the value factory for GetOrCreatePenMemoized. Freezing lets one stored pen be
    /// shared across threads and instances.
    /// </summary>
    private static Func<(Brush brush, double thickness), Pen> CreatePen => f =>
    {
        var pen = new Pen(f.brush, f.thickness);
        pen.Freeze();
        return pen;
    };

    /// <summary>
    /// Returns a frozen brush whose gradient runs in absolute coordinates from startPoint in
    /// startColor to endPoint in endColor, so the colour follows the trail's direction on screen.
    /// On a miss, the new brush replaces whatever was stored under that key.
    /// </summary>
    private LinearGradientBrush CreateDirectionalGradientBrush(Point startPoint, Point endPoint, Color startColor, Color endColor)
    {
        // Calculate gradient angle based on direction
        var delta = endPoint - startPoint;
        // Atan2 gives the direction of the trail's end relative to its start; a delta of (10, 10),
        // for example, gives 45 degrees.
        var angleRadians = Math.Atan2(delta.Y, delta.X);
        // Rounding to whole degrees limits the cache to at most 361 angles per colour pair.
        // Brushes use absolute start and end points, so a cached brush is reused only when its
        // points match the trail's.
        var angleDegrees = (int)Math.Round(angleRadians * (180.0 / Math.PI)); // Round to reduce cache keys

        // Create cache key
        var cacheKey = new GradientCacheKey((int)angleDegrees, startColor, endColor);

        // The dictionary is static and shared by every renderer, and Dictionary is not thread-safe
        // by itself, so all reads and writes happen inside this lock.
        lock (_gradientBrushCacheLock)
        {
            // Try to get from cache first
            if (_gradientBrushCache.TryGetValue(cacheKey, out var cachedBrush) &&
                cachedBrush.StartPoint == startPoint && cachedBrush.EndPoint == endPoint)
            {
                return cachedBrush;
            }

            // Create new gradient brush
            var gradientStopCollection = new GradientStopCollection();
            gradientStopCollection.Add(new GradientStop(startColor, 0.0));
            gradientStopCollection.Add(new GradientStop(endColor, 1.0));

            var gradientBrush = new LinearGradientBrush(gradientStopCollection, startPoint, endPoint);
            // Absolute mapping puts the stops at the trail's pixel end points instead of at the
            // edges of the geometry's bounding box.
            gradientBrush.MappingMode = BrushMappingMode.Absolute;
            gradientBrush.SpreadMethod = GradientSpreadMethod.Pad;
            gradientBrush.Freeze(); // Make it immutable for caching

            // Add to cache
            _gradientBrushCache[cacheKey] = gradientBrush;

            return gradientBrush;
        }
    }

    /// <summary>
    /// Shared by every renderer instance; nothing in this class removes entries.
    /// </summary>
    private static readonly Dictionary<GradientCacheKey, LinearGradientBrush> _gradientBrushCache = new();
    private static readonly object _gradientBrushCacheLock = new();

    // Pre-frozen cached pens for performance - eliminates per-frame Pen allocation + Freeze overhead

    public static readonly Func<(Brush brush, double thickness), Pen> GetOrCreatePenMemoized = CreatePen.ThreadsafeMemoize(new PenAndThicknessEqualityComparer());

    /// <summary>
    /// Frozen pens for the played and unplayed parts of every path, sized once from the
    /// constructor's render height.
    /// </summary>
    private readonly Pen _playedTrimmedPathPen;
    private readonly Pen _notPlayedTrimmedPathPen;

    /// <summary>
    /// As a record struct it compares by value, so keys with the same angle and colours find the
    /// same dictionary entry.
    /// </summary>
    private readonly record struct GradientCacheKey(int AngleDegrees, Color StartColor, Color EndColor);
}
