using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Messages;
using GalaSoft.MvvmLight.Messaging;

using QTMRealTimeSDK;

using MessageBoxButton = TelnoRen.Model.Interfaces.Messages.MessageBoxButton;

namespace TelnoRen.Model.Capture;

public sealed class QualisysRtClientModel : IDisposable, IQualisysRtClientModel
{
    /// <summary>
    /// Settings containing the connection credentials
    /// </summary>
    private readonly QualisysTrackManagerSettings _qualisysTrackManagerSettings;

    /// <summary>
    /// Instance of the Qualisys RT Protocol
    /// </summary>
    private readonly RTProtocol _rtProtocol = new();

    /// <summary>
    /// Port for client to receive replies from other QTM servers
    /// </summary>
    private readonly ushort _replyPort = 4547;

    public QualisysRtClientModel(QualisysTrackManagerSettings qualisysTrackManagerSettings)
    {
        _qualisysTrackManagerSettings = qualisysTrackManagerSettings;
    }

    /// <summary>
    /// Discover the QTM server on the network, this function takes a couple of seconds to return
    /// </summary>
    /// <returns>IP address of the first found QTM server in the network</returns>
    public string DiscoverQualisysTrackManagerServers()
    {
        // Blocks while waiting for replies, which is why this call takes seconds.
        if (!_rtProtocol.DiscoverRTServers(_replyPort))
        {
            Log.Model.Error("Qualisys RTProtocol failed to send discovery package.");
            return string.Empty;
        }

        var responses = _rtProtocol.DiscoveryResponses;

        // Only the first responder is logged and returned; any further servers are ignored.
        if (responses.Count > 0)
            foreach (var response in responses)
            {
                Log.Model.Info($"QTM server found. Hostname: {response.HostName}. " +
                               $"IP: {response.IpAddress}. Info text: {response.InfoText}. " +
                               $"Camera count: {response.CameraCount}");

                return response.IpAddress;
            }

        Log.Model.Info("No QTM server found");
        // Reached both when no server replied and when the list is empty; the dialog also
        // disconnects the client.
        ShowErrorMessageDialog("No servers found",
            "No Qualisys Track Manager servers found.\nMake sure the software is running \n and that the machine is connected to the network.");

        return string.Empty;
    }

    /// <summary>
    /// Connect to the configured server and take control of it
    /// </summary>
    /// <returns>True if it succeeds to connect and take control</returns>
    public bool ConnectAndTakeControl()
    {
        if (_rtProtocol.Connect(_qualisysTrackManagerSettings.ServerIP))
        {
            Log.Model.Info($"Connected to QTM server at IP {_qualisysTrackManagerSettings.ServerIP}");
            // Control is needed in addition to the connection before the server accepts commands
            // such as the trigger.
            if (_rtProtocol.TakeControl(_qualisysTrackManagerSettings.GetDecryptedPassword()))
                return true;

            Log.Model.Info("Could not take control of QTM server.");
            var text = "Unable to take control of the Qualisys Track Manager, " +
                       $"please confirm password in Hardware settings";

            // Disconnects as well, so a connected but uncontrolled session is not left open.
            ShowErrorMessageDialog("Unable to take control", text);

            return false;
        }

        Log.Model.Info($"Could not connect to QTM server at IP {_qualisysTrackManagerSettings.ServerIP}");
        var ip = _qualisysTrackManagerSettings.ServerIP;
        // A blank IP gets its own hint because connecting to it can never succeed.
        var message = string.IsNullOrWhiteSpace(ip)
            ? "No Qualisys Track Manager IP address is set. Check Hardware settings."
            : "Could not connect to the Qualisys Track Manager at IP '" +
              ip +
              "'\nCheck that the software is running on the target machine";
        ShowErrorMessageDialog("Could not connect", message);

        return false;
    }

    /// <summary>
    /// Send one trigger signal to the server
    /// </summary>
    /// <returns>True if it succeeds to send the trigger signal</returns>
    public bool SendTrigger()
    {
        if (_rtProtocol.SendTrigger())
        {
            Log.Model.Info("Trigger signal sent to QTM server.");
            return true;
        }

        Log.Model.Info("QTM trigger failed.");
        // A send failure usually means the server has no project waiting for a trigger, not a lost
        // link.
        ShowErrorMessageDialog("Failed to trigger",
            "Failed to trigger Qualisys Track Manager.\nCheck that a project is open and waiting for trigger.");
        return false;
    }

    private void ShowErrorMessageDialog(string title, string text)
    {
        // Sent through the MVVM Light default messenger so the UI shows the dialog without this
        // model referencing it.
        var message = new TelnoRenDialogMessage(title, text, MessageBoxButton.OK, MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum.Error);
        Messenger.Default.Send(message);
        // Every error path ends here, so any failure leaves the client disconnected and a later
        // attempt must reconnect.
        Disconnect();
    }

    /// <summary>
    /// Disconnect from the current connected server
    /// </summary>
    public void Disconnect()
    {
        Log.Model.Trace("Disconnecting QTM client.");
        _rtProtocol.Disconnect();
    }

    /// <summary>
    /// Dispose of the current client
    /// </summary>
    public void Dispose()
    {
        Disconnect();
        _rtProtocol?.Dispose();
    }

    /// <summary>
    /// Get the connected state of the client
    /// </summary>
    public bool IsConnected()
    {
        return _rtProtocol.IsConnected();
    }
}
