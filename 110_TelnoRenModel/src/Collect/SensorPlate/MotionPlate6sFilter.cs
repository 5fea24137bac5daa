/*
 * Recognises a MotionPlate 6s among the detected sensor plate devices and merges it into one
 * compound device. Process keeps only detectable pressure pads and needs exactly one force plate
 * and one pad. It requires a FurthaUsb10KgForcePlate and an Rs232PressurePad whose balance plate
 * version is detected as Force. On a match it returns a single SensorPlateDeviceMultiPlate;
 * otherwise it returns the input unchanged.
 */
using MelraLin.Collect;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;
using PressurePadVersion = MelraLin.Collect.Core.PressurePad.Versions.PressurePadVersion;

namespace TelnoRen.Model.Collect.SensorPlate
{
    using BalancePlateVersionEnum = MelraLin.Collect.Core.PressurePad.BalancePlateVersionEnum;
    public sealed class MotionPlate6sFilter : SensorPlateFilter
    {
        /// <summary>
        /// One version instance is created per filter and reused by every match, unlike the
        /// MotionPlate 5 and 6 filters, which create a new one each time.
        /// </summary>
        private readonly SensorPlateVersion20_MotionPlate6s _motionPlateVersion = new SensorPlateVersion20_MotionPlate6s();

        public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
        {
            var forcePlatesFound = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();
            var pressurePadsFound = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();

            // For example, one force plate plus two detectable pads fails here and returns the
            // input as is.
            if (forcePlatesFound.Count != 1 || pressurePadsFound.Count != 1)
            {
                return sensorPlateDevices;
            }

            var forcePlate = forcePlatesFound.First();
            var pressurePad = pressurePadsFound.First();

            // The device-type checks come first, so the version detector runs only for an Rs232
            // pad next to the expected force plate. A Capacitance result fails here and is left to
            // the MotionPlate 6 filter.
            if (forcePlate.Identifier.Type != ForcePlateDeviceType.FurthaUsb10KgForcePlate ||
                pressurePad.Identifier.Type != PressurePadDeviceType.Rs232PressurePad ||
                BalancePlateVersionDetector.DetectBalancePlateVersion(pressurePad.Identifier, (PressurePadVersion)null) != BalancePlateVersionEnum.Force)
            {
                return sensorPlateDevices;
            }

            // The pad is passed through as is, while the force plate is rebuilt with its
            // identifier and the version's ForcePlate.
            var remappedForcePlate = new SensorPlateDeviceForcePlate(forcePlate.Identifier, _motionPlateVersion.ForcePlate);

            return new[] { new SensorPlateDeviceMultiPlate(_motionPlateVersion, new[] { pressurePad }, new[] { remappedForcePlate }) };
        }
    }
}
