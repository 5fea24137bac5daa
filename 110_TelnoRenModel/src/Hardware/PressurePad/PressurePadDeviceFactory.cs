/*
 * Creates PressurePadDevice instances for a pad identifier, giving each one the connectivity
 * model, the hardware section of the settings and the application paths captured at construction.
 */
using System;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.PressurePad;
using MotionCatalyst.Settings;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Hardware.PressurePad
{
    public sealed class PressurePadDeviceFactory : IHardwareDeviceFactory<PressurePadIdentifier, IPressurePadDevice>
    {
        private readonly IApplicationPaths _applicationPaths;
        private readonly IPressureDeviceConnectivityModel _deviceConnectivityModel;
        private readonly ISettingsModel _settings;

        public PressurePadDeviceFactory(ISettingsModel settings, IApplicationPaths applicationPaths, IPressureDeviceConnectivityModel deviceConnectivityModel)
        {
            // Each dependency is checked here, so a missing one fails when the factory is built
            // rather than on the first Create call.
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
            _deviceConnectivityModel = deviceConnectivityModel ?? throw new ArgumentNullException(nameof(deviceConnectivityModel));
        }

        public IPressurePadDevice Create(PressurePadIdentifier id)
        {
            // A new device is built on every call, and the identifier is passed on as given.
            return new PressurePadDevice(id, _deviceConnectivityModel, _settings.Hardware, _applicationPaths);
        }
    }
}
