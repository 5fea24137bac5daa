// Stand-in for the Qualisys Track Manager real-time SDK (QTMRealTimeSDK): a device SDK, so no QTM server is ever found or connected.
using System.Collections.Generic;

namespace QTMRealTimeSDK
{
    /// <summary>A reply of a QTM server to the discovery broadcast.</summary>
    public struct DiscoveryResponse
    {
        public string HostName;
        public string IpAddress;
        public short Port;
        public string InfoText;
        public int CameraCount;
    }

    /// <summary>The client side of the QTM real-time protocol.</summary>
    public class RTProtocol : System.IDisposable
    {
        private bool _connected;

        /// <summary>Replies to the last discovery; the stand-in gets none.</summary>
        public List<DiscoveryResponse> DiscoveryResponses { get; } = new List<DiscoveryResponse>();

        /// <summary>Broadcasts a discovery package and collects replies on <paramref name="replyPort"/>: no server answers here.</summary>
        public bool DiscoverRTServers(ushort replyPort)
        {
            DiscoveryResponses.Clear();
            return true;
        }

        /// <summary>Connects to the server at <paramref name="serverAddress"/>: there is no server to connect to.</summary>
        public bool Connect(string serverAddress)
        {
            _connected = false;
            return false;
        }

        public bool TakeControl(string password) => _connected;

        public bool SendTrigger() => _connected;

        public bool IsConnected() => _connected;

        public void Disconnect() => _connected = false;

        /// <summary>Closes the connection, like Disconnect.</summary>
        public void Dispose() => Disconnect();
    }
}
