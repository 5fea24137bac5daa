namespace TelnoRen.Present.GUI.UserControls.DataBoxes.CacheEngine {
    using System;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    ///     frame that represents data to render and rendered image
    /// </summary>
    public class GenericDrawingVisualFrame<TK, TD> {
        public readonly TD Data;
        public readonly TK Time;

        /// <summary>
        ///     rendered drawing
        /// </summary>
        public DrawingVisual DrawingVisual;

        /// <summary>
        ///     last rendered time
        /// </summary>
        public DateTime LastRenderTime;

        /// <summary>
        ///     visual host dimensions recorded during the last rendering of frame
        /// </summary>
        private Point _visualHostDimensions;

        public GenericDrawingVisualFrame(TK time, TD data, DrawingVisual drawing = null) {
            Time = time;
            Data = data;
            DrawingVisual = drawing;

            // MinValue with a zero size means the frame has not been rendered yet.
            LastRenderTime = DateTime.MinValue;
            _visualHostDimensions = new Point(0, 0);
        }

        /// <summary>
        /// A zero size marks a frame never rendered or cleared, so it always needs rendering;
        /// otherwise only a changed host size forces it.
        /// </summary>
        public bool IsRenderRequired(Point visualHostDimensions) {
            return _visualHostDimensions == new Point(0, 0) || visualHostDimensions != _visualHostDimensions;
        }

        /// <summary>
        /// Passing null clears the frame back to its unrendered state, so the next size check
        /// always asks for a render.
        /// </summary>
        public void SetDrawing(DrawingVisual drawing, Point visualHostDimensions) {
            DrawingVisual = drawing;

            if (drawing != null) {
                _visualHostDimensions = visualHostDimensions;
                LastRenderTime = DateTime.Now;
            } else {
                _visualHostDimensions = new Point(0, 0);
                LastRenderTime = DateTime.MinValue;
            }
        }
    }
}
