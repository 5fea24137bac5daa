/*
 * Listens for TrackMan XML on port 80 of the local machine and routes each message by its root
 * element name to the parser. It stores the result in the matching base-class property.
 */
using System.Collections.Generic;
using System.Net;

namespace MelraLin.Collect.LaunchMonitor.TrackMan
{
	public class TrackManTestClient : LaunchMonitorNetworkClientBase
	{
		private const int TrackManPort = 80;

		private readonly TrackManDataParser _parser = new TrackManDataParser();
		private IEnumerable<IPEndPoint> _addresses;

		public override Core.LaunchMonitor.LaunchMonitorType LaunchMonitorType
		{
			get { return Core.LaunchMonitor.LaunchMonitorType.TrackMan; }
		}

		protected override IEnumerable<IPEndPoint> PossibleEndPoints
		{
			get
			{
				// Built on first access and cached, so later reads return the same one-entry list.
				return _addresses ?? (_addresses = new List<IPEndPoint>
				{
					new IPEndPoint(IPAddress.Loopback, TrackManPort)
				});
			}
		}

		protected override void MessageReceived(IPEndPoint endPoint, string message)
		{
			// Takes the text between the first '<' and the first space or '>'. For "<LaunchData>…"
			// this gives "LaunchData". Messages with no '<', or with no space or '>' after it, are
			// dropped, as are unknown names.
			var startOfField = message.IndexOfAny(new[] { '<' });
			var endOfField = message.IndexOfAny(new[] { ' ', '>' });

			if (startOfField < 0 || endOfField <= startOfField) return;

			var field = message.Substring(startOfField + 1, endOfField - startOfField - 1);
			switch (field)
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
				default:
					break;
			}
		}
	}
}
