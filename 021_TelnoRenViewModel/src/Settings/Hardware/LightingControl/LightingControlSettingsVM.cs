/*
 * Backs the lighting control settings page. It builds three child view models (dimming, manual
 * controls and device) around one LightingControlModel and its settings. It mirrors the model's
 * connection state and last error into bindable text and visibility properties. It also opens the
 * configuration dialog with those same child view models. Model event subscriptions and the
 * feature-flag property are released in Dispose.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using EltaZa.LightingControl;
using MelraLin.Utils.Extensions;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware.Lights;
using ReactiveUI;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl
{
    public sealed class LightingControlSettingsVM : ReactiveObject, ILightingControlSettingsVM, IDisposable
    {
        private readonly LightingControlSettings _settings;
        private readonly LightingControlModel _model;
        private readonly IDialogsVM _dialogs;

        private string _connectionStatusText;
        private string _lightsErrorText;
        private bool _hasError;
        private Visibility _errorVisibility;
        private DelegateCommand _openConfigurationDialogCommand;

        /// <summary>
        /// Holds the latest value of the licensed product's lighting-support observable and is
        /// disposed in Dispose.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isLightingControlVisibleProp;

        public LightingControlSettingsVM(LightingControlSettings settings, LightingControlModel model,
            IDialogsVM dialogs, ILicensedProductModel productModel)
        {
            _settings = settings ?? throw new ArgumentException(nameof(settings));
            _model = model ?? throw new ArgumentException("lightingControlModel");
            _dialogs = dialogs ?? throw new ArgumentException(nameof(dialogs));

            // ToProperty raises ShowLightingOptions whenever the licensing feature flag emits a
            // new value.
            _isLightingControlVisibleProp = productModel
                .Features
                .Hardware
                .IsLightingControlSupported
                .ToProperty(this, vm => vm.ShowLightingOptions);

            // The same dimming instance is handed to the manual controls and later to the
            // configuration dialog, so all of them read and write one dimming state.
            LightingDimmingControls = new LightingDimmingVM(settings, model);
            LightingManualControls = new LightingManualControlsVM(model, LightingDimmingControls);
            LightingControlDevice = new LightingControlDeviceVM(model, settings);

            model.IsConnectedChanged += ModelOnIsConnectedChanged;
            model.Error += ModelOnError;

            // set values
            ModelOnIsConnectedChanged(this, new IsConnectedChangedEventArgs(model.IsConnected));
            // Replaying the model's current connection state and last error fills the properties
            // before any event arrives.
            ModelOnError(this, model.LastErrorEventArgs);
            // This clears the error flag and hides the error, but LightsErrorText keeps whatever
            // message the replay produced.
            HasError = false;
        }

        public ILightingDimmingVM LightingDimmingControls { get; }

        public ILightingManualControlsVM LightingManualControls { get; }

        public ILightingControlDeviceVM LightingControlDevice { get; }

        public string ConnectionStatusText
        {
            get => _connectionStatusText;
            set => this.RaiseAndSetIfChanged(ref _connectionStatusText, value);
        }

        public string LightsErrorText
        {
            get => _lightsErrorText;
            set => this.RaiseAndSetIfChanged(ref _lightsErrorText, value);
        }

        public bool HasError
        {
            get => _hasError;
            set
            {
                this.RaiseAndSetIfChanged(ref _hasError, value);
                // ErrorVisibility is recomputed on every assignment, so it always follows
                // HasError.
                ErrorVisibility = _hasError ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ErrorVisibility
        {
            get => _errorVisibility;
            set => this.RaiseAndSetIfChanged(ref _errorVisibility, value);
        }


        /// <summary>
        /// The command is created on first read and the same instance is returned afterwards.
        /// </summary>
        public ICommand OpenConfigurationDialogCommand =>
            _openConfigurationDialogCommand ??
            (_openConfigurationDialogCommand = new DelegateCommand(OpenConfigurationDialog));


        public bool ShowLightingOptions => _isLightingControlVisibleProp.Value;


        /// <summary>
        /// With null args or null ErrorInfo, HasError is false and the text becomes "No error.".
        /// With ErrorInfo but a null Message, the text becomes "Unknown error".
        /// </summary>
        private void ModelOnError(object sender, LightingControlErrorEventArgs args)
        {
            HasError = args?.ErrorInfo != null;
            string errorText = HasError ? args?.ErrorInfo?.Message : "No error.";
            if (errorText == null) errorText = "Unknown error";
            LightsErrorText = errorText;

            // HasError true implies ErrorInfo is present, so a warning is logged only when an
            // error exists. The exception is attached to the log entry when one is present.
            if (!HasError && args?.ErrorInfo?.Exception == null) return;

            if (args?.ErrorInfo?.Exception != null)
                Log.VM.Warn(args.ErrorInfo.Exception, $"LightControl error message: {LightsErrorText}");
            else
                Log.VM.Warn($"LightControl error message: {LightsErrorText}");
        }

        private void ModelOnIsConnectedChanged(object sender, IsConnectedChangedEventArgs ea)
        {
            // The COM port is read from settings at event time, so the text shows the port as
            // currently configured.
            ConnectionStatusText = ea.IsConnected ? $"Connected on ({_settings.ComPort})" : "Disconnected";
        }

        private void OpenConfigurationDialog()
        {
            // The dialog view model is built and shown on a thread-pool task, and ForgetAsync is
            // given a callback that logs any failure.
            Task.Run(() =>
            {
                LightingConfigureDialogVM viewModel = new LightingConfigureDialogVM(_settings, _model,
                    LightingDimmingControls, LightingControlDevice, LightingManualControls);
                // show the lighting control configuration dialog
                _dialogs.ShowLightingControlConfigurationDialog(viewModel);
            }).ForgetAsync(e => Log.VM.Error(e, "Failed to show lighting control configuration dialog"));
        }

        public void Dispose()
        {
            _isLightingControlVisibleProp?.Dispose();

            // Unsubscribing stops the model from holding this view model alive through its events.
            _model.IsConnectedChanged -= ModelOnIsConnectedChanged;
            _model.Error -= ModelOnError;
        }
    }
}
