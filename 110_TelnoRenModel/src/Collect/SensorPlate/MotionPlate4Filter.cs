/*
 * Recognizes a setup of exactly one ForcePlate_4 force plate and one PressureManDevice_1 pad, and
 * replaces the list with one multi-plate device for sensor plate version 04. Otherwise the input
 * is returned unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.HardwareVersions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.SensorPlate;

public sealed class MotionPlate4Filter : SensorPlateFilter
{
    public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
    {
        var forcePlates = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();
        var pressurePads = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();

        if (forcePlates.Count != 1 || pressurePads.Count != 1)
        {
            return sensorPlateDevices;
        }

        var fp = forcePlates.First();
        var pad = pressurePads.First();

        // Correct counts are not enough; a device of the wrong type still returns the input
        // unchanged.
        if (fp.Identifier.Type != ForcePlateDeviceType.ForcePlate_4
            || pad.Identifier.Type != PressurePadDeviceType.PressureManDevice_1)
        {
            return sensorPlateDevices;
        }

        var versionLocal = new SensorPlateVersion04_MotionPlate4();
        // Keeps the plate's identifier but takes its plate description from version 04; the pad is
        // reused as is.
        var fpRebased = new SensorPlateDeviceForcePlate(fp.Identifier, versionLocal.ForcePlate);

        return new[]
        {
            new SensorPlateDeviceMultiPlate(
                versionLocal,
                new[] { pad },
                new[] { fpRebased })
        };
    }
}
