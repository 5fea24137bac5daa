/*
 * Compares the sensor plate version detected on the hardware with the configured one and returns a
 * state, a suggested action and the detected version. The checks run in a fixed order. An
 * ambiguous detection wins, then a missing configuration, then a match, and last a mismatch, whose
 * outcome depends on whether the user set the configuration and whether this exact detected
 * version was dismissed. Only two outcomes suggest an action: adopting a detected version when
 * nothing is configured and the source is not the user, and replacing a non-user configuration on
 * a mismatch that was not dismissed.
 */
using System;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Hardware;

namespace TelnoRen.Model.Hardware
{

    public static class SensorPlateConfigurationEvaluator
    {
        public static EvaluationResult Evaluate(
            DetectionAssessment assessment,
            ISensorPlateVersion? configured,
            ConfigurationSource source,
            (bool, ISensorPlateVersion?) dismissed)
        {
            var detected = assessment.TopCandidate?.Version;

            if (assessment.IsAmbiguous)
            {
                return new EvaluationResult(
                    SensorPlateConfigurationState.Ambiguous,
                    SuggestedConfigurationAction.None,
                    detected);
            }

            if (configured == null)
            {
                // With nothing configured, a user source needs a clean reset. Any other source is
                // offered the detected version for adoption if there is one, and the state stays
                // Ambiguous either way.
                return source == ConfigurationSource.User
                    ? new EvaluationResult(SensorPlateConfigurationState.CleanResetRequired, SuggestedConfigurationAction.None, detected)
                    : detected != null
                        ? new EvaluationResult(SensorPlateConfigurationState.Ambiguous, SuggestedConfigurationAction.AdoptVersion, detected)
                        : new EvaluationResult(SensorPlateConfigurationState.Ambiguous, SuggestedConfigurationAction.None, detected);
            }

            // A missing detection is treated as a match, so having no detected version never flags
            // the configured one.
            if (detected == null || detected.Equals(configured))
            {
                return new EvaluationResult(SensorPlateConfigurationState.Matched, SuggestedConfigurationAction.None, detected);
            }

            if (source == ConfigurationSource.User)
            {
                // A dismissal counts only for the same version. If X was dismissed and Y is now
                // detected, the mismatch is reported again as a runtime switch.
                return dismissed is { Item1: true } && Equals(dismissed.Item2, detected)
                    ? new EvaluationResult(SensorPlateConfigurationState.UserOverridden, SuggestedConfigurationAction.None, detected)
                    : new EvaluationResult(SensorPlateConfigurationState.RuntimeSwitchDetected, SuggestedConfigurationAction.None, detected);
            }

            // Same dismissal rule for non-user sources, where an undismissed mismatch asks for the
            // configured version to be replaced.
            return dismissed is { Item1: true } && Equals(dismissed.Item2, detected)
                ? new EvaluationResult(SensorPlateConfigurationState.Dismissed, SuggestedConfigurationAction.None, detected)
                : new EvaluationResult(SensorPlateConfigurationState.MismatchActionRequired, SuggestedConfigurationAction.ReplaceExistingVersion, detected);
        }
    }

    public readonly struct EvaluationResult : IEquatable<EvaluationResult>
    {
        public EvaluationResult(
            SensorPlateConfigurationState state,
            SuggestedConfigurationAction action,
            ISensorPlateVersion? detectedVersion)
        {
            State = state;
            Action = action;
            DetectedVersion = detectedVersion;
        }

        public SensorPlateConfigurationState State { get; }

        public SuggestedConfigurationAction Action { get; }

        public ISensorPlateVersion? DetectedVersion { get; }

        public bool Equals(EvaluationResult other)
        {
            // Value equality over all three fields, with the static Equals so that two null
            // detected versions compare equal.
            return State == other.State && Action == other.Action && Equals(DetectedVersion, other.DetectedVersion);
        }

        public override bool Equals(object? obj)
        {
            return obj is EvaluationResult other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Each field is folded in by multiplying the running value by 397 and XOR-ing it in,
            // and unchecked lets the product wrap on overflow. A null DetectedVersion adds 0,
            // which agrees with Equals treating two nulls as equal.
            unchecked
            {
                var hashCode = (int)State;
                hashCode = (hashCode * 397) ^ (int)Action;
                hashCode = (hashCode * 397) ^ (DetectedVersion?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }
}
