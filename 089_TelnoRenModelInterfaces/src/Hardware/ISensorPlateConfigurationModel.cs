using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.Hardware;

/// <summary>
/// Tracks the configured and the detected sensor plate version and the resulting configuration state.
/// </summary>
public interface ISensorPlateConfigurationModel : IDisposable
{
    /// <summary>
    /// The currently configured sensor plate version.
    /// </summary>
    INonBlockingObservable<ISensorPlateVersion> ConfiguredVersion { get; }

    /// <summary>
    /// The sensor plate version detected from the connected hardware.
    /// </summary>
    INonBlockingObservable<ISensorPlateVersion> DetectedVersion { get; }

    /// <summary>
    /// The current state of the configuration state machine.
    /// </summary>
    INonBlockingObservable<SensorPlateConfigurationState> ConfigurationState { get; }

    /// <summary>
    /// The action suggested by the latest detection result.
    /// </summary>
    INonBlockingObservable<SuggestedConfigurationAction> SuggestedAction { get; }

    /// <summary>
    /// The latest detection assessment.
    /// </summary>
    INonBlockingObservable<DetectionAssessment> CurrentAssessment { get; }

    /// <summary>
    /// The currently active plate.
    /// </summary>
    INonBlockingObservable<ActivePlate> Current { get; }

    /// <summary>
    /// Emits <c>true</c> when the active station requires the user to select a version.
    /// </summary>
    INonBlockingObservable<bool> RequiresUserSelectionForActiveStation { get; }

    /// <summary>
    /// Applies the detected version, optionally to the given station.
    /// </summary>
    ApplyDetectedVersionResult ApplyDetectedVersion(Guid? targetStationId = null);

    /// <summary>
    /// Kept only so existing callers still compile. The new overload also returns an
    /// ApplyDetectedVersionResult, which this void form throws away.
    /// </summary>
    [Obsolete("Use ApplyDetectedVersion(Guid? targetStationId = null) instead.")]
    void ApplyDetectedVersionVoid();

    /// <summary>
    /// Same as the overload above, but aimed at one station. The nullable-parameter form accepts
    /// null to leave the target station unspecified.
    /// </summary>
    [Obsolete("Use ApplyDetectedVersion(Guid? targetStationId = null) instead.")]
    void ApplyDetectedVersionVoid(Guid stationId);

    /// <summary>
    /// Dismisses the current mismatch prompt.
    /// </summary>
    void DismissMismatch();

    /// <summary>
    /// Switches to an alternative detection candidate.
    /// </summary>
    void SwitchToAlternative(DetectionCandidate candidate);
}

/// <summary>
/// Enumeration of detection match quality levels.
/// Used to indicate the reliability of version detection.
/// </summary>
public enum MatchQuality
{
    /// <summary>
    /// All readings matched perfectly (before filtering).
    /// </summary>
    Exact,

    /// <summary>
    /// Sufficient matching readings after filtering stale data.
    /// Good confidence in detection.
    /// </summary>
    Repeated,

    /// <summary>
    /// Partial match - e.g., season differs but match reading coverage is good.
    /// May indicate firmware mismatch or other issues.
    /// </summary>
    Partial,

    /// <summary>
    /// Multiple versions match with similar scores.
    /// User should verify the selection manually.
    /// Blocks auto-accept in CriticalOnly policy.
    /// </summary>
    Ambiguous,

    /// <summary>
    /// No version matched the readings.
    /// Insufficient data or hardware issue.
    /// </summary>
    None,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    ExactAllStations = Exact,
    PartialStations = Partial,
    ExactStation = 5,
}

/// <summary>
/// State machine for sensor plate configuration.
/// </summary>
public enum SensorPlateConfigurationState
{
    /// <summary>
    /// System has not yet been presented with any configuration decision. Either first
    /// launch (no stored value) or DependencyInformation-gated-on-startup.
    /// </summary>
    Initial = 0,

    /// <summary>
    /// User explicitly chose "no version" via the configurator. Distinct from
    /// <see cref="Initial"/> because it represents an affirmative user decision that must
    /// not be re-prompted on subsequent detection events.
    /// </summary>
    ExplicitlyNone = 5,

    /// <summary>
    /// Configured version matches detected version (or detection is disabled).
    /// Normal operating state.
    /// </summary>
    Stable = 1,

    /// <summary>
    /// Detected version differs from configured version. Prompt Required.
    /// User must acknowledge or dispute the mismatch.
    /// </summary>
    MismatchDetected = 2,

    /// <summary>
    /// User dismissed the mismatch prompt and accepted the configured version.
    /// Temporary state - clears on next exact match or disable detection.
    /// </summary>
    MismatchDismissed = 3,

    /// <summary>
    /// User disputed the mismatch (marked device as spoofed).
    /// Session-scoped - clears only on restart or explicit reset.
    /// Assume manual configuration is correct for this session.
    /// </summary>
    OverrideMismatch = 4,

    /// <summary>
    /// User dismissed the rejected mismatch prompt under override.
    /// Sticky alert that clears only on next exact match or disable detection.
    /// </summary>
    OverrideMismatchDismissed = 6,

    /// <summary>
    /// Shares the value 0 with Initial, so a stored 0 reads back as Initial. A switch that lists
    /// both members fails to compile with a duplicate case. ExplicitlyNone is 5, so the numbers do
    /// not follow declaration order; persisted values must keep these numbers.
    /// </summary>
    [Obsolete("Use Initial for never-configured or ExplicitlyNone for user-cleared.")]
    Unconfigured = 0,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    NotConfigured = Unconfigured,
    Matched = Stable,
    ConfiguredMatch = Stable,
    MismatchActionRequired = MismatchDetected,
    Dismissed = MismatchDismissed,
    UserOverridden = OverrideMismatch,
    Ambiguous = 7,
    CleanResetRequired = 8,
    RuntimeSwitchDetected = 9,
    NotCoveredByLicence = 10,
}

/// <summary>
/// Suggested action to take based on detection results.
/// </summary>
public enum SuggestedConfigurationAction
{
    /// <summary>
    /// No action needed - detection disabled or configured version matches detected.
    /// </summary>
    None,

    /// <summary>
    /// Safe to auto-apply detected version without user confirmation.
    /// Used when configured version is stale or detection passes CriticalOnly policy.
    /// </summary>
    AutoApply,

    /// <summary>
    /// User confirmation required due to mismatch.
    /// Transitions to MismatchDetected state.
    /// </summary>
    ConfirmMismatch,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    AdoptVersion = AutoApply,
    ReplaceExistingVersion = ConfirmMismatch,
    NoDetection = 3,
}
