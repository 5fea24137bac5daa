using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Collect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Collect.SensorPlate
{
    /// <summary>
    /// Promotes a Torbetro force plate whose identifier decodes to an amplifier model (or to a comm head
    /// without model and dimensions) to a multi-plate device with a resolved version.
    /// Without nameplate dimensions the version comes from the operator's saved
    /// <c>PlateVersionByDeviceSerial</c> assignment; otherwise the amplifier's <c>(Length, Width)</c>
    /// dimensions are matched against the registered amplifier versions.
    /// If nothing matches, the sentinel (<see cref="SensorPlateVersion47_Unselected"/>) is used so the
    /// operator can choose the version.
    /// </summary>
    public sealed class TorbetroAmplifierClassFilter : SensorPlateFilter
    {
        private static readonly ISensorPlateVersion _sentinel = new SensorPlateVersion47_Unselected();
        private readonly HardwareSettings _hardwareSettings;

        public TorbetroAmplifierClassFilter(HardwareSettings hardwareSettings)
        {
            _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        }

        /// <summary>
        /// Each Torbetro amplifier plate is promoted to its own single-plate multi-plate device, and
        /// all other devices keep their position in the list.
        /// </summary>
        public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
        {
            bool anyPromoted = false;
            List<ISensorPlateDevice> result = new List<ISensorPlateDevice>(sensorPlateDevices.Count);

            foreach (ISensorPlateDevice device in sensorPlateDevices)
            {
                if (TryClassify(device) is ISensorPlateDevice promoted)
                {
                    result.Add(promoted);
                    anyPromoted = true;
                }
                else
                {
                    result.Add(device);
                }
            }

            // When nothing was promoted the original collection is returned, so callers see the
            // same instance for an unchanged result.
            return anyPromoted ? result : sensorPlateDevices;
        }

        private SensorPlateDeviceMultiPlate TryClassify(ISensorPlateDevice device)
        {
            if (device is not SensorPlateDeviceForcePlate fp)
            {
                return null;
            }

            // Non-Torbetro identifiers, or ones that fail to parse, are left untouched.
            if (!ForcePlateIdentifierTorbetro.TryParseFromIdentifier(fp.Identifier, out string serial, out string model, out Length2d dimensions))
            {
                return null;
            }

            // A zero-by-zero size means the nameplate reported no dimensions.
            bool hasNoDimensions = dimensions.Equals(Length2d.FromMillimeters(0, 0));
            bool isCommHeadOnly = hasNoDimensions && string.IsNullOrEmpty(model);
            // A comm head with neither model nor dimensions is still handled here; a plate with
            // dimensions but no amplifier model number is left to other filters.
            if (!isCommHeadOnly && !IsAmplifierModel(model))
            {
                return null;
            }

            // Without dimensions only the operator's saved choice can identify the plate;
            // otherwise the nameplate size decides.
            ISensorPlateVersion version = hasNoDimensions
                ? ResolveVersionFromSavedSelection(serial, model)
                : ResolveVersionFromDimensions(serial, model, dimensions);

            SensorPlateDeviceForcePlate newPlate = new SensorPlateDeviceForcePlate(fp.Identifier, version.ForcePlate);
            return new SensorPlateDeviceMultiPlate(version, Array.Empty<SensorPlateDevicePressurePad>(), new List<SensorPlateDeviceForcePlate> { newPlate });
        }

        private ISensorPlateVersion ResolveVersionFromSavedSelection(string serial, string model)
        {
            // Serials are compared case-insensitively, and the first saved entry wins if a serial
            // appears twice.
            SerialVersionEntry saved = _hardwareSettings.GetPlateVersionByDeviceSerialSnapshot().FirstOrDefault(
                e => string.Equals(e.Serial, serial, StringComparison.OrdinalIgnoreCase));

            if (saved != null)
            {
                // A saved version number that no longer resolves falls through to the sentinel, so
                // the operator is asked again.
                ISensorPlateVersion resolved = SensorPlateVersions.TryGetFromVersionNumber(saved.Version);
                if (resolved != null)
                {
                    Log.Model.Info($"device {serial} ({model}) → version {saved.Version} from PlateVersionByDeviceSerial");
                    return resolved;
                }
            }

            Log.Model.Info($"device {serial} ({model}) classified as RequiresUserSelection (sentinel version)");
            return _sentinel;
        }

        /// <summary>
        /// Finds a registered version whose nameplate dimensions match <paramref name="dimensions"/> (in either
        /// orientation) and whose force plate's <c>MeasurementDeviceType</c> is <see cref="ForcePlateDeviceType.Torbetro"/>.
        /// </summary>
        private ISensorPlateVersion ResolveVersionFromDimensions(string serial, string model, Length2d dimensions)
        {
            // The nameplate may report length and width in either order, e.g. 600x400 is also
            // tried as 400x600.
            Length2d swapped = Length2d.FromMillimeters(dimensions.Y.Millimeters, dimensions.X.Millimeters);

            // Exclude versions not available to the user (such as the sentinel) from dimension matching.
            ISensorPlateVersion match = SensorPlateVersions.AllKnownVersions
                .Where(v => v.IsAvailableToUser && v.ForcePlate != null)
                .FirstOrDefault(v => v.ForcePlate.MeasurementDeviceType == ForcePlateDeviceType.Torbetro
                                  && (v.ForcePlate.TotalArea.Equals(dimensions) || v.ForcePlate.TotalArea.Equals(swapped)));

            if (match != null)
            {
                Log.Model.Info($"device {serial} ({model} {dimensions.X.Millimeters:0}x{dimensions.Y.Millimeters:0} mm) → version {match.Name} (v{match.Version}) by nameplate dimensions");
                return match;
            }

            Log.Model.Info($"device {serial} ({model} {dimensions.X.Millimeters:0}x{dimensions.Y.Millimeters:0} mm) no version matches dimensions, classified as RequiresUserSelection (sentinel)");
            return _sentinel;
        }

        private static bool IsAmplifierModel(string model)
        {
            return TorbetroAmplifierIdentification.IsAmplifierModelNumber(model);
        }
    }
}
