using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.HardwareVersions;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.SensorPlate;

/// <summary>
/// V4.4 — Two Torbetro 900×900 force plates without pressure pads.
/// Recognizes two Torbetro devices whose dimensions both equal V4.4's force plate TotalArea.
/// </summary>
public sealed class DualForcePlate9090Filter : SensorPlateFilter
{
    private readonly SensorPlateVersion44_ForcePlateDual9090 _sensorPlateVersion = new ();

    public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
    {
        var forcePlates = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();
        var pressurePads = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();

        if (forcePlates.Count != 2 || pressurePads.Count != 0)
        {
            return sensorPlateDevices;
        }

        // At least 2 Torbetro force plates detected.
        var torbetroPlates = forcePlates
            .Where(v => v.Identifier.Type == ForcePlateDeviceType.Torbetro)
            .ToList();

        // Since the count was exactly 2 above, this only passes when both plates are Torbetro.
        if (torbetroPlates.Count < 2)
        {
            return sensorPlateDevices;
        }

        // Both plates must have the 900×900 dimensions of this version.
        var nineBynine = torbetroPlates
            .Where(IsMeasured9090Plate)
            .ToList();

        // Both plates must decode to this version's area; one mismatched or unparsable plate
        // rejects the layout.
        if (nineBynine.Count != 2)
        {
            return sensorPlateDevices;
        }

        // Order deterministically.
        var orderedPlates = nineBynine
            .OrderBy(fp => fp.Identifier.ToStringId())
            .Select(fp => new SensorPlateDeviceForcePlate(
                fp.Identifier,
                _sensorPlateVersion.ForcePlate))
            .ToList();

        return new[]
        {
            new SensorPlateDeviceMultiPlate(
                _sensorPlateVersion,
                System.Array.Empty<SensorPlateDevicePressurePad>(),
                orderedPlates)
        };
    }

    private bool IsMeasured9090Plate(SensorPlateDeviceForcePlate v)
    {
        // An identifier that fails to parse counts as a non-matching plate.
        if (!ForcePlateIdentifierTorbetro.TryParseFromIdentifier(v.Identifier, out _, out _, out var area))
        {
            return false;
        }

        return _sensorPlateVersion.ForcePlate.TotalArea.Equals(area);
    }
}
