/*
 * Lets the user pick a serial port for the lighting controller, stores that choice directly in the
 * settings, and tries a connection on request. Connection state arrives through the model's
 * IsConnectedChanged event and becomes a localized status string. That string is also rebuilt when
 * the UI culture changes. The port list is filled once at construction and again by the refresh
 * command.
 */
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Windows.Input;

using EltaZa.LightingControl;
using MotionCatalyst.Settings.Hardware.Lights;

using ReactiveUI;

using TelnoRen.Model.Hardware.Lights;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl
{
    public sealed class LightingControlDeviceVM : ReactiveObject, ILightingControlDeviceVM
    {
        
        /// <summary>
        /// May be null; the constructor, TestConnection and UpdateStatusText each guard against
        /// that.
        /// </summary>
        private readonly LightingControlModel _model;
        private readonly LightingControlSettings _settings;
        private ICommand _refreshComPortsCommand;
        private string _statusText;
        private ICommand _testConnectionCommand;

        /// <summary>
        /// Always begins with an empty string entry, which stands for no port.
        /// </summary>
        public ObservableCollection<string> AvailableComPorts { get; } = new ObservableCollection<string>();

        public LightingControlDeviceVM(LightingControlModel model,
            LightingControlSettings settings)
        {
            _model = model;
            _settings = settings;

            if (model != null)
            {
                model.IsConnectedChanged += ModelOnIsConnectedChanged;
                // Calling the handler once straight away sets the status and IsConnected from the
                // current state, so the view starts in sync without waiting for an event.
                ModelOnIsConnectedChanged(this, new IsConnectedChangedEventArgs(model.IsConnected));
            }

            // With a null model no handler runs, so this call is what sets the initial
            // disconnected text.
            UpdateStatusText();

            RefreshComPorts();

            Loc.Service.CultureChanged += (_,_) => UpdateStatusText();
        }

        public string StatusText
        {
            get => _statusText;
            private set => this.RaiseAndSetIfChanged(ref _statusText, value);
        }

        public string SelectedComPort
        {
            get => _settings.ComPort;
            set
            {
                // Writes straight into the settings, so a selection takes effect without a
                // separate save. Null is not a choice (the empty entry means no port): a bound
                // selector sends it when RefreshComPorts clears the list, and the stored port must
                // survive that to be re-selected.
                if (value is null)
                    return;
                _settings.ComPort = value;
                this.RaisePropertyChanged();
            }
        }

        public ICommand TestConnectionCommand => _testConnectionCommand ??= ReactiveCommand.Create(TestConnection);

        public bool IsConnected => _model.IsConnected;

        public ICommand RefreshComPortsCommand => _refreshComPortsCommand ??= ReactiveCommand.Create(RefreshComPorts);

        public void ResetToDefaults()
        {
        }

        /// <summary>
        /// Example: with ports COM3 and COM4 present, the list becomes "", "COM3", "COM4". Raising
        /// SelectedComPort afterwards makes a bound selector pick the stored port again after the
        /// clear.
        /// </summary>
        private void RefreshComPorts()
        {
            AvailableComPorts.Clear();
            AvailableComPorts.Add("");

            foreach (var port in SerialPort.GetPortNames())
            {
                AvailableComPorts.Add(port);
            }

            this.RaisePropertyChanged(nameof(SelectedComPort));
        }

        private void TestConnection()
        {
            // Passes the stored port as it is, which may be the empty entry.
            _model?.Connect(SelectedComPort);
        }

        private void ModelOnIsConnectedChanged(object sender, IsConnectedChangedEventArgs e)
        {
            // Uses the state carried by the event rather than re-reading it from the model.
            UpdateStatusText(e.IsConnected);
            this.RaisePropertyChanged(nameof(IsConnected));
        }

        private void UpdateStatusText()
        {
            UpdateStatusText(_model?.IsConnected ?? false);
        }

        private void UpdateStatusText(bool isConnected)
        {
            StatusText = isConnected 
                ? Loc.Service.GetString("HardwareSettings.LightingControl.Connected") 
                : Loc.Service.GetString("HardwareSettings.LightingControl.Disconnected");
        }
    }
}
