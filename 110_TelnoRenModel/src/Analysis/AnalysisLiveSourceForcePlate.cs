/*
 * Wraps a force plate device as a live analysis source that exposes its identifier, descriptive
 * info and a data buffer. Start makes the device write into that buffer and returns a handle whose
 * disposal stops it. One constructor builds the info and a new ring buffer from hardware settings,
 * the sensor plate version and an optional layout. The other takes both from a device and buffer
 * that already exist.
 */
using System;
using System.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Collect;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Model.Setup;

namespace TelnoRen.Model.Analysis
{
    public class AnalysisLiveSourceForcePlate : IAnalysisLiveSource
    {
        private readonly IForcePlateDevice _device;

        public AnalysisLiveSourceForcePlate(IForcePlateDevice device, HardwareSettings hardwareSettings, ISensorPlateVersion sensorPlateVersion, DeviceLayoutSetting deviceLayoutSetting)
        {
            if (hardwareSettings == null)
                throw new ArgumentNullException(nameof(hardwareSettings));

            if (sensorPlateVersion == null)
                throw new ArgumentNullException(nameof(sensorPlateVersion));

            _device = device ?? throw new ArgumentNullException(nameof(device));
            Identifier = device.Identifier;

            // With no layout setting the layout item stays null, and the info is built without it.
            var deviceLayoutItem = deviceLayoutSetting?.ForcePlates.SingleOrDefault(
                f => f.Equals(Identifier));

            var settings = hardwareSettings.GetForcePlateSettings(Identifier);

            Info = new ForcePlateInfo(device.Identifier, device.Address,
                sensorPlateVersion.ForcePlate, 
                deviceLayoutItem,
                settings);

            // Built from the same settings and force plate version as the info above, so the
            // buffer and the info describe the plate in the same way.
            Buffer = new ForcePlateDataRingBuffer(5.s(), settings, sensorPlateVersion.ForcePlate);
        }

        public AnalysisLiveSourceForcePlate(ForcePlateDeviceWithInfo deviceWithInfo, IForcePlateDataBuffer buffer)
        {
            _device = deviceWithInfo.Device;
            Identifier = deviceWithInfo.Device.Identifier;
            // The exception names Info as its parameter, because the value comes from
            // deviceWithInfo.
            Info = deviceWithInfo.Info ?? throw new ArgumentNullException(nameof(Info));
            Buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        }


        public IForcePlateDataBuffer Buffer { get; }

        public ForcePlateIdentifier Identifier { get; }

        public ForcePlateInfo Info { get; }

        /// <summary>
        /// Each call starts the device on the same Buffer. Disposing the returned handle is what
        /// stops it.
        /// </summary>
        public IDisposable Start()
        {
            return _device.Start(Buffer);
        }
    }
}
