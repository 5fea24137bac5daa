/*
 * Reports whether a TrackMan data source is reachable on this machine and routes incoming XML
 * messages to a parser. If a process named "TrackMan" is running, port 52950 is probed. Otherwise,
 * if the TMDeviceControl Windows service is running, port 8000 is probed. A probe succeeds when a
 * TCP connect to loopback succeeds. The base class gets loopback and both ports. MessageReceived
 * reads each message's root element name and stores the parsed result in the matching property.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Collect.TrackMan
{
    public class TrackManClient : LaunchMonitorNetworkClientBase
    {
        private const string PartOfTrackManUSBDeviceName = "TrackMan";
        private const int TrackManPort = 52950;
        private const int TrackManOEMPort = 8000;

        private ILaunchMonitorDataParser _parser;
        /// <summary>
        /// Set only by the static constructor and left null when the service is not installed,
        /// which is why every use checks for null.
        /// </summary>
        private static readonly ServiceController _oemServiceController;

        private static bool DoesServiceExist(string serviceName)
        {
            var services = ServiceController.GetServices();
            // ServiceName is compared with ordinal, case-sensitive equality.
            var foo = services.FirstOrDefault(s => s.ServiceName == serviceName);
            return foo != null;
        }

        /// <summary>
        /// Runs once per process, so a service installed after this point is not seen until
        /// restart.
        /// </summary>
        static TrackManClient()
        {
            if (DoesServiceExist("TMDeviceControl"))
            {
                _oemServiceController = new ServiceController("TMDeviceControl");
            }
        }

        public TrackManClient()
            : base(IPAddress.Loopback, new[] { TrackManPort, TrackManOEMPort })
        { }

        public static bool IsAvailableStatic()
        {
            TelnoRen.Utilities.SystemEnvironment.HardwareInformation.Refresh();

            // GetProcessesByName matches the process name exactly, without the ".exe" extension.
            var processes = Process.GetProcessesByName(PartOfTrackManUSBDeviceName);
            var isLaunched = processes.Count() > 0;
            // ServiceController caches Status from its last query, so Refresh is needed to read
            // the current state.
            if (_oemServiceController != null) _oemServiceController.Refresh();
            var isOemLaunched = _oemServiceController != null && _oemServiceController.Status == ServiceControllerStatus.Running;
            processes = null;

            // The process check wins: if both are running, only 52950 is probed, and a failure
            // there does not fall back to 8000.
            if (isLaunched)
            {
                return CheckSocketConnection(TrackManPort);
            }
            else if (isOemLaunched)
            {
                return CheckSocketConnection(TrackManOEMPort);
            }

            return false;
        }

        protected override ILaunchMonitorDataParser Parser
        {
            // Created on first access and reused for every later message.
            get { return _parser ?? (_parser = new TrackManDataParser()); }
        }

        public override bool IsAvailable()
        {
            return IsAvailableStatic();
        }

        /// <summary>
        /// The data comes over a local TCP socket, so there is no driver or library to install.
        /// </summary>
        public override bool IsDriverInstalled
        {
            get { return true; }
        }

        public override bool IsLibraryInstalled
        {
            get { return true; }
        }

        public override LaunchMonitorType LaunchMonitorType
        {
            get { return LaunchMonitorType.Trackman; }
        }

        protected override void MessageReceived(ILaunchMonitorDataParser parser, string message)
        {
            // A null message is not checked here; IndexOfAny on it throws NullReferenceException.
            if (parser == null) throw new ArgumentNullException();

            // Example: "<LaunchData><ClubSpeed>…" gives openElemPos 0 and elemDelimPos 11, so
            // elemName is Substring(1, 10) = "LaunchData". A leading "<?xml …" declaration yields
            // "?xml", which matches no case.
            int openElemPos = message.IndexOfAny(new[] { '<' });
            int elemDelimPos = message.IndexOfAny(new[] { ' ', '>' });

            if ((openElemPos >= 0) && (elemDelimPos > openElemPos))
            {
                string elemName = message.Substring(openElemPos + 1, elemDelimPos - openElemPos - 1);
                // Unmatched element names are dropped without error.
                switch (elemName)
                {
                    case "SensorState": SensorState = parser.ParseSensorState(message); break;
                    case "TrackerState": TrackerState = parser.ParseTrackerState(message); break;
                    case "LaunchData": LaunchData = parser.ParseLaunchData(message); break;
                    case "StrokeData": StrokeData = parser.ParseStrokeData(message); break;
                    case "StrokeConditions": StrokeConditions = parser.ParseStrokeConditions(message); break;
                }
            }
        }

        private static bool CheckSocketConnection(int port)
        {
            try
            {
                // The connection is disposed straight away; the probe only tests whether something
                // accepts connections on the port.
                using (TcpClient tcpClient = new TcpClient())
                {
                    tcpClient.Connect(IPAddress.Loopback, port);
                    tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure, such as a refused connection, counts as unavailable.
                return false;
            }
        }
    }
}
