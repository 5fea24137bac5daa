/*
 * Recognises a single Balance Plate 2 pressure pad and swaps the device set for one pressure pad
 * device tagged with SensorPlateVersion06_BalancePlate2. When the device shape or the detected
 * version does not match, the input collection is returned unchanged.
 */
using System.Linq;
using MelraLin.Collect;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.SensorPlate;

using BalancePlateVersionEnum = MelraLin.Collect.Core.PressurePad.BalancePlateVersionEnum;

public sealed class BalancePlate2Filter : SensorPlateFilter
{
    public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
    {
        var pressurePads = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();
        var forcePlates  = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();

        // Continues only with exactly one detectable pressure pad and no force plates. For
        // example, one pad plus one force plate returns the input as it is.
        if (pressurePads.Count == 0 || pressurePads.Count != 1 || forcePlates.Count != 0)
        {
            return sensorPlateDevices;
        }

        var version = BalancePlateVersionDetector.DetectBalancePlateVersion(pressurePads.First().Identifier, null);
        if (version != BalancePlateVersionEnum.BalancePlate2)
        {
            return sensorPlateDevices;
        }

        // A new version object is created on each matching call.
        var sensorPlateVersion = new SensorPlateVersion06_BalancePlate2();
        return
        [
            new SensorPlateDevicePressurePadWithVersion(pressurePads.First().Identifier, sensorPlateVersion)
        ];
    }
}
