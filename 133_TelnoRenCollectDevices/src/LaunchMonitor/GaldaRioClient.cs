/*
 * Detects and reads a launch monitor that talks over a local TCP socket, on either a main port or
 * a kernel port. Availability needs both a process with the expected name and a port on the
 * loopback address that accepts a connection. Each incoming message is read as XML and its
 * top-level elements are routed to the parser. The results become tracker state, sensor state and
 * stroke data on the base class. Malformed messages are dropped without error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.XPath;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Utilities.SystemEnvironment;

namespace TelnoRen.Collect.Devices.LaunchMonitor
{
    public class GaldaRioClient : LaunchMonitorNetworkClientBase
    {
        private const string PartOfGaldaRioUSBDeviceName = "USBXpress Device";

        private const int GaldaRioPort = 1248;
        private const int GaldaRioKernelPort = 1240;

        private readonly IWindowsDeviceModel _windowsDeviceModel;

        /// <summary>
        /// Both ports go to the base class with the main port listed first, and every connection
        /// targets the loopback address.
        /// </summary>
        public GaldaRioClient(IWindowsDeviceModel windowsDeviceModel)
            : base(IPAddress.Loopback, new[] { GaldaRioPort, GaldaRioKernelPort })
        {
            _windowsDeviceModel = windowsDeviceModel;
        }

        // GaldaRio is available when its process is running and accepts a socket connection.
        public static bool IsAvailableStatic()
        {
            // Processes are matched by name only, so any process with this name counts.
            bool isGaldaRioRunning = Process.GetProcessesByName(@"GaldaRio").Any();

            // If GaldaRio is running and we are able to Socket connect on the port,
            // then GaldaRio is available
            if (isGaldaRioRunning)
            {
                // If the main process runs but refuses its port, control falls through to the
                // kernel check. That check tries the kernel port first and then the main port.
                if (CheckSocketConnection(GaldaRioPort))
                    return true;
            }

            // Check to see if GaldaRioKernel is running and accepts a connection.
            return ((Process.GetProcessesByName(@"GaldaRioKernel").Count() > 0) && (CheckSocketConnection(GaldaRioKernelPort) || CheckSocketConnection(GaldaRioPort)));
        }

        private ILaunchMonitorDataParser _parser;
        protected override ILaunchMonitorDataParser Parser
        {
            // The parser is created on first access and the same instance is reused afterwards.
            get { return _parser ?? (_parser = new GaldaRioDataParser()); }
        }

        public override bool IsAvailable()
        {
            return IsAvailableStatic();
        }

        public override LaunchMonitorType LaunchMonitorType
        {
            get { return LaunchMonitorType.Galdario; }
        }

        protected override void MessageReceived(ILaunchMonitorDataParser parser, string message)
        {
            // A null parser throws before the message is examined, while a null message is ignored
            // silently.
            if (null == parser) throw new ArgumentNullException();

            if (message != null)
            {
                try
                {
                    // SelectSingleNode on the document navigator matches only a top-level element
                    // with the given name, so nested elements of the same name are not picked up.
                    var doc = new XPathDocument(new StringReader(message));
                    XPathNavigator fsXml = doc.CreateNavigator();
                    XPathNavigator extendedStatus = fsXml.SelectSingleNode(@"GaldaRioExtendedStatus");
                    XPathNavigator results = fsXml.SelectSingleNode(@"GaldaRioResult");
                    XPathNavigator trackingStatus = fsXml.SelectSingleNode(@"GaldaRioTrackingStatus");
                    XPathNavigator status = fsXml.SelectSingleNode(@"GaldaRioStatus");

                    if (null != trackingStatus)
                    {
                        // Tracking status is applied before extended status and results. A later
                        // results element in the same message therefore overrides this tracker
                        // state.
                        base.TrackerState = parser.ParseTrackerState(trackingStatus.OuterXml);
                    }

                    if (null != extendedStatus)
                    {
                        base.SensorState = parser.ParseSensorState(extendedStatus.OuterXml);
                    }

                    if (null != results)
                    {
                        // Due to communication with GaldaRio Kernel, we are not
                        // receiving the "In Range" message so we spoof it here so that
                        // backspin correctly gets captured and displayed.
                        if (Port == GaldaRioKernelPort)
                        {
                            base.TrackerState = new TrackerState() { StateString = @"TrackConfirmed" };
                        }

                        base.StrokeData = parser.ParseStrokeData(results.OuterXml);

                        // The stroke data is already assigned when TrackComplete is set. For the
                        // kernel port the states go TrackConfirmed, then the stroke, then
                        // TrackComplete.
                        base.TrackerState = new TrackerState() { StateString = @"TrackComplete" };
                    }
                }
                    // ReSharper disable EmptyGeneralCatchClause
                catch (Exception)
                {
                }
                // ReSharper restore EmptyGeneralCatchClause
            }
        }

        public override bool IsDriverInstalled
        {
            // Both installation checks return true whatever the machine has installed.
            get { return true; }

        }

        public override bool IsLibraryInstalled
        {
            get { return true; }
        }

        private static bool CheckSocketConnection(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    // Connect blocks until it succeeds or throws. Any exception, such as a refused
                    // connection, gives false, and the client is disposed right after a successful
                    // connect.
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            // ReSharper disable EmptyGeneralCatchClause
            catch (Exception)
            // ReSharper restore EmptyGeneralCatchClause
            {
                return false;
            }
        }
    }
}
