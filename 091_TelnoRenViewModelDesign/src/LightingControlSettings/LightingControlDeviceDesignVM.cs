/*
 * Describes a lighting device connection that always reports itself as connected, with three
 * sample COM ports and the first one preselected. Everything is set in the constructor and then
 * stays fixed, except SelectedComPort, which bindings may overwrite.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Design.LightingControlSettings
{
	public class LightingControlDeviceDesignVM : ILightingControlDeviceVM
	{
		public ICommand RefreshComPortsCommand { get; private set; }

		public void ResetToDefaults()
		{
		}

		public ICommand TestConnectionCommand { get; private set; }

		public bool IsConnected { get; }

		public ObservableCollection<string> AvailableComPorts { get; }

		public string StatusText { get; }

		public string SelectedComPort { get; set; }

		public LightingControlDeviceDesignVM()
		{
			IsConnected = true;
			// This has to come after IsConnected is assigned; with it true, the connected message
			// is chosen.
			StatusText = IsConnected ? "Device is connected and ready." : "Not connected.";
			AvailableComPorts = new ObservableCollection<string> { "COM1", "COM2", "COM3" };
			// First() throws on an empty collection. The list is filled on the line above, so this
			// always picks "COM1".
			SelectedComPort = AvailableComPorts.First();
		}
	}
}
