/*
 * Maps the wrapper's sensor plate device to a display name by switching on its runtime type.
 * Versioned pressure pads are named only when their version equals one of two cached versions,
 * multi plates use their version's name, and plain pressure pads and force plates get fixed
 * labels. Anything unmatched, including a null device, ends in NotFoundException.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Model.Interfaces;

namespace MelraLin.MotionCatalyst.BusinessLogic.SensorPlate
{
    public static class SensorPlateNameFactory
    {
        /// <summary>
        /// Created once and reused as comparison targets and name sources.
        /// </summary>
        private static readonly SensorPlateVersion BalancePlate2 = new SensorPlateVersion06_BalancePlate2();
        private static readonly SensorPlateVersion BalancePlate3 = new SensorPlateVersion13_BalancePlate3();

        public static string Generate(SensorPlateDeviceWithHardwareDevices filteredHwSensorPlateDeviceVM)
        {
            var sensorPlateDevice = filteredHwSensorPlateDeviceVM.SensorPlateDevice;

            switch (sensorPlateDevice)
            {
                case SensorPlateDevicePressurePadWithVersion pad:
                    if (pad.SensorPlateVersion.Equals(BalancePlate3))
                        return BalancePlate3.Name;
                    if (pad.SensorPlateVersion.Equals(BalancePlate2))
                        return BalancePlate2.Name;

                    // An unrecognised pad version exits the switch and throws, instead of falling
                    // back to the "Pressure pad" label.
                    break;
                case SensorPlateDevicePressurePad _:
                    return "Pressure pad";
                case SensorPlateDeviceForcePlate _:
                    return "Force Plate";
                case SensorPlateDeviceMultiPlate multiPlate:
                    return multiPlate.SensorPlateVersion.Name;
            }

            throw new NotFoundException("Could not find a name for the sensor plate");
        }
    }
}
