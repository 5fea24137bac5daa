/*
 * A pressure-pad hardware system that plays back recorded samples instead of talking to hardware.
 * It exposes one fake device through a fake connectivity service. The device's identifier is a
 * random number, with a suffix for some pad versions. Its streamer factory builds data-driven
 * streamers that all read the same data source and use the same clock factory. Availability
 * follows a dummy initializer's Initialized value, and StartInitialization triggers that
 * initializer. Dispose releases only the connectivity service.
 */
using System;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils;
using MelraLin.Utils.Time;
using ReactiveUI;
using TelnoRen.Collect.HardwareVersions;
using RandomM = MelraLin.Utils.ThreadSafeRandom;

namespace MelraLin.Collect.Core.PressurePad
{
    public class HardwareSystemPressurePadFromData : IHardwareSystemPressurePad
    {
        private readonly IPressurePadConnectivityService _connectivityService;
        private bool _isDisposed;

        public HardwareSystemPressurePadFromData(PressurePadDeviceType deviceType, PressurePadVersion pressurePadVersion, DataSource<RawPressureSample> data, IPrecisionClockFactory clockFactory)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (clockFactory == null)
            {
                throw new ArgumentNullException("clockFactory");
            }

            Initializer = new HardwareSystemInitializerDummy();
            Types = new[] { deviceType };
            
            // The lambda captures deviceType, data and clockFactory, so every streamer the factory
            // makes shares them and differs only by id.
            StreamerFactory = new HardwareSystemStreamerFactoryGeneric<PressurePadIdentifier, IPressurePadStreamer>(id => new PressurePadStreamerDataDriven(deviceType, data, id, clockFactory));

            // The random part means two instances will usually get different identifiers.
            string identifier = CreateFakeIdentifier(deviceType, pressurePadVersion);
            // The connection info pairs the fake identifier with a fixed address text, both tagged
            // with the same device type.
            var connectionInfo = new PressurePadConnectionInfo(deviceType, new PressurePadIdentifier(identifier, deviceType), new PressurePadAddress("Fake device address", deviceType));
            _connectivityService = new HardwareSystemConnectivityServicePressurePadFake(deviceType, new[] { connectionInfo });
        }
        /// <summary>
        /// For example, if Next returns 12345: version 06 gives "12345-6.0", versions 10 to 12 give
        /// "12345-7.0". Any other version gives "12345". A null version also gives "12345", because
        /// type patterns never match null.
        /// </summary>
        private string CreateFakeIdentifier(PressurePadDeviceType deviceType, PressurePadVersion pressurePadVersion)
        {
            var rand = RandomM.Random.Next().ToString();
            switch (pressurePadVersion)
            {
                case PressurePadVersion06_SensorEdge_BalancePlate2_980By500 _:
                    return $"{rand}-6.0";
                case PressurePadVersion10_SensorEdge_BalancePlate3_986By505 _:
                case PressurePadVersion11_SensorEdge_BalancePlate3s _:
                case PressurePadVersion12_SensorEdge_BalancePlate3XL _:
                    return $"{rand}-7.0";
                default:
                    return rand;
            }
        }

        public IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress> ConnectivityService
        {
            get { return _connectivityService; }
        }

        public IHardwareSystemInitializer Initializer { get; }

        /// <summary>
        /// WhenAnyValue emits the current Initialized value and then each change.
        /// </summary>
        public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

        public void StartInitialization() => Initializer.Initialize();

        public IHardwareSystemStreamerFactory<PressurePadIdentifier, IPressurePadStreamer> StreamerFactory { get; }

        public PressurePadDeviceType[] Types { get; }
        
        /// <summary>
        /// The initializer and streamer factory are not disposed here. The flag is set in finally,
        /// so a second call does nothing.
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
