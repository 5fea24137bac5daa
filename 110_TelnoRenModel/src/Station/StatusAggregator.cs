/*
 * Turns one snapshot of a station's state into an ordered, immutable list of status items for
 * display. Evaluate handles a disabled station separately and returns a single item. In every
 * other case it asks the injected eligibility policy once and passes that result to the checks
 * that need it. It then runs a fixed series of static checks, each of which may add items to a
 * shared list. Finally it sorts that list by severity and then by id. No check reads what another
 * check has added, so the order of the calls only affects the list before sorting.
 */
using System.Collections.Immutable;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Station;

/// <summary>
/// Evaluates station state to produce status items for display.
/// Pure function with no side effects - all decisions are deterministic.
/// </summary>
public sealed class StatusAggregator : IStatusAggregator
{
    /// <summary>
    /// Supplies the capture block reasons, which decide whether a version mismatch is reported;
    /// only the non-disabled path of Evaluate calls it.
    /// </summary>
    private readonly ICaptureEligibilityPolicy _eligibilityPolicy;

    public StatusAggregator(ICaptureEligibilityPolicy eligibilityPolicy)
    {
        // Stored as given and reused for every call to Evaluate.
        _eligibilityPolicy = eligibilityPolicy;
    }

    /// <summary>
    /// Evaluates the station state and returns a list of status items describing the current state.
    /// </summary>
    public ImmutableArray<StatusItem> Evaluate(StationState state)
    {
        // Disabled state shows only the disabled status
        if (state.Participation == SensorPlateParticipation.Disabled)
        {
            // Returns before the eligibility policy runs, so a disabled station never reaches the
            // policy or any of the other checks.
            return ImmutableArray.Create(new StatusItem(
                StatusItemId.PlatesDisabledForSession,
                StatusSeverity.Neutral,
                "Status.SensorPlates.Disabled",
                ImmutableArray<object>.Empty,
                null,
                state.StationId));
        }

        // Computed once here and passed to the checks that take it, so the policy runs at most
        // once per evaluation.
        var eligibility = _eligibilityPolicy.Evaluate(state);
        // All the checks below add to this one list, and each check adds its own items
        // independently of the others.
        var items = new List<StatusItem>();

        // Connection status - check if plates are detected (even if not triggering calibration)
        EvaluateConnection(state, items);

        // Calibration file check (before version match)
        EvaluateCalibrationFiles(state, items);

        EvaluateDeviceTypeMismatch(state, items);

        // Assignment status
        EvaluateAssignment(state, eligibility, items);

        // Calibration errors (BLOCKING) - device-level uncalibrated devices (SP1)
        EvaluateCalibrationErrors(state, items);

        // SP2 errors (BLOCKING) - version mismatch
        EvaluateVersionMismatch(state, eligibility, items);

        // Wildcard transform (WARNING for versions < 2, BLOCKING for version >= 2)
        EvaluateWildcard(state, items);

        // Calibration warnings (NON-BLOCKING)
        EvaluateCalibrationWarnings(state, items);

        // All-unassigned positions
        EvaluateUnassignedPositions(state, items);

        // Amplifier conflict with self-describing plate
        EvaluateAmplifierConflict(state, items);

        // Info items (NON-BLOCKING, NON-ACTIONABLE)
        EvaluateExcessDevices(state, items);
        EvaluateSetup(state, items);
        EvaluateDetection(state, items);

        // Success states
        EvaluateReadyStates(state, items);

        // Sort by severity (highest first) then by id
        items.Sort((a, b) =>
        {
            // Comparing b to a gives a descending order, so the larger severity enum value comes
            // first; equal severities fall back to ascending id order.
            var severityCompare = b.Severity.CompareTo(a.Severity);
            if (severityCompare != 0)
                return severityCompare;
            return a.Id.CompareTo(b.Id);
        });

        // Copies the sorted list into an immutable array, so later changes to the list cannot
        // reach the caller.
        return items.ToImmutableArray();
    }

