/*
 * Reads launch-monitor data that a local GaldaRio process serves over loopback TCP, and turns each
 * XML message into the base client's state properties. `MessageReceived` splits incoming text into
 * separate XML documents. `ParseMessage` picks the handler from each document's root element and
 * stores the parsed result in `TrackerState`, `SensorState`, `StrokeData` or `StrokeConditions`.
 * The parser is created once and reused, so its internal finish flag carries over between
 * messages. `IsAvailableStatic` checks for a running process and a port that accepts a connection.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.XPath;
using TelnoRen.Collect.Galdario;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.SystemEnvironment;

namespace TelnoRen.Collect.GaldaRio
{
    public class GaldaRioClient : LaunchMonitorNetworkClientBase
    {
        private const string PartOfGaldaRioUSBDeviceName = "USBXpress Device";
        private const int GaldaRioPort = 1248;
        private const int GaldaRioKernelPort = 1240;

        private ILaunchMonitorDataParser _parser = null;

        /// <summary>
        /// Passes the loopback address and both ports to the base class.
        /// </summary>
        public GaldaRioClient() : base(IPAddress.Loopback, new[] { GaldaRioPort, GaldaRioKernelPort })
        {
        }

        /// <summary>
        /// Creates the parser on first access and caches it, so every message shares the same
        /// parser instance and its state.
        /// </summary>
        protected override ILaunchMonitorDataParser Parser
        {
            get
            {
                if (_parser == null)
                {
                    _parser = new GaldaRioDataParser();
                }
                return _parser;
            }
        }

        public override LaunchMonitorType LaunchMonitorType
        {
            get { return LaunchMonitorType.Galdario; }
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

        /// <summary>
        /// Refreshes hardware information, then reports available when the GaldaRio process is
        /// running and its port accepts a TCP connection, or when the GaldaRioKernel process is
        /// running and either port accepts one.
        /// </summary>
        public static bool IsAvailableStatic()
        {
            HardwareInformation.Refresh();

            // GetProcessesByName matches the process name without its file extension.
            bool isRunning = Process.GetProcessesByName("GaldaRio").Count() > 0;
            bool isFSUSBConnectPresent = true;
            
            if (isRunning)
            {
                if (isFSUSBConnectPresent && CheckSocketConnection(GaldaRioPort))
                {
                    return true;
                }
            }

            // Falls back to the kernel process. The kernel port is tried first, and the `||`
            // short-circuits, so the main port is probed only if the kernel port refuses.
            return Process.GetProcessesByName("GaldaRioKernel").Count() > 0 &&
                (CheckSocketConnection(GaldaRioKernelPort) || CheckSocketConnection(GaldaRioPort));

        }

        /// <summary>
        /// Loads the document once only to see which root element it has. Each matched node's
        /// OuterXml is then handed to the parser, which reloads it. The paths are relative to the
        /// document root, so at most one of the four nodes matches a given message. Any exception
        /// is logged and swallowed, so one bad document does not stop the remaining documents in
        /// the same chunk.
        /// </summary>
        private void ParseMessage(ILaunchMonitorDataParser parser, string msg)
        {
            try
            {
                var doc = GaldaRioDataParser.LoadDocument(msg);
                var nav = doc.CreateNavigator();

                var extendetStatusNode = nav.SelectSingleNode("GaldaRioExtendedStatus");
                var resultNode = nav.SelectSingleNode("GaldaRioResult");
                var trackingStatusNode = nav.SelectSingleNode("GaldaRioTrackingStatus");
                var statusNode = nav.SelectSingleNode("GaldaRioStatus");

                if (trackingStatusNode != null)
                {
                    TrackerState = parser.ParseTrackerState(trackingStatusNode.OuterXml);
                }

                if (extendetStatusNode != null)
                {
                    SensorState = parser.ParseSensorState(extendetStatusNode.OuterXml);
                }

                if (resultNode != null)
                {
                    StrokeData = parser.ParseStrokeData(resultNode.OuterXml);
                    StrokeConditions = parser.ParseStrokeConditions(resultNode.OuterXml); 

                    // Set after the stroke fields, so a consumer reacting to the Finished state
                    // sees this shot's data already assigned.
                    TrackerState = new TrackerState(){StateString = "Finished"};
                }
            }
            catch (Exception ex)
            {
                Log.Collect.Error(ex);
            }
        }
        
        /// <summary>
        /// Succeeds only if something accepts a TCP connection on the loopback port, and the client
        /// is closed right away. Any exception, such as a refused connection, yields false.
        /// </summary>
        private static bool CheckSocketConnection(int port)
        {
            try
            {
                using (var socket = new TcpClient())
                {
                    socket.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// A null parser throws, while a null message is silently ignored.
        /// </summary>
        protected override void MessageReceived(ILaunchMonitorDataParser parser, string message)
        {
            if (parser == null)
            {
                throw new ArgumentNullException();
            }
            if (message == null)
            {
                return;
            }
            // Splitting on the declaration separates documents that arrive joined together. For
            // example, "<?xml a?><X/><?xml b?><Y/>" gives "", "a?><X/>" and "b?><Y/>". The empty
            // piece is skipped, and each remaining piece gets its removed prefix restored before
            // parsing.
            var messages = message.Split(new[] {"<?xml "}, StringSplitOptions.None);
            foreach (var msg in messages)
            {
                if (!string.IsNullOrEmpty(msg))
                {
                    var encodedMsg = "<?xml " + msg;
                    ParseMessage(parser, encodedMsg);
                }
            }
        }
    }

}
