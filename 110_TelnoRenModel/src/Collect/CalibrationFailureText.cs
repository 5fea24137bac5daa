/*
 * Turns a force-plate calibration failure into a localized title and message that say which plate
 * failed and what to do. TryDescribe handles only the load-on-plate and not-zeroed-after-tare
 * results. It builds one sentence per blamed plate from the force-plate entries in the result
 * list. If no plate is named, it falls back to a generic sentence for the result, unless some
 * non-plate result also failed. The getString callback is always passed a resource key together
 * with its English text, and the constants below are those pairs.
 */
namespace TelnoRen.Model.Collect;

using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

/// <summary>
/// Determines which force plate a failed calibration blames, and turns that
/// into a message a person can act on. A result that names no plate, while
/// another non-plate result failed, is left to the caller's generic handling.
/// </summary>
public static class CalibrationFailureText
{
    internal const string LoadTitleKey = "SensorPlate.Calibration.LoadDetected.Title";
    internal const string LoadTitleEnglish = "Load detected on the force plate";
    internal const string LoadPlateKey = "SensorPlate.Calibration.LoadDetected.Plate";
    internal const string LoadPlateEnglish = "Load was detected on the {0} force plate.";
    internal const string LoadUnnamedKey = "SensorPlate.Calibration.LoadDetected.Unnamed";
    internal const string LoadUnnamedEnglish = "Load was detected on a force plate.";
    internal const string LoadActionKey = "SensorPlate.Calibration.LoadDetected.Action";
    internal const string LoadActionEnglish = "Step off the plate, remove anything touching it, check that the plate has a gap all around it and does not touch the mat, then try again.";

    internal const string ResidualTitleKey = "SensorPlate.Calibration.TareResidual.Title";
    internal const string ResidualTitleEnglish = "Force plate did not zero";
    internal const string ResidualPlateKey = "SensorPlate.Calibration.TareResidual.Plate";
    internal const string ResidualPlateEnglish = "The {0} force plate still reads {1} kg after zeroing.";
    internal const string ResidualUnnamedKey = "SensorPlate.Calibration.TareResidual.Unnamed";
    internal const string ResidualUnnamedEnglish = "A force plate did not read zero after zeroing.";
    internal const string ResidualActionKey = "SensorPlate.Calibration.TareResidual.Action";
    internal const string ResidualActionEnglish = "Remove anything touching the plate and check the gap around it. If it still fails, unplug the plate, plug it back in, and try again.";

    /// <summary>
    /// Returns true when the result names the fault: <paramref name="title"/>
    /// and <paramref name="message"/> are set to text that says which plate
    /// failed and what to do. Both faults are named when both occurred.
    /// </summary>
    internal static bool TryDescribe(CalibrationEndedResult result, IEnumerable<ICalibrationResult>? results, Func<string, string, string> getString, out string title, out string message)
    {
        title = string.Empty;
        message = string.Empty;
        // Any other result returns false, with title and message left empty.
        if (result is not (CalibrationEndedResult.LoadOnPlateAfterTare or CalibrationEndedResult.ForcePlateNotZeroedAfterTare))
        {
            return false;
        }

        // A null result list is treated as empty, so with no results the generic sentence for the
        // reported result is used.
        List<ICalibrationResult> all = results?.ToList() ?? [];
        List<CalibrationResultForcePlate> plates = all.OfType<CalibrationResultForcePlate>().ToList();
        // Names are deduplicated, so a plate reported with load twice produces a single sentence.
        string[] loadPlates = plates
            .Where(p => p.ResultType == ZeroSetResultType.Load)
            .Select(PlateName)
            .Distinct()
            .Select(name => string.Format(getString(LoadPlateKey, LoadPlateEnglish), name))
            .ToArray();
        // Drifted plates without a residual value are skipped, and if none remain they count as
        // unnamed. The residual is rounded away from zero, so 2.5 kg reads 3 and -2.5 reads -3;
        // residual plates are not deduplicated.
        string[] residualPlates = plates
            .Where(p => p.ResultType == ZeroSetResultType.DriftedFromZero && p.TareResidualKilograms.HasValue)
            .Select(p => string.Format(getString(ResidualPlateKey, ResidualPlateEnglish), PlateName(p), (int)Math.Round(p.TareResidualKilograms!.Value, MidpointRounding.AwayFromZero)))
            .ToArray();

        // When no plate is named, the generic sentence is used unless another
        // non-plate result failed.
        bool unnamed = loadPlates.Length == 0 && residualPlates.Length == 0;
        if (unnamed)
        {
            // Any failed result that is not a force-plate result makes this return false, leaving
            // the failure to the caller.
            bool evidenceForAnother = all.Any(r => r is { IsSuccess: false } && r is not CalibrationResultForcePlate);
            if (evidenceForAnother)
            {
                return false;
            }
        }

        List<string> sentences = [];
        // The load section appears when a plate is named with load, or when nothing is named and
        // the result itself is the load fault.
        if (loadPlates.Length > 0 || (unnamed && result == CalibrationEndedResult.LoadOnPlateAfterTare))
        {
            sentences.Add(Compose(loadPlates, getString(LoadUnnamedKey, LoadUnnamedEnglish), getString(LoadActionKey, LoadActionEnglish)));
        }

        if (residualPlates.Length > 0 || (unnamed && result == CalibrationEndedResult.ForcePlateNotZeroedAfterTare))
        {
            sentences.Add(Compose(residualPlates, getString(ResidualUnnamedKey, ResidualUnnamedEnglish), getString(ResidualActionKey, ResidualActionEnglish)));
        }

        // The title follows only the reported result, even when both sections are present.
        title = result == CalibrationEndedResult.LoadOnPlateAfterTare
            ? getString(LoadTitleKey, LoadTitleEnglish)
            : getString(ResidualTitleKey, ResidualTitleEnglish);
        // Each section is separated from the next by a blank line.
        message = string.Join("\n\n", sentences);
        return true;
    }

    private static string Compose(string[] plateSentences, string unnamedSentence, string action)
    {
        // With two plate sentences A and B and action C, this gives "A B C"; with none it gives
        // the unnamed sentence, a space, then C.
        return (plateSentences.Length == 0 ? unnamedSentence : string.Join(" ", plateSentences)) + " " + action;
    }

    private static string PlateName(CalibrationResultForcePlate plate)
    {
        // When DeviceId is not a ForcePlateIdentifier, or the formatter gives null, the name falls
        // back to the type and identifier joined by a space; a null DeviceId leaves both parts
        // empty.
        return (plate.DeviceId is ForcePlateIdentifier fp ? MelraLin.Collect.Core.DeviceDisplayNameFormatter.GetFullName(fp) : null) ?? $"{plate.DeviceId?.Type} {plate.DeviceId?.Identifier}";
    }
}
