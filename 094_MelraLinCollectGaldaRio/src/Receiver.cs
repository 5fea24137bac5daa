/*
 * Handles raw messages from a network launch monitor connection and updates the base class's
 * TrackerState, SensorState and StrokeData. Each message is loaded once to find out which root
 * element it carries, and that element's outer XML is then handed to a lazily created
 * GaldaRioDataParser, which reloads it.
 */
using System.Xml.XPath;
using MelraLin.Collect.Core.LaunchMonitor;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.GaldaRio;

public sealed class Receiver(
    LaunchMonitorIdentifier identifier,
    LaunchMonitorAddress address,
    ILaunchMonitorNetworkClientConnectionFactory connectionFactory,
    LaunchMonitorMetadata metadata) :
    LaunchMonitorNetworkReceiverBase(identifier, address, connectionFactory, metadata) {
    ILaunchMonitorDataParser? _parser;

    /// <summary>
    /// The parser is created on the first message and reused after that.
    /// </summary>
    ILaunchMonitorDataParser Parser => _parser ??= new GaldaRioDataParser();

    protected override void MessageReceived(string message) {
        if (message is null) {
            return;
        }

        try {
            using var stringReader = new StringReader(message);
            var doc = new XPathDocument(stringReader);
            var navigator = doc.CreateNavigator();
            // A well-formed document has a single root element, so at most one of these three
            // selections finds a node.
            var statusNode = navigator.SelectSingleNode("GaldaRioExtendedStatus");
            var resultNode = navigator.SelectSingleNode("GaldaRioResult");
            var trackingNode = navigator.SelectSingleNode("GaldaRioTrackingStatus");
            // A "Tracking" state from the parser is reported as "ClubDetected" instead.
            if (trackingNode != null) {
                TrackerState = Parser.ParseTrackerState(trackingNode.OuterXml);
                if (TrackerState.StateString == "Tracking") {
                    TrackerState = new("ClubDetected");
                }
            }

            if (statusNode != null) {
                SensorState = Parser.ParseSensorState(statusNode.OuterXml);
            }

            // Status and tracking messages stop here; only GaldaRioResult messages go on to stroke
            // data.
            if (resultNode is null) {
                return;
            }

            // On port 1240, the tracker state passes through "TrackConfirmed" before stroke data
            // is parsed and is then set to "TrackComplete".
            if (ConnectedEndPoint.Port == 1240) {
                TrackerState = new("TrackConfirmed");
            }


            StrokeData = Parser.ParseStrokeData(resultNode.OuterXml);
            TrackerState = new("TrackComplete");
        }
        catch (Exception ex) {
            // Malformed XML is logged at debug level and the message is dropped.
            Log.Collect.Debug(ex);
        }
    }
}
