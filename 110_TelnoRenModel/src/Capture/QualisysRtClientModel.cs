/*
 * Wraps one Qualisys real-time protocol client to find a server, connect and take control, send a
 * trigger and disconnect. A caller first needs the server IP in the settings, for example from
 * discovery, and then calls ConnectAndTakeControl before SendTrigger, because connecting reads the
 * settings' ServerIP and password. Most failure paths log, send an alert dialog message through
 * the MVVM Light default messenger and then disconnect the client. The exception is a failed
 * discovery send, which only logs. After such a failure the client must connect again.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using QTMRealTimeSDK;
using QTMRealTimeSDK.Settings.SettingsSubClasses;
using System.Runtime.CompilerServices;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Messages;
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.Model.Capture
{
	public sealed class QualisysRtClientModel : IDisposable, IQualisysRtClientModel
	{
		readonly QualisysTrackManagerSettings
			_qualisysTrackManagerSettings;

		/// <summary>
		/// One protocol client, asking for protocol version 1.17, serves discovery, connect,
		/// trigger and disconnect, and it lives as long as this object.
		/// </summary>
		private readonly RTProtocol _rtProtocol = new(MajorVersion: 1, MinorVersion: 17);

		/// <summary>
		/// Port passed to discovery for receiving the servers' replies.
		/// </summary>
		private readonly ushort _replyPort = 4547;

		public QualisysRtClientModel(QualisysTrackManagerSettings qualisysTrackManagerSettings)
		{
			_qualisysTrackManagerSettings = qualisysTrackManagerSettings;
		}

		/// <summary>
		/// Returns the IP of the first server that answered and logs only that one. It returns an
		/// empty string when the discovery send fails or no server answers, and only the no-answer
		/// case shows a dialog.
		/// </summary>
		public string DiscoverQualisysTrackManagerServers()
		{
			if (!_rtProtocol.DiscoverRTServers(_replyPort))
			{
				Log.Model.Error(
					$"Qualisys {nameof(RTProtocol)} failed to send discovery package.");
				return string.Empty;
			}

			var responses = _rtProtocol.DiscoveryResponses;
			if (responses.Count > 0)
			{
				foreach (var response in responses)
				{
					Log.Model.Info($"QTM server found. Hostname: {response.HostName}. " +
					               $"IP: {response.IpAddress}. Info text: {response.InfoText}. " +
					               $"Camera count: {response.CameraCount}");
					return response.IpAddress;
				}
			}

			Log.Model.Info($"No QTM server found");
			ShowErrorMessageDialog("No servers found", "No Qualisys Track Manager servers found.\nMake sure the software is running \n and that the machine is connected to the network.");

			return string.Empty;
		}

		public bool ConnectAndTakeControl()
		{
			// Connects to the configured ServerIP on the fixed port 22222 and then takes control
			// with the decrypted password. It returns true only when both steps succeed. When
			// taking control fails, the connection that is already open is closed by the
			// Disconnect inside ShowErrorMessageDialog.
			if (_rtProtocol.Connect(_qualisysTrackManagerSettings.ServerIP, PortNumber: 22222))
			{
				Log.Model.Info(
					$"Connected to QTM server at IP {_qualisysTrackManagerSettings.ServerIP}");

				bool takeControl = _rtProtocol.TakeControl(_qualisysTrackManagerSettings.GetDecryptedPassword());
				if (!takeControl)
				{
					Log.Model.Info($"Could not take control of QTM server.");
					ShowErrorMessageDialog("Unable to take control", "Unable to take control of the Qualisys Track Manager, please confirm password in Hardware settings");
					return false;
				}

				return true;
			}

			Log.Model.Info(
				$"Could not connect to QTM server at IP {_qualisysTrackManagerSettings.ServerIP}");

			// An empty or whitespace IP gets its own message, because then the settings are the
			// cause rather than the remote machine.
			var ipErrorMessage = _qualisysTrackManagerSettings.ServerIP.IsNullOrWhiteSpace()
				? "No Qualisys Track Manager IP address is set. Check Hardware settings."
				: "Could not connect to the Qualisys Track Manager at IP '" + _qualisysTrackManagerSettings.ServerIP + "'\nCheck that the software is running on the target machine";

			ShowErrorMessageDialog("Could not connect",
				ipErrorMessage);

			return false;
		}

		/// <summary>
		/// Returns false and disconnects when the trigger is not sent, so a caller must reconnect
		/// before triggering again.
		/// </summary>
		public bool SendTrigger()
		{
			if (_rtProtocol.SendTrigger())
			{
				Log.Model.Info($"Trigger signal sent to QTM server.");
				return true;
			}

			Log.Model.Info($"QTM trigger failed.");
			ShowErrorMessageDialog("Failed to trigger", "Failed to trigger Qualisys Track Manager.\nCheck that a project is open and waiting for trigger.");
			return false;
		}

		/// <summary>
		/// Sends the alert dialog message to any recipients registered on the default messenger and
		/// then always disconnects, so every caller's failure also drops the connection.
		/// </summary>
		void ShowErrorMessageDialog(string title, string text)
		{
			var changePasswordDialogMessage =
				new TelnoRenDialogMessage(title, text, MessageBoxButton.OK, TelnoRenDialogsEnum.QualisysTrackManagerAlert);
			Messenger.Default.Send(changePasswordDialogMessage);

			Disconnect();
		}

		public void Disconnect()
		{
			Log.Model.Trace($"Disconnecting QTM client.");
			_rtProtocol.Disconnect();
		}

		/// <summary>
		/// Disconnects before disposing the protocol client.
		/// </summary>
		public void Dispose()
		{
			Disconnect();
			_rtProtocol?.Dispose();
		}

		public bool IsConnected()
		{
			return this._rtProtocol.IsConnected();
		}
	}
}
