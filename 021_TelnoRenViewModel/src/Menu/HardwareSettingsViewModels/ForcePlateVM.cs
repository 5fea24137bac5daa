/*
 * Presents force plate connection status, serial numbers, calibration weight and enabled state to
 * a hardware settings view, and passes the enable choice and a channel swap back to the device
 * side. The constructor binds to the current plate model only with a Professional license, while
 * ForcePlateChanged rebinds whenever HardwareDevices reports a new plate. Each state, enabled or
 * connected event on the bound model goes to UpdateModel. That method rebuilds the displayed
 * values from the model, or resets them to placeholders when there is no model or it is
 * disconnected. In design mode, fixed sample values are shown instead.
 */
using System.Collections.Generic;
using System.Windows.Input;
using TelnoRen.Collect.Common;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Commands;
using TelnoRen.Licensing;
using TelnoRen.Model.Data;
using TelnoRen.Model.ProgramSettings.Hardware;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
	public class ForcePlateVM : ViewModelBase
	{
		//Private Instance Variables
		private readonly HardwareDevices _devices;
		/// <summary>
		/// Receives the enabled flag in EnableForcePlate; the live plate itself comes from _devices
		/// through Model.
		/// </summary>
		private readonly HardwareSettings _settings;

		private bool _canSwapSensors;
		private DelegateCommand _enableCommand;
		private bool _forcePlateConnected;
		private bool _forcePlateEnabled;
		private string _forcePlateEnabledCheckBoxContent;
		private string _forcePlateGroupBoxHeader;
		private string _forcePlateHorizontalDeviceDescription;
		private string _forcePlateHorizontalSerialNumber;
		private string _forcePlateState;
		private string _forcePlateStateDescription;
		private string _forcePlateSwapButtonContent;
		private string _forcePlateVerticalDeviceDescription;
		private string _forcePlateVerticalSerialNumber;
		private DelegateCommand _swapCommand;
		private IEnumerable<string> _connectedForcePlates;

		#region Constructor
		// ReSharper disable once SuggestBaseTypeForParameter
		public ForcePlateVM(HardwareSettings settings, HardwareDevices devices, LicenseService licenseService)
		{
			_settings = settings;

			_devices = devices;
			// With null devices no plate events arrive and Model stays null, so the view keeps
			// showing placeholders.
			if(devices != null) devices.ForcePlateChanged += ForcePlateChanged;

			LicensingService = licenseService;
			// licenseService is dereferenced with no null check, so a non-null service must be
			// passed in.
			if(LicensingService.LicenseInformation.Type == LicenseType.Professional)
				LicenseForcePlateEnabled = true;

			ForcePlateGroupBoxHeader = "Force Plate";
			ForcePlateStateDescription = "Connection Status: ";
			ForcePlateZeroSetLabelStart = "Calibration: ";
			ForcePlateVerticalDeviceDescription = "Vertical Device (S/N):";
			ForcePlateHorizontalDeviceDescription = "Horizontal Device (S/N):";
			ForcePlateSwapButtonContent = "Swap";

			ForcePlateState = ForcePlateStateDescription + "Not connected";
			ForcePlateVerticalSerialNumber = "-";
			ForcePlateHorizontalSerialNumber = "-";

			ForcePlateEnabledCheckBoxContent = "Enabled";

			// Depends on ForcePlateZeroSetLabelStart having been set a few lines earlier; with "-"
			// this gives "Calibration: -".
			ForcePlateZeroSetText = ForcePlateZeroSetLabelStart + "-";

			// set default to false - will be set true in real-time with driver
			ForcePlateConnected = false;

			if(InDesignMode)
			{
				ForcePlateState = ForcePlateStateDescription + "Ready";
				ForcePlateVerticalSerialNumber = "282828";
				ForcePlateHorizontalSerialNumber = "282830";
				ForcePlateZeroSetText = ForcePlateZeroSetLabelStart + "85.2 kg";
				ForcePlateConnected = true;
				ConnectedForcePlates = new List<string> {"Sample Force Plate v1"};
			}
			else
			{
				// Bind runs last, so its call to UpdateModel replaces the placeholders above.
				// Without a Professional license the placeholders remain until devices raises
				// ForcePlateChanged.
				if(LicensingService.LicenseInformation.Type == LicenseType.Professional)
					Bind(Model);
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Read from _devices on every access, so it always reflects the plate currently held
		/// there, or null when no devices object was given.
		/// </summary>
		private IForcePlateModel Model
		{
			get { return _devices == null ? null : _devices.ForcePlate; }
		}

		public LicenseService LicensingService { get; private set; }

		public bool LicenseForcePlateEnabled
		{
			get { return _licenseForcePlateEnabled; }
			set
			{
				_licenseForcePlateEnabled = value;
				OnPropertyChanged("LicenseStanceSensorsEnabled");
			}
		}

		private string _forcePlateZeroSetLabelStart;
		/// <summary>
		/// Assigning the same text raises no PropertyChanged; most other setters in this class
		/// notify on every assignment.
		/// </summary>
		public string ForcePlateZeroSetLabelStart
		{
			get { return _forcePlateZeroSetLabelStart; }
			set
			{
				if(_forcePlateZeroSetLabelStart == value) return;
				_forcePlateZeroSetLabelStart = value;
				OnPropertyChanged("ForcePlateZeroSetLabelStart");
			}
		}

		private string _forcePlateZeroSetText;
		public string ForcePlateZeroSetText
		{
			get { return _forcePlateZeroSetText; }
			set
			{
				if(_forcePlateZeroSetText == value) return;
				_forcePlateZeroSetText = value;
				OnPropertyChanged("ForcePlateZeroSetText");
			}
		}


		/// <summary>
		/// True only while a connected model is bound, as set by UpdateModel.
		/// </summary>
		public bool CanSwapSensors
		{
			get { return _canSwapSensors; }
			private set
			{
				_canSwapSensors = value;
				OnPropertyChanged("CanSwapSensors");
			}
		}

		/// <summary>
		/// Replaced only in UpdateModel's connected branch, so after a disconnect it still holds
		/// the last list.
		/// </summary>
		public IEnumerable<string> ConnectedForcePlates
		{
			get { return _connectedForcePlates; }
			private set
			{
				_connectedForcePlates = value;
				OnPropertyChanged("ConnectedForcePlates");
			}
		}

		/// <summary>
		/// Copied from model.IsEnabled in UpdateModel and written to the settings by
		/// EnableForcePlate when the check box command runs.
		/// </summary>
		public bool ForcePlateEnabled
		{
			get { return _forcePlateEnabled; }
			set
			{
				_forcePlateEnabled = value;
				OnPropertyChanged("ForcePlateEnabled");
			}
		}

		private bool _licenseForcePlateEnabled;
		public bool ForcePlateConnected
		{
			get { return _forcePlateConnected; }
			set
			{
				_forcePlateConnected = value;
				OnPropertyChanged("ForcePlateConnected");
			}
		}

		public string ForcePlateEnabledCheckBoxContent
		{
			get { return _forcePlateEnabledCheckBoxContent; }
			set
			{
				_forcePlateEnabledCheckBoxContent = value;
				OnPropertyChanged("ForcePlateEnabledCheckBoxContent");
			}
		}

		public string ForcePlateSwapButtonContent
		{
			get { return _forcePlateSwapButtonContent; }
			set
			{
				_forcePlateSwapButtonContent = value;
				OnPropertyChanged("ForcePlateSwapButtonContent");
			}
		}

		public string ForcePlateState
		{
			get { return _forcePlateState; }
			set
			{
				_forcePlateState = value;
				OnPropertyChanged("ForcePlateState");
			}
		}

		public string ForcePlateVerticalDeviceDescription
		{
			get { return _forcePlateVerticalDeviceDescription; }
			set
			{
				_forcePlateVerticalDeviceDescription = value;
				OnPropertyChanged("ForcePlateVerticalDeviceDescription");
			}
		}

		public string ForcePlateHorizontalDeviceDescription
		{
			get { return _forcePlateHorizontalDeviceDescription; }
			set
			{
				_forcePlateHorizontalDeviceDescription = value;
				OnPropertyChanged("ForcePlateHorizontalDeviceDescription");
			}
		}

		public string ForcePlateGroupBoxHeader
		{
			get { return _forcePlateGroupBoxHeader; }
			set
			{
				_forcePlateGroupBoxHeader = value;
				OnPropertyChanged("ForcePlateGroupBoxHeader");
			}
		}

		public string ForcePlateStateDescription
		{
			get { return _forcePlateStateDescription; }
			set
			{
				_forcePlateStateDescription = value;
				OnPropertyChanged("ForcePlateStateDescription");
			}
		}

		public string ForcePlateVerticalSerialNumber
		{
			get { return _forcePlateVerticalSerialNumber; }
			set
			{
				_forcePlateVerticalSerialNumber = value;
				OnPropertyChanged("ForcePlateVerticalSerialNumber");
			}
		}

		public string ForcePlateHorizontalSerialNumber
		{
			get { return _forcePlateHorizontalSerialNumber; }
			set
			{
				_forcePlateHorizontalSerialNumber = value;
				OnPropertyChanged("ForcePlateHorizontalSerialNumber");
			}
		}
		#endregion

		#region Commands

		public ICommand EnableCommand
		{
			get { return _enableCommand ?? (_enableCommand = new DelegateCommand(EnableForcePlate)); }
		}

		public ICommand SwapCommand
		{
			get { return _swapCommand ?? (_swapCommand = new DelegateCommand(SwapSensors)); }
		}

		#endregion

		/// <summary>
		/// Writes to the settings object rather than to the model; _settings and its ForcePlate
		/// must be non-null here.
		/// </summary>
		private void EnableForcePlate()
		{
			// propagate the settings back to the device entity
			_settings.ForcePlate.IsEnabled = ForcePlateEnabled;
		}

		/// <summary>
		/// After the swap both serial numbers are read again, so the vertical and horizontal labels
		/// match the new channel assignment.
		/// </summary>
		private void SwapSensors()
		{
			if(Model == null) return; // Should not happen, but checking to be safe

			Model.SwapVerticalAndHorizontalChannels();

			ForcePlateHorizontalSerialNumber = Model.GetSerialNumber(FPPhysicalDevice.Horizontal);
			ForcePlateVerticalSerialNumber = Model.GetSerialNumber(FPPhysicalDevice.Vertical);
		}
		/// <summary>
		/// Handlers are attached only to a non-null model, but UpdateModel always runs, so a null
		/// model still resets the display.
		/// </summary>
		private void Bind(IForcePlateModel model)
		{
			if(model != null)
			{
				model.StateChanged += ForcePlateStateChanged;
				model.EnabledChanged += ForcePlateEnabledChanged;
				model.ConnectedChanged += ForcePlateConnectedChanged;
			}

			UpdateModel(model);
		}

		private void ForcePlateConnectedChanged(IDataDeviceModel device)
		{
			UpdateModel(Model);
		}

		/// <summary>
		/// Detaches the same three handlers Bind attached, so the old model no longer drives this
		/// view, then resets the display.
		/// </summary>
		private void Unbind(IForcePlateModel model)
		{
			if(model != null)
			{
				model.StateChanged -= ForcePlateStateChanged;
				model.EnabledChanged -= ForcePlateEnabledChanged;
				model.ConnectedChanged -= ForcePlateConnectedChanged;
			}

			UpdateModel(null);
		}

		/// <summary>
		/// Unbinding first and binding second means the display ends up showing the new model's
		/// values, not the reset ones.
		/// </summary>
		private void ForcePlateChanged(IForcePlateModel oldModel, IForcePlateModel newModel)
		{
			Unbind(oldModel);
			Bind(newModel);
		}

		/// <summary>
		/// update ourselves with the model's state and properties
		/// </summary>
		private void UpdateModel(IForcePlateModel model)
		{
			// A model that exists but is disconnected is treated the same as no model: swap is
			// disabled, serials are blank and calibration reads "Calibration: N/A".
			if(model == null || !model.IsConnected)
			{
				CanSwapSensors = false;
				ForcePlateHorizontalSerialNumber = "";
				ForcePlateVerticalSerialNumber = "";
				ForcePlateConnected = false;
				ForcePlateZeroSetText = ForcePlateZeroSetLabelStart + "N/A";
			}
			else
			{
				CanSwapSensors = true;

				var serialHorizontal = model.GetSerialNumber(FPPhysicalDevice.Horizontal);
				var serialVertical = model.GetSerialNumber(FPPhysicalDevice.Vertical);

				ForcePlateHorizontalSerialNumber = serialHorizontal;
				ForcePlateVerticalSerialNumber = serialVertical;
				ForcePlateConnected = true;

				// For example, a zero-set weight of 85.23 kg formats as "85.2" and the label
				// becomes "Calibration: 85.2 kg". The format uses the current culture's decimal
				// separator. If the plate has no zero set, the text is "N/A", giving "Calibration:
				// N/A kg".
				var str = (model.IsZeroSet) ? (model.GetZeroSetWeight().Kilograms.ToString("#0.0")) : "N/A";

				ForcePlateZeroSetText = ForcePlateZeroSetLabelStart + str + " kg";

				ConnectedForcePlates = GetConnectedForcePlateNames(model);
				ForcePlateEnabled = model.IsEnabled;
			}

			// Uses the connected flag just set in whichever branch ran, giving for example
			// "Connection Status: Connected".
			string connected = (_forcePlateConnected) ? "Connected" : "Disconnected";
			ForcePlateState = ForcePlateStateDescription + connected;
		}

		/// <summary>
		/// Converts each connected device type to its string value with StringEnum.GetStringValue;
		/// when no devices are reported, the list is empty.
		/// </summary>
		private static IEnumerable<string> GetConnectedForcePlateNames(IForcePlateModel model)
		{
			var result = new List<string>();

			foreach(ForcePlateDeviceType device in model.GetConnectedDevices()) 
				result.Add(StringEnum.GetStringValue(device));

			return result;
		}

		/// <summary>
		/// Like the state and connected handlers, this ignores its argument and re-reads Model, so
		/// the display always reflects the currently bound plate.
		/// </summary>
		private void ForcePlateEnabledChanged(IDataDeviceModel device)
		{
			UpdateModel(Model);
		}

		private void ForcePlateStateChanged(DeviceState state)
		{
			UpdateModel(Model);
		}
	}
}
