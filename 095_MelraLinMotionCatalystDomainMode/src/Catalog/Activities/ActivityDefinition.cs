namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Activities;

using MelraLin.DomainModel.Core;

/// <summary>
/// Definition of an activity with capture parameters.
/// </summary>
public sealed record ActivityDefinition
{
    /// <summary>
    /// Activity enum for type-safe access.
    /// </summary>
    public required ActivityEnum Activity { get; init; }

    /// <summary>
    /// Functional group.
    /// </summary>
    public required string Group { get; init; }

    /// <summary>
    /// Capture parameters specific to this activity.
    /// </summary>
    public required ActivityCaptureParameters CaptureParameters { get; init; }

    /// <summary>
    /// Preset key for bookmark/phase information.
    /// </summary>
    public required string BookmarkPreset { get; init; }
}
