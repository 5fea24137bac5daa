/*
 * Connects to a TrackMan launch monitor through the base network client: it offers candidate
 * endpoints and turns each received text message into state. PossibleEndPoints returns either a
 * fixed, cached list of default addresses or one endpoint built from the custom address and port
 * in the settings. MessageReceived reads the message's opening tag name, passes the whole message
 * to the matching TrackManDataParser method and assigns the result to the corresponding state
 * property.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MelraLin.Collect.Core.LaunchMonitor;

namespace MelraLin.Collect.LaunchMonitor.TrackMan
{
    public class TrackManClient : LaunchMonitorNetworkClientBase
    {
        private const      int                                         TrackManPort = 52950;
        private const      int                                         TrackManOemPort = 8000;
        private readonly   TelnoRen.Model.ProgramSettings.Hardware.LaunchMonitorSettings _launchMonitorSettings;
        private            IEnumerable<IPEndPoint>                     _addresses;
        private            bool                                        _isDisposed;
        private readonly   TrackManDataParser                          _parser = new TrackManDataParser();

        public TrackManClient(TelnoRen.Model.ProgramSettings.Hardware.LaunchMonitorSettings launchMonitorSettings)
        {
            _launchMonitorSettings = launchMonitorSettings;
        }

        /// <summary>
        /// The finally block runs even after the early return, so base.Dispose is invoked and the
        /// flag is set on each call.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            try
            {
                if (_isDisposed)
                {
                    return;
                }
            }
            finally
            {
                base.Dispose(isDisposing);
                _isDisposed = true;
            }
        }

        protected override IEnumerable<IPEndPoint> PossibleEndPoints
        {
            get
            {
                if (!_launchMonitorSettings.UseCustomTrackmanAddress)
                {
                    // The default list is built on first use and cached in _addresses, so later
                    // calls return the same instance. It tries loopback on both ports before the
                    // two fixed addresses.
                    return _addresses ?? 
                           (_addresses = new List<IPEndPoint>
                                         {
                                             new IPEndPoint(IPAddress.Loopback, TrackManPort),
                                             new IPEndPoint(IPAddress.Loopback, TrackManOemPort),
                                             new IPEndPoint(IPAddress.Parse("169.254.0.1"), TrackManPort),
                                             new IPEndPoint(IPAddress.Parse("172.30.20.1"), TrackManPort),
                                         });
                }

                // A custom IP that does not parse falls back to loopback. This single-entry list
                // is rebuilt on every get.
                if (!IPAddress.TryParse(_launchMonitorSettings.CustomTrackmanIP, out var address))
                    address = IPAddress.Loopback;
                
                return new List<IPEndPoint>
                {
                    new IPEndPoint(address, _launchMonitorSettings.CustomTrackmanPort)
                };
            }
        }

        public override LaunchMonitorType LaunchMonitorType { get; } = LaunchMonitorType.TrackMan;

        protected override void MessageReceived(IPEndPoint endPoint, string message)
        {
            var startIndex = message.IndexOfAny(new [] { '<' });
            // Both searches start at index 0, so a space or '>' that comes before '<' makes the
            // message be ignored.
            var endIndex = message.IndexOfAny(new [] { ' ', '>' });
            if (startIndex < 0 || endIndex <= startIndex)
                return;

            // For "<LaunchData ...>", startIndex is 0 and endIndex is 11, giving Substring(1, 10)
            // = "LaunchData".
            var block = message.Substring(startIndex + 1, endIndex - startIndex - 1);
            // Tags that match no case are dropped, and the existing state stays as it was.
            switch (block)
            {
                case "SensorState":
                    SensorState = _parser.ParseSensorState(message);
                    break;

                case "TrackerState":
                    TrackerState = _parser.ParseTrackerState(message);
                    break;

                case "LaunchData":
                    LaunchData = _parser.ParseLaunchData(message);
                    break;

                case "StrokeData":
                    StrokeData = _parser.ParseStrokeData(message);
                    break;

                case "StrokeConditions":
                    StrokeConditions = _parser.ParseStrokeConditions(message);
                    break;
            }
        }
    }
}
