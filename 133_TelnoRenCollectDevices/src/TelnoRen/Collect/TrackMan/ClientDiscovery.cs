using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TelnoRen.Collect.TrackMan
{
    class ClientDiscovery
    {
        private UdpClient udpClient;
        private Thread announceThread;


        public ClientDiscovery()
        {
        }

        public void Start()
        {
            udpClient = new UdpClient();
            udpClient.ExclusiveAddressUse = false;
            // Address reuse lets other sockets on the host bind the same port and receive the same
            // multicast traffic.
            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 52951));
            udpClient.JoinMulticastGroup(IPAddress.Parse("230.1.1.1"));

            announceThread = new Thread(AnnounceThreadFunction) {Name = "Trackman Client Discovery"};
            announceThread.Start();
        }

        public void Stop()
        {
            if (announceThread != null)
            {
                // The abort raises ThreadAbortException in the receive loop, where it is caught
                // and the thread returns.
                announceThread.Abort();
                udpClient.Close();
                announceThread.Join(); // Wait for thread to finish
                announceThread = null;
            }
        }

        private void AnnounceThreadFunction()
        {
            try
            {
                while (true)
                {
                    IPEndPoint remoteEndPoint = null;
                    byte[] data = udpClient.Receive(ref remoteEndPoint);

                    UTF8Encoding encoding = new UTF8Encoding();
                    string message = "";
                    if (data.Length > 0)
                    {
                        message = encoding.GetString(data, 0, data.Length);
                    }

                    // Handlers run on the receive thread, not on the thread that called Start.
                    if (OnServerAnnounce != null)
                    {
                        OnServerAnnounce.Invoke(remoteEndPoint.Address);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // This is ok, just return silently
            }
            catch (System.Exception)
            {
                // Any other exception, for example from Receive, is rethrown and ends the receive
                // loop.
                throw;
            }
        }

        public delegate void ServerAnnounceHandler(IPAddress address);
        public event ServerAnnounceHandler OnServerAnnounce;
    }
}
