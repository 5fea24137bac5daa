/*
 * Listens for UDP multicast datagrams on a fixed port and group and raises OnServerAnnounce with
 * the sender's address for each one received. Start opens the socket and starts a background
 * thread that blocks in Receive. Stop aborts that thread and closes the socket. Both methods share
 * the udpClient and announceThread fields, so Stop only acts after Start has run.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TelnoRen.Collect.TrackMan
{
    internal class ClientDiscovery
    {
        public delegate void ServerAnnounceHandler(IPAddress address);

        private UdpClient udpClient;
        private Thread announceThread;

        public ClientDiscovery()
        { }

        public void Start()
        {
            udpClient = new UdpClient();
            udpClient.ExclusiveAddressUse = false;
            // ReuseAddress has to be set before Bind to take effect; it lets other sockets on this
            // machine bind the same port.
            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 52951));
            udpClient.JoinMulticastGroup(IPAddress.Parse("230.1.1.1"));
            announceThread = new Thread(AnnounceThreadFunction)
            {
                Name = "Trackman Client Discovery",
            };
            announceThread.Start();
        }

        public void Stop()
        {
            // A null thread means Start was never called or Stop already ran, so a second Stop
            // does nothing.
            if (announceThread != null)
            {
                announceThread.Abort();
                udpClient.Close();
                // Join waits for the thread to exit before the field is cleared, so a later Start
                // begins with no old thread still running.
                announceThread.Join();
                announceThread = null;
            }
        }

        private void AnnounceThreadFunction()
        {
            try
            {
                while (true)    // Terminated by thread abort
                {
                    IPEndPoint recpt = null;
                    // Receive blocks until a datagram arrives and fills recpt with the sender's
                    // endpoint.
                    var msgBytes = udpClient.Receive(ref recpt);

                    var encoding = new UTF8Encoding();

                    if (msgBytes.Length > 0)
                    {
                        var msg = encoding.GetString(msgBytes, 0, msgBytes.Length);
                    }

                    // Copying the event to a local first means a subscriber removed after the null
                    // check cannot leave a null delegate to invoke.
                    var handler = OnServerAnnounce;
                    if (handler != null)
                    {
                        // Subscribers run on the discovery thread, not the caller's thread. They
                        // receive only the sender's address, and every datagram raises the event,
                        // including empty ones.
                        handler(recpt.Address);
                    }
                }
            }
            catch (ThreadAbortException)
            { /* Fall through... */ }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public event ServerAnnounceHandler OnServerAnnounce;
    }
}
