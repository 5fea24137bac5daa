/*
 * Presents the force plate's connection state, sensor serial numbers and calibration weight as
 * display strings, and reports whether the license allows the plate. Nothing is bound at
 * construction. Once the hardware device model raises Initialized, the view model subscribes to
 * its ForcePlateChanged event and binds the current plate; every later replacement unbinds the old
 * plate and binds the new one. While bound, the plate's state, enabled and connected events
 * refresh the labels, which are built by prefixing the label-start strings, so those must be set
 * before any refresh. EnableCommand copies the plate's current enabled flag into the hardware
 * settings.
 */
using System;
using System.Windows.Input;
using TelnoRen.Collect.Common;
using TelnoRen.Collect.Interfaces;
using TelnoRen.DALRETIX;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Licensing;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Devices;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Present.Common.Commands;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    public class ForcePlateSettingsVM : ViewModelBase, IForcePlateSettingsVM
    {
        private readonly HardwareDeviceModel _deviceModel;
        private readonly HardwareSettings _settings;

        private DelegateCommand _enableCommand;
        private string _forcePlateHorizontalDeviceDescription;
        private string _forcePlateHorizontalSerialNumber;
        private string _forcePlateState;
        private string _forcePlateStateDescription;
        private string _forcePlateSwapButtonContent;
        private string _forcePlateVerticalDeviceDescription;
        private string _forcePlateVerticalSerialNumber;
        private DelegateCommand _swapCommand;
        private string _forcePlateZeroSetText;
        private string _forcePlateZeroSetLabelStart;
        private bool _licenseForcePlateEnabled;

        public ForcePlateSettingsVM(HardwareSettings settings, HardwareDeviceModel deviceModel, LicenseService licenseService)
        {
            _settings = settings;
            _deviceModel = deviceModel;
            // Binding waits for Initialized; until then the placeholder text set below stays
            // shown.
            deviceModel.Initialized += DeviceModelInitialized;

            LicensingService = licenseService;
            TelnoRenLicense license = licenseService.LicenseInformation;
            // Read once at construction from the license's add-on functions.
            LicenseForcePlateEnabled = license.AddonFunctions.MotionPlateSupport;

            //Labels
            ForcePlateStateDescription = "Connection Status: ";
            // The label starts are set before the placeholder values because those values are
            // built by concatenating them, e.g. ForcePlateZeroSetText becomes "Calibration: -".
            ForcePlateZeroSetLabelStart = "Calibration: ";
            ForcePlateVerticalDeviceDescription = "Vertical Device (S/N):";
            ForcePlateHorizontalDeviceDescription = "Horizontal Device (S/N):";
            ForcePlateSwapButtonContent = "Swap";

            //Hard Coded values
            ForcePlateState = ForcePlateStateDescription + "Not connected";
            ForcePlateVerticalSerialNumber = "-";
            ForcePlateHorizontalSerialNumber = "-";
            ForcePlateZeroSetText = ForcePlateZeroSetLabelStart + "-";

            // Sample values so a designer shows filled-in fields; they replace the placeholders
            // only in design mode.
            if (InDesignMode)
            {
                ForcePlateState = ForcePlateStateDescription + "Ready";
                ForcePlateVerticalSerialNumber = "282828";
                ForcePlateHorizontalSerialNumber = "282830";
                ForcePlateZeroSetText = ForcePlateZeroSetLabelStart + "85.2 kg";
            }
        }

        private void DeviceModelInitialized()
        {
            if (null != _deviceModel)
            {
                _deviceModel.ForcePlateChanged += ForcePlateChanged;
                // Passing null as the old plate makes Unbind only reset the labels, then Bind
                // attaches to the plate present at initialization.
                ForcePlateChanged(null, _deviceModel.ForcePlate);
            }
        }

        //model
        private IForcePlateModel Model
        {
            // Returns the device model's current plate, or null when there is no device model; the
            // status getters read through it, so they reflect the latest plate rather than the one
            // last bound.
            get
            {
                if (null != _deviceModel)
                {
                    return _deviceModel.ForcePlate;
                }

                return null;
            }
        }

        public LicenseService LicensingService { get; private set; }

        public bool LicenseForcePlateEnabled
        {
            get { return _licenseForcePlateEnabled; }
            set { SetValue(ref _licenseForcePlateEnabled, value); }
        }

        public string ForcePlateZeroSetLabelStart
        {
            get { return _forcePlateZeroSetLabelStart; }
            set
            {
                if (_forcePlateZeroSetLabelStart == value)
                {
                    return;
                }
                SetValue(ref _forcePlateZeroSetLabelStart, value);
            }
        }

        public string ForcePlateZeroSetText
        {
            get { return _forcePlateZeroSetText; }
            set
            {
                if (_forcePlateZeroSetText == value)
                {
                    return;
                }
                SetValue(ref _forcePlateZeroSetText, value);
            }
        }

        public bool ForcePlateEnabled
        {
            get { return null != Model && Model.IsEnabled; }
            // The setter has no null check, so it requires a plate to be present; the getter falls
            // back to false.
            set { Model.IsEnabled = value; }
        }

        public bool ForcePlateConnected
        {
            get { return null != Model && Model.IsConnected; }
        }

        public string ForcePlateSwapButtonContent
        {
            get { return _forcePlateSwapButtonContent; }
            set { SetValue(ref _forcePlateSwapButtonContent, value); }
        }

        public string ForcePlateState
        {
            get { return _forcePlateState; }
            set { SetValue(ref _forcePlateState, value); }
        }

        public string ForcePlateVerticalDeviceDescription
        {
            get { return _forcePlateVerticalDeviceDescription; }
            set { SetValue(ref _forcePlateVerticalDeviceDescription, value); }
        }

        public string ForcePlateHorizontalDeviceDescription
        {
            get { return _forcePlateHorizontalDeviceDescription; }
            set { SetValue(ref _forcePlateHorizontalDeviceDescription, value); }
        }

        public string ForcePlateStateDescription
        {
            get { return _forcePlateStateDescription; }
            set { SetValue(ref _forcePlateStateDescription, value); }
        }

        public string ForcePlateVerticalSerialNumber
        {
            get { return _forcePlateVerticalSerialNumber; }
            set { SetValue(ref _forcePlateVerticalSerialNumber, value); }
        }

        public string ForcePlateHorizontalSerialNumber
        {
            get { return _forcePlateHorizontalSerialNumber; }
            set { SetValue(ref _forcePlateHorizontalSerialNumber, value); }
        }

        public ICommand EnableCommand
        {
            get { return _enableCommand ?? (_enableCommand = new DelegateCommand(EnableForcePlate)); }
        }

        public ICommand SwapCommand
        {
            get { return _swapCommand ?? (_swapCommand = new DelegateCommand(SwapSensors)); }
        }

        private void EnableForcePlate()
        {
            // Copies the live enabled flag into the hardware settings; it does not change the
            // plate itself.
            _settings.ForcePlate.IsEnabled = ForcePlateEnabled;
        }

        private void SwapSensors()
        {
        }

        private void Bind(IForcePlateModel model)
        {
            if (null != model)
            {
                model.StateChanged += ForcePlateStateChanged;
                model.EnabledChanged += ForcePlateEnabledChanged;
                model.ConnectedChanged += ForcePlateConnectedChanged;
            }

            // Refreshes the labels even for a null model, which produces the not-connected text.
            UpdateLabelsAndSensorPlateList(model);
        }

        private void Unbind(IForcePlateModel model)
        {
            if (null != model)
            {
                model.StateChanged -= ForcePlateStateChanged;
                model.EnabledChanged -= ForcePlateEnabledChanged;
                model.ConnectedChanged -= ForcePlateConnectedChanged;
            }
            // Resets the labels to the not-connected text; when Bind follows, its refresh replaces
            // them.
            UpdateLabelsAndSensorPlateList(null);
        }

        private void UpdateLabelsAndSensorPlateList(IForcePlateModel model)
        {
            // Detection and ID of each plate updated here
            if ((null == model) || (!model.IsConnected))
            {
                // A missing or disconnected plate blanks both serial numbers and shows
                // "Calibration: N/A" with no unit.
                ForcePlateHorizontalSerialNumber = "";
                ForcePlateVerticalSerialNumber = "";
                ForcePlateZeroSetText = ForcePlateZeroSetLabelStart + "N/A";
            }
            else
            {
                // The right sensor fills the horizontal field and the left sensor the vertical
                // one.
                string rightSensor = model.GetSerialNumber(FPPhysicalDevice.RIGHT);
                string leftSensor = model.GetSerialNumber(FPPhysicalDevice.LEFT);
                ForcePlateHorizontalSerialNumber = rightSensor;
                ForcePlateVerticalSerialNumber = leftSensor;

                // When zeroed, the weight is formatted to one decimal, e.g. 85.24 kg gives
                // "Calibration: 85.2 kg"; when not zeroed the text reads "Calibration: N/A kg".
                string calibrationWeight = model.IsZeroSet
                                               ? model.GetZeroSetWeight().Kilograms.ToString("#0.0")
                                               : "N/A";
                ForcePlateZeroSetText = ForcePlateZeroSetLabelStart + calibrationWeight + " kg";
            }

            // Uses ForcePlateConnected, which reads the device model's current plate rather than
            // the model argument, so even after Unbind(null) the status reflects whichever plate
            // is current.
            ForcePlateState = ForcePlateStateDescription + (ForcePlateConnected ? "Connected" : "Disconnected");
        }

        private void ForcePlateEnabledChanged(object sender, EventArgs eventArgs)
        {
            // Only the notification is needed, since the getter reads the flag from the plate.
            RaisePropertyChanged(() => ForcePlateEnabled);
        }

        private void ForcePlateStateChanged(DeviceState state)
        {
            UpdateLabelsAndSensorPlateList(Model);
        }

        private void ForcePlateConnectedChanged(object sender, EventArgs eventArgs)
        {
            // A connection change affects both the bool binding and the derived text, so both are
            // refreshed.
            RaisePropertyChanged(() => ForcePlateConnected);
            UpdateLabelsAndSensorPlateList(Model);
        }

        private void ForcePlateChanged(IForcePlateModel oldModel, IForcePlateModel newModel)
        {
            // Unbind runs first so the handlers leave the old plate and the new plate's labels are
            // the ones left showing.
            Unbind(oldModel);
            Bind(newModel);
        }
    }
}