    /// <summary>
    /// Adds at most one connection item, choosing it by the health counts in a fixed order of
    /// cases.
    /// </summary>
    private static void EvaluateConnection(StationState state, List<StatusItem> items)
    {
        var healthSummary = state.Health;

        // Show "detected but not assigned" when we have new devices needing assignment.
        // Also show for new SP2 plates with DetectedUnassignedDeviceCount > 0 even if
        // MergeDetectedDevices was not called (TotalPositions == 0).
        if (healthSummary.TotalPositions == 0 && state.SensorPlateVersion > 0 && healthSummary.Readiness != StationReadiness.Ready)
        {
            // The count is passed as the message argument, so the text can show how many devices
            // wait for assignment.
            if (state.DetectedUnassignedDeviceCount > 0)
            {
                items.Add(new StatusItem(
                    StatusItemId.DevicesDetectedNotAssigned,
                    StatusSeverity.Blocking,
                    "Status.SensorPlates.DetectedNotAssigned",
                    ImmutableArray.Create<object>(state.DetectedUnassignedDeviceCount),
                    StatusActionType.AssignPlates,
                    state.StationId));
            }
            else
            {
                // SP2 with version set, no positions configured, no unassigned devices detected
                items.Add(new StatusItem(
                    StatusItemId.NoDevicesDetected,
                    StatusSeverity.Blocking,
                    "Status.SensorPlates.NoDevicesDetected",
                    ImmutableArray<object>.Empty,
                    StatusActionType.Configure,
                    state.StationId));
            }
            // The early return skips the count-based cases below, which would otherwise see
            // TotalPositions of zero.
            return;
        }

        // With positions configured but nothing connected or offline, this case reports the same
        // NoDevicesDetected item as the unassigned SP2 case above.
        if (healthSummary.TotalPositions > 0 && healthSummary.ConnectedCount == 0 && healthSummary.OfflineCount == 0)
        {
            // All unassigned
            items.Add(new StatusItem(
                StatusItemId.NoDevicesDetected,
                StatusSeverity.Blocking,
                "Status.SensorPlates.NoDevicesDetected",
                ImmutableArray<object>.Empty,
                StatusActionType.Configure,
                state.StationId));
        }
        else if (healthSummary.TotalPositions > 0 && healthSummary.ConnectedCount == 0 && healthSummary.OfflineCount > 0)
        {
            // All assigned but all offline
            items.Add(new StatusItem(
                StatusItemId.AllDevicesOffline,
                StatusSeverity.Blocking,
                "Status.SensorPlates.AllDevicesOffline",
                ImmutableArray<object>.Empty,
                StatusActionType.CheckConnection,
                state.StationId));
        }
        else if (healthSummary.OfflineCount > 0)
        {
            // This case is reached only when either something is connected or TotalPositions is
            // zero. For example, 4 positions with 3 connected and 1 offline add DeviceOffline with
            // argument 1. When TotalPositions is zero, the version is zero, and both counts are
            // zero, no connection item is added.
            items.Add(new StatusItem(
                StatusItemId.DeviceOffline,
                StatusSeverity.Warning,
                "Status.SensorPlates.DeviceOffline",
                ImmutableArray.Create<object>(healthSummary.OfflineCount),
                StatusActionType.CheckConnection,
                state.StationId));
        }
        else if (healthSummary.ConnectedCount > 0 && healthSummary.OfflineCount == 0)
        {
            // All connected
            items.Add(new StatusItem(
                StatusItemId.AllDevicesConnected,
                StatusSeverity.Ready,
                "Status.SensorPlates.AllDevicesConnected",
                ImmutableArray<object>.Empty,
                null,
                state.StationId));
        }
    }

    /// <summary>
    /// Adds a warning with a LocateFile action when the state reports missing calibration files.
    /// </summary>
    private static void EvaluateCalibrationFiles(StationState state, List<StatusItem> items)
    {
        if (state.HasMissingCalibrationFiles)
        {
            items.Add(new StatusItem(
                StatusItemId.CalibrationFileRequired,
                StatusSeverity.Warning,
                "Status.SensorPlates.CalibrationFileRequired",
                ImmutableArray<object>.Empty,
                StatusActionType.LocateFile,
                state.StationId));
        }
    }

    /// <summary>
    /// Adds a warning that points the user at choosing a layout when the state reports a device
    /// type mismatch.
    /// </summary>
    private static void EvaluateDeviceTypeMismatch(StationState state, List<StatusItem> items)
    {
        if (state.HasDeviceTypeMismatch)
        {
            items.Add(new StatusItem(
                StatusItemId.DeviceTypeMismatch,
                StatusSeverity.Warning,
                "Status.SensorPlates.DeviceTypeMismatch",
                ImmutableArray<object>.Empty,
                StatusActionType.SelectLayout,
                state.StationId));
        }
    }

    /// <summary>
    /// Runs only when the assignment confidence is High, and ignores the eligibility result it is
    /// given.
    /// </summary>
    private static void EvaluateAssignment(
        StationState state,
        CaptureEligibilityResult eligibility,
        List<StatusItem> items)
    {
        if (state.AssignmentConfidence != AutoAssignConfidence.High)
            return;

        // Despite its name, this is true only when there is at least one position and every
        // position has a device identifier. An empty position list, or any single position without
        // an identifier, therefore adds PositionsNotSet.
        var hasAnyAssigned = state.Positions.Length > 0 && state.Positions.All(p => p.DeviceIdentifier is not null);

        if (!hasAnyAssigned)
        {
            items.Add(new StatusItem(
                StatusItemId.PositionsNotSet,
                StatusSeverity.Warning,
                "Status.SensorPlates.PositionsNotSet",
                ImmutableArray<object>.Empty,
                StatusActionType.AutoAssign,
                state.StationId));
        }
    }

