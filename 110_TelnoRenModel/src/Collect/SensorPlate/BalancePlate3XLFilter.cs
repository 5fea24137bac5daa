/*
 * Recognises a single Balance Plate 3XL pressure pad and swaps the device set for one pressure pad
 * device tagged with the 3XL version. When the device shape or the detected version does not
 * match, the input collection is returned unchanged.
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

public sealed class BalancePlate3XLFilter : SensorPlateFilter
{
    /// <summary>
    /// One version instance is created per filter and reused, so every device this filter returns
    /// refers to the same version object.
    /// </summary>
    private readonly SensorPlateVersion21_BalancePlate3XL _sensorPlateVersion = new SensorPlateVersion21_BalancePlate3XL();

    public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
    {
        var pressurePads = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();
        var forcePlates  = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();

        // Continues only with exactly one detectable pressure pad and no force plates.
        if (pressurePads.Count == 0 || pressurePads.Count != 1 || forcePlates.Count != 0)
        {
            return sensorPlateDevices;
        }

        var version = BalancePlateVersionDetector.DetectBalancePlateVersion(pressurePads.First().Identifier, null);
        if (version != BalancePlateVersionEnum.BalancePlate3XL)
        {
            return sensorPlateDevices;
        }

        return
        [
            new SensorPlateDevicePressurePadWithVersion(pressurePads.First().Identifier, _sensorPlateVersion)
        ];
    }
}
