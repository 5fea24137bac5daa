/*
 * Checks whether a sensor plate version, either detected from hardware or chosen by the user, can
 * be used with the licensed versions and the connected devices. ValidateSelectedSensorPlate runs
 * early guards, and each of these returns a one-issue result built by Issue. It then picks the
 * version, finds the matching licensed instance, and collects a device-count issue plus the issues
 * from ValidateDetectedSensorPlate. That method hands off to a recursive iterator, which uses
 * GenerateMissingDeviceIssue to compare the required and connected device counts. Every member is
 * static and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Station;
using SensorPlateVersion47_Unselected = MelraLin.Collect.Core.SensorPlate.Versions.SensorPlateVersion47_Unselected;


namespace TelnoRen.Model.Capture.BusinessLogic;

/// <summary>
/// Pure business logic for validating sensor plate selection including version elimination.
/// </summary>
public static class SensorPlateSelectionBusinessLogic
{
    /// <summary>
    /// Validates user selected sensor plate version against detected sensor plate device + hardware devices.
    ///
    /// When <paramref name="participation"/> is <c>Observer</c>, sensor plate validation is irrelevant
    /// (no hardware of its own). In that mode the method returns a trivially-valid result carved from
    /// no available plates.
    /// </summary>
    public static SensorPlateValidationResult ValidateSelectedSensorPlate(
        ISensorPlateVersion selectedSensorPlateVersion,
        ISensorPlateVersion[] availableVersions,
        IReadOnlyCollection<SensorPlateDeviceWithHardwareDevices> detectedSensorPlateDevices,
        int numOfDevices,
        bool isMultiStationSupported = false,
        int totalStationSlots = 0,
        SensorPlateParticipation participation = default)
    {
        // This check comes before all others, so an observer passes even with zero devices or no
        // licensed versions.
        if (participation == SensorPlateParticipation.Observer)
        {
            // Observer stations never host plates — sensor plate validation is a no-op.
            return SensorPlateValidationResult.Valid(null);
        }

        // Step 0: Validate devices count
        switch (numOfDevices)
        {
            // A zero count fails here, before the detected device list is looked at.
            case 0:
                return Issue(version: null, ValidationIssueCode.NoPlatesConnected,
                    "HardwareSettings.SensorPlate.NoPlatesConnected");
            // Counts of 1 to 3 skip this block. Larger counts only reach the general checks below
            // unless this block returns early.
            case > 3:
            {
                // A count that fits within the configured station slots is accepted here and falls
                // through to the later checks.
                if (totalStationSlots > 0 && numOfDevices <= totalStationSlots){}
                else
                {
                    if (!isMultiStationSupported)
                    {
                        // Let main validation catch unsupported version
                    }
                    else
                    {
                        // Example: 5 devices, 0 slots and multi-station supported returns
                        // MultiStationSetupRequired. The same input with multi-station unsupported
                        // carries on.
                        return Issue(version: null, ValidationIssueCode.MultiStationSetupRequired,
                            "HardwareSettings.SensorPlate.MultiStationSetupRequired", numOfDevices);
                    }
                }

                break;
            }
        }

        // Step 1: Validate detected sensor plate devices found
        if (detectedSensorPlateDevices.Count == 0)
            return Issue(version: null, ValidationIssueCode.NoPlatesConnected,
                "HardwareSettings.SensorPlate.NoPlatesConnected");

        // Step 2: Validate available sensor plate versions
        if (availableVersions.Length == 0)
            return Issue(version: null, ValidationIssueCode.NoPlatesForLicense,
                "HardwareSettings.SensorPlate.NoPlatesForLicense");

        // Step 1 guarantees at least one entry, and only the first entry is validated. A detected
        // version is preferred over the user's selection.
        var detectedVersion = detectedSensorPlateDevices.First();

        // Determine which version to validate
        var versionToValidate = detectedVersion.SensorPlateVersionDetected ?? selectedSensorPlateVersion;

        // Step 3: Validate sensor plate available versions supported
        if (versionToValidate is SensorPlateVersion47_Unselected)
        {
            // The sentinel is tested before null because it is a real object, so the null check
            // would not catch it.
            Log.Collect.Warn("Capture blocked: amplifier device with sentinel version requires user selection");
            return Issue(version: null, ValidationIssueCode.UnableToAutoDetect,
                "HardwareSettings.SensorPlate.AmplifierRequiresVersionSelection");
        }

        // Null here means nothing was detected and nothing was selected.
        if (versionToValidate is null)
            return Issue(version: null, ValidationIssueCode.UnableToAutoDetect,
                "HardwareSettings.SensorPlate.UnableToAutoDetect");


        // Matching uses the version's Equals, so the licensed instance is found even when it is a
        // different object from versionToValidate.
        var availableVersion = availableVersions
            .FirstOrDefault(v => v.Equals(versionToValidate));

        if (availableVersion is null)
        {
            // The message tells whether the rejected version came from hardware or from the user.
            var sensorOrigin = detectedVersion.SensorPlateVersionDetected is null ? "selected" : "detected";
            return Issue(version: versionToValidate, ValidationIssueCode.NotSupportedByLicense,
                "HardwareSettings.SensorPlate.NotSupportedByLicense", sensorOrigin, versionToValidate);
        }

        // The early guards return a single issue. From this point, issues are collected, so one
        // result may carry several.
        var builder = ImmutableArray.CreateBuilder<ValidationIssue>();

        // Example: a version with 2 force plates and 1 pressure pad expects 3 devices. With 4
        // devices it adds TooManyForVersion(4, 3), unless the station slots are at least 4.
        var expectedTotalDevices = availableVersion.NumForcePlates + availableVersion.NumPressurePads;

        if (numOfDevices > expectedTotalDevices)
        {
            if (totalStationSlots > 0 && numOfDevices <= totalStationSlots){}
            else
            {
                builder.Add(ValidationIssue.Create(ValidationIssueCode.TooManyForVersion,
                    "HardwareSettings.SensorPlate.TooManyForVersion", numOfDevices, expectedTotalDevices));
            }
        }

        // The licensed instance is passed in, so the per-plate checks use its required counts.
        // AddRange enumerates the lazy sequence right away.
        var versionIssues = ValidateDetectedSensorPlate(availableVersion, detectedVersion);
        builder.AddRange(versionIssues);
        
        // SelectedVersion is set even when Issues is not empty, so callers must check Issues to
        // decide if the result is valid.
        return new SensorPlateValidationResult
        {
            SelectedVersion = availableVersion,
            Issues          = builder.ToImmutable()
        };
    }

    /// <summary>
    /// Validates the selected sensor plate version for single plate calibration.
    /// </summary>
    /// <param name="device">The device for which to validate the sensor plate version</param>
    public static bool ValidateSinglePlateForCalibration(IDataDeviceModel device)
    {
        // Any device type other than these two throws instead of returning false.
        return device switch
        {
            // Single pressure pad - no SP support
            IPressurePadDevice _ => false,

            // Single force plate with two pads, has SP support
            IForcePlateDevice _ => true,

            _ => throw new ArgumentOutOfRangeException(nameof(device))
        };
    }



    /// <summary>
    /// Unpacks the composite so the internal iterator can recurse on child plates with the same
    /// version and devices.
    /// </summary>
    public static IEnumerable<ValidationIssue> ValidateDetectedSensorPlate(
        ISensorPlateVersion selectedSensorPlateVersion,
        SensorPlateDeviceWithHardwareDevices sensorPlateWithDevices)
    {
        return ValidateDetectedSensorPlateInternal(
            selectedSensorPlateVersion,
            sensorPlateWithDevices.SensorPlateVersionDetected,
            sensorPlateWithDevices.SensorPlateDevice,
            sensorPlateWithDevices.Devices);
    }

    /// <summary>
    /// This is an iterator, so nothing runs, and nothing throws, until the result is enumerated.
    /// </summary>
    private static IEnumerable<ValidationIssue> ValidateDetectedSensorPlateInternal(
        ISensorPlateVersion sensorPlateVersionSelected,
        ISensorPlateVersion sensorPlateVersionDetected,
        ISensorPlateDevice sensorPlateDevice,
        IReadOnlyCollection<IDataDeviceModel> devices)
    {
        switch (sensorPlateDevice)
        {
            // A multi-plate whose own version differs from the detected one yields one
            // VersionMismatch. Each child force plate and pressure pad then goes back through this
            // switch with the same full devices collection.
            case SensorPlateDeviceMultiPlate desc when !object.Equals(desc.SensorPlateVersion, sensorPlateVersionDetected):
            {
                yield return ValidationIssue.Create(ValidationIssueCode.VersionMismatch, "HardwareSettings.SensorPlate.VersionMismatch");

                foreach (var descForcePlate in desc.ForcePlates)
                {
                    foreach (var descIssue in ValidateDetectedSensorPlateInternal(
                                 sensorPlateVersionSelected,
                                 sensorPlateVersionDetected,
                                 descForcePlate,
                                 devices))
                    {

                        // Child issues are passed on in order: all force plates first, then all
                        // pressure pads.
                        yield return descIssue;
                    }
                }

                foreach (var descPressurePad in desc.PressurePads)
                {
                    foreach (var descIssue in ValidateDetectedSensorPlateInternal(
                                 sensorPlateVersionSelected,
                                 sensorPlateVersionDetected,
                                 descPressurePad,
                                 devices))
                    {
                        yield return descIssue;
                    }
                }

                yield break;
            }
            // A multi-plate whose version matches, or a single-plate device, only gets count
            // checks against the selected version's required numbers.
            case SensorPlateDeviceMultiPlate:
            case SensorPlateDeviceForcePlate:
            case SensorPlateDevicePressurePad:
            {
                // The count is taken over the whole devices collection, not per plate. Each
                // recursed child therefore repeats the same comparison.
                var expectedForcePlates = GenerateMissingDeviceIssue<IForcePlateDevice>("force plate", devices,
                    sensorPlateVersionSelected.NumForcePlates);
                if (expectedForcePlates is not null)
                    yield return expectedForcePlates;

                var expectedPressurePads = GenerateMissingDeviceIssue<IPressurePadDevice>("pressure pad", devices,
                    sensorPlateVersionSelected.NumPressurePads);
                if (expectedPressurePads is not null)
                    yield return expectedPressurePads;

                yield break;
            }
            // An unknown device type throws here, but only during enumeration.
            default:
                throw new ArgumentOutOfRangeException(nameof(sensorPlateDevice));
        }
    }

    private static ValidationIssue? GenerateMissingDeviceIssue<T>(
        string deviceTypeName,
        IReadOnlyCollection<IDataDeviceModel> devices,
        int devicesSpecCount)
        where T : IDataDeviceModel
    {
        // A required count of zero or less means this device type is not needed, so nothing is
        // checked.
        if (devicesSpecCount <= 0)
            return null;

        var actualDevicesCount = devices.OfType<T>().Count();
        // Extra devices make this negative, and surplus is not reported here.
        var deviceMissingCount = devicesSpecCount - actualDevicesCount;
        if (deviceMissingCount <= 0)
            return null;

        // Example: requiring 1 and finding 0 gives DeviceNotConnected. Requiring 2 and finding 1
        // gives ExpectedDeviceCount(2, name, 1).
        return deviceMissingCount == 1 && devicesSpecCount == 1
            ? ValidationIssue.Create(
                ValidationIssueCode.DeviceNotConnected,
                "HardwareSettings.SensorPlate.DeviceNotConnected", deviceTypeName)
            : ValidationIssue.Create(
                ValidationIssueCode.ExpectedDeviceCount,
                "HardwareSettings.SensorPlate.ExpectedDeviceCount", devicesSpecCount, deviceTypeName, actualDevicesCount);
    }

    /// <summary>
    /// Builds the result for an early failure, holding exactly one issue and an optional version.
    /// </summary>
    private static SensorPlateValidationResult Issue(
        ISensorPlateVersion? version,
        ValidationIssueCode code,
        string messageKey,
        params object[] args)
    {
        // AsImmutableArray wraps the new one-element array without copying it. This is only sound
        // because nothing else holds a reference to that array.
        return new SensorPlateValidationResult
        {
            SelectedVersion = version,
            Issues          = ImmutableCollectionsMarshal.AsImmutableArray(new[]
            {
                ValidationIssue.Create(code, messageKey, args)
            })
        };
    }
}
