using System;
using MelraLin.Utils.Extensions;

namespace MelraLin.TimeLine;

// Catch explicity when the timeline group is frozen
// This helps identify explicit attempts when someone attempts to change the
// immutable data which can helping explain non-functioning behavior
public sealed class TimeLineFrozenException : Exception
{
    /// <summary>
    /// The group's name is stored in Exception.Data so a handler can tell which frozen group
    /// refused the change.
    /// </summary>
    public TimeLineFrozenException(TimeLineGroup timeLineGroup)
        : base("TimeLineGroup is frozen")
    {
        this.AddData(timeLineGroup.Name, "timeLineGroup.Name");
    }

    /// <summary>
    /// Thrown by TimeLine setters when IsFrozen is true.
    /// </summary>
    public TimeLineFrozenException(TimeLine timeLine)
        : base("TimeLine is frozen")
    {
        this.AddData(timeLine.Name, "timeLine.Name");
    }
}
