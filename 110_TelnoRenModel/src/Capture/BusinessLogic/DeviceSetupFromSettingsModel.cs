/*
 * Builds a DeviceSetup stream from the sensor plate version and the active layout models. Once
 * both sources have emitted, any new value from either is combined with the latest value of the
 * other by DeviceSetupHelper.FromSensorPlateVersion. Replay(1) makes the stream hot and keeps the
 * most recent setup, so a late subscriber gets it at once. An ArgumentNullException raised in the
 * chain is logged and then ends the stream without an error. Dispose drops the connection once.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Setup;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Capture.BusinessLogic
{
    public sealed class DeviceSetupFromSettingsModel : IDeviceSetupModel
    {
        private readonly IConnectableObservable<DeviceSetup> _setup;
        private readonly IDisposable _setupObs;
        private bool _isDisposed;
      
        public DeviceSetupFromSettingsModel(
            ISensorPlateVersionModel sensorPlateVersionModel,  
            IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel)
        {
            
            if (sensorPlateVersionModel == null)
            {
                throw new ArgumentNullException(nameof(sensorPlateVersionModel));
            }

            if (activeSensorPlateLayoutModel == null)
            {
                throw new ArgumentNullException(nameof(activeSensorPlateLayoutModel));
            }

            _setup = sensorPlateVersionModel
                .SensorPlateVersion
                .CombineLatest(
                    activeSensorPlateLayoutModel.ActiveLayout, 
                    DeviceSetupHelper.FromSensorPlateVersion)
                .Catch((ArgumentNullException e) =>
                {
                    Log.Model.Error(e, "Error when listening to sensorplate version and active layout");
                    return Observable.Empty<DeviceSetup>();
                })
                .Replay(1);

            // Connecting in the constructor starts listening to both sources before anyone
            // subscribes; the handle is kept so Dispose can stop it.
            _setupObs = _setup.Connect();
        }

        public IObservable<DeviceSetup> Setup => _setup;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _setupObs.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }


        }
    }
}
