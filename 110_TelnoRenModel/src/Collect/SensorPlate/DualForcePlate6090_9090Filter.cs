using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.HardwareVersions;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.SensorPlate;

/// <summary>
/// V4.6 — one Torbetro 600×900 plate in the back and one Torbetro 900×900 plate
/// in the front, with no pressure pads.
///
/// This filter only consumes the two detected Torbetro plates and emits a
/// SensorPlateDeviceMultiPlate keyed to V4.6. If anything is missing or the
/// plates do not match V4.6's identity, the original list passes through
/// unchanged.
/// </summary>
public sealed class DualForcePlate6090_9090Filter : SensorPlateFilter
{
    /// <summary>
    /// The expected plate sizes come from the plate version types, so a change to their TotalArea
    /// changes what this filter accepts.
    /// </summary>
    private static readonly Length2d BackPlateDimensions = new ForcePlateVersion05_Torbetro_600By900().TotalArea;
    private static readonly Length2d FrontPlateDimensions = new ForcePlateVersion10_Torbetro_900By900().TotalArea;

    private readonly SensorPlateVersion46_Baseball_OldWS_Hitting _sensorPlateVersion = new ();

    public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
    {
        // Only force plates and detectable pressure pads are counted here; devices of any other
        // kind do not stop a match, but they are left out of the returned list when it matches.
        var forcePlates = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();
        var pressurePads = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();

        // V4.6 has no pressure pads, so any detectable pad means this layout does not apply.
        if (forcePlates.Count != 2 || pressurePads.Count != 0)
        {
            return sensorPlateDevices;
        }

        // Both plates must be Torbetro plates.
        var torbetroPlates = forcePlates
            .Where(v => v.Identifier.Type == ForcePlateDeviceType.Torbetro)
            .ToList();

        if (torbetroPlates.Count != 2)
        {
            return sensorPlateDevices;
        }

        // Decode each plate's dimensions from its identifier. Exactly one plate
        // must match BackPlateDimensions and exactly one FrontPlateDimensions.
        int back = 0, front = 0;
        foreach (var plate in torbetroPlates)
        {
            // A plate whose identifier cannot be decoded rejects the whole layout instead of being
            // skipped.
            if (!ForcePlateIdentifierTorbetro.TryParseFromIdentifier(plate.Identifier, out _, out _, out var area))
            {
                return sensorPlateDevices;
            }

            // A plate matching neither size is counted in neither bucket, so the check below fails
            // for it.
            if (area.Equals(BackPlateDimensions))
            {
                back++;
            }
            else if (area.Equals(FrontPlateDimensions))
            {
                front++;
            }
        }

        // Two back plates or two front plates are rejected; exactly one of each is required.
        if (back != 1 || front != 1)
        {
            return sensorPlateDevices;
        }

        // Order with the back plate first.
        var orderedPlates = torbetroPlates
            .OrderBy(plate =>
            {
                // The parse result is ignored because both plates were already parsed successfully
                // above.
                ForcePlateIdentifierTorbetro.TryParseFromIdentifier(plate.Identifier, out _, out _, out var area);
                // Back plate sorts first (key 0), front plate second (key 1).
                return area.Equals(BackPlateDimensions) ? 0 : 1;
            })
            .ToList();

        // Unlike the other filters, the plates are passed on with their detected versions rather
        // than being rebuilt against the sensor plate version.
        return new[]
        {
            new SensorPlateDeviceMultiPlate(
                _sensorPlateVersion,
                System.Array.Empty<SensorPlateDevicePressurePad>(),
                orderedPlates)
        };
    }
}
