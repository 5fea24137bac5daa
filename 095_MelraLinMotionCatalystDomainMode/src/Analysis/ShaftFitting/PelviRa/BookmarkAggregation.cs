namespace MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;

/// <summary>
/// The three swing-event timestamps (take away start, top of swing, impact) of a
/// captured golf swing.
/// </summary>
public sealed record BookmarkAggregation
{
    /// <summary>Time at which the takeaway starts.</summary>
    public TimeSpan? StartOfTakeAway { get; init; }

    /// <summary>Time at which the swing reaches the top.</summary>
    public TimeSpan? TopOfSwing { get; init; }

    /// <summary>Time at which the club meets the ball.</summary>
    public TimeSpan? Impact { get; init; }
}
