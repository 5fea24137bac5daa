/*
 * Draws a grid of pressure samples as filled rectangles, shaded on a black-to-white scale and
 * rotated about the center of the render area. In the live path, DrawLiveSample draws the first
 * frame of the host data through RenderFrame. In the playback path, RenderPlaybackFrame and
 * PreCachePlaybackFrames store finished drawings by timestamp. Both paths use RenderFrame, which
 * rebuilds the shared cell-geometry cache whenever the size, grid shape, rotation or center
 * changes. Rendering errors are logged and turn into a null drawing instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Common.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using MelraLin.WpfFramework;
using MotionCatalyst.Logging;
using MotionCatalyst.Present.Utilities;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.PressureData;

public sealed class PressureDataRenderer
{
    #region Properties

    public PressureDataVisualInterframeData InterframeData { get; }

    /// <summary>
    /// Copied from the host data once, in the constructor; the live drawing path reads its own
    /// parameter instead of this list.
    /// </summary>
    public IReadOnlyList<TimeSample<PressureDataVisualFrameData>> FrameData { get; }

    #endregion

    #region Fields

    /// <summary>
    /// A palette built by CreateLinear from black to white with 256 entries; RenderFrame picks a
    /// brush from it by normalized intensity.
    /// </summary>
    public static readonly BrushPalette GrayscalePalette = BrushPalette.CreateLinear(Colors.Black, Colors.White, 256);

    /// <summary>
    /// Holds the frozen rectangle geometries and rotation for the current layout; it is rebuilt
    /// only when one of its key values changes.
    /// </summary>
    private LiveRenderCache _liveRenderCache;

    /// <summary>
    /// Created lazily on the first playback render and cleared when the render size changes or a
    /// different interframe instance arrives.
    /// </summary>
    private PlaybackFrameCache _playbackFrameCache;

    #endregion

    #region Constructor

    public PressureDataRenderer(PressureVisualHostData pressureVisualHostData, PressureDataVisualInterframeData interframeData)
    {
        InterframeData = interframeData;
        FrameData = pressureVisualHostData.FrameData;
    }

    #endregion

    #region Public Rendering

    public void DrawLiveSample(DrawingContext drawingContext,
                               PressureVisualHostData pressureData,
                               Size renderSize)
    {
        // If the host data or its first frame is a default value, nothing is drawn.
        if (pressureData.IsDefault())
        {
            return;
        }

        // Only the first frame is used; for an empty list FirstOrDefault returns the default
        // sample, and the next check catches it.
        var frame = pressureData.FrameData.FirstOrDefault();
        if (frame.IsDefault)
        {
            return;
        }

        var drawingGroup = RenderFrame(renderSize, frame.Data, InterframeData);
        // RenderFrame returns null after a logged error, and then this call draws nothing.
        if (drawingGroup is not null)
        {
            drawingContext.DrawDrawing(drawingGroup);
        }
    }

    public DrawingGroup? RenderFrame(Size renderSize,
                                    PressureDataVisualFrameData frameData,
                                    PressureDataVisualInterframeData interframeData)
    {
        try
        {
            // For example, a 200 by 100 area gives a center of (100, 50), which is the pivot for
            // the rotation.
            var center = new Point(renderSize.Width / 2d, renderSize.Height / 2d);
            // The angle is negated because a positive WPF RotateTransform angle turns clockwise on
            // screen. A 30 degree counterclockwise value therefore becomes -30.
            var rotation = -interframeData.RotationCcw.Degrees;

            UpdateLiveRenderCacheIfNeeded(renderSize, frameData, interframeData, rotation, center.X, center.Y);

            var drawingGroup = new DrawingGroup
            {
                Transform = _liveRenderCache!.RotationTransform,
            };

            using (var drawingContext = drawingGroup.Open())
            {
                var normalizationRange = frameData.PressureDataNormalizationRange;

                for (var row = 0; row < frameData.Sample.Rows; row++)
                {
                    for (var column = 0; column < frameData.Sample.Columns; column++)
                    {
                        var value = frameData.Sample.Data[row, column];
                        // Cells with a value of zero get no geometry, so those areas of the
                        // drawing stay transparent.
                        if (value == 0)
                        {
                            continue;
                        }

                        // The value is mapped against the frame's normalization range to an
                        // intensity, which then selects a grayscale brush.
                        var intensity = MathUtils.InvLerp(value, normalizationRange.Min, normalizationRange.Max);
                        var brush = GrayscalePalette.GetBrush(intensity);
                        drawingContext.DrawGeometry(brush, null, _liveRenderCache.Geometries[row, column]);
                    }
                }
            }

            // Freezing makes the drawing immutable, so the playback cache can keep the same
            // instance and return it many times.
            drawingGroup.Freeze();
            return drawingGroup;
        }
        catch (Exception ex)
        {
            Log.Present.Error(ex);
            return null;
        }
    }

    private void UpdateLiveRenderCacheIfNeeded(Size renderSize,
                                               PressureDataVisualFrameData frameData,
                                               PressureDataVisualInterframeData interframeData,
                                               double rotationDegrees,
                                               double centerX,
                                               double centerY)
    {
        // The cache key does not include SampleBounds or SensitiveAreaRect. If these change while
        // the key values stay the same, the old rectangles are reused.
        if (_liveRenderCache is null
            || _liveRenderCache.RenderSize != renderSize
            || _liveRenderCache.Rows != frameData.Sample.Rows
            || _liveRenderCache.Columns != frameData.Sample.Columns
            || _liveRenderCache.RotationDegrees != rotationDegrees
            || _liveRenderCache.CenterX != centerX
            || _liveRenderCache.CenterY != centerY
            || !_liveRenderCache.IsValid)
        {
            _liveRenderCache = new LiveRenderCache(
                renderSize,
                frameData.Sample.Rows,
                frameData.Sample.Columns,
                rotationDegrees,
                centerX,
                centerY);

            for (var row = 0; row < frameData.Sample.Rows; row++)
            {
                for (var column = 0; column < frameData.Sample.Columns; column++)
                {
                    // Each cell's bounds are mapped to a pixel rectangle inside the sensitive area
                    // for the current render size.
                    var geometry = new RectangleGeometry(
                        frameData.SampleBounds[row, column].BoundsToPixelRect(
                            interframeData.SensitiveAreaRect,
                            renderSize));
                    geometry.Freeze();
                    _liveRenderCache.Geometries[row, column] = geometry;
                }
            }

            // IsValid becomes true only after every geometry is filled. If the loop throws
            // partway, the next call rebuilds the cache.
            _liveRenderCache.IsValid = true;
        }
    }

    public DrawingGroup? RenderPlaybackFrame(Size renderSize,
                                             PressureDataVisualFrameData frameData,
                                             PressureDataVisualInterframeData interframeData,
                                             TimeSpan timestamp)
    {
        try
        {
            _playbackFrameCache ??= new PlaybackFrameCache();

            // InterframeData is compared by reference, so a new instance with the same contents
            // still clears every cached frame.
            if (!_playbackFrameCache.IsValid ||
                _playbackFrameCache.RenderSize != renderSize ||
                !ReferenceEquals(_playbackFrameCache.InterframeData, interframeData))
            {
                _playbackFrameCache.InvalidateCache();

                // Update the cache properties
                _playbackFrameCache.RenderSize = renderSize;
                _playbackFrameCache.InterframeData = interframeData;
                _playbackFrameCache.IsValid = true;
            }

            // Check cache for frame at this time
            if (_playbackFrameCache.CachedFrames.TryGetValue(timestamp, out var cachedDrawing))
            {
                return cachedDrawing;
            }

            var drawingGroup = RenderFrame(renderSize, frameData, interframeData);
            // Failed renders are not cached, so the same timestamp is tried again on the next
            // call.
            if (drawingGroup is not null)
            {
                _playbackFrameCache.CachedFrames[timestamp] = drawingGroup;
            }
            return drawingGroup;
        }
        catch (Exception ex)
        {
            Log.Present.Error(ex);
            return null;
        }
    }

    /// <summary>
    /// Renders the frames in sequence. A frame that fails is logged and skipped inside
    /// RenderPlaybackFrame, so the loop continues. For duplicate timestamps, the first rendered
    /// drawing is the one kept.
    /// </summary>
    public void PreCachePlaybackFrames(Size renderSize,
                                       IEnumerable<TimeSample<PressureDataVisualFrameData>> frames,
                                       PressureDataVisualInterframeData interframeData)
    {
        foreach (var frame in frames)
        {
            RenderPlaybackFrame(renderSize, frame.Data, interframeData, frame.Time);
        }
    }

    #endregion

    #region Inner Types

    /// <summary>
    /// Stores the layout that the geometries were built for, so UpdateLiveRenderCacheIfNeeded can
    /// detect when any part of it changes.
    /// </summary>
    private sealed class LiveRenderCache
    {
        public LiveRenderCache(Size renderSize,
                               int rows,
                               int columns,
                               double rotationDegrees,
                               double centerX,
                               double centerY)
        {
            RenderSize = renderSize;
            Rows = rows;
            Columns = columns;
            Geometries = new RectangleGeometry[rows, columns];
            RotationDegrees = rotationDegrees;
            CenterX = centerX;
            CenterY = centerY;
            // The transform is frozen once here and then shared by every DrawingGroup built while
            // this cache is current.
            RotationTransform = new RotateTransform(rotationDegrees, centerX, centerY);
            RotationTransform.Freeze();
            // A new cache starts out invalid until its caller has filled Geometries.
            IsValid = false;
        }

        public Size RenderSize { get; }

        public int Rows { get; }

        public int Columns { get; }

        public RectangleGeometry[,] Geometries { get; }

        public RotateTransform RotationTransform { get; }

        public double RotationDegrees { get; }

        public double CenterX { get; }

        public double CenterY { get; }

        public bool IsValid { get; set; }
    }

    /// <summary>
    /// Keyed by render size and by the identity of the interframe object. A new cache starts out
    /// invalid, so its first use clears it and records these keys.
    /// </summary>
    private sealed class PlaybackFrameCache
    {
        public Size RenderSize { get; set; }

        public PressureDataVisualInterframeData? InterframeData { get; set; }

        public Dictionary<TimeSpan, DrawingGroup> CachedFrames { get; } = [];

        public bool IsValid { get; set; }

        public void InvalidateCache()
        {
            CachedFrames.Clear();
            IsValid = false;
        }
    }

    #endregion
}
