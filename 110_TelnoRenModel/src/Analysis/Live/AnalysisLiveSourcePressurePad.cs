/*
 * Pairs a pressure pad device with a pressure data buffer and resolved pad info for live analysis.
 * One constructor derives the pad settings, info and a new five-second buffer from hardware, debug
 * and layout settings. The other takes info, routing and buffer from an existing device-with-info.
 * Start and TryStart pass this source's Buffer to the device, so its data fills the buffer that
 * consumers read.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Setup;
using System;
using System.Linq;
using System.Reactive.Disposables;

namespace TelnoRen.Model.Analysis.Live
{
    public sealed class AnalysisLiveSourcePressurePad : IAnalysisLiveSource
    {
        /// <summary>
        /// Used only to forward Start and TryStart calls with this source's buffer.
        /// </summary>
        private readonly IPressurePadDevice _device;

        public AnalysisLiveSourcePressurePad(
            IPressurePadDevice device,
            HardwareSettings hardwareSettings,
            ISensorPlateVersion sensorPlateVersion,
            DebugSettings debugSettings,
            DeviceLayoutSetting deviceLayoutSetting,
            IPressurePadLayout pressurePadLayout,
            Guid? routeLayoutPositionId = null,
            bool routedByPlan = false)
        {
            // All settings objects are required here, unlike the layout position, which may be
            // null.
            ArgumentNullException.ThrowIfNull(hardwareSettings);
            ArgumentNullException.ThrowIfNull(sensorPlateVersion);
            ArgumentNullException.ThrowIfNull(debugSettings);
            ArgumentNullException.ThrowIfNull(deviceLayoutSetting);
            ArgumentNullException.ThrowIfNull(pressurePadLayout);

            _device = device ?? throw new ArgumentNullException(nameof(device));

            // Assigned before pad resolution because the identifier fallback compares against it.
            Identifier = device.Identifier;
            RouteLayoutPositionId = routeLayoutPositionId;
            RoutedByPlan = routedByPlan;

            var pressurePadVersion = sensorPlateVersion.PressurePad;
            // Taken by device identifier and passed only into the info; the buffer below does not
            // use it.
            PressurePadDeviceSettings deviceSettings = hardwareSettings.GetPressurePadSettings(device.Identifier);

            // Resolve plate settings: prefer explicit position from routing, fall back to identifier match.
            PressurePadSettings? padSettings = routedByPlan && routeLayoutPositionId.HasValue
                ? deviceLayoutSetting.PressurePads.FirstOrDefault(f => f.LayoutDeviceId == routeLayoutPositionId.Value)
                : deviceLayoutSetting.PressurePads.SingleOrDefault(f => f.Equals(Identifier));

            // With routing, the first layout row whose LayoutDeviceId equals the position wins.
            // Without it, SingleOrDefault throws if two rows match the identifier, and gives null
            // if none match.
            Info = new PressurePadInfo(
                device.Identifier,
                device.Address,
                pressurePadVersion,
                padSettings,
                deviceSettings);

            // Sized from the pad layout over a five-second window, with multipliers taken from the
            // debug settings.
            Buffer = new PressureDataRingBuffer(
                pressurePadLayout,
                TimeSpan.FromSeconds(5),
                debugSettings.PressurePadMultiplierSettings);
        }

        /// <summary>
        /// Reuses the capture path's buffer and routing, so live analysis reads the same data and
        /// layout position as capture.
        /// </summary>
        public AnalysisLiveSourcePressurePad(PressurePadDeviceWithInfo deviceWithInfo, IPressureDataBuffer buffer)
        {
            _device = deviceWithInfo.Device;
            Identifier = deviceWithInfo.Device.Identifier;

            Info = deviceWithInfo.Info ?? throw new ArgumentNullException(nameof(Info));
            Buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
            RouteLayoutPositionId = deviceWithInfo.RouteLayoutPositionId;
            RoutedByPlan = deviceWithInfo.RoutedByPlan;
        }

        #region IAnalysisLiveSource Impl

        /// <inheritdoc />
        public IPressureDataBuffer Buffer { get; }

        /// <inheritdoc />
        public PressurePadIdentifier Identifier { get; }

        /// <inheritdoc />
        public PressurePadInfo Info { get; }

        /// <inheritdoc />
        public Guid? RouteLayoutPositionId { get; }

        /// <inheritdoc />
        public bool RoutedByPlan { get; }

        /// <inheritdoc />
        public IDisposable Start() => _device.Start(Buffer);

        /// <inheritdoc />
        public IDisposable TryStart() => _device.TryStart(Buffer);

        #endregion IAnalysisLiveSource Impl
    }
}
