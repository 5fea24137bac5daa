/*
 * Builds the live analysis source for a connected data device, choosing the force-plate or
 * pressure-pad implementation from the device's runtime type. The constructor only stores the
 * hardware, debug, plate-version and layout models. Each Create call takes the Latest() plate
 * version and active layout at call time, not at construction, and hands them to the new source.
 */
using System;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware;

namespace TelnoRen.Model.Analysis
{
    public class AnalysisLiveSourceFromDeviceFactory
    {
        private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
        private readonly DebugSettings _debugSettings;
        private readonly HardwareSettings _hardwareSettings;
        private readonly ISensorPlateVersionModel _sensorPlateVersionModel;

        public AnalysisLiveSourceFromDeviceFactory(HardwareSettings hardwareSettings,
            ISensorPlateVersionModel sensorPlateVersionModel,
            IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
            DebugSettings debugSettings)
        {
            _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof (hardwareSettings));
            _sensorPlateVersionModel = sensorPlateVersionModel ?? throw new ArgumentNullException(nameof (sensorPlateVersionModel));
            _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel ?? throw new ArgumentNullException(nameof (activeSensorPlateLayoutModel));
            _debugSettings = debugSettings ?? throw new ArgumentNullException(nameof (debugSettings));
        }

        /// <summary>
        /// A null device throws ArgumentNullException. The force-plate test runs first, so a device
        /// implementing both interfaces gets a force-plate source. Debug settings reach only the
        /// pressure-pad source.
        /// </summary>
        public IAnalysisLiveSource Create(IDataDeviceModel device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof (device));

            var activeVersion =  _sensorPlateVersionModel.SensorPlateVersion.Latest();
            var deviceLayout = _activeSensorPlateLayoutModel.ActiveLayout.Latest();

            if (device is IForcePlateDevice fp)
                return new AnalysisLiveSourceForcePlate(fp, _hardwareSettings, activeVersion, deviceLayout);

            if (device is IPressurePadDevice pp)
                return new AnalysisLiveSourcePressurePad(pp, _hardwareSettings, activeVersion, _debugSettings, deviceLayout);

            // Any device that is neither kind fails here, with the device attached to the
            // exception through AddVar.
            throw new ArgumentOutOfRangeException(nameof (device), "This type of device is not supported")
                .AddVar(() => device);
        }
    }
}