    private static void EvaluateCalibrationErrors(StationState state, List<StatusItem> items)
    {
        // IsDefaultOrEmpty treats an uninitialized array as empty, so a default value does not
        // throw here.
        if (!state.UncalibratedDeviceIds.IsDefaultOrEmpty)
        {
            items.Add(new StatusItem(
                StatusItemId.PlateNotCalibrated,
                StatusSeverity.Warning,
                "Status.SensorPlates.PlateNotCalibrated",
                ImmutableArray<object>.Empty,
                StatusActionType.Calibrate,
                state.StationId));
        }

        // Station-level mandatory calibration (elapsed time)
        if (state.CalibrationStaleness == CalibrationStaleness.Mandatory)
        {
            // Mandatory staleness is reported here. EvaluateCalibrationWarnings checks for
            // Mandatory so that it does not also add CalibrationNotDone.
            items.Add(new StatusItem(
                StatusItemId.CalibrationMandatory,
                StatusSeverity.Warning,
                "Status.SensorPlates.CalibrationMandatory",
                ImmutableArray<object>.Empty,
                StatusActionType.Calibrate,
                state.StationId));
        }
    }

    private static void EvaluateVersionMismatch(
        StationState state,
        CaptureEligibilityResult eligibility,
        List<StatusItem> items)
    {
        // Whether this item appears is decided entirely by the policy's block reasons, not by any
        // field of the state read here.
        if (eligibility.BlockReasons.Contains(CaptureBlockReason.DeviceVersionMismatch))
        {
            items.Add(new StatusItem(
                StatusItemId.VersionMismatch,
                StatusSeverity.Warning,
                "Status.SensorPlates.VersionMismatch",
                ImmutableArray<object>.Empty,
                StatusActionType.SelectLayout,
                state.StationId));
        }
    }

    private static void EvaluateWildcard(StationState state, List<StatusItem> items)
    {
        // A position counts as a wildcard when it holds a device identifier, is Online, and has no
        // assignment source.
        var wildcardPositions = state.Positions
            .Where(p => p.DeviceIdentifier is not null &&
                        p.ConnectionState == DeviceConnectionState.Online &&
                        !p.AssignmentSource.HasValue)
            .ToList();

        if (wildcardPositions.Count == 0)
            return;

        var hasNonTransformWildcard = wildcardPositions.Any(
            p => p.Confidence != AutoAssignConfidence.TransformMatch);
        // For example, on version 2 a single wildcard position whose confidence is not
        // TransformMatch makes the item a Warning. On version 1, or when every wildcard position
        // is a TransformMatch, the item is only Info.
        var isError = state.SensorPlateVersion >= 2 && hasNonTransformWildcard;

        items.Add(new StatusItem(
            StatusItemId.WildcardTransformInUse,
            isError ? StatusSeverity.Warning : StatusSeverity.Info,
            "Status.SensorPlates.WildcardTransform",
            ImmutableArray<object>.Empty,
            StatusActionType.AutoSetup,
            state.StationId));
    }

    private static void EvaluateCalibrationWarnings(StationState state, List<StatusItem> items)
    {
        if (state.CalibrationStaleness == CalibrationStaleness.Due)
        {
            // Only the Due level is reported here; Fresh and Mandatory produce no recommendation.
            items.Add(new StatusItem(
                StatusItemId.CalibrationRecommended,
                StatusSeverity.Info,
                "Status.SensorPlates.CalibrationRecommended",
                ImmutableArray<object>.Empty,
                StatusActionType.Calibrate,
                state.StationId));
        }

        // Never calibrated at station level
        if (!state.LastCalibrationUtc.HasValue && state.CalibrationStaleness != CalibrationStaleness.Mandatory)
        {
            // This can appear together with CalibrationRecommended when the staleness is Due but
            // no timestamp exists.
            items.Add(new StatusItem(
                StatusItemId.CalibrationNotDone,
                StatusSeverity.Neutral,
                "Status.SensorPlates.CalibrationNotDone",
                ImmutableArray<object>.Empty,
                StatusActionType.Calibrate,
                state.StationId));
        }
    }

