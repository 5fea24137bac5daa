/*
 * Provides a sensor plate settings screen for design time with three identical sample devices.
 * They are held in a DynamicData SourceList and projected into a read-only observable collection
 * for binding. The constructor also sets most Show and status flags to true so the previews render
 * those sections together. It selects plate version 15 and adds empty commands. Dispose releases
 * the source list and the binding subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DynamicData;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.WPF.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Design.DebugViewer;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings;

namespace TelnoRen.ViewModel.Design
{
	public class SensorPlateSettingsDesignVM
		: ISensorPlateSettingsVM
	{
		private readonly ReadOnlyObservableCollection<ISensorPlateDeviceVM> _hardwareDevices;
		private readonly SourceList<ISensorPlateDeviceVM> _hardwareDevicesList;
		/// <summary>
		/// Holds the subscription that keeps SensorPlateDevices in sync with the source list.
		/// </summary>
		private readonly System.Reactive.Disposables.CompositeDisposable _cds = new System.Reactive.Disposables.CompositeDisposable();

		public ICommand AutodetectSensorPlateDeviceCommand { get; }
		public ICommand DiscardAutodetectedSensorPlateDeviceCommand { get; }
		public ReadOnlyObservableCollection<ISensorPlateDeviceVM> SensorPlateDevices => _hardwareDevices;
		public ICommand KeepAutodetectedSensorPlateDeviceCommand { get; }
		public ISensorPlateLayoutSettingsVM SensorPlateLayoutSettingsVM { get; }
		public bool SensorPlateDeviceDetectedAskApproval { get; }
		public string[] SensorPlateValidationErrorMessages { get; } = new[] { "Validation error message" };
		public string MultiplateMessage { get; }
		public bool SensorPlateChangeInProgress { get; }
		public ISensorPlateVersionsVM SensorPlateVersions { get; }
		public bool ShowDevices { get; }
		public bool ShowMultiplateButtons { get { return true; } }
		public bool ShowNoSensorPlatesDetected { get; }
		public bool ShowSelectDifferentSetup { get; } = true;
		public bool ShowSensorPlateHeading { get; }
		public bool ShowSensorPlateSelectionValidError { get; } = true;
		public bool UseManualPlateSelector { get; }

		public SensorPlateSettingsDesignVM()
		{
			SensorPlateLayoutSettingsVM = new SensorPlateLayoutSettingsDesignVM();

			_hardwareDevicesList = new SourceList<ISensorPlateDeviceVM>();
			// Each entry uses the device's parameterless constructor, so all three describe
			// version 15 with the same layout.
			for (int i = 0; i < 3; ++i)
			{
				_hardwareDevicesList.Add(new SensorPlateDeviceDesignVM());
			}

			// Bind assigns _hardwareDevices through its out parameter, and Subscribe starts the
			// pipeline. The items were added before Connect, so the first change set already
			// delivers all three devices. Without Subscribe the bound collection would stay empty.
			_cds.Add(
				_hardwareDevicesList.Connect()
					.Bind(out _hardwareDevices)
					.Subscribe());
			// The selected version is the same one the sample devices use, so selector and device
			// list agree.
			SensorPlateVersions = new SensorPlateVersionsDesignVM()
			{
				SelectedSensorPlateVersion = new SensorPlateVersionSelectorDesignVM(new SensorPlateVersion15_BaseballWithPressure()),
			};
			SensorPlateChangeInProgress = true;
			SensorPlateDeviceDetectedAskApproval = true;
			MultiplateMessage = "Baseball with Pressure";
			UseManualPlateSelector = false;
			KeepAutodetectedSensorPlateDeviceCommand = new DelegateCommand(() => { });
			DiscardAutodetectedSensorPlateDeviceCommand = new DelegateCommand(() => { });
			ShowDevices = true;
			AutodetectSensorPlateDeviceCommand = new DelegateCommand(() => { });
			ShowNoSensorPlatesDetected = true;
			ShowSensorPlateHeading = true;
		}

		public void Dispose()
		{
			// The source list is disposed first, then the subscription that reads from it.
			_hardwareDevicesList.Dispose();
			_cds.Dispose();
		}
	}
}
