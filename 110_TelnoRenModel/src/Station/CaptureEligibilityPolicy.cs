namespace TelnoRen.Model.Station;

using System.Collections.Immutable;
using System.Linq;
using TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Default <see cref="ICaptureEligibilityPolicy"/> implementation. Pure function over
/// <see cref="StationState"/>; never touches the OS.
/// </summary>
/// <remarks>
/// <para>
/// Decision order:
/// <list type="number">
///   <item>Markerless participation → eligible.</item>
///   <item>No positions → RESOLUTION_AMBIGUOUS when the assignment is ambiguous, otherwise MISSING_DEVICE.</item>
///   <item>A position without a device, or a proposed assignment → AUTO_ASSIGN_PROPOSAL when the proposal carries auto-assigned positions, otherwise RESOLUTION_AMBIGUOUS.</item>
///   <item>All present devices not OS-verified → UNVERIFIED_DEVICE; no present devices and no other reason → MISSING_DEVICE.</item>
///   <item>Uncalibrated devices → UNCALIBRATED_DEVICE.</item>
/// </list>
/// </para>
/// </remarks>
public sealed class CaptureEligibilityPolicy : ICaptureEligibilityPolicy
{
    /// <summary>
    /// Markerless returns first, so positions, verification and calibration are never inspected in
    /// that mode.
    /// </summary>
    public CaptureEligibilityResult Evaluate(StationState state)
    {
        // Markerless mode is always eligible for capture.
        if (state.Participation == SensorPlateParticipation.Markerless)
        {
            return CaptureEligibilityResult.Eligible;
        }

        if (state.Positions.Length == 0)
        {
            // With no positions the decision is final: exactly one reason, and uncalibrated
            // devices are not reported.
            return state.AssignmentConfidence == AutoAssignConfidence.AmbiguousMultipleDevices
                ? Blocked(CaptureBlockReason.ResolutionAmbiguous)
                : Blocked(CaptureBlockReason.MissingDevice);
        }

        var reasons = ImmutableArray.CreateBuilder<CaptureBlockReason>();

        var allPositionsHaveDevice = state.Positions.All(p => p.DeviceIdentifier is not null);
        var isProposal = state.AssignmentConfidence == AutoAssignConfidence.Proposed;
        // A proposal blocks even when every position already holds a device.
        if (!allPositionsHaveDevice || isProposal)
        {
            var anyCarriesAutoAssignSource = state.Positions.Any(p =>
                p.AssignmentSource == PlateSlotSource.AutoAssigned);
            // A proposal with no auto-assigned position falls back to ResolutionAmbiguous.
            if (isProposal && anyCarriesAutoAssignSource)
            {
                // Auto-assign proposal pending operator Keep/Rematch.
                reasons.Add(CaptureBlockReason.AutoAssignProposal);
            }
            else
            {
                reasons.Add(CaptureBlockReason.ResolutionAmbiguous);
            }
        }

        var present = state.Positions.Where(p => p.DeviceIdentifier is not null).ToList();
        // Verification fails only when no present device is OS-verified; one verified device is
        // enough.
        if (present.Count > 0)
        {
            if (present.All(p => p.ConnectionState != DeviceConnectionState.OsVerified))
            {
                reasons.Add(CaptureBlockReason.UnverifiedDevice);
            }
        }
        else if (reasons.Count == 0)
        {
            reasons.Add(CaptureBlockReason.MissingDevice);
        }

        // IsDefaultOrEmpty keeps an uninitialized array from throwing.
        if (!state.UncalibratedDeviceIds.IsDefaultOrEmpty)
        {
            reasons.Add(CaptureBlockReason.UncalibratedDevice);
        }

        // Several reasons can accumulate, e.g. ResolutionAmbiguous, UnverifiedDevice and
        // UncalibratedDevice together.
        if (reasons.Count == 0)
        {
            return CaptureEligibilityResult.Eligible;
        }

        return new CaptureEligibilityResult
        {
            IsEligible = false,
            BlockReasons = reasons.ToImmutable(),
        };
    }

    private static CaptureEligibilityResult Blocked(CaptureBlockReason reason) => new()
    {
        IsEligible = false,
        BlockReasons = [reason],
    };
}
