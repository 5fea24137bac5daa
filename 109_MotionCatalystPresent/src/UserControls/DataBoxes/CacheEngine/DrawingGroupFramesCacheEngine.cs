/*
 * Public subclass of the generic frame cache, whose constructor is internal; it passes the
 * renderer, samples and shared data straight through and adds only the rule that the art type is a
 * class.
 */
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CacheEngine
{
public class DrawingGroupFramesCacheEngine<TFrameData,TInterFrameData,TArt,TRenderParam> : GenericDrawingGroupFramesCacheEngine<TFrameData,TInterFrameData,TArt,TRenderParam>
where TArt : class

{
    public DrawingGroupFramesCacheEngine(DrawingGroupRenderDelegate renderer, IReadOnlyList<TimeSample<TFrameData>> frameData, TInterFrameData interFrameData) : base(renderer, frameData,interFrameData)
    {
        
    }
}
}
