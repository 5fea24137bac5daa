/*
 * Binds the generic frame cache to TimeSpan keys and ranks them by tick count, so nearest-frame
 * lookups can search on a plain long.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.CacheEngine
{
    public class DrawingVisualFramesCacheEngine <TFrameData, TInterframeData> 
        : GenericDrawingVisualFramesCacheEngine <TimeSpan, long, TFrameData, TInterframeData>
        where TFrameData : class
        where TInterframeData : class
    {
        public DrawingVisualFramesCacheEngine (
            FrameworkElement visualHost, 
            DrawingVisualRenderDelegate renderer, 
            IEnumerable <TelnoRen.Utilities.Sampling.TimeSample <TFrameData>> frames, 
            TInterframeData interframeData)
            : base (visualHost, renderer, timeSpan => timeSpan.Ticks, frames, interframeData)
        { }
    }
}
