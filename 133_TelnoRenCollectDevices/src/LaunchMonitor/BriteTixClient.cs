using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Services.Logging;

namespace TelnoRen.Collect.Devices.LaunchMonitor
{
    public class BriteTixClient : LaunchMonitorNetworkClientBase
    {
        private const int DefaultBriteTixPort = 2492;
        private readonly IPAddress _ip;
        private readonly int _port;
        private ILaunchMonitorDataParser _parser;

        /// <summary>
        /// Initializes a new instance of the <see cref="BriteTixClient"/> class.
        /// </summary>
        /// <param name="ip">IP address of the BriteTix monitor</param>
        /// <param name="port">TCP port to use</param>
        public BriteTixClient(IPAddress ip, int port) : base(ip, new[] { port })
        {
            _ip = ip;
            _port = port;
        }

        protected override ILaunchMonitorDataParser Parser
        {
            get { return _parser ?? (_parser = new BriteTixDataParser()); }
        }

        public override LaunchMonitorType LaunchMonitorType
        {
            get { return LaunchMonitorType.BriteTix; }
        }

        public override bool IsAvailable()
        {
            return IsAvailableStatic(_ip, _port);
        }

        /// <summary>
        /// Checks whether a BriteTix monitor is available on a provided IP address and socket.
        /// </summary>
        /// <param name="ip">Ip address of the BriteTix monitor</param>
        /// <param name="port">TCP port to look on.</param>
        /// <returns>True is BriteTix monitor is available, false is not</returns>
        public static bool IsAvailableStatic(IPAddress ip, int port)
        {
            if (CheckSocketConnection(ip, port))
                return true;
            return false;
        }
        /// <summary>
        /// Checks whether a BriteTix monitor is available on a provided IP address and socket.
        /// </summary>
        /// <param name="IPstring">Ip address in text form; the loopback address is used if it cannot be parsed.</param>
        /// <param name="port">TCP port to look on.</param>
        /// <returns>True is BriteTix monitor is available, false is not</returns>
        public static bool IsAvailableStatic(string IPstring, int port)
        {
            IPAddress ip;
            try
            {
                ip = IPAddress.Parse(IPstring); 
            }
            catch (Exception)
            {
                ip = IPAddress.Loopback;
            }
            if (CheckSocketConnection(ip, port))
                return true;
            return false;
        }

        /// <summary>
        /// Checks a socket connection with a defined time out.
        /// </summary>
        private static bool CheckSocketConnection(IPAddress ip, int port)
        {
            using (var client = new TcpClient())
            {
                var delay = TimeSpan.FromSeconds(5);
                var clientThread = new Thread(() =>
                    {
                        try
                        {
                            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                            client.Connect(ip, port);
                        }
                        catch (Exception)
                        {
                        }
                    });
                clientThread.Start();
                bool timeout = !clientThread.Join(delay);
                // Returns true only when the connect finished within the delay and the socket
                // ended up connected; a connect error is swallowed and reads as unavailable.
                if (timeout == false && client.Connected == true)
                    return true;
            }
            return false;
        }

        protected override void MessageReceived(ILaunchMonitorDataParser parser, string message)
        {
            if (parser == null)
                throw new ArgumentNullException();
            // A null message is ignored rather than treated as an error.
            if (message == null)
                return;
            try
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                var doc = new XPathDocument(XmlReader.Create(new StringReader(message), settings));
                XPathNavigator nav = doc.CreateNavigator();
                XPathNavigator rootNode = nav.SelectSingleNode("TruAccessInfo");
                XPathNavigator nodeTrackingStarted = nav.SelectSingleNode("ShotBegin");
                XPathNavigator nodeResults = nav.SelectSingleNode("ShotComplete");
                // A message holding both a begin and a complete node ends with the TrackComplete
                // state, since that assignment runs last.
                if (nodeTrackingStarted != null)
                {
                    TrackerState = new TrackerState { StateString = "TrackConfirmed" };
                }
                if (nodeResults != null)
                {
                    // The parser may throw for launch data, in which case StrokeData and the
                    // tracker state are not updated and the error is only logged.
                    LaunchData = parser.ParseLaunchData(message);
                    StrokeData = parser.ParseStrokeData(message);

                    TrackerState = new TrackerState { StateString = "TrackComplete" };
                }
            }
            catch (Exception ex)
            {
                Log.Collect.Debug("BriteTixClient.MessageReceived(): BriteTix parse error: " + ex);
            }
        }

        public override bool IsDriverInstalled
        {
            get { return true; }
        }

        public override bool IsLibraryInstalled
        {
            get { return true; }
        }
    }
}
