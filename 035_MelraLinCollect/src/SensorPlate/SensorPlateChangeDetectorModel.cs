/*
 * Reports whether a sensor plate change appears to be under way, as a boolean stream that starts
 * false. A USB device that passes the name filter and is added pushes true and starts a timeout
 * that pushes false after 30 seconds. Any change set from the force plate connectivity model
 * pushes false at once. Both subscriptions and every timer sit in one composite disposable, so
 * Dispose stops them before it disposes the subject.
 */
using MelraLin.Collect.Core.ForcePlate;
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using System.Reactive.Linq;
using TelnoRen.Utilities;

namespace MelraLin.Collect.SensorPlate
{
   public sealed class SensorPlateChangeDetectorModel : IDisposable
   {
      private readonly CompositeDisposable _disposables;
      private readonly TimeSpan _maxWaitTimeForChanges;
      private readonly BehaviorSubject<bool> _sensorPlateChangeInProgress;

      private const string WindowsDevicesErrorMessage = "SensorPlateChangeDetector.ctor(): Error when listening on the WindowsDevices property";

      private readonly TimeSpan _defaultMaxWaitTimeInMsForChanges = TimeSpan.FromSeconds(30);

      public SensorPlateChangeDetectorModel(
         IForceDeviceConnectivityModel modelConnectivity,
         IWindowsDeviceModel windowsDeviceModel)
      {
         if (modelConnectivity == null)
         {
            throw new ArgumentNullException(nameof(modelConnectivity));
         }

         _maxWaitTimeForChanges = _defaultMaxWaitTimeInMsForChanges;

         _disposables = new CompositeDisposable();
         // Starts false, so a new subscriber sees no change in progress until a matching device is
         // added.
         _sensorPlateChangeInProgress = new BehaviorSubject<bool>(false);
         // Only devices that pass FilterDevice reach ProcessWindowsDeviceChanges.
         _disposables.Add(windowsDeviceModel.CreateDeviceChangeSet(MelraLin.Win32.DeviceManagement.DeviceClasses.DeviceInterfaceClasses.UsbDevice, FilterDevice)
            .SubCatchLog(ProcessWindowsDeviceChanges));

         _disposables.Add(modelConnectivity.AvailableDevices.Connect().Subscribe(ProcessForcePlateConnectivityChange));
      }

      public IObservable<bool> SensorPlateChangeInProgress => _sensorPlateChangeInProgress;

      public void Dispose()
      {
         _disposables.Dispose();
         _sensorPlateChangeInProgress.Dispose();
      }

      private static bool FilterDevice(DeviceInfo deviceInfo)
      {
         // The comparison ignores case, so any casing of this name matches.
         return deviceInfo.FriendlyNameOrDescription.Equals("USB Serial Converter", StringComparison.OrdinalIgnoreCase);
      }

      private void ProcessForcePlateConnectivityChange(IChangeSet<ForcePlateIdentifier> deviceChanges)
      {
         Log.Collect.Debug($"Processing force plate change. {deviceChanges}");

         // Any force plate list change, whether an add or a remove, ends the in-progress state.
         _sensorPlateChangeInProgress.OnNext(false);
      }

      private void ProcessWindowsDeviceChanges(IChangeSet<DeviceInfo> deviceChanges)
      {
         foreach (var change in deviceChanges)
         {
            Log.Collect.Debug($"{change}");

            // Removals and other change reasons leave the state as it is.
            if (change.Reason == ListChangeReason.Add)
            {
               // Each add starts its own timer, and the first timer to fire sets false even while
               // timers from later adds are still waiting.
               _disposables.Add(Observable.Timer(_maxWaitTimeForChanges).Subscribe(
                  _ =>
                  {
                     Log.Collect.Debug("Triggering timeout subscription");
                     _sensorPlateChangeInProgress.OnNext(false);

                  }));
               _sensorPlateChangeInProgress.OnNext(true);
            }
         }
      }
   }
}
