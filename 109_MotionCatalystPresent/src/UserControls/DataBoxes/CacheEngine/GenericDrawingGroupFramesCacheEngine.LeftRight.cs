/*
 * Keeps a time-keyed cache of rendered left/right frame art, built once from two parallel sample
 * lists. GetFrameArt and Pregenerate both find a frame, compare its stored host size with the
 * visual host's current ActualWidth and ActualHeight, and call the render delegate only when that
 * size changed or no art is stored. Times without an exact entry are resolved by a search over
 * keys sorted at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using TelnoRen.Services.Logging;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CacheEngine
{
    public class GenericDrawingGroupFramesCacheEngine<TFrameData,TInterframeData> 
        where TInterframeData : class
    {
        private readonly Dictionary<TimeSpan, GenericDrawingGroupFrame<TimeSpan, TFrameData>> _timeToFrame =
            new Dictionary<TimeSpan, GenericDrawingGroupFrame<TimeSpan, TFrameData>>();

        public readonly TInterframeData InterFrameDataLeft;
        public readonly TInterframeData InterFrameDataRight;
        private readonly DrawingGroupRenderDelegate _renderer;
        private readonly Func<TimeSpan, long> _selector;
        /// <summary>
        /// Sorted once and never updated, so after Clear it still lists times whose frames are
        /// gone.
        /// </summary>
        private readonly IReadOnlyList<TimeSpan> _sortedTimeKeys;
        private readonly FrameworkElement _visualHost;

        internal GenericDrawingGroupFramesCacheEngine(FrameworkElement visualHost,
            DrawingGroupRenderDelegate renderer, Func<TimeSpan,long> selector,
            IReadOnlyList<TimeSample<TFrameData>> framesLeft,
            IReadOnlyList<TimeSample<TFrameData>> framesRight,
            TInterframeData interFrameDataLeft, TInterframeData interFrameDataRight)
        {
            _visualHost = visualHost;
            _renderer = renderer;
            _selector = selector;
            InterFrameDataLeft = interFrameDataLeft;
            InterFrameDataRight = interFrameDataRight;
            // Each right sample is taken at the same index, not matched by time, so a non-null
            // right list needs at least framesLeft.Count entries.
            for (var index = 0; index < framesLeft.Count; index++)
            {
                var leftSample = framesLeft[index];
                var rightSample = framesRight?[index] ?? default;

                // A repeated left time overwrites the earlier frame, so the last sample with that
                // time wins.
                _timeToFrame[leftSample.Time] = new GenericDrawingGroupFrame<TimeSpan, TFrameData>(leftSample.Time,
                    leftSample.Data, rightSample.Data);
            }

            var temp = _timeToFrame.Keys.ToList();
            temp.Sort();
            _sortedTimeKeys = temp;
        }

        public void Clear()
        {
            _timeToFrame.Clear();
        }

        /// <summary>
        /// Returns null when there are no frames, the renderer returns null, or any exception
        /// occurs.
        /// </summary>
        public FrameArt GetFrameArt(TimeSpan time)
        {
            try
            {
                var frame = GetFrame(time);
                if (frame == null) return null;

                var visualHostDimensions = GetVisualHostDimensions();

                if (!frame.IsRenderRequired(visualHostDimensions))
                {
                    return frame.Art;
                }

                var art = _renderer(frame.ValueLeft,frame.ValueRight, InterFrameDataLeft, InterFrameDataRight);
                // Storing null art resets the frame, so a null result is rendered again on the
                // next request.
                frame.SetDrawing(art, visualHostDimensions);
                return frame.Art;
            }
            catch (Exception e)
            {
                // A renderer that throws leaves the frame's previous art and size untouched.
                Log.Present.Error(e, "GenericDrawingGroupFramesCacheEngine.GetFrameArt()");
                return null;
            }
        }


        /// <summary>
        /// With keys 0, 40 and 80 ms, a request for 40 ms is a direct dictionary hit, while 50 ms
        /// goes to the sorted-key search.
        /// </summary>
        private GenericDrawingGroupFrame<TimeSpan, TFrameData> GetFrame(TimeSpan time)
        {
            // Without this guard, an empty cache after Clear would index the dictionary with a
            // stale key and throw.
            if (_timeToFrame.Count == 0) return null;
            if (_timeToFrame.TryGetValue(time, out var frame)) return frame;

            // The found key is used directly as a dictionary key.
            var matchKey = _selector(time);
            var sortedTimeKey = BinarySearchUtils.BinarySearchNearestBy(_sortedTimeKeys, _selector, matchKey);
            return _timeToFrame[sortedTimeKey];
        }

        private Size GetVisualHostDimensions()
        {
            return new Size(_visualHost.ActualWidth, _visualHost.ActualHeight);
        }

        /// <summary>
        /// Cancellation is checked before each frame and throws, keeping frames rendered so far;
        /// other exceptions are not caught here.
        /// </summary>
        public void Pregenerate(CancellationToken token = default)
        {
            foreach (var time in _sortedTimeKeys)
            {
                token.ThrowIfCancellationRequested();
                // Skips keys whose frames were removed by Clear.
                if (_timeToFrame.TryGetValue(time, out var frame))
                {
                    // Read per frame, so a resize mid-run makes later frames render at the new
                    // size.
                    var visualHostDimensions = GetVisualHostDimensions();
                    if (frame.IsRenderRequired(visualHostDimensions))
                    {
                        var art = _renderer(frame.ValueLeft, frame.ValueRight, InterFrameDataLeft, InterFrameDataRight);
                        frame.SetDrawing(art, visualHostDimensions);
                    }
                }
            }
        }

        public delegate FrameArt DrawingGroupRenderDelegate(TFrameData frameDataLeft,TFrameData frameDataRight, TInterframeData interframeDataLeft, TInterframeData interframeDataRight);
    }
}
