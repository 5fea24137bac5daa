/*
 * Narrows the left/right frame cache engine to reference-type frame and interframe data and
 * matches request times to frames by their tick counts.
 */
using System.Collections.Generic;
using System.Windows;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CacheEngine
{
    public class DrawingGroupFramesCacheEngine<TFrameData,TInterframeData>: GenericDrawingGroupFramesCacheEngine<TFrameData, TInterframeData> 
        where TFrameData : class
        where TInterframeData:class
    {
        /// <summary>
        /// Reorders the arguments for the internal base constructor, which takes both frame lists
        /// before both interframe values, and supplies Ticks as the search key.
        /// </summary>
        public DrawingGroupFramesCacheEngine(FrameworkElement visualHost, 
            DrawingGroupRenderDelegate renderer,
            IReadOnlyList<TimeSample<TFrameData>> framesLeft, TInterframeData interFrameDataLeft,
            IReadOnlyList<TimeSample<TFrameData>> framesRight, TInterframeData interFrameDataRight) 
            : base(visualHost, renderer, time => time.Ticks, 
                framesLeft, framesRight,
                interFrameDataLeft,interFrameDataRight)
        {
        }
    }
}
