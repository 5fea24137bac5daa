/*
 * Recognises a pair of system force plates with no pressure pads and replaces the device set with
 * one baseball multi-plate device. That device holds both plates, rebuilt with the baseball
 * version's force plate settings. Any other arrangement returns the input unchanged.
 */
using System.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.SensorPlate;
public sealed class BaseballFilter : SensorPlateFilter
{
    public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
    {
        var forcePlates  = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();
        var pressurePads = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();

        if (forcePlates.Count != 2 || pressurePads.Count != 0)
        {
            return sensorPlateDevices;
        }

        var forcePlatesSystem = forcePlates.Where(v => v.Identifier.Type == ForcePlateDeviceType.TypeSystemForcePlates).ToList();
        // Because exactly two force plates are present at this point, this check passes only when
        // both are system force plates. If even one is of another type, the input is returned.
        if (forcePlatesSystem.Count < 2)
        {
            return sensorPlateDevices;
        }
        var sensorPlateVersion = new SensorPlateVersion18_Baseball();
        // Ordering by string id makes the plate order independent of the input order: ids "B" then
        // "A" come out as "A", "B".
        var localForcePlates   = forcePlatesSystem.Take(2).OrderBy(fp => fp.Identifier.ToStringId()).Select(fp => new SensorPlateDeviceForcePlate(fp.Identifier, sensorPlateVersion.ForcePlate)).ToList();
        return
        [
            new SensorPlateDeviceMultiPlate(sensorPlateVersion, [], localForcePlates)
        ];
    }
}
