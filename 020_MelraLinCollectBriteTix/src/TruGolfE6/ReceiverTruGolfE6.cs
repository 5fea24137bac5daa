/*
 * Parses each incoming XML message to find a ShotBegin or ShotComplete root, then sets tracker
 * states and, on completion, launch and stroke data.
 */
using System.Xml;
using System.Xml.XPath;
using MelraLin.Collect.Core.LaunchMonitor;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.BriteTix.TruGolfE6;

public sealed class ReceiverTruGolfE6 : LaunchMonitorNetworkReceiverBase
{
    private readonly BriteTixTruGolfE6DataParser _parser = new();

    public ReceiverTruGolfE6(LaunchMonitorIdentifier identifier, LaunchMonitorAddress address, ILaunchMonitorNetworkClientConnectionFactory connectionFactory, LaunchMonitorMetadata metadata)
        : base(identifier, address, connectionFactory, metadata)
    {
    }

    protected override void MessageReceived(string message)
    {
        if (message is null) return;
        try
        {
            using var reader = new StringReader(message);
            using var xmlReader = XmlReader.Create(reader, BriteTixTruGolfE6DataParser.XmlSettings);
            var doc = new XPathDocument(xmlReader);
            var nav = doc.CreateNavigator();
            // The navigator starts at the document node, so these paths match only a root element
            // with that name.
            var shotBegin = nav?.SelectSingleNode("ShotBegin");
            var shotComplete = nav?.SelectSingleNode("ShotComplete");

            if (shotBegin != null)
            {
                TrackerState = new TrackerState("ClubDetected");
                TrackerState = new TrackerState("TrackConfirmed");
            }

            if (shotComplete == null) return;

            // The raw message is parsed again by the parser, once for launch data and once for
            // stroke data, before TrackComplete is set.
            LaunchData = _parser.ParseLaunchData(message);
            StrokeData = _parser.ParseStrokeData(message);
            TrackerState = new TrackerState("TrackComplete");
        }
        catch (Exception ex)
        {
            // Parse errors, including failures inside the parser, are logged as warnings instead
            // of propagating.
            Log.Collect.Warn(ex, $"Parse error. Input: [{message}]");
        }
    }
}
