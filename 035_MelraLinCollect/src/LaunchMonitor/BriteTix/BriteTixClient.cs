/*
 * Receives BriteTix data over the network on two ports and turns it into launch data, stroke data
 * and tracker states. MessageReceived picks the handler by source port. The TruGolf E6 port goes
 * to an XPath check for a ShotBegin or ShotComplete root, and the ProStudio port goes to an
 * XmlDocument switch on the root name. Shot-start messages step TrackerState to ClubDetected and
 * then TrackConfirmed. Result messages go to the matching parser, and LaunchData and StrokeData
 * are assigned before TrackerState becomes TrackComplete. Parse failures in either handler are
 * logged as warnings and not passed up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.XPath;
using MelraLin.Collect.Core.LaunchMonitor;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.LaunchMonitor.BriteTix
{
    public class BriteTixClient : LaunchMonitorNetworkClientBase
    {
        /// <summary>
        /// Holds the IP and both ports; these are read again on every message and on every access
        /// to PossibleEndPoints.
        /// </summary>
        private readonly LaunchMonitorSettings _launchMonitorSettings;
        /// <summary>
        /// Both parsers are created once and reused for every message. The ProStudio parser has no
        /// fields and the E6 parser holds only its culture, so no state carries over between shots.
        /// </summary>
        private readonly BriteTixProStudioDataParser _proStudioParser = new BriteTixProStudioDataParser();
        private readonly BriteTixTruGolfE6DataParser _trugolfParser = new BriteTixTruGolfE6DataParser();

        public BriteTixClient(LaunchMonitorSettings launchMonitorSettings)
        {
            _launchMonitorSettings = launchMonitorSettings;
        }

        public override LaunchMonitorType LaunchMonitorType => LaunchMonitorType.BriteTix;

        /// <summary>
        /// Dispatches the received network data by its source port.
        /// </summary>
        /// <param name="endPoint">The source endPoint</param>
        /// <param name="message">The xml data.</param>
        protected override void MessageReceived(IPEndPoint endPoint, string message)
        {
            // A null message is dropped here, so the null checks inside the two handlers are not
            // reached from this path.
            if (message == null)
            {
                return;
            }

            // The E6 port is tested first, so if both settings hold the same port every message
            // goes to the E6 handler. Data from any other port is ignored without logging.
            if (endPoint.Port == _launchMonitorSettings.BriteTixPort)
            {
                OnTruGolfE6Message(message);
            }
            else if (endPoint.Port == _launchMonitorSettings.BriteTixProStudioPort)
            {
                OnProStudioMessage(message);
            }
        }

        protected override IEnumerable<IPEndPoint> PossibleEndPoints
        {
            get
            {
                IPAddress ip;
                // An IP that does not parse, such as a host name like "localhost", falls back to
                // loopback so the client still has endpoints to try.
                if (!IPAddress.TryParse(_launchMonitorSettings.BriteTixIP, out ip))
                {
                    ip = IPAddress.Loopback;
                }
                return new List<IPEndPoint>
                {
                    new IPEndPoint(ip, _launchMonitorSettings.BriteTixPort),
                    new IPEndPoint(ip, _launchMonitorSettings.BriteTixProStudioPort),
                };
            }
        }

        private void OnProStudioMessage(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            try
            {
                var xmlDoc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the message are not
                // fetched while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(message);
                // The root element's name alone selects the handler. An unknown root is logged
                // with its name and otherwise ignored.
                string root = xmlDoc.DocumentElement?.Name;
                switch (root)
                {
                    // Shot taken only advances the tracker state. The numbers arrive later in a
                    // separate TORBENIAShotData message.
                    case "TORBENIAShotTaken":
                        OnProStudioShotTaken();
                        break;
                    case "TORBENIAShotData":
                        OnProStudioShotData(xmlDoc);
                        break;
                    default:
                        Log.Collect.Warn(FormattableStringFactory.Create("Unknown XML message with root [{0}].", root));
                        break;
                }
            }
            catch (Exception ex)
            {
                // Malformed XML or a parser exception is logged together with the full raw message
                // and swallowed, so the caller never sees it.
                Log.Collect.Warn(ex, FormattableStringFactory.Create("Parse error. Input: [{0}]", message));
            }
        }

        private void OnProStudioShotData(XmlDocument xmlDoc)
        {
            // The document is serialized back to text because the parser deserializes from a
            // string. A null result means it did not match TORBENIAShotData and nothing is published.
            var result = _proStudioParser.GetProStudioData(xmlDoc.OuterXml);
            if (result == null)
            {
                return;
            }

            LaunchData = result.LaunchData;
            StrokeData = result;
            // TrackComplete is set last, so by the time the state changes, LaunchData and
            // StrokeData already hold this shot's values.
            TrackerState = new TrackerState("TrackComplete");
        }

        private void OnProStudioShotTaken()
        {
            // Two assignments in a row make the state pass through ClubDetected before it rests at
            // TrackConfirmed. The E6 ShotBegin path uses the same sequence.
            TrackerState = new TrackerState("ClubDetected");
            TrackerState = new TrackerState("TrackConfirmed");
        }

        private void OnTruGolfE6Message(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            try
            {
                using (var textReader = new StringReader(message))
                {
                    XPathDocument doc = new XPathDocument(textReader);
                    XPathNavigator navigator = doc.CreateNavigator();
                    // SelectSingleNode on the document navigator matches only the root element by
                    // name. A well-formed message has one root, so at most one of these two nodes
                    // is found.
                    XPathNavigator shotBeginNode = navigator.SelectSingleNode("ShotBegin");
                    XPathNavigator shotCompleteNode = navigator.SelectSingleNode("ShotComplete");
                    if (shotBeginNode != null)
                    {
                        TrackerState = new TrackerState("ClubDetected");
                        TrackerState = new TrackerState("TrackConfirmed");
                    }

                    if (shotCompleteNode != null)
                    {
                        // Each parser call reparses the raw string, and ParseStrokeData also calls
                        // ParseLaunchData itself, so the text is read several times per shot.
                        // LaunchData is assigned before StrokeData.
                        LaunchData = _trugolfParser.ParseLaunchData(message);
                        StrokeData = _trugolfParser.ParseStrokeData(message);

                        TrackerState = new TrackerState("TrackComplete");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from loading the XML are logged with the raw input and swallowed. A
                // tracker state already set earlier for this message stays in place.
                Log.Collect.Warn(ex, FormattableStringFactory.Create("Parse error. Input: [{0}]", message));
            }
        }
    }
}
