/*
 * Merges the device lists of four models into one live list of IDataDeviceModel. Force plate,
 * pressure pad, launch monitor and video devices are each cast to the common interface and
 * combined, so items from any of the sources appear in Devices. When an active sensor plate layout
 * model is supplied, the force plate devices are shown or hidden as a group according to the
 * current plate version. The combined list is built once in the constructor and released by
 * Dispose.
 */
using System;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;

namespace TelnoRen.Model.Hardware
{
    public sealed class HardwareDevicesAggregatorModel: IHardwareDevicesAggregatorModel
    {
        private readonly IObservableList<IDataDeviceModel> _devices;
        private bool _isDisposed;

        public HardwareDevicesAggregatorModel(
            IForcePlateDevicesModel forcePlateDevicesModel,
            IPressurePadDevicesModel pressurePadDevicesModel,
            ILaunchMonitorDevicesModel lmDevicesModel,
            IVideoDevicesModel videoDevicesModel,
            IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel = null
            )
        {
            var scaleDevices =
                forcePlateDevicesModel
                    .Devices
                    .Connect()
                    .Transform(o => (IDataDeviceModel)o);
            
            if (activeSensorPlateLayoutModel != null)
            {
                // Yields true unless the current version is pressure-pad only. A null value or
                // null version counts as not pad-only, so force plates stay listed.
                // StartWith(true) keeps them listed before any layout arrives, and
                // DistinctUntilChanged re-runs the filter only when the answer flips.
                var useForcePlate =
                    activeSensorPlateLayoutModel
                        .SensorPlateVersionWithLayoutLive
                        .Select(v => !(v?.Version?.IsPressurePadOnly() ?? false))
                        .StartWith(true)
                        .DistinctUntilChanged()
                        .Select(uses => new Func<IDataDeviceModel, bool>(_ => uses));

                scaleDevices =
                    scaleDevices
                        .Filter(useForcePlate);
            }

            var padDevices =
                pressurePadDevicesModel.Devices
                    .Connect()
                    .Transform(o => (IDataDeviceModel)o);

            var videoDevices = videoDevicesModel.Devices
                .Connect()
                .Transform(o => (IDataDeviceModel)o);

        
            var lmDevices = lmDevicesModel.Devices
                .Connect()
                .Transform(o => (IDataDeviceModel)o);

        

            // AsObservableList subscribes to the combined stream and holds its result, and
            // disposing _devices ends that subscription.
            _devices = scaleDevices
                .Or(padDevices, videoDevices, lmDevices)
                .AsObservableList();
        }

        public IObservableList<IDataDeviceModel> Devices => _devices;
        
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _devices.Dispose();
            }
            finally
            {
                // Set in finally so that a Dispose which throws is not retried by a second call.
                _isDisposed = true;
            }
        }
    }
}
