/*
 * Keeps a live list of sensor plate view models in step with the plates the detection model
 * reports. Each emitted set of plates is diffed into a source list. Each added plate becomes a
 * view model through the factory, and a removed plate's view model is disposed.
 */
#region

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

#endregion

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    public class SensorPlateDevicesListVM : ReactiveObject, ISensorPlateDevicesListVM
    {
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public SensorPlateDevicesListVM(IDetectedSensorPlateDevicesModel detectedSensorPlateDevicesModel,
            ISensorPlateDeviceVMFactory sensorPlateDeviceVMFactory)
        {
            if (sensorPlateDeviceVMFactory == null) throw new ArgumentNullException(nameof(sensorPlateDeviceVMFactory));

            // DistinctUntilChanged drops an emission equal to the previous one. EditDiff then adds
            // and removes only the entries that differ from the list's contents, so unchanged
            // plates keep their existing view models.
            SensorPlateDevicesList = ObservableChangeSet.Create<SensorPlateDeviceWithHardwareDevices>(list =>
                    detectedSensorPlateDevicesModel.SensorPlateDevices
                        .DistinctUntilChanged()
                        .Subscribe(devices => list.EditDiff(devices)))
                .Transform(sensorPlateDeviceVMFactory.CreateSensorPlateDeviceVM)
                .DisposeMany()
                .AsObservableList();
        }

        public IObservableList<ISensorPlateDeviceVM> SensorPlateDevicesList { get; }

        #region Disposable Pattern

        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed) return;
            try
            {
                // Disposing the list ends the pipeline, and DisposeMany then disposes the view
                // models still held in it.
                SensorPlateDevicesList.Dispose();
                _subscriptions.Dispose();
            }
            finally
            {
                // Set in finally, so a disposal that threw is not retried on a second call.
                _isDisposed = true;
            }
        }
        #endregion
    }
}
