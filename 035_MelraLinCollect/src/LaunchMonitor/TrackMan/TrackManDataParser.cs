/*
 * Reads TrackMan XML messages into sensor state, tracker state, launch data, stroke data and
 * stroke conditions. Each public method parses one message string into an XPathDocument and
 * queries it through a navigator. The private helpers take a navigator already placed on a
 * section, so the same launch and landing readers serve both a standalone message and a section
 * nested inside StrokeData. Each field is copied only when its element is present, so missing
 * elements leave the target object's defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using MelraLin.Collect.Core.LaunchMonitor;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.LaunchMonitor.TrackMan
{
	public class TrackManDataParser : ILaunchMonitorDataParser
	{
		/// <summary>
		/// Shared by every parse: DOCTYPE declarations are skipped and, with no resolver, no
		/// external entity or schema is fetched while reading a message.
		/// </summary>
		private static readonly XmlReaderSettings SafeReaderSettings = new XmlReaderSettings
		{
			DtdProcessing = DtdProcessing.Ignore,
			XmlResolver = null
		};

		/// <summary>
		/// StateString is null when the root is not SensorState or the element has no text.
		/// </summary>
		public SensorState ParseSensorState(string message)
		{
			using (var stringReader = new StringReader(message))
			{
				var doc = new XPathDocument(XmlReader.Create(stringReader, SafeReaderSettings));
				var nav = doc.CreateNavigator();

				return
					new SensorState
					{
						StateString = nav.SelectSingleNode("/SensorState/text()")?.Value
					};
			}
		}

		/// <summary>
		/// Same shape as ParseSensorState, reading the text of a TrackerState root.
		/// </summary>
		public TrackerState ParseTrackerState(string message)
		{
			using (var stringReader = new StringReader(message))
			{
				var doc = new XPathDocument(XmlReader.Create(stringReader, SafeReaderSettings));
				var nav = doc.CreateNavigator();

				return
					new TrackerState
					{
						StateString = nav.SelectSingleNode("/TrackerState/text()")?.Value
					};
			}
		}

		/// <summary>
		/// Passes a navigator on the document root, so the private overload's relative paths
		/// resolve to top-level LaunchData elements.
		/// </summary>
		public LaunchData ParseLaunchData(string message)
		{
			using (var stringReader = new StringReader(message))
			{
				var doc = new XPathDocument(XmlReader.Create(stringReader, SafeReaderSettings));

				return ParseLaunchData(doc.CreateNavigator());
			}
		}

		/// <summary>
		/// Paths are relative to nav, so a StrokeData node reads StrokeData/LaunchData children.
		/// ValueAsDouble converts with XML number rules, independent of machine culture, and throws
		/// on non-numeric text, which ends the whole parse.
		/// </summary>
		private static LaunchData ParseLaunchData(XPathNavigator nav)
		{
			XPathNavigator node;
			var launchData = new LaunchData();

			if ((node = nav.SelectSingleNode("LaunchData/ClubSpeed/text()")) != null)
			{
				launchData.ClubSpeed = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("LaunchData/BallSpeed/text()")) != null)
			{
				launchData.BallSpeed = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("LaunchData/SmashFactor/text()")) != null)
			{
				launchData.SmashFactor = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("LaunchData/BallHorizontalAngle/text()")) != null)
			{
				launchData.BallHorizontalAngle = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("LaunchData/BallVerticalAngle/text()")) != null)
			{
				launchData.BallVerticalAngle = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("LaunchData/DynamicLoft/text()")) != null)
			{
				launchData.DynamicLoft = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("LaunchData/FaceAngle/text()")) != null)
			{
				launchData.FaceAngle = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("LaunchData/SpinRate/text()")) != null)
			{
				launchData.SpinRate = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("LaunchData/SpinAxisHorizontal/text()")) != null)
			{
				launchData.SpinAxisHorizontal = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("LaunchData/SpinAxisVertical/text()")) != null)
			{
				launchData.SpinAxisVertical = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("LaunchData/ClubPath/text()")) != null)
			{
				launchData.ClubPath = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("LaunchData/AttackAngle/text()")) != null)
			{
				launchData.AttackAngle = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("LaunchData/SwingPlaneHorizontal/text()")) != null)
			{
				launchData.SwingPlaneHorizontal = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("LaunchData/SwingPlaneVertical/text()")) != null)
			{
				launchData.SwingPlaneVertical = node.ValueAsDouble;
			}

			return launchData;
		}

		/// <summary>
		/// Valid is true only for text equal to "True" in any letter case, so "1" reads as false.
		/// Carry maps to ForwardDistance and Side to SideDistance.
		/// </summary>
		private static LandingDataLastMeasured ParseLandingDataLastMeasured(XPathNavigator nav)
		{
			var landingData = new LandingDataLastMeasured();
			XPathNavigator node;

			if ((node = nav.SelectSingleNode("Valid/text()")) != null)
			{
				landingData.Valid = node.Value.Equals("True", StringComparison.OrdinalIgnoreCase);
			}
			if ((node = nav.SelectSingleNode("Time/text()")) != null)
			{
				landingData.Time = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("Carry/text()")) != null)
			{
				landingData.ForwardDistance = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("Side/text()")) != null)
			{
				landingData.SideDistance = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("HorizontalAngle/text()")) != null)
			{
				landingData.HorizontalAngle = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("VerticalAngle/text()")) != null)
			{
				landingData.VerticalAngle = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("Speed/text()")) != null)
			{
				landingData.Speed = node.ValueAsDouble;
			}

			return landingData;
		}

		/// <summary>
		/// Reads the same child elements, with the same mapping, as ParseLandingDataLastMeasured,
		/// into a flat-impact record.
		/// </summary>
		private static LandingDataFlatImpact ParseLandingDataFlatImpact(XPathNavigator nav)
		{
			var landingData = new LandingDataFlatImpact();
			XPathNavigator node;

			if ((node = nav.SelectSingleNode("Valid/text()")) != null)
			{
				landingData.Valid = node.Value.Equals("True", StringComparison.OrdinalIgnoreCase);
			}
			if ((node = nav.SelectSingleNode("Time/text()")) != null)
			{
				landingData.Time = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("Carry/text()")) != null)
			{
				landingData.ForwardDistance = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("Side/text()")) != null)
			{
				landingData.SideDistance = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("HorizontalAngle/text()")) != null)
			{
				landingData.HorizontalAngle = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("VerticalAngle/text()")) != null)
			{
				landingData.VerticalAngle = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("Speed/text()")) != null)
			{
				landingData.Speed = node.ValueAsDouble;
			}

			return landingData;
		}

		/// <summary>
		/// Reads the same child elements, with the same mapping, as ParseLandingDataLastMeasured,
		/// into a total-landing record.
		/// </summary>
		private static LandingDataTotal ParseLandingDataTotal(XPathNavigator nav)
		{
			var landingData = new LandingDataTotal();
			XPathNavigator node;

			if ((node = nav.SelectSingleNode("Valid/text()")) != null)
			{
				landingData.Valid = node.Value.Equals("True", StringComparison.OrdinalIgnoreCase);
			}
			if ((node = nav.SelectSingleNode("Time/text()")) != null)
			{
				landingData.Time = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("Carry/text()")) != null)
			{
				landingData.ForwardDistance = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("Side/text()")) != null)
			{
				landingData.SideDistance = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("HorizontalAngle/text()")) != null)
			{
				landingData.HorizontalAngle = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("VerticalAngle/text()")) != null)
			{
				landingData.VerticalAngle = node.ValueAsDouble;
			}
			if ((node = nav.SelectSingleNode("Speed/text()")) != null)
			{
				landingData.Speed = node.ValueAsDouble;
			}

			return landingData;
		}

		/// <summary>
		/// Each landing and trajectory section is optional and left at the StrokeData default when
		/// absent.
		/// </summary>
		public StrokeData ParseStrokeData(string message)
		{
			using (var stringReader = new StringReader(message))
			{
				var doc = new XPathDocument(XmlReader.Create(stringReader, SafeReaderSettings));
				var nav = doc.CreateNavigator();

				var strokeData = new StrokeData();

				XPathNavigator node;
				// The StrokeData node is passed rather than its LaunchData child, so the helper's
				// LaunchData/ paths resolve beneath it; without a LaunchData child, an empty
				// LaunchData is still assigned.
				node = nav.SelectSingleNode("/StrokeData");
				if (node != null)
				{
					strokeData.LaunchData = ParseLaunchData(node);
				}
				node = nav.SelectSingleNode("/StrokeData/LandingDataLastMeasured");
				if (node != null)
				{
					strokeData.LandingLastMeasured = ParseLandingDataLastMeasured(node);
				}
				node = nav.SelectSingleNode("/StrokeData/LandingDataFlatImpact");
				if (node != null)
				{
					strokeData.LandingFlatImpact = ParseLandingDataFlatImpact(node);
				}
				node = nav.SelectSingleNode("/StrokeData/LandingDataTotal");
				if (node != null)
				{
					strokeData.LandingTotal = ParseLandingDataTotal(node);
				}
				if ((node = nav.SelectSingleNode("/StrokeData/BallTrajectoryData")) != null)
				{
					strokeData.BallTrajectoryPoints = ParseBallTrajectoryData(node);
				}
				if ((node = nav.SelectSingleNode("/StrokeData/ClubTrajectoryData")) != null)
				{
					strokeData.ClubTrajectoryPoints = ParseClubTrajectoryData(node);
				}

				return strokeData;
			}
		}

		/// <summary>
		/// Text fields are copied as-is. PlayerID and Hole are read as int and cast to uint, so a
		/// non-integer value throws.
		/// </summary>
		public StrokeConditions ParseStrokeConditions(string message)
		{
			using (var stringReader = new StringReader(message))
			{
				var doc = new XPathDocument(XmlReader.Create(stringReader, SafeReaderSettings));
				var nav = doc.CreateNavigator();
				var data = new StrokeConditions();

				XPathNavigator node;

				if ((node = nav.SelectSingleNode("StrokeConditions/PlayerName/text()")) != null)
				{
					data.PlayerName = node.Value;
				}
				if ((node = nav.SelectSingleNode("StrokeConditions/PlayerID/text()")) != null)
				{
					data.PlayerID = (uint)node.ValueAsInt;
				}
				if ((node = nav.SelectSingleNode("StrokeConditions/CourseName/text()")) != null)
				{
					data.CourseName = node.Value;
				}
				if ((node = nav.SelectSingleNode("StrokeConditions/Hole/text()")) != null)
				{
					data.Hole = (uint)node.ValueAsInt;
				}
				if ((node = nav.SelectSingleNode("StrokeConditions/BallName/text()")) != null)
				{
					data.BallName = node.Value;
				}
				if ((node = nav.SelectSingleNode("StrokeConditions/ClubName/text()")) != null)
				{
					data.ClubName = node.Value;
				}

				return data;
			}
		}

		/// <summary>
		/// Reads every Trajectory/BallPosition under the given node, taking Time, X, Y and Z from
		/// attributes.
		/// </summary>
		private static IList<BallTrajectoryPoint> ParseBallTrajectoryData(XPathNavigator nav)
		{
			var points = new List<BallTrajectoryPoint>();

			try
			{
				// A fixed culture makes attribute parsing use '.' as the decimal separator
				// whatever the machine's regional settings.
				var culture = CultureInfo.CreateSpecificCulture("en-US");
				var manager = new XmlNamespaceManager(nav.NameTable);

				var defaultNamespace = manager.DefaultNamespace;
				var iterator = nav.Select("Trajectory/BallPosition");
				while (iterator.MoveNext())
				{
					var currPt = iterator.Current;
					var point = new BallTrajectoryPoint
					{
						Time = Convert.ToDouble(currPt.GetAttribute("Time", defaultNamespace), culture),
						X = Convert.ToDouble(currPt.GetAttribute("X", defaultNamespace), culture),
						Y = Convert.ToDouble(currPt.GetAttribute("Y", defaultNamespace), culture),
						Z = Convert.ToDouble(currPt.GetAttribute("Z", defaultNamespace), culture),
					};
					points.Add(point);
				}
			}
			catch (Exception exception)
			{
				Log.Collect.Debug(exception, "Error parsing ball trajectory data");
			}

			return points;
		}

		/// <summary>
		/// Works like ParseBallTrajectoryData over Trajectory/ClubPosition elements, with the same
		/// partial-list behavior on a conversion error.
		/// </summary>
		private static IList<ClubTrajectoryPoint> ParseClubTrajectoryData(XPathNavigator nav)
		{
			var points = new List<ClubTrajectoryPoint>();

			try
			{
				var culture = CultureInfo.CreateSpecificCulture("en-US");
				var manager = new XmlNamespaceManager(nav.NameTable);

				var defaultNamespace = manager.DefaultNamespace;
				var iterator = nav.Select("Trajectory/ClubPosition");
				while (iterator.MoveNext())
				{
					var currPt = iterator.Current;
					if (currPt == null) continue;

					var point = new ClubTrajectoryPoint
					{
						Time = Convert.ToDouble(currPt.GetAttribute("Time", defaultNamespace), culture),
						X = Convert.ToDouble(currPt.GetAttribute("X", defaultNamespace), culture),
						Y = Convert.ToDouble(currPt.GetAttribute("Y", defaultNamespace), culture),
						Z = Convert.ToDouble(currPt.GetAttribute("Z", defaultNamespace), culture),
					};

					// The message carries no offset or speed per club point, so both are set to 0.
					point.Offset = 0;
					point.Speed = 0;

					points.Add(point);
				}
			}
			catch (Exception exception)
			{
				Log.Collect.Debug(exception, "Error parsing club trajectory data");
			}

			return points;
		}
	}
}