    private static void EvaluateUnassignedPositions(StationState state, List<StatusItem> items)
    {
        // Reads the count from the health summary rather than counting positions, and passes it as
        // the message argument.
        var unassignedCount = state.Health.UnassignedCount;
        if (unassignedCount > 0)
        {
            items.Add(new StatusItem(
                StatusItemId.UnassignedPositions,
                StatusSeverity.Info,
                "Status.SensorPlates.UnassignedPositions",
                ImmutableArray.Create<object>(unassignedCount),
                StatusActionType.AssignPlates,
                state.StationId));
        }
    }

    private static void EvaluateAmplifierConflict(StationState state, List<StatusItem> items)
    {
        if (state.HasAmplifierConflictWithSelfDescribing)
        {
            // A null version name becomes an empty string, so the message arguments always hold
            // the version name followed by the station name.
            var versionName = state.AmplifierConflictVersionName ?? string.Empty;
            items.Add(new StatusItem(
                StatusItemId.AmplifierConflictWithSelfDescribing,
                StatusSeverity.Info,
                "Status.SensorPlates.AmplifierConflictWithSelfDescribing",
                ImmutableArray.Create<object>(versionName, state.Name),
                StatusActionType.AutoSetup,
                state.StationId));
        }
    }

    private static void EvaluateExcessDevices(StationState state, List<StatusItem> items)
    {
        // For example, 5 positions with identifiers against a TotalPositions of 4 add the item. A
        // TotalPositions of 0 never does.
        if (state.Positions.Count(p => p.DeviceIdentifier is not null) > state.Health.TotalPositions &&
            state.Health.TotalPositions > 0)
        {
            items.Add(new StatusItem(
                StatusItemId.ExcessDevicesDetected,
                StatusSeverity.Neutral,
                "Status.SensorPlates.ExcessDevices",
                ImmutableArray<object>.Empty,
                StatusActionType.AutoSetup,
                state.StationId));
        }
    }

    private static void EvaluateSetup(StationState state, List<StatusItem> items)
    {
        // An empty layout id counts as no layout chosen, but only once at least one position
        // exists.
        if (state.DeviceLayoutId == Guid.Empty && state.Health.TotalPositions > 0)
        {
            items.Add(new StatusItem(
                StatusItemId.SetupIncomplete,
                StatusSeverity.Neutral,
                "Status.SensorPlates.SetupIncomplete",
                ImmutableArray<object>.Empty,
                StatusActionType.AutoSetup,
                state.StationId));
        }
    }

    private static void EvaluateDetection(StationState state, List<StatusItem> items)
    {
        // A single position still in the Connecting state is enough to add this item.
        if (state.Positions.Any(p => p.ConnectionState == DeviceConnectionState.Connecting))
        {
            items.Add(new StatusItem(
                StatusItemId.DetectionInProgress,
                StatusSeverity.Neutral,
                "Status.SensorPlates.DetectionInProgress",
                ImmutableArray<object>.Empty,
                StatusActionType.Configure,
                state.StationId));
        }
    }

    private static void EvaluateReadyStates(StationState state, List<StatusItem> items)
    {
        // Uses the same default-or-empty test as EvaluateCalibrationErrors, so PlateNotCalibrated
        // and these ready items never appear together.
        var noUncalibrated = state.UncalibratedDeviceIds.IsDefaultOrEmpty;

        if (noUncalibrated && state.Health.Readiness == StationReadiness.Ready)
        {
            items.Add(new StatusItem(
                StatusItemId.AllDevicesReady,
                StatusSeverity.Ready,
                "Status.SensorPlates.AllReady",
                ImmutableArray<object>.Empty,
                null,
                state.StationId));
        }

        // Calibration current - all devices calibrated
        if (noUncalibrated && state.Health.Readiness == StationReadiness.Ready && state.CalibrationStaleness == CalibrationStaleness.Fresh)
        {
            // A Fresh staleness without a recorded calibration time adds nothing here, which
            // leaves CalibrationNotDone as the only calibration item.
            if (state.LastCalibrationUtc.HasValue)
            {
                items.Add(new StatusItem(
                    StatusItemId.CalibrationCurrent,
                    StatusSeverity.Ready,
                    "Status.SensorPlates.CalibrationCurrent",
                    ImmutableArray<object>.Empty,
                    StatusActionType.Calibrate,
                    state.StationId));
            }
        }

        // All devices assigned.
        if (state.Health.TotalPositions > 0 && state.Health.UnassignedCount == 0)
        {
            // Unlike the two items above, this one does not depend on readiness or calibration, so
            // it can appear alongside blocking items.
            items.Add(new StatusItem(
                StatusItemId.AllPositionsAssigned,
                StatusSeverity.Ready,
                "Status.SensorPlates.AllAssigned",
                ImmutableArray<object>.Empty,
                null,
                state.StationId));
        }
    }
}
