/*
 * Turns TrackMan XML message strings into the shared launch monitor structures. Each public method
 * loads its string into an XPathDocument and reads element text through XPath. ParseStrokeData
 * reuses the private launch and landing readers on sub-nodes of one document and adds trajectory
 * points. Launch data and stroke conditions skip missing elements and leave their defaults in
 * place. Landing data needs every child element, and sensor and tracker state need their text
 * node.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Xml.XPath;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;

namespace TelnoRen.Collect.TrackMan
{
    public class TrackManDataParser : ILaunchMonitorDataParser
    {
        public SensorState ParseSensorState(string message)
        {
            // Malformed XML throws from the XPathDocument constructor. Nothing here catches it, so
            // it reaches the caller of the parse.
            var xdoc = new XPathDocument(new StringReader(message));
            var nav = xdoc.CreateNavigator();
            var state = new SensorState
            {
                StateString = nav.SelectSingleNode("/SensorState/text()").Value,
            };
            return state;
        }

        public TrackerState ParseTrackerState(string message)
        {
            var xdoc = new XPathDocument(new StringReader(message));
            var nav = xdoc.CreateNavigator();
            var state = new TrackerState
            {
                StateString = nav.SelectSingleNode("/TrackerState/text()").Value,
            };
            return state;
        }

        public LaunchData ParseLaunchData(string message)
        {
            var xdoc = new XPathDocument(new StringReader(message));
            return ParseLaunchData(xdoc.CreateNavigator());
        }

        /// <summary>
        /// The paths are relative to nav. From the document root, "LaunchData/…" finds a LaunchData
        /// root element. From ParseStrokeData's /StrokeData node, it finds a LaunchData child of
        /// StrokeData.
        /// </summary>
        private static LaunchData ParseLaunchData(XPathNavigator nav)
        {
            XPathNavigator valNav;
            var launchData = new LaunchData();

            // Each field is set only when its element has text. ValueAsDouble parses XML schema
            // doubles with '.' as the decimal separator whatever the machine culture, so "12.5"
            // gives 12.5, and non-numeric text throws FormatException.
            if ((valNav = nav.SelectSingleNode("LaunchData/ClubSpeed/text()")) != null)
            {
                launchData.ClubSpeed = valNav.ValueAsDouble;
            }
            if ((valNav = nav.SelectSingleNode("LaunchData/BallSpeed/text()")) != null)
            {
                launchData.BallSpeed = valNav.ValueAsDouble;
            }
            if ((valNav = nav.SelectSingleNode("LaunchData/SmashFactor/text()")) != null)
            {
                launchData.SmashFactor = valNav.ValueAsDouble;
            }
            if ((valNav = nav.SelectSingleNode("LaunchData/BallHorizontalAngle/text()")) != null)
            {
                launchData.BallHorizontalAngle = valNav.ValueAsDouble;
            }
            if ((valNav = nav.SelectSingleNode("LaunchData/BallVerticalAngle/text()")) != null)
            {
                launchData.BallVerticalAngle = valNav.ValueAsDouble;
            }
            if ((valNav = nav.SelectSingleNode("LaunchData/DynamicLoft/text()")) != null)
            {
                launchData.DynamicLoft = valNav.ValueAsDouble;
            }
            if ((valNav = nav.SelectSingleNode("LaunchData/FaceAngle/text()")) != null)
            {
                launchData.FaceAngle = valNav.ValueAsDouble;
            }
            if ((valNav = nav.SelectSingleNode("LaunchData/SpinRate/text()")) != null)
            {
                launchData.SpinRate = valNav.ValueAsDouble;
            }
            if ((valNav = nav.SelectSingleNode("LaunchData/SpinAxisHorizontal/text()")) != null)
            {
                launchData.SpinAxisHorizontal = valNav.ValueAsDouble;
            }
            if ((valNav = nav.SelectSingleNode("LaunchData/SpinAxisVertical/text()")) != null)
            {
                launchData.SpinAxisVertical = valNav.ValueAsDouble;
            }
            if ((valNav = nav.SelectSingleNode("LaunchData/ClubPath/text()")) != null)
            {
                launchData.ClubPath = valNav.ValueAsDouble;
            }
            if ((valNav = nav.SelectSingleNode("LaunchData/AttackAngle/text()")) != null)
            {
                launchData.AttackAngle = valNav.ValueAsDouble;
            }
            if ((valNav = nav.SelectSingleNode("LaunchData/SwingPlaneHorizontal/text()")) != null)
            {
                launchData.SwingPlaneHorizontal = valNav.ValueAsDouble;
            }
            if ((valNav = nav.SelectSingleNode("LaunchData/SwingPlaneVertical/text()")) != null)
            {
                launchData.SwingPlaneVertical = valNav.ValueAsDouble;
            }
            return launchData;
        }

        public LandingData ParseLandingData(string message)
        {
            var xdoc = new XPathDocument(new StringReader(message));
            return ParseLandingData(xdoc.CreateNavigator().SelectSingleNode("/*"));
        }

        /// <summary>
        /// Unlike launch data, every child element is required. A missing one makes
        /// SelectSingleNode return null, and the following Value or ValueAsDouble throws, which
        /// fails the whole ParseStrokeData call.
        /// </summary>
        private static LandingData ParseLandingData(XPathNavigator nav)
        {
            // Valid compares its text case-insensitively with "True", so "true" gives true and "1"
            // gives false.
            var ld = new LandingData
            {
                Valid = nav.SelectSingleNode("Valid/text()").Value.Equals("True", StringComparison.OrdinalIgnoreCase),
                Time = nav.SelectSingleNode("Time/text()").ValueAsDouble,
                Carry = nav.SelectSingleNode("Carry/text()").ValueAsDouble,
                Side = nav.SelectSingleNode("Side/text()").ValueAsDouble,
                HorizontalAngle = nav.SelectSingleNode("HorizontalAngle/text()").ValueAsDouble,
                VerticalAngle = nav.SelectSingleNode("VerticalAngle/text()").ValueAsDouble,
                Speed = nav.SelectSingleNode("Speed/text()").ValueAsDouble,
            };

            return ld;
        }

        public StrokeData ParseStrokeData(string message)
        {
            var xdoc = new XPathDocument(new StringReader(message));
            var nav = xdoc.CreateNavigator();
            var strokeData = new StrokeData();
            XPathNavigator compNav;

            // Get launch data
            compNav = nav.SelectSingleNode("/StrokeData");
            // The StrokeData node itself is passed, so ParseLaunchData reads
            // StrokeData/LaunchData/….
            if (compNav != null)
            {
                strokeData.LaunchData = ParseLaunchData(compNav);
            }
            // Get landing data (last measured, flat impact, and total)
            compNav = nav.SelectSingleNode("/StrokeData/LandingDataLastMeasured");
            // Each of the three landing blocks is optional; a missing block leaves its property at
            // the StrokeData default.
            if (compNav != null) { strokeData.LandingLastMeasured = ParseLandingData(compNav); }
            compNav = nav.SelectSingleNode("/StrokeData/LandingDataFlatImpact");
            if (compNav != null) { strokeData.LandingFlatImpact = ParseLandingData(compNav); }
            compNav = nav.SelectSingleNode("/StrokeData/LandingDataTotal");
            if (compNav != null) { strokeData.LandingTotal = ParseLandingData(compNav); }

            // Get ball trajectory points
            compNav = nav.SelectSingleNode("/StrokeData/BallTrajectoryData");
            if (compNav != null)
            {
                // Errors inside the trajectory points are absorbed by ParseBallTrajectoryData, so
                // only missing launch or landing children can make this method throw.
                strokeData.BallTrajectoryPoints = ParseBallTrajectoryData(compNav);
            }

            return strokeData;
        }

        public StrokeConditions ParseStrokeConditions(string message)
        {
            var xdoc = new XPathDocument(new StringReader(message));
            var nav = xdoc.CreateNavigator();
            // Paths below start from the document root, so only a StrokeConditions root element is
            // read; any missing child keeps its default.
            var strokeCond = new StrokeConditions();
            XPathNavigator compNav;

            // PlayerName
            if ((compNav = nav.SelectSingleNode("StrokeConditions/PlayerName/text()")) != null)
            {
                strokeCond.PlayerName = compNav.Value;
            }
            // PlayerID
            if ((compNav = nav.SelectSingleNode("StrokeConditions/PlayerID/text()")) != null)
            {
                // ValueAsInt parses a signed int before the cast. In an unchecked context, "-1"
                // becomes 4294967295, and text outside the int range throws.
                strokeCond.PlayerID = (uint)compNav.ValueAsInt;
            }
            // CourseName
            if ((compNav = nav.SelectSingleNode("StrokeConditions/CourseName/text()")) != null)
            {
                strokeCond.CourseName = compNav.Value;
            }
            // Hole
            if ((compNav = nav.SelectSingleNode("StrokeConditions/Hole/text()")) != null)
            {
                strokeCond.Hole = (uint)compNav.ValueAsInt;
            }
            // BallName
            if ((compNav = nav.SelectSingleNode("StrokeConditions/BallName/text()")) != null)
            {
                strokeCond.BallName = compNav.Value;
            }
            // ClubName
            if ((compNav = nav.SelectSingleNode("StrokeConditions/ClubName/text()")) != null)
            {
                strokeCond.ClubName = compNav.Value;
            }

            return strokeCond;
        }

        private static IList<IBallTrajectoryPoint> ParseBallTrajectoryData(XPathNavigator nav)
        {
            var points = new List<IBallTrajectoryPoint>();

            try
            {
                CultureInfo enUS = CultureInfo.CreateSpecificCulture("en-US");

                // All four attributes are looked up in this namespace manager's default namespace,
                // together with their local names.
                string defNS = new System.Xml.XmlNamespaceManager(nav.NameTable).DefaultNamespace;

                // The path is relative to the BallTrajectoryData node, and each
                // Trajectory/BallPosition element yields one point in document order.
                XPathNodeIterator ballPositions = nav.Select("Trajectory/BallPosition");
                while (ballPositions.MoveNext())
                {
                    XPathNavigator ballPosnav = ballPositions.Current;

                    var point = new BallTrajectoryPoint
                    {
                        Time = Convert.ToDouble(ballPosnav.GetAttribute("Time", defNS), enUS),
                        X = Convert.ToDouble(ballPosnav.GetAttribute("X", defNS), enUS),
                        Y = Convert.ToDouble(ballPosnav.GetAttribute("Y", defNS), enUS),
                        Z = Convert.ToDouble(ballPosnav.GetAttribute("Z", defNS), enUS),
                    };

                    points.Add(point);

                }
            }
            catch (Exception ex)
            {
                // The first bad position ends the loop, but the points added before it are kept.
                // For example, if the third of five positions fails, two points are returned. The
                // error is only logged at debug level and is not rethrown.
                TelnoRen.Services.Logging.Log.Collect.Debug("Error parsing ball trajectory data: " + ex);
            }

            // The result is never null; with no BallPosition elements it is an empty list.
            return points;
        }
    }
}
