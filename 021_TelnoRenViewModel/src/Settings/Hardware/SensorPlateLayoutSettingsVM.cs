using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Settings.Hardware
{
	/// <summary>
	/// VM that represents all settings for the sensor plate in a swing/motion-capture system
	/// </summary>
	public sealed class SensorPlateLayoutSettingsVM : ReactiveObject, ISensorPlateLayoutSettingsVM
	{
		// OaPH to determine whether or not to show the component detection controls
		private readonly ObservableAsPropertyHelper<bool> _showComponentDetectionProp;

		/// <summary>
		/// Object maintaining all the subscriptions for this VM
		/// </summary>
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

		/// <summary>
		/// Whether disposal has been called or not
		/// </summary>
		private bool _isDisposed;

		/// <summary>
		/// Backing field for <see cref="Layout"/> property
		/// </summary>
		private ISensorPlateDeviceVM _layout;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sensorPlateVersionModel"></param>
		/// <param name="componentDetection"></param>
		/// <param name="sensorPlateDevicesListVM"></param>
		/// <param name="detectedSensorPlateDevicesModel"></param>
		public SensorPlateLayoutSettingsVM(ISensorPlateVersionModel sensorPlateVersionModel,
			IDeviceLayoutComponentDetectionVM componentDetection, ISensorPlateDevicesListVM sensorPlateDevicesListVM,
			IDetectedSensorPlateDevicesModel detectedSensorPlateDevicesModel)
		{
			// The three inputs are checked before componentDetection, so when several are null the
			// exception names whichever comes first in this chain.
			if (sensorPlateVersionModel == null)
			{
				throw new ArgumentNullException("sensorPlateVersionModel");
			}
			else if (sensorPlateDevicesListVM == null)
			{
				throw new ArgumentNullException("sensorPlateDevicesListVM");
			}
			else if (detectedSensorPlateDevicesModel == null)
			{
				throw new ArgumentNullException("detectedSensorPlateDevicesModel");
			}

			// ComponentDetection is assigned before any subscription starts, so it is set when the
			// first layout or visibility value arrives.
			ComponentDetection = componentDetection ?? throw new ArgumentNullException("componentDetection");

			// Set the current layout to the first device in the list
			_subscriptions.Add(sensorPlateDevicesListVM.SensorPlateDevicesList.Connect().ToCollection().Subscribe(
				allDeviceVMs => { Layout = allDeviceVMs.OfType<ISensorPlateDeviceVM>().FirstOrDefault(); }));

			// Determine whether or not to show component detection
			IObservable<bool> showComponentDetectionObservable = Observable.CombineLatest(
				detectedSensorPlateDevicesModel.Devices, sensorPlateDevicesListVM.SensorPlateDevicesList.Connect().ToCollection(),
				sensorPlateVersionModel.SensorPlateVersion, (hwDevices, allDeviceVMs, sensorPlateVersion) =>
				{
					// If the currently displayed one is the detected one, there is more than one device, and it supports detection, then we know to show it
					return sensorPlateVersion.Equals(allDeviceVMs.FirstOrDefault()?.DescAndDevices.SensorPlateVersionDetected) &&
							hwDevices.Count > 1 && DoesSensorPlateVersionSupportComponentDetection(sensorPlateVersion);
				})
			.Catch<bool, Exception>(e =>
				{
					// Errors are logged and turned into an empty sequence, so the property holds
					// its last value (false at first) and stops updating for the rest of this
					// object's life.
					Log.VM.Error(e, "Error when determining whether devices support component detection or not");
					return Observable.Empty<bool>();
				});
			// OaPH that tells us when to show the component detection panel
			_showComponentDetectionProp = showComponentDetectionObservable.ToProperty(this, vm => vm.ShowComponentDetection, false);
		}

		/// <see cref="ISensorPlateLayoutSettingsVM.ComponentDetection"/>
		public IDeviceLayoutComponentDetectionVM ComponentDetection { get; }

		/// <see cref="ISensorPlateLayoutSettingsVM.Layout"/>
		public ISensorPlateDeviceVM Layout
		{
			// Layout follows the first entry of the devices list and becomes null whenever the
			// list is empty or its first entry is not an ISensorPlateDeviceVM.
			get => _layout;
			private set => this.RaiseAndSetIfChanged(ref _layout, value);
		}

		/// <see cref="ISensorPlateLayoutSettingsVM.ShowComponentDetection"/>
		public bool ShowComponentDetection => _showComponentDetectionProp.Value;

		/// <summary>
		/// Disposes this object
		/// </summary>
		public void Dispose()
		{
			// Dispose is idempotent; a second call returns here without touching anything.
			if (_isDisposed) return;

			try
			{
				// The helper is disposed before the subscriptions, which stops
				// ShowComponentDetection updates first.
				_showComponentDetectionProp.Dispose();
				_subscriptions.Dispose();
			}
			finally
			{
				// The flag is set in finally, so a throwing Dispose is not retried on a later
				// call.
				_isDisposed = true;
			}
		}

		/// <summary>
		/// Determines if a given sensor plate version, given the software version running now, supports component detection or not
		/// Does not take into account the number of devices required - that must be checked separately
		/// </summary>
		/// <param name="sensorPlateVersion"></param>
		/// <returns></returns>
		private bool DoesSensorPlateVersionSupportComponentDetection(ISensorPlateVersion sensorPlateVersion)
		{
			// Only the dual-force plate type qualifies; the caller separately requires more than
			// one detected hardware device.
			return sensorPlateVersion is IDualForceSensorPlateVersion;
		}
	}
}
