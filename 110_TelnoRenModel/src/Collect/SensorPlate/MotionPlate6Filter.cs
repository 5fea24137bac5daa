/*
 * Recognises a MotionPlate 6 among the detected sensor plate devices and merges it into one
 * compound device. Process keeps only detectable pressure pads and needs exactly one force plate
 * and one pad. The force plate must be a FurthaUsb10KgForcePlate, and the pad must be an
 * Rs232PressurePad detected as a Capacitance balance plate. On a match it returns one
 * SensorPlateDeviceMultiPlate built from SensorPlateVersion14_MotionPlate6; otherwise it returns
 * the input unchanged.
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
    public sealed class MotionPlate6Filter : SensorPlateFilter
    {
        public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
        {
            var forcePlatesFound = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();
            var pressurePadsFound = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();

            // Any count other than one of each returns the same collection instance, so the caller
            // sees no match.
            if (forcePlatesFound.Count != 1 || pressurePadsFound.Count != 1)
            {
                return sensorPlateDevices;
            }

            var forcePlate = forcePlatesFound.First();
            var pressurePad = pressurePadsFound.First();

            // All three tests must pass. An Induction pad with the same force plate fails here,
            // which keeps this filter from claiming a MotionPlate 5.
            if (forcePlate.Identifier.Type != ForcePlateDeviceType.FurthaUsb10KgForcePlate || pressurePad.Identifier.Type != PressurePadDeviceType.Rs232PressurePad || BalancePlateVersionDetector.DetectBalancePlateVersion(pressurePad.Identifier, (PressurePadVersion)null) != BalancePlateVersionEnum.Capacitance)
            {
                return sensorPlateDevices;
            }

            var sensorPlateVersion = new SensorPlateVersion14_MotionPlate6();
            // A new version object is created on each match, and its ForcePlate replaces the force
            // plate's original pairing while the identifier is kept.
            var remappedForcePlate = new SensorPlateDeviceForcePlate(forcePlate.Identifier, sensorPlateVersion.ForcePlate);
            
            return new[] { new SensorPlateDeviceMultiPlate(sensorPlateVersion, new[] { pressurePad }, new[] { remappedForcePlate }) };
        }
    }
}
