/*
 * Combines two AxioForce plates into one dual multi-plate device. It acts only when there are
 * exactly two force plates and no detectable pressure pads. Both plates must be AxioForce and must
 * reduce to the same base model. The base model then selects the dual version, and each plate is
 * rebuilt with that version's force plate. The plates are sorted by string id so every run assigns
 * them the same way.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Collect.SensorPlate
{
    /// <summary>
    /// Creates a multi-plate device that has two Axio force plates.
    /// </summary>
    public sealed class DualAxioForceLaunchPadFilter : SensorPlateFilter
    {
        public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
        {
            List<SensorPlateDeviceForcePlate> forcePlates = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();
            List<SensorPlateDevicePressurePad> pressurePlates = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();

            // Pressure pads are filtered for detectability first, so a non-detectable pad does not
            // block pairing.
            if (forcePlates.Count != 2 || pressurePlates.Count != 0)
            {
                return sensorPlateDevices;
            }

            List<SensorPlateDeviceForcePlate> axioForcePlates = forcePlates.Where(fp => fp.Identifier.Type == ForcePlateDeviceType.AxioForce).ToList();

            // The count is already two, so this passes only when both plates are AxioForce.
            if (axioForcePlates.Count != 2)
            {
                return sensorPlateDevices;
            }

            // both plates must share the same base model (eg Lite, LaunchPad, or LaunchPad XL)
            AxioForceDeviceModel axioForceDeviceModel1 = ForcePlateIdentifierAxioForce.GetDeviceModel(axioForcePlates[0].Identifier);
            // Each identifier is decoded to a device model and then reduced to a base model, so
            // different device models that share a base can still be paired.
            AxioForceDeviceModel axioForceDeviceModel2 = ForcePlateIdentifierAxioForce.GetDeviceModel(axioForcePlates[1].Identifier);

            AxioForceBaseModel axioBaseModel1 = axioForceDeviceModel1.GetBaseModel();
            AxioForceBaseModel axioBaseModel2 = axioForceDeviceModel2.GetBaseModel();

            // Mixed base models, such as Lite with XL, are left unchanged.
            if (axioBaseModel1 != axioBaseModel2)
            {
                // don't create a multi plate
                return sensorPlateDevices;
            }

            // For example, Lite maps to version 41, XL to version 43, and any other base model to
            // version 39.
            DualForceSensorPlateVersion sensorPlateVersion = GetDualSensorPlateVersionForModel(axioBaseModel1);

            // sort all devices by name so they are assigned in the same order always
            List<SensorPlateDeviceForcePlate> orderForcePlates = axioForcePlates.OrderBy(fp => fp.Identifier.ToStringId()).Select(fp => new SensorPlateDeviceForcePlate(fp.Identifier, sensorPlateVersion.ForcePlate)).ToList();

            // The result replaces the whole input with a single device that has an empty pad list.
            return new SensorPlateDeviceMultiPlate[] { new SensorPlateDeviceMultiPlate(sensorPlateVersion, System.Array.Empty<SensorPlateDevicePressurePad>(), orderForcePlates) };
        }

        private static DualForceSensorPlateVersion GetDualSensorPlateVersionForModel(AxioForceBaseModel baseModel)
        {
            // The default arm catches every value other than Lite and XL.
            return baseModel switch
            {
                AxioForceBaseModel.Lite => new SensorPlateVersion41_AxioForceLaunchPadLiteDual(),
                AxioForceBaseModel.XL => new SensorPlateVersion43_AxioForceLaunchPadXLDual(),
                _ => new SensorPlateVersion39_AxioForceLaunchPadDual()
            };
        }
    }
}
