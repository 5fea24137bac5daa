/*
 * Reads XML messages from a networked launch monitor and routes them by root element name. A
 * shot-taken message sets a flag and moves the tracker to TrackConfirmed. A shot-data message
 * clears that flag, is parsed into stroke data and ends with TrackComplete.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.BriteTix.BriteTixProStudio;

public sealed class ReceiverProStudio : LaunchMonitorNetworkReceiverBase
{
    /// <summary>
    /// Set by a shot-taken message and cleared by each shot-data message.
    /// </summary>
    private bool _shotTakenSinceLastShotData;
    /// <summary>
    /// Once set it stays set, limiting the missing-trigger warning to one per instance.
    /// </summary>
    private bool _warnedShotDataWithoutShotTaken;
    private readonly BriteTixProStudioDataParser _parser = new();

    public ReceiverProStudio(LaunchMonitorIdentifier identifier, LaunchMonitorAddress address, ILaunchMonitorNetworkClientConnectionFactory connectionFactory, LaunchMonitorMetadata metadata)
        : base(identifier, address, connectionFactory, metadata)
    {
    }

    protected override void MessageReceived(string message)
    {
        if (message is null) return;
        try
        {
            var xmlDoc = new System.Xml.XmlDocument();
            // Malformed XML throws here and is logged by the catch below, so the exception does
            // not leave this method.
            xmlDoc.LoadXml(message);
            var rootName = xmlDoc.DocumentElement?.Name;

            switch (rootName)
            {
                case "ShotTaken":
                case "TORBENIAShotTaken":
                    OnProStudioShotTaken();
                    break;
                case "TORBENIAShotData":
                    OnProStudioShotData(xmlDoc);
                    break;
                default:
                    Log.Collect.Warn($"Unknown XML message with root [{rootName}].");
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, $"Parse error. Input: [{message}]");
        }
    }

    private void OnProStudioShotData(System.Xml.XmlDocument xmlDoc)
    {
        if (!_shotTakenSinceLastShotData && !_warnedShotDataWithoutShotTaken)
        {
            _warnedShotDataWithoutShotTaken = true;
            Log.Collect.Warn("BriteTix Pro shot data arrived without a shot-taken message before it, so the launch monitor did not trigger the capture. This warning is logged once per receiver.");
        }
        // Cleared on every data message, so each later data message needs its own shot-taken
        // message first to avoid counting as untriggered.
        _shotTakenSinceLastShotData = false;

        var strokeData = _parser.GetProStudioData(xmlDoc.OuterXml);
        // When parsing fails nothing is assigned and the tracker state stays as it was.
        if (strokeData is null) return;
        LaunchData = strokeData.LaunchData;
        StrokeData = strokeData;
        TrackerState = new TrackerState("TrackComplete");
    }

    private void OnProStudioShotTaken()
    {
        _shotTakenSinceLastShotData = true;
        TrackerState = new TrackerState("ClubDetected");
        TrackerState = new TrackerState("TrackConfirmed");
    }
}
