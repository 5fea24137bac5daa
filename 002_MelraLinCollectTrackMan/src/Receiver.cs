/*
 * Turns the text messages of one TrackMan network connection into state updates. Each message's
 * type is read from the name of its first XML tag, and the XML from that tag onward goes to the
 * matching parser method, whose result is stored in the base receiver's corresponding property.
 * Messages without a tag or with an unknown tag are dropped silently, and XML parse errors are
 * logged rather than thrown.
 */
using System;
using System.Xml;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.TrackMan;

using Core.LaunchMonitor;

public sealed class Receiver(LaunchMonitorIdentifier identifier, LaunchMonitorAddress address, ILaunchMonitorNetworkClientConnectionFactory connectionFactory, LaunchMonitorMetadata metadata)
    : LaunchMonitorNetworkReceiverBase(identifier, address, connectionFactory, metadata)
{
    /// <summary>
    /// One parser instance serves every message of this receiver.
    /// </summary>
    private readonly TrackManDataParser _parser = new();

    protected override void MessageReceived(string message)
    {
        // There are no messages types without content so we can
        // search for the first < and use the text up to the next space or > as the message type.
        var firstTagStart = message.IndexOfAny(['<']);
        // Text with no '<' cannot hold a tag and is ignored.
        if (firstTagStart < 0)
        {
            return;
        }

        // For "<LaunchData id=1>", firstTagStart is 0 and the space is at 11, so the tag is the 10
        // characters "LaunchData".
        var firstTag = message.IndexOfAny([' ', '>'], firstTagStart + 1);
        if (firstTag < 0)
        {
            return;
        }

        var tag = message.Substring(firstTagStart + 1, firstTag - firstTagStart - 1);
        // Any text before the first '<' is cut off before parsing.
        var xml = message.Substring(firstTagStart);

        try
        {
            // Tags other than the five listed fall through without any update or log.
            switch (tag)
            {
                case "SensorState":
                    SensorState = _parser.ParseSensorState(xml);
                    break;

                case "TrackerState":
                    TrackerState = _parser.ParseTrackerState(xml);
                    break;

                case "LaunchData":
                    LaunchData = _parser.ParseLaunchData(xml);
                    break;

                case "StrokeData":
                    StrokeData = _parser.ParseStrokeData(xml);
                    break;

                case "StrokeConditions":
                    StrokeConditions = _parser.ParseStrokeConditions(xml);
                    break;
            }
        }
        catch (XmlException ex)
        {
            // The raw message is escaped so its braces are not read as format placeholders.
            Log.Collect.Warn(ex, $"Failed to parse TrackMan message: {message.StringFormatEscape()}");
        }
    }
}
