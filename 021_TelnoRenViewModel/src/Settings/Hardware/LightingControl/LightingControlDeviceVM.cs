/*
 * Shows whether the lighting device is connected, lists serial ports, and lets the user pick a
 * port and try to connect. The selected port has no field of its own; it reads and writes
 * `ComPort` on the shared settings. Status text follows the model's `IsConnectedChanged` event,
 * and the constructor calls the handler once so the text matches the current state immediately.
 * The port list is rebuilt from `SerialPort.GetPortNames` with a leading empty entry.
 */
using EltaZa.LightingControl;

using MelraLin.WPF.VM;

using MotionCatalyst.Settings.Hardware.Lights;

using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl
{
    public sealed class LightingControlDeviceVM : ViewModelBase, ILightingControlDeviceVM
    {
        private const string DisconnectedString = "Device is not connected.";
        private const string ConnectedString = "Device is connected and ready.";

        private readonly LightingControlModel _model;
        private readonly LightingControlSettings _settings;
        /// <summary>
        /// The same collection instance is cleared and refilled on refresh, so anything bound to it
        /// keeps a valid reference.
        /// </summary>
        public ObservableCollection<string> AvailableComPorts { get; } = [];

        public LightingControlDeviceVM(LightingControlModel model,
                                       LightingControlSettings settings)
        {
            _model = model;
            _settings = settings;

            // Initial text when no model is supplied; with a model it is overwritten just below.
            StatusText = DisconnectedString;
            if (model is not null)
            {
                model.IsConnectedChanged += ModelOnIsConnectedChanged;
                // The handler is invoked directly with the model's current state instead of
                // waiting for the first event.
                ModelOnIsConnectedChanged(this, new IsConnectedChangedEventArgs(model.IsConnected));
            }
            RefreshComPorts();
        }

        public string StatusText
        {
            get => _statusText;
            private set => SetValue(ref _statusText, value);
        }

        public string SelectedComPort
        {
            get => _settings.ComPort;
            // There is no equality check, so every assignment raises a change notification, even
            // one with an unchanged value.
            set
            {
                _settings.ComPort = value;
                RaisePropertyChanged(() => SelectedComPort);
            }
        }

        public ICommand TestConnectionCommand =>
            _testConnectionCommand ?? (_testConnectionCommand = new DelegateCommand(TestConnection));

        public bool IsConnected => _model.IsConnected;

        public ICommand RefreshComPortsCommand =>
            _refreshComPortsCommand ?? (_refreshComPortsCommand = new DelegateCommand(RefreshComPorts));

        public void ResetToDefaults() { }

        private void RefreshComPorts()
        {
            AvailableComPorts.Clear();
            // The empty first entry offers a "no port" choice; with ports COM1 and COM3 the list
            // becomes "", COM1, COM3.
            AvailableComPorts.Add("");

            foreach (var port in SerialPort.GetPortNames()) { AvailableComPorts.Add(port); }

            // The selection is re-announced after the items are replaced so a bound selector
            // re-reads it against the new list.
            RaisePropertyChanged(() => SelectedComPort);
        }

        private void TestConnection()
        {
            // Nothing here reads a result; any status change arrives later through
            // `IsConnectedChanged`.
            _model?.Connect(SelectedComPort);
        }

        private void ModelOnIsConnectedChanged(object sender, IsConnectedChangedEventArgs e)
        {
            StatusText = e.IsConnected ? ConnectedString : DisconnectedString;
            // `IsConnected` is computed from the model, so its change notification has to be
            // raised by hand.
            RaisePropertyChanged(() => IsConnected);
        }

        private DelegateCommand _refreshComPortsCommand;
        private string _statusText;
        private DelegateCommand _testConnectionCommand;
    }
}
