/*
 * Recognises a lone AxioForce force plate among the detected sensor plate devices and replaces the
 * whole device set with one multi-plate device carrying the matching launch pad version. Process
 * returns either its input untouched, which means the filter does not apply, or a one-element
 * collection. GetSensorPlateVersionForModel chooses the version from the plate's base model.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.SensorPlate;
public sealed class AxioForceLaunchPadFilter : SensorPlateFilter
{
    public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
    {
        var forcePlates   = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();
        var pressurePads  = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();

        // Continues only when exactly one force plate and no pressure pad remain after
        // RemoveNonDetectablePressurePlates. Devices of any other type are not looked at here and
        // are absent from a matched result.
        if (forcePlates.Count != 1 || pressurePads.Count != 0)
        {
            return sensorPlateDevices;
        }

        var localAxioForcePlates = forcePlates.Where(fp => fp.Identifier.Type == ForcePlateDeviceType.TypeAxioForceDevice).ToList();
        if (localAxioForcePlates.Count != 1)
        {
            return sensorPlateDevices;
        }

        var axioForcePlate          = localAxioForcePlates[0];
        var localAxioForceModel     = GetSensorPlateVersionForModel(axioForcePlate.Identifier);
        var localAxioMultiForcePlate = new SensorPlateDeviceForcePlate(axioForcePlate.Identifier, localAxioForceModel.ForcePlate);

        return
        [
            new SensorPlateDeviceMultiPlate(localAxioForceModel, [], [localAxioMultiForcePlate])
        ];
    }

    private static SensorPlateVersion GetSensorPlateVersionForModel(ForcePlateIdentifier identifier)
    {  
        // Lite maps to version 40 and XL to version 42. Any other base model falls to the default,
        // version 38.
        var axioForceModel = ForcePlateIdentifierAxioForce.GetDeviceModel(identifier).GetBaseModel();

        switch (axioForceModel)
        {
            case AxioForceBaseModel.AxioForceLaunchpadLite: return new SensorPlateVersion40_AxioForceLaunchPadLite();
            case AxioForceBaseModel.AxioForceLaunchpadXL: return new SensorPlateVersion42_AxioForceLaunchPadXL();
            default: return new SensorPlateVersion38_AxioForceLaunchPad();
        }
    }
}
