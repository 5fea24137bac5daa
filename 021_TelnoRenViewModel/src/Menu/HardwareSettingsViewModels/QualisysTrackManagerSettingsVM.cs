/*
 * Edits the Qualisys Track Manager part of HardwareSettings: trigger use, server address and
 * password, each saved as soon as it is set. The password is decrypted for display and encrypted
 * again on every change. Connect and Discover go through QualisysRtClientModel, and the connection
 * label is read from it each time it is refreshed.
 */
using System.Windows.Input;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework.VM;
using TelnoRen.Model.Capture;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
	public class QualisysTrackManagerSettingsVM : ViewModelBase, IQualisysTrackManagerSettingsVM
	{
		private const string LocalhostIp = "127.0.0.1";
		private const string LocalhostText = "localhost";

		public QualisysTrackManagerSettingsVM(HardwareSettings hardwareSettings, QualisysRtClientModel qualisysRtClientModel)
		{
			_hardwareSettings = hardwareSettings;
			_useQualisysTrackManagerTrigger = hardwareSettings.QualisysTrackManager.IsEnabled;
			_password = hardwareSettings.QualisysTrackManager.GetDecryptedPassword();
			_serverIp = _hardwareSettings.QualisysTrackManager.ServerIP.Equals(LocalhostIp) ? LocalhostText : hardwareSettings.QualisysTrackManager.ServerIP;
			_qualisysRtClientModel = qualisysRtClientModel;

			// Always show QualisysTrackManager settings.
			ShowQualisysTrackManagerOptions = true;
		}

		public bool ShowQualisysTrackManagerOptions { get; set; }

		public string Password
		{
			get { return _password; }
			set
			{
				SetValue(ref _password, value);
				// Each assignment re-encrypts and saves the whole settings object.
				_hardwareSettings.QualisysTrackManager.ChangeAndEncryptPassword(value);
				_hardwareSettings.Save();
			}
		}

		public string ServerIP
		{
			get { return _serverIp; }
			set
			{
				SetValue(ref _serverIp, value);
				_hardwareSettings.QualisysTrackManager.ServerIP = value.Equals(LocalhostText) ? LocalhostIp : value;
				_hardwareSettings.Save();
				// The label depends on the client connection, so the view is asked to read it
				// again after the address changes.
				RaisePropertyChanged("ConnectivityLabelText");
			}
		}

		public bool UseQualisysTrackManagerTrigger
		{
			get { return _useQualisysTrackManagerTrigger; }
			set
			{
				SetValue(ref _useQualisysTrackManagerTrigger, value);
				_hardwareSettings.QualisysTrackManager.IsEnabled = value;
				_hardwareSettings.Save();
			}
		}

		/// <summary>
		/// Computed on each read; it updates only when a change notification for it is raised.
		/// </summary>
		public string ConnectivityLabelText => _qualisysRtClientModel.IsConnected() ? "(Connected)" : "(Not connected)";

		/// <summary>
		/// The command is created on first use and reused after that.
		/// </summary>
		public ICommand ConnectCommand => _connectCommand ?? (_connectCommand = new DelegateCommand(Connect));

		public ICommand DiscoverCommand => _discoverCommand ?? (_discoverCommand = new DelegateCommand(Discover));

		private void Connect()
		{
			_qualisysRtClientModel.ConnectAndTakeControl();
			RaisePropertyChanged("ConnectivityLabelText");
		}

		private void Discover()
		{
			var serverIp = _qualisysRtClientModel.DiscoverQualisysTrackManagerServers();
			// An empty or whitespace result leaves the address unchanged; a found address goes
			// through the ServerIP setter, so it is mapped and saved.
			if (!serverIp.IsNullOrWhiteSpace())
			{
				ServerIP = serverIp;
			}

			RaisePropertyChanged("ConnectivityLabelText");
		}

		private DelegateCommand _connectCommand;
		private DelegateCommand _discoverCommand;

		#region Fields

		private readonly HardwareSettings _hardwareSettings;
		private string _password;
		private string _serverIp;
		private bool _useQualisysTrackManagerTrigger;
		private readonly QualisysRtClientModel _qualisysRtClientModel;

		#endregion Fields
	}
}
