/*
 * Connects, disconnects, checks the connection, discovers servers as a string and sends triggers.
 */
namespace TelnoRen.Model.Interfaces.Capture;

public interface IQualisysRtClientModel
{
    bool ConnectAndTakeControl();
    void Disconnect();
    string DiscoverQualisysTrackManagerServers();
    bool IsConnected();
    bool SendTrigger();
}
