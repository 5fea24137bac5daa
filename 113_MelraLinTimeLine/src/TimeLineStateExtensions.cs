/*
 * Extension helpers that round a state's position to a span or turn it into a frame index, leaving
 * the callback type unchanged.
 */
#region

using System;
using MelraLin.Utils.Types.Extensions;

#endregion

namespace MelraLin.TimeLine;

public static class TimeLineStateExtensions {

    public static TimeLineState Round(this TimeLineState v, TimeSpan span) {
        return new TimeLineState(v.Pos.Round(span), v.State);
    }

    public static int ToFramePosition(this TimeLineState timeLineState, double fps) {
        return TimeSpanExtensions.ToFramePosition(timeLineState.Pos, fps);
    }
}
