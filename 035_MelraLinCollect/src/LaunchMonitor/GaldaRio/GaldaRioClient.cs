/*
 * Receives XML messages from a GaldaRio launch monitor over the network and turns them into
 * tracker state, sensor state and stroke data held by the shared network client base. The
 * endpoints offered to the base are either one custom address from the settings or two fixed
 * loopback ports. Each message is parsed by a lazily created GaldaRioDataParser. For a result, the
 * tracker state is moved through fixed steps around the stroke data. Any parse failure is logged
 * at debug level and the message is dropped.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Utils.Network;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.XPath;

namespace MelraLin.Collect.LaunchMonitor.GaldaRio
{
    public class GaldaRioClient : LaunchMonitorNetworkClientBase
    {
        /// <summary>
        /// Both ports are on loopback; results arriving on the kernel port get an extra
        /// TrackConfirmed state before their stroke data.
        /// </summary>
        private const int GaldaRioPort = 1248;
        private const int GaldaRioKernelPort = 1240;

        private readonly LaunchMonitorSettings _launchMonitorSettings;
        private ILaunchMonitorDataParser _parser;
        private bool _isDisposed;

        public GaldaRioClient(LaunchMonitorSettings launchMonitorSettings)
        {
            _launchMonitorSettings = launchMonitorSettings;
        }

        /// <summary>
        /// The early return sits inside try, so the finally block still runs and base.Dispose is
        /// called on every call, repeat calls included.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {

            try
            {
                if (_isDisposed)
                    return;

            }
            finally
            {
                base.Dispose(isDisposing);
                _isDisposed = true;
            }

        }

        /// <summary>
        /// Default endpoint list, built on first read and then reused; the custom-address list is
        /// not cached and is rebuilt from the settings on each read.
        /// </summary>
        private IEnumerable<IPEndPoint> _addresses;

        protected override IEnumerable<IPEndPoint> PossibleEndPoints
        {
            get
            {
                if (_launchMonitorSettings.UseCustomGaldaRioAddress)
                {
                    IPAddress address;
                    if (!IPAddress.TryParse(_launchMonitorSettings.CustomGaldaRioIP, out address))
                        address = IPAddress.Loopback;

                    return new List<IPEndPoint> { new IPEndPoint(address, _launchMonitorSettings.CustomGaldaRioPort) };
                }

                _addresses ??= new List<IPEndPoint> { new IPEndPoint(IPAddress.Loopback, GaldaRioPort), new IPEndPoint(IPAddress.Loopback, GaldaRioKernelPort) };
                return _addresses;
            }
        }

        public override LaunchMonitorType LaunchMonitorType => LaunchMonitorType.GaldaRio;

        private ILaunchMonitorDataParser Parser => _parser ??= new GaldaRioDataParser();

        protected override void MessageReceived(IPEndPoint endPoint, string message)
        {
            if (message == null)
                return;

            try
            {
                using (var stringReader = new System.IO.StringReader(message))
                {
                    var xpath = new XPathDocument(stringReader);
                    var xpathNavigator = xpath.CreateNavigator();

                    // An XML document has a single root element, so at most one of these three
                    // lookups finds a node for any message.
                    var extendedNode = xpathNavigator.SelectSingleNode("GaldaRioExtendedStatus");
                    var resultNode = xpathNavigator.SelectSingleNode("GaldaRioResult");
                    var trackingNode = xpathNavigator.SelectSingleNode("GaldaRioTrackingStatus");

                    if (trackingNode != null)
                    {
                        TrackerState = Parser.ParseTrackerState(trackingNode.OuterXml);
                        //simulator can't handle 'Tracking' message sent at beginning of shot, convert it too 'ClubDetected'
                        if (TrackerState.StateString == "Tracking")
                            TrackerState = new TrackerState { StateString = "ClubDetected" };
                    }


                    if (extendedNode != null)
                        SensorState = Parser.ParseSensorState(extendedNode.OuterXml);


                    if (resultNode != null)
                    {
                        // For a result the order is TrackConfirmed (kernel port only), then stroke
                        // data, then TrackComplete.
                        if (ConnectedEndPoint.Port == GaldaRioKernelPort)
                            TrackerState = new TrackerState { StateString = "TrackConfirmed" };

                        StrokeData = Parser.ParseStrokeData(resultNode.OuterXml);

                        TrackerState = new TrackerState { StateString = "TrackComplete" };
                    }
                }
            }
            catch (Exception ex)
            {
                // Malformed XML throws from XPathDocument and lands here; state set before the
                // failure is kept.
                Log.Collect.Debug(ex);
            }
        }
    }
}
