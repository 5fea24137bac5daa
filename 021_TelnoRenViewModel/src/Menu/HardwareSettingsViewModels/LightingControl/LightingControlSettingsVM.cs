/*
 * Serves as the main lighting settings panel: it shows connection state and the last lighting
 * error, and opens the full configuration dialog. It builds the dimming, manual-control and device
 * sub-view-models once and hands those same instances to every configuration dialog it opens. It
 * listens to the model's connection and error events, replays their current values at
 * construction, and unhooks both handlers in Dispose. Whether lighting options are shown depends
 * on the licensed product type.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using EltaZa.LightingControl;
using MelraLin.WpfFramework.VM;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware.Lights;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels.LightingControl
{
    public class LightingControlSettingsVM : ViewModelBase, ILightingControlSettingsVM, IDisposable
    {
        private readonly LightingControlSettings _settings;
        private readonly LightingControlModel    _model;
        private readonly IDialogsVM              _dialogs;

        public LightingControlSettingsVM(LightingControlSettings settings, LightingControlModel model, IDialogsVM dialogs, ILicensedProductModel productModel)
        {
            _settings = settings ?? throw new ArgumentException(nameof(settings));
            _model    = model    ?? throw new ArgumentException("lightingControlModel");
            _dialogs  = dialogs  ?? throw new ArgumentException(nameof(dialogs));

            // Lighting options are shown only when the licensed product type is Dynamics.
            ShowLightingOptions   = productModel.ProductType == MotionCatalystLicense.LicenseProducts.Dynamics;
            LightingDimmingControls = new LightingDimmingVM(settings, model);
            // The manual controls are given the dimming view-model, so both work from the same
            // dimming instance.
            LightingManualControls  = new LightingManualControlsVM(model, LightingDimmingControls);
            LightingControlDevice   = new LightingControlDeviceVM(model, settings);

            model.IsConnectedChanged += ModelOnIsConnectedChanged;
            model.Error              += ModelOnError;

            // The current connection state and the model's last error are replayed through the
            // handlers, so the panel's texts match the model before any event fires.
            ModelOnIsConnectedChanged(this, new IsConnectedChangedEventArgs(model.IsConnected));
            ModelOnError(this, model.LastErrorEventArgs);

            // The replayed error may have set HasError; clearing it here means the panel opens
            // with the error area collapsed, although LightsErrorText keeps the replayed message.
            HasError = false;
        }

        public ILightingDimmingVM           LightingDimmingControls { get; }
        public ILightingManualControlsVM    LightingManualControls  { get; }
        public ILightingControlDeviceVM     LightingControlDevice   { get; }

        public string ConnectionStatusText
        {
            get => _connectionStatusText;
            set => SetValue(ref _connectionStatusText, value);
        }

        public string LightsErrorText
        {
            get => _lightsErrorText;
            set => SetValue(ref _lightsErrorText, value);
        }

        public bool HasError
        {
            get => _hasError;
            set
            {
                SetValue(ref _hasError, value);
                // Visibility is derived after the backing field is set, so ErrorVisibility is
                // always Visible when HasError is true and Collapsed otherwise.
                ErrorVisibility = _hasError ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ErrorVisibility
        {
            get => _errorVisibility;
            set => SetValue(ref _errorVisibility, value);
        }

        public ICommand OpenConfigurationDialogCommand => _openConfigurationDialogCommand ?? ( _openConfigurationDialogCommand = new DelegateCommand(OpenConfigurationDialog));

        public bool ShowLightingOptions
        {
            get => _showLightingOptions;
            set => SetValue(ref _showLightingOptions, value);
        }

        private void ModelOnError(object sender, EltaZa.LightingControl.LightingControlErrorEventArgs args)
        {
            // Null args or null ErrorInfo count as no error; the text is then "No error.", and an
            // error whose Message is null is shown as "Unknown error".
            HasError         = args?.ErrorInfo != null;
            LightsErrorText  = (HasError ? args?.ErrorInfo?.Message : @"No error.") ?? "Unknown error";
        
            // A warning is logged only for a real error, and the exception is attached to the log
            // entry when the error carries one.
            if(HasError || args?.ErrorInfo?.Exception != null)
            {
                if(args?.ErrorInfo?.Exception != null)
                {
                    Log.VM.Warn(args.ErrorInfo.Exception, $"LightControl error message: {LightsErrorText}");
                }
                else
                {
                    Log.VM.Warn($"LightControl error message: {LightsErrorText}");
                }
            }
        }

        private void ModelOnIsConnectedChanged(object sender, IsConnectedChangedEventArgs ea)
        {
            // The port comes from the settings at the time of the event; for example, with ComPort
            // "COM3" the text reads "Connected on (COM3)".
            ConnectionStatusText = ea.IsConnected ? "Connected on (" + _settings.ComPort + ")" : "Disconnected";
        }

        private void OpenConfigurationDialog()
        {
            // The dialog view-model is built and the dialog is shown on a thread-pool task, so
            // this command returns without waiting for the dialog.
            Task.Run(() =>
            {
                var dlgVM = new LightingConfigureDialogVM(_settings, _model, LightingDimmingControls, LightingControlDevice, LightingManualControls);
                _dialogs.ShowLightingControlConfigurationDialog(dlgVM);
            });
        }

        /// <summary>
        /// Unhooking both handlers stops the model's events from reaching this view-model after
        /// disposal.
        /// </summary>
        public void Dispose()
        {
            _model.IsConnectedChanged -= ModelOnIsConnectedChanged;
            _model.Error              -= ModelOnError;
        }

        private string               _connectionStatusText;
        private string               _lightsErrorText;
        private bool                 _hasError;
        private Visibility           _errorVisibility;
        private DelegateCommand      _openConfigurationDialogCommand;
        private bool                 _showLightingOptions;
    }
}
