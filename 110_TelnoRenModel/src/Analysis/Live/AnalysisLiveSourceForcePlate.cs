/*
 * Pairs a force plate device with a buffer and resolved plate info so live analysis can stream
 * from it. One constructor builds the info and a new five-second ring buffer from hardware
 * settings, the sensor plate version and the device layout. The other reuses the info, routing and
 * buffer that the capture path already holds. Start and TryStart both hand the device this same
 * Buffer, so samples land where consumers of the source read them.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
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
    /// <summary>
    /// Wraps a device together with buffering for use with <see cref="ILiveAnalyzer"/>
    /// </summary>
    public sealed class AnalysisLiveSourceForcePlate : IAnalysisLiveSource
    {
        /// <summary>
        /// Held only so that Start and TryStart can forward the buffer to the device.
        /// </summary>
        private readonly IForcePlateDevice _device;

        public AnalysisLiveSourceForcePlate(
            IForcePlateDevice device,
            HardwareSettings hardwareSettings,
            ISensorPlateVersion sensorPlateVersion,
            DeviceLayoutSetting deviceLayoutSetting,
            Guid? routeLayoutPositionId = null,
            bool routedByPlan = false)
        {
            // The device is checked separately below because it is assigned to the field in the
            // same step.
            ArgumentNullException.ThrowIfNull(hardwareSettings);
            ArgumentNullException.ThrowIfNull(sensorPlateVersion);
            ArgumentNullException.ThrowIfNull(deviceLayoutSetting);

            _device = device ?? throw new ArgumentNullException(nameof(device));

            // Set before plate resolution because the identifier fallback compares layout rows
            // against Identifier.
            Identifier = device.Identifier;
            RouteLayoutPositionId = routeLayoutPositionId;
            // Routing takes effect only when routedByPlan is true and a position is present;
            // routedByPlan true with a null position still falls back to the identifier match.
            RoutedByPlan = routedByPlan;

            // Resolve plate settings: prefer explicit position from routing, fall back to identifier match.
            ForcePlateSettings? plateSettings = routedByPlan && routeLayoutPositionId.HasValue
                ? deviceLayoutSetting.ForcePlates.FirstOrDefault(f => f.LayoutDeviceId == routeLayoutPositionId.Value)
                : deviceLayoutSetting.ForcePlates.FirstOrDefault(f => f.Equals(Identifier));

            // The result may be null, and it is passed unchanged to both the info and the buffer.
            ForcePlateDeviceSettings? deviceSettings = hardwareSettings.GetForcePlateSettings(Identifier);

            Info = new ForcePlateInfo(
                device.Identifier,
                device.Address,
                sensorPlateVersion.ForcePlate,
                plateSettings,
                deviceSettings);

            // The buffer keeps a five-second window, shaped by the per-device settings and the
            // force plate version.
            Buffer = new ForcePlateDataRingBuffer(TimeSpan.FromSeconds(5), deviceSettings, sensorPlateVersion.ForcePlate);
        }

        /// <summary>
        /// Route data and info come from deviceWithInfo as they are, so live analysis sees the same
        /// layout position as capture.
        /// </summary>
        public AnalysisLiveSourceForcePlate(ForcePlateDeviceWithInfo deviceWithInfo, IForcePlateDataBuffer buffer)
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
        public IForcePlateDataBuffer Buffer { get; }

        /// <inheritdoc />
        public ForcePlateIdentifier Identifier { get; }

        /// <inheritdoc />
        public ForcePlateInfo Info { get; }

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
