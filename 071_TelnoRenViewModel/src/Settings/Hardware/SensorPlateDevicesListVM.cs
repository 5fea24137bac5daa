/*
 * Keeps a live list of sensor plate view models that follows the detected devices model, and shows
 * a toast for each plate that appears or disappears. Each snapshot of filtered devices is diffed
 * against the current list, so only added and removed items are touched and remaining plates keep
 * their view models. Disposing the list stops the pipeline.
 */
using System;
using System.Reactive.Linq;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using ReactiveUI;
using DynamicData;

namespace TelnoRen.ViewModel.Settings.Hardware
{
    /// <summary>
    ///     The model of the page in which the list of hardware devices is viewed in.
    /// </summary>
    public sealed class SensorPlateDevicesListVM : ReactiveObject, ISensorPlateDevicesListVM
    {
        private readonly DisposableGroup _subscriptions = new DisposableGroup();
        private bool _isDisposed;

        public SensorPlateDevicesListVM(IDetectedSensorPlateDevicesModel detectedSensorPlateDevicesModel,
            ISensorPlateDeviceVMFactory sensorPlateDeviceVMFactory, IToastVM toastVM)
        {
            ArgumentNullException.ThrowIfNull(sensorPlateDeviceVMFactory);

            // EditDiff turns each snapshot into adds and removes by equality with the current
            // contents, so a snapshot equal to the last one changes nothing. DisposeMany disposes
            // each view model once it leaves the list.
            SensorPlateDevicesList = ObservableChangeSet.Create<SensorPlateDeviceWithHardwareDevices>(v =>
                    detectedSensorPlateDevicesModel.FilteredSensorPlateDevices
                        .DistinctUntilChanged()
                        .Subscribe(f => v.EditDiff(f)))
                .Transform(sensorPlateDeviceVMFactory.CreateSensorPlateDeviceVM)
                .OnItemAdded(v=>toastVM.ShowToast(Loc.Service.GetFormattedString("Toast.SensorPlate.Connected",v.Name)))
                .OnItemRemoved(v=>toastVM.ShowToast(Loc.Service.GetFormattedString("Toast.SensorPlate.Disconnected",v.Name)))
                .DisposeMany()
                .AsObservableList();
        }

        public IObservableList<ISensorPlateDeviceVM> SensorPlateDevicesList { get; }

        public void Dispose()
        {
            // Repeat calls return early, and the flag is set in finally so that a failing first
            // call is not retried.
            if (_isDisposed)
            {
                return;
            }
            try
            {
                SensorPlateDevicesList.Dispose();
                _subscriptions.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
