/*
 * Recognises a MotionPlate 5 among the detected sensor plate devices and merges it into one
 * compound device. Process keeps only detectable pressure pads and needs exactly one force plate
 * and one pad. The force plate must be a FurthaUsb10KgForcePlate and the pad must be detected as
 * an Induction balance plate. On a match it returns a single SensorPlateDeviceMultiPlate;
 * otherwise it returns the input collection unchanged.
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
    public sealed class MotionPlate5Filter : SensorPlateFilter
    {
        public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
        {
            var forcePlatesFound = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();
            var pressurePadsFound = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();

            // With two force plates, or none, the same collection instance is handed back, which
            // tells the caller this filter did not match.
            if (forcePlatesFound.Count != 1 || pressurePadsFound.Count != 1)
            {
                return sensorPlateDevices;
            }

            var forcePlate = forcePlatesFound.First();
            var pressurePad = pressurePadsFound.First();

            // Unlike the MotionPlate 6 filters, this check does not test the pad's device type,
            // and it passes the PressurePadVersion argument as null.
            if (forcePlate.Identifier.Type != ForcePlateDeviceType.FurthaUsb10KgForcePlate || BalancePlateVersionDetector.DetectBalancePlateVersion(pressurePad.Identifier, (PressurePadVersion)null) != BalancePlateVersionEnum.Induction)
            {
                return sensorPlateDevices;
            }

            var sensorPlateVersion = new SensorPlateVersion08_MotionPlate5();
            // The force plate keeps its identifier but is paired with the ForcePlate taken from
            // the MotionPlate 5 version object.
            var remappedForcePlate = new SensorPlateDeviceForcePlate(forcePlate.Identifier, sensorPlateVersion.ForcePlate);
            
            return new[] { new SensorPlateDeviceMultiPlate(sensorPlateVersion, new[] { pressurePad }, new[] { remappedForcePlate }) };
        }
    }
}
