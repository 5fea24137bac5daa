/*
 * Checks, before capture starts, that the connected force plate and pressure pad sources match the
 * configured sensor plate device layout, and throws CaptureSetupValidationException with a failure
 * code and a user-facing message at the first mismatch. The public entry point first returns
 * without checking when participation is Disabled, when there is no layout, or when neither sensor
 * plate flag is set. Otherwise it runs the checks in a fixed order: device counts, then layout
 * ids, then the dual-pad identifier. The message builder is public, so callers can get the same
 * text without an exception.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Station;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Validation for the configured device layout against the connected capture sources.
/// Validation is skipped when sensor plates participate remotely.
/// </summary>
public static class CaptureSetupValidationHelper
{
    /// <summary>
    /// The order of checks sets which failure is reported. A count mismatch throws
    /// DeviceNotConnected before any layout id check runs, so DeviceLayoutConfigurationProblem only
    /// appears when the counts already match.
    /// </summary>
    public static void ValidateDeviceLayoutAgainstSources(
        IReadOnlyList<ICaptureModelSource> sources,
        ISensorPlateVersionWithDeviceLayout versionWithLayout,
        bool sensorPlatesSupport,
        bool dualPressurePlateSupport,
        SensorPlateParticipation participation = SensorPlateParticipation.Enabled)
    {
        // Only Disabled skips validation, and Enabled is the default.
        if (participation == SensorPlateParticipation.Disabled)
        {
            return;
        }

        // The null-conditional also covers a null versionWithLayout, so a missing version or a
        // missing layout means nothing is checked.
        if (versionWithLayout?.DeviceLayout is null)
        {
            return;
        }

        // Validation needs at least one of the two support flags to be set.
        if (!sensorPlatesSupport && !dualPressurePlateSupport)
        {
            return;
        }

        var deviceLayout = versionWithLayout.DeviceLayout;

        // The counts must be equal, so extra connected devices fail as well as missing ones. For
        // example, two force plates in the layout and three connected also throws.
        AssertAndThrowIfDevicesNotConnected(
            "force plate",
            sources.OfType<CaptureModelSourceForcePlate>().Count(),
            deviceLayout.ForcePlates.Count,
            sources.OfType<CaptureModelSourceForcePlate>().Select(v => v.DeviceWithInfo.Info.Identifier.Identifier),
            deviceLayout);

        AssertAndThrowIfDevicesNotConnected(
            "pressure plate",
            sources.OfType<CaptureModelSourcePressurePad>().Count(),
            deviceLayout.PressurePads.Count,
            sources.OfType<CaptureModelSourcePressurePad>().Select(v => v.DeviceWithInfo.Info.Identifier.Identifier),
            deviceLayout);

        // Only LayoutDeviceId is matched. The names are used just for the message text, and
        // connected devices whose ids are not in the layout do not cause a failure here.
        AssertAndThrowIfDevicesLayoutNotCorrect(
            "force plate",
            deviceLayout.ForcePlates.Select(v => (v.Name, v.LayoutDeviceId)),
            sources.OfType<CaptureModelSourceForcePlate>().Select(v => (v.DeviceWithInfo.Info.Name, v.DeviceWithInfo.Info.LayoutDeviceId)));

        AssertAndThrowIfDevicesLayoutNotCorrect(
            "pressure plate",
            deviceLayout.PressurePads.Select(v => (v.Name, v.LayoutDeviceId)),
            sources.OfType<CaptureModelSourcePressurePad>().Select(v => (v.DeviceWithInfo.Info.Name, v.DeviceWithInfo.Info.LayoutDeviceId)));

        // This runs last and only acts for a dual combined pressure pad version.
        AssertAndThrowIfMultiDeviceIsMissingADevice(sources, versionWithLayout);
    }

    private static void AssertAndThrowIfDevicesNotConnected(
        string deviceTypeName,
        int foundDevices,
        int expectedDevices,
        IEnumerable<string> foundDeviceIds,
        DeviceLayoutSetting deviceLayout)
    {
        // A null message means the counts match.
        var errorMessage = BuildDevicesNotConnectedMessage(deviceTypeName, foundDevices, expectedDevices, foundDeviceIds, deviceLayout);

        if (errorMessage is not null)
        {
            throw new CaptureSetupValidationException(LiveAnalysisFailureEnum.DeviceNotConnected, errorMessage);
        }
    }

    /// <summary>The "device not connected / miscalibrated" capture-start validation message, or <c>null</c> when
    /// the expected device count is met.</summary>
    public static string? BuildDevicesNotConnectedMessage(
        string deviceTypeName,
        int foundDevices,
        int expectedDevices,
        IEnumerable<string> foundDeviceIds,
        DeviceLayoutSetting deviceLayout)
    {
        // For example, 2 expected and 1 found with id A gives "Expected 2 force plates…, found 1",
        // then "Please connect the missing force plate", then the found list " - A", then the
        // plural closing sentence. If 0 are expected and 1 is found, neither opening branch runs,
        // so the text starts with the found list.
        if (expectedDevices != foundDevices)
        {
            var errorMessage = string.Empty;

            if (expectedDevices == 1)
            {
                errorMessage = $"Your {deviceTypeName} is not available.\n" +
                    $"\nYou have selected a \"{deviceLayout.Name}\" in settings which requires a {deviceTypeName} to be connected and calibrated.\n";
            }
            else if (expectedDevices > 1)
            {
                errorMessage = $"Expected {expectedDevices} {deviceTypeName}s for \"{deviceLayout.Name}\", found {foundDevices}.\n" +
                    $"\nPlease connect the missing {deviceTypeName}.\n";
            }

            // foundDeviceIds is only enumerated when something was found.
            if (foundDevices > 0)
            {
                errorMessage += $"\nWe found {foundDevices} connected {deviceTypeName}s:\n" +
                    string.Join("\n", foundDeviceIds.Select(v => " - " + v));
                errorMessage += "\n";
            }

            // Both zero and one expected device get the singular closing sentence.
            if (expectedDevices > 1)
            {
                errorMessage += $"\nPlease ensure all {deviceTypeName}s are connected and calibrated, or change the configured sensor plate in Settings - Hardware.";
            }
            else
            {
                errorMessage += $"\nPlease ensure the {deviceTypeName} is connected and calibrated, or change the configured sensor plate in Settings - Hardware.";
            }

            return errorMessage;
        }

        return null;
    }

    private static void AssertAndThrowIfDevicesLayoutNotCorrect(
        string deviceTypeName,
        IEnumerable<(string Name, Guid LayoutDeviceId)> expectedDevices,
        IEnumerable<(string Name, Guid LayoutDeviceId)> foundDevices)
    {
        // Collects one line for each missing expected device, so a single exception lists all of
        // them.
        var errorMessage = string.Empty;

        foreach (var expectedDevice in expectedDevices)
        {
            // foundDevices is enumerated again for each expected device. An expected entry that
            // appears twice in the layout adds two lines if it is missing.
            if (!foundDevices.Any(v => v.LayoutDeviceId == expectedDevice.LayoutDeviceId))
            {
                errorMessage += $"Expected a {expectedDevice.Name} {deviceTypeName}, but one was not configured.\n";
            }
        }

        if (errorMessage.Length > 0)
        {
            var message = "There is a layout configuration problem with your sensor plate.\n" +
                "To correct this please go Settings - Hardware.\n\n" +
                errorMessage;

            throw new CaptureSetupValidationException(LiveAnalysisFailureEnum.DeviceLayoutConfigurationProblem, message);
        }
    }

    /// <summary>
    /// The check only looks at the first pressure pad source. If there are no pressure pad sources,
    /// it returns without throwing.
    /// </summary>
    private static void AssertAndThrowIfMultiDeviceIsMissingADevice(IReadOnlyList<ICaptureModelSource> sources, ISensorPlateVersionWithDeviceLayout versionWithLayout)
    {
        if (versionWithLayout.Version is not IDualCombinedPressureSensorPlateVersion)
        {
            return;
        }

        var firstDeviceIdentifier = sources.OfType<CaptureModelSourcePressurePad>().Select(v => v.Identifier).FirstOrDefault();

        // An identifier that cannot be split as a multi-device identifier is taken to mean only
        // one of the two pads is connected.
        if (firstDeviceIdentifier is not null && !BrisaVoFirmwareIdentifierParser.TrySplitMultiDeviceIdentifier(firstDeviceIdentifier, out var _))
        {
            throw new CaptureSetupValidationException(
                LiveAnalysisFailureEnum.DeviceNotConnected,
                "Expected two connected pads for dual pressure pad device but found only one. Please ensure both the devices are connected properly");
        }
    }
}
