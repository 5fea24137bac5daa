/*
 * Wraps a pressure pad as a live analysis source, holding the device, its identifier, a
 * PressurePadInfo and the buffer that receives its data. One constructor builds the info and a
 * fresh ring buffer from settings. The other reuses an info and buffer supplied by the caller.
 * Start hands the buffer to the device and returns the device's handle.
 */
using System;
using System.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Collect;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Model.Setup;

namespace TelnoRen.Model.Analysis
{
    public class AnalysisLiveSourcePressurePad : IAnalysisLiveSource
    {
        private readonly IPressurePadDevice _device;

        /// <summary>
        /// Device, hardware settings, plate version and debug settings must be non-null. The layout
        /// setting may be null, which leaves padSettings null in the info.
        /// </summary>
        public AnalysisLiveSourcePressurePad(IPressurePadDevice device,
            HardwareSettings hardwareSettings,
            MelraLin.Collect.Core.SensorPlate.Versions.ISensorPlateVersion sensorPlateVersion,
            DebugSettings debugSettings,
            DeviceLayoutSetting deviceLayoutSetting)
        {
            if (hardwareSettings is null)
                throw new ArgumentNullException(nameof (hardwareSettings));

            if (sensorPlateVersion is null)
                throw new ArgumentNullException(nameof (sensorPlateVersion));

            if (debugSettings is null)
                throw new ArgumentNullException(nameof (debugSettings));

            _device = device ?? throw new ArgumentNullException(nameof (device));
            Identifier = device.Identifier;

            var pressurePadHardware = sensorPlateVersion.PressurePad;
            var devSettings = hardwareSettings.GetPressurePadSettings(device.Identifier);
            // SingleOrDefault yields null when no layout pad entry equals the identifier and
            // throws if more than one does.
            var padSettings = deviceLayoutSetting?.PressurePads.SingleOrDefault(f => f.Equals(Identifier));

            Info = new PressurePadInfo(device.Identifier,
                device.Address,
                pressurePadHardware,
                padSettings,
                devSettings);

            //Note: we use 5 s. buffer size to ensure that, even with load and setup, the user can't accidentally lose data during the run
            Buffer = new PressureDataRingBuffer(pressurePadHardware, 5.s(), debugSettings.PressurePadMultiplierSettings);
        }

        /// <summary>
        /// Takes the device's info and the buffer as given instead of building them from settings.
        /// A null Info or buffer throws.
        /// </summary>
        public AnalysisLiveSourcePressurePad(PressurePadDeviceWithInfo deviceWithInfo, IPressureDataBuffer buffer)
        {
            _device = deviceWithInfo.Device;
            Identifier = deviceWithInfo.Device.Identifier;
            Info = deviceWithInfo.Info ?? throw new ArgumentNullException(nameof (Info));
            Buffer = buffer ?? throw new ArgumentNullException(nameof (buffer));
        }
        
        public IPressureDataBuffer Buffer { get; }

        public PressurePadIdentifier Identifier { get; }
        
        public PressurePadInfo Info { get; }

        /// <summary>
        /// Each call passes the same Buffer to the device, and the IDisposable returned is whatever
        /// the device gives back.
        /// </summary>
        public IDisposable Start()
        {
            return _device.Start(Buffer);
        }
    }
}
