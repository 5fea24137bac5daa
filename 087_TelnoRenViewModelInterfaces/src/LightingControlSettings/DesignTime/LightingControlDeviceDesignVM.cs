/*
 * Models a lighting control device that reports being connected, lists three COM ports and has the
 * first one selected. The commands are never assigned, and ResetToDefaults does nothing.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings.DesignTime
{
    public class LightingControlDeviceDesignVM : ILightingControlDeviceVM
    {
        #region ILightingControlDeviceVM Members

        public ICommand RefreshComPortsCommand
        {
            get;
            private set;
        }

        public void ResetToDefaults()
        {
            // no implementation
        }

        public ICommand TestConnectionCommand
        {
            get;
            private set;
        }

        public bool IsConnected
        {
            get;
            private set;
        }

        public ObservableCollection<string> AvailableComPorts
        {
            get;
            private set;
        }

        public string StatusText
        {
            get;
            private set;
        }

        public string SelectedComPort
        {
            get;
            set;
        }

        #endregion

        public LightingControlDeviceDesignVM()
        {
            IsConnected = true;
            // IsConnected was set to true just above, so this always gives the connected message.
            // The else branch matters only if that assignment changes.
            StatusText = IsConnected ? "Device is connected and ready." : "Not connected.";
            AvailableComPorts = new ObservableCollection<string>(){"COM1", "COM2", "COM3"};
            // First() picks "COM1". It would throw on an empty list, so the ports must be filled
            // in before this line.
            SelectedComPort = AvailableComPorts.First();
        }
    }
}
