/*
 * Keeps a live list of sensor plate view models that mirrors the detected devices. Each new
 * snapshot of filtered devices is diffed against the current contents, so only added and removed
 * items produce changes. Added descriptors become view models through the factory, connect and
 * disconnect toasts use the view model's `Name`, and removed view models are disposed. `Dispose`
 * tears the list down once and ignores later calls.
 */
using DynamicData;

using ReactiveUI;

using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

using System;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Settings.Hardware
{
    public sealed class SensorPlateDevicesListVM : ReactiveObject, ISensorPlateDevicesListVM, IDisposable
    {
        private readonly DisposableGroup _subscriptions = new DisposableGroup();

        public SensorPlateDevicesListVM(IDetectedSensorPlateDevicesModel detectedSensorPlateDevicesModel,
                                        ISensorPlateDeviceVMFactory sensorPlateDeviceVMFactory,
                                        IToastVM toastVM)
        {
            ArgumentNullException.ThrowIfNull(sensorPlateDeviceVMFactory);

            // `DistinctUntilChanged` drops a snapshot equal to the previous one, and `EditDiff`
            // turns the rest into adds and removes; for example, {A,B} followed by {B,C} removes A
            // and adds C, so B's view model is kept. `Transform` runs the factory only for added
            // items, `DisposeMany` disposes removed view models and the remaining ones on
            // teardown, and `AsObservableList` subscribes at once.
            SensorPlateDevicesList = ObservableChangeSet.Create<SensorPlateDeviceWithHardwareDevices>(v =>
                                                                    detectedSensorPlateDevicesModel.FilteredSensorPlateDevices
                                                                                                   .DistinctUntilChanged()
                                                                                                   .Subscribe(f => v.EditDiff(f)))
                                                                    .Transform(sensorPlateDeviceVMFactory.CreateSensorPlateDeviceVM)
                                                                    .OnItemAdded(v => toastVM.ShowToast($"{v.Name} was connected"))
                                                                    .OnItemRemoved(v => toastVM.ShowToast($"{v.Name} was disconnected"))
                                                                    .DisposeMany()
                                                                    .AsObservableList();
        }

        public IObservableList<ISensorPlateDeviceVM> SensorPlateDevicesList { get; }

        private bool _isDisposed;

        public void Dispose()
        {
            // A second call returns immediately.
            if (_isDisposed) { return; }

            try
            {
                SensorPlateDevicesList.Dispose();
                _subscriptions.Dispose();
            }
            finally
            {
                // The flag is set in `finally`, so a disposal that throws is not retried by a
                // later call.
                _isDisposed = true;
            }
        }
    }
}
