namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Activities;

/// <summary>
/// Capture parameters specific to an activity.
/// </summary>
public sealed record ActivityCaptureParameters
{
    /// <summary>
    /// Duration in seconds for the capture.
    /// </summary>
    public required int DurationSec { get; init; }

    /// <summary>
    /// Seconds to capture before the trigger moment.
    /// </summary>
    public required int BeforeTriggerSec { get; init; }

    /// <summary>
    /// Whether variations are customizable.
    /// </summary>
    public required bool Customizable { get; init; }

    /// <summary>
    /// Capture triggers (events that can start capture).
    /// </summary>
    public required IReadOnlyList<string> Triggers { get; init; }

    /// <summary>
    /// Available variations.
    /// </summary>
    public required IReadOnlyList<string> Variations { get; init; }

    /// <summary>
    /// Target number of takes per player (optional).
    /// </summary>
    public int? TargetTakesPerPlayer { get; init; }
}
