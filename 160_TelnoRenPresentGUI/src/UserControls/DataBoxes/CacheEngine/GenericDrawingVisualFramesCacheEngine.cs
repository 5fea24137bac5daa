/*
 * Caches one DrawingVisual per time-stamped frame and renders each one only when it is requested.
 * The constructor indexes the frames by time in a sorted dictionary and takes an ordered snapshot
 * of the keys. GetDrawingVisual resolves a requested time to a frame, first by exact match and
 * then by a binary search over that snapshot. It then either reuses the frame's stored drawing or
 * calls the supplied renderer with the frame data and the shared interframe data, storing the
 * result together with the host's current size.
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
    public class GenericDrawingVisualFramesCacheEngine <TKey, TNumericKeyValue, TFrameData, TInterframeData> 
        where TKey : IComparable <TKey> 
        where TNumericKeyValue : IComparable <TNumericKeyValue>
        where TInterframeData : class
    {
        private readonly FrameworkElement _visualHost;
        private readonly DrawingVisualRenderDelegate _renderer;
        /// <summary>
        /// Maps a key to a numeric value. It must order values the same way the keys order, or the
        /// binary search in GetFrame lands on the wrong frame.
        /// </summary>
        private readonly Func <TKey, TNumericKeyValue> _selector;
        /// <summary>
        /// Ascending copy of the dictionary keys, taken once after loading, so GetFrame can
        /// binary-search by index.
        /// </summary>
        private readonly List<TKey> _sortedTimeKeys;
        private readonly SortedDictionary <TKey, GenericDrawingVisualFrame <TKey, TFrameData>> _timeToFrame;
        public readonly TInterframeData InterframeData;

        internal GenericDrawingVisualFramesCacheEngine (
            FrameworkElement visualHost, 
            DrawingVisualRenderDelegate renderer, 
            Func <TKey, TNumericKeyValue> selector, 
            IEnumerable <GenericTimeSample <TKey, TFrameData>> frames, 
            TInterframeData interframeData)
        {
            _visualHost = visualHost;
            _renderer = renderer;
            _selector = selector;
            InterframeData = interframeData;
            
            _timeToFrame = new SortedDictionary <TKey, GenericDrawingVisualFrame <TKey, TFrameData>> ();
            foreach (GenericTimeSample <TKey, TFrameData> frame in frames)
            {
                // Because this uses indexer assignment, a duplicate time overwrites the earlier
                // sample and the last one wins. No drawing exists yet; rendering waits for the
                // first request.
                _timeToFrame [frame.Time] = new GenericDrawingVisualFrame <TKey, TFrameData> (frame.Time, frame.Data, null);
                
            }
            _sortedTimeKeys = _timeToFrame.Keys.ToList ();
        }

        public DrawingVisual GetDrawingVisual (TKey time)
        {
            try
            {
                GenericDrawingVisualFrame <TKey, TFrameData> frame = GetFrame (time);

                if (frame == null)
                {
                    return (null);
                }

                Point visualHostDimensions = GetVisualHostDimensions ();
                // The frame decides from the host's current size whether its stored drawing can be
                // reused. If not, a fresh drawing is rendered below and stored with that size.
                if (!frame.IsRenderRequired (visualHostDimensions))
                {
                    return frame.DrawingVisual;
                }

                DrawingVisual drawingVisual = _renderer (frame.Data, InterframeData);
                frame.SetDrawing (drawingVisual, visualHostDimensions);
                return drawingVisual;
            }
            catch (Exception ex)
            {
                Log.Present.Error ("GenericDrawingVisualFramesCacheEngine.GetDrawingVisual(): " + ex);
                return (null);
            }
        }

        private Point GetVisualHostDimensions ()
        {
            return new Point (_visualHost.ActualWidth, _visualHost.ActualHeight);
        }

        private GenericDrawingVisualFrame<TKey, TFrameData> GetFrame (TKey time)
        {
            // With no frames there is nothing to search, so the caller gets null.
            if (_timeToFrame.Count == 0)
            {
                return null;
            }

            GenericDrawingVisualFrame<TKey, TFrameData> rtnVal;
            bool found = _timeToFrame.TryGetValue(time, out rtnVal);
            if (found)
            {
                return rtnVal;
            }

            // A time that is not stored exactly falls back to the key that BinarySearchNearestBy
            // picks, searching on the selector's numeric value.
            TNumericKeyValue ticks = _selector (time);
            TKey lowerTime = _sortedTimeKeys.BinarySearchNearestBy (_selector, ticks);
            return _timeToFrame [lowerTime];
        }

        public delegate DrawingVisual DrawingVisualRenderDelegate (TFrameData frameData, TInterframeData interframeData);
    }
}
