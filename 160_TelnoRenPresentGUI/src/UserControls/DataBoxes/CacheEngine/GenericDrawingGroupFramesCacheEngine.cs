/*
 * Keeps one rendered DrawingGroup per time-keyed frame and renders a frame again only when that
 * frame reports, given the host element's current size, that a render is needed. The constructor
 * loads the samples into a sorted map and takes a snapshot of its ordered keys. GetDrawingGroup
 * looks up the frame for a time through GetFrame, which uses an exact match or else the key
 * nearest by the selector's numeric value. It then calls the render delegate with that frame's
 * data and the shared interframe data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Sampling;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.CacheEngine
{
    public class GenericDrawingGroupFramesCacheEngine<TKey, TNumericKeyValue, TFrameData, TInterframeData>
        where TKey : IComparable<TKey>
        where TNumericKeyValue : IComparable<TNumericKeyValue>
        where TInterframeData : class
    {
        public delegate DrawingGroup DrawingGroupRenderDelegate(TFrameData frameData, TInterframeData interframeData);

        private readonly FrameworkElement _visualHost;
        private readonly DrawingGroupRenderDelegate _renderer;
        private readonly Func<TKey, TNumericKeyValue> _selector;
        private readonly List<TKey> _sortedTimeKeys;
        private readonly SortedDictionary<TKey, GenericDrawingGroupFrame<TKey, TFrameData>> _timeToFrame;
        public readonly TInterframeData InterframeData;

        internal GenericDrawingGroupFramesCacheEngine(FrameworkElement visualHost,
                                                      DrawingGroupRenderDelegate renderer,
                                                      Func<TKey, TNumericKeyValue> selector,
                                                      IEnumerable<GenericTimeSample<TKey, TFrameData>> frames,
                                                      TInterframeData interframeData)
        {
            _visualHost = visualHost;
            _renderer = renderer;
            _selector = selector;
            InterframeData = interframeData;
            _timeToFrame = new SortedDictionary<TKey, GenericDrawingGroupFrame<TKey, TFrameData>>();
            foreach (GenericTimeSample<TKey, TFrameData> frame in frames)
            {
                // A later sample with the same time replaces an earlier one, and each frame starts
                // with a null drawing.
                _timeToFrame[frame.Time] = new GenericDrawingGroupFrame<TKey, TFrameData>(frame.Time, frame.Data, null);
            }
            // The keys come out in the TKey comparer's order, which the nearest-key search in
            // GetFrame relies on. The map is not changed after this point, so the list stays in
            // step with it.
            _sortedTimeKeys = _timeToFrame.Keys.ToList();
        }

        public DrawingGroup GetDrawingGroup(TKey time)
        {
            try
            {
                GenericDrawingGroupFrame<TKey, TFrameData> frame = GetFrame(time);
                if (frame == null) return null;

                Point currentDimensions = GetVisualHostDimensions();
                // The frame is given the size right now and decides whether its cached drawing can
                // be reused; a new render is stored together with that size.
                if (!frame.IsRenderRequired(currentDimensions)) return frame.DrawingGroup;

                DrawingGroup newDrawing = _renderer(frame.Data, InterframeData);
                frame.SetDrawing(newDrawing, currentDimensions);
                return newDrawing;
            }
            catch (Exception e)
            {
                // Any failure, including one thrown by the render delegate, is logged and the
                // caller receives null, the same result as for an empty cache.
                Log.Present.Error("GenericDrawingGroupFramesCacheEngine.GetDrawingGroup(): " + e);
            }
            return null;
        }

        private Point GetVisualHostDimensions()
        {
            return new Point(_visualHost.ActualWidth, _visualHost.ActualHeight);
        }

        private GenericDrawingGroupFrame<TKey, TFrameData> GetFrame(TKey time)
        {
            if (_timeToFrame.Count == 0) return null;
            GenericDrawingGroupFrame<TKey, TFrameData> frame;
            bool exists = _timeToFrame.TryGetValue(time, out frame);
            if (exists) return frame;
            // With no exact key, the time is turned into its numeric value and the stored key
            // closest by that value is found; the indexer below then reads the frame under that
            // returned key.
            var find = _selector(time);

            TKey nearest = BinarySearchUtils.BinarySearchNearestBy(_sortedTimeKeys, _selector, find);
            return _timeToFrame[nearest];
        }
    }
}
