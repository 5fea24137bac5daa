/*
 * Builds a force plate hardware system that replays a recorded source of raw force samples instead
 * of reaching hardware. The constructor wires a dummy initializer, a streamer factory that gives
 * each requested identifier a data-driven streamer over the same data and clock factory with
 * ZeroLevelMethod.Skip, and a fake connectivity service listing exactly one device. IsAvailable
 * follows the initializer's Initialized property.
 */
using System;
using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Time;
using ReactiveUI;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.ForcePlate
{
    public sealed class HardwareSystemForcePlateFromData : IHardwareSystemForcePlate
    {
        private readonly IForcePlateConnectivityService _connectivityService;
        private bool _isDisposed;

        public HardwareSystemForcePlateFromData(
            DataSource<RawForceSample> data,
            ForcePlateDeviceType deviceType,
            IPrecisionClockFactory clockFactory)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (clockFactory == null)
            {
                throw new ArgumentNullException(nameof(clockFactory));
            }

            Types = new[] { deviceType };
            Initializer = new HardwareSystemInitializerDummy();
            StreamerFactory = new HardwareSystemStreamerFactoryGeneric<ForcePlateIdentifier, IForcePlateStreamer>(
                id => new ForcePlateStreamerDataDriven(id, data, clockFactory, ZeroLevelMethod.Skip));

            // A fresh Guid per instance, so the single listed device has a different identifier
            // each time the system is built.
            var deviceId = Guid.NewGuid().ToString();
            var connection = new ForcePlateConnectionInfo(deviceType, new ForcePlateIdentifier(deviceId, deviceType), new ForcePlateAddress("Fake device address", deviceType));
            _connectivityService = new HardwareSystemConnectivityServiceForcePlateFake(deviceType, connection);
        }

        public IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress> ConnectivityService => _connectivityService;

        public IHardwareSystemInitializer Initializer { get; }

        /// <summary>
        /// Each read creates a new observable of the initializer's Initialized value through
        /// WhenAnyValue.
        /// </summary>
        public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

        public void StartInitialization() => Initializer.Initialize();

        public IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer> StreamerFactory { get; }

        public ForcePlateDeviceType[] Types { get; }

        /// <summary>
        /// Only the connectivity service is disposed here; the flag is set in finally, so a dispose
        /// that throws is not retried on a later call.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            try
            {
                _connectivityService.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
