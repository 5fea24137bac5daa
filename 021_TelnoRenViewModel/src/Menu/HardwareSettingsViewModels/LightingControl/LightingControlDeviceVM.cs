/*
 * Lets the user pick a serial port for the lighting device, try to connect on it, and see whether
 * the device is connected. The chosen port is stored directly in the shared settings, with no copy
 * kept here. Connection status is updated only by the model's IsConnectedChanged event, which is
 * also replayed once at construction. The port list is refilled from the serial ports present on
 * the machine.
 */
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Windows.Input;

using MelraLin.WpfFramework.VM;

using TelnoRen.Model.Hardware.Lights;
using TelnoRen.Model.ProgramSettings.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels.LightingControl
{
    public class LightingControlDeviceVM : ViewModelBase, ILightingControlDeviceVM
    {
        #region UI'ish properties

        public ObservableCollection<string> AvailableComPorts { get; } = new ObservableCollection<string>();

        #endregion

        public LightingControlDeviceVM(LightingControlModel model, LightingControlSettings settings)
        {
            _model = model;
            _settings = settings;

            // The status starts as disconnected, so it has a value even when no model is supplied.
            StatusText = DisconnectedString;
            if(model != null)
            {
                model.IsConnectedChanged += ModelOnIsConnectedChanged;
                // The current connection state is replayed through the same handler, so the status
                // text matches the model from the start instead of waiting for the next change.
                ModelOnIsConnectedChanged(this, new EltaZa.LightingControl.IsConnectedChangedEventArgs(model.IsConnected));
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
            // The selected port is read from and written to the settings object itself, so
            // whatever is chosen here is what a later connect or save sees.
            get => _settings.ComPort;

            set
            {
                _settings.ComPort = value;
                RaisePropertyChanged(() => SelectedComPort);
            }
        }

        public ICommand TestConnectionCommand => _testConnectionCommand ?? ( _testConnectionCommand = new DelegateCommand(TestConnection));

        public bool IsConnected => _model.IsConnected;

        public ICommand RefreshComPortsCommand => _refreshComPortsCommand ?? ( _refreshComPortsCommand = new DelegateCommand(RefreshComPorts));

        public void ResetToDefaults()
        { }

        private void RefreshComPorts()
        {
            string[] ports = SerialPort.GetPortNames();
            AvailableComPorts.Clear();
            // An empty first entry lets the list represent a setting with no port chosen; for
            // example, with ports COM1 and COM3 present, the list becomes "", COM1, COM3.
            AvailableComPorts.Add("");
            foreach(string s in ports)
            {
                AvailableComPorts.Add(s);
            }

            // Clearing and refilling the list can cause the bound selection to be lost, so the
            // selected port is raised again to make the view match it against the new entries.
            RaisePropertyChanged(() => SelectedComPort);
        }

        private void TestConnection()
        {
            // Only asks the model to connect; the status text changes later, if at all, through
            // the IsConnectedChanged handler.
            _model?.Connect(SelectedComPort);
        }

        private void ModelOnIsConnectedChanged(object sender, EltaZa.LightingControl.IsConnectedChangedEventArgs e)
        {
            StatusText = e.IsConnected ? ConnectedString : DisconnectedString;
            RaisePropertyChanged(() => IsConnected);
        }

        private const string DisconnectedString = "Device is not connected.";
        private const string ConnectedString    = "Device is connected and ready.";

        private readonly LightingControlModel    _model;
        private readonly LightingControlSettings _settings;

        private DelegateCommand              _refreshComPortsCommand;
        private string                       _statusText;
        private DelegateCommand              _testConnectionCommand;
    }
}
