/*
 * Reads XML messages from a launch monitor and turns them into sensor and tracker states, launch
 * and landing measurements, stroke conditions, and ball and club trajectory point lists. Each
 * public method loads the string into an XPathDocument and navigates it with XPath. The private
 * static ParseLaunchData and ParseLandingData read paths relative to the node they are given. That
 * lets the same code serve both a standalone message and the matching section inside a StrokeData
 * message. Launch data, stroke conditions and stroke sections treat absent elements as optional,
 * while state and landing fields are read without checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Services.Logging;

namespace TelnoRen.Collect.Devices.LaunchMonitor {
    public class TrackManDataParser : ILaunchMonitorDataParser {
        /// <summary>
        /// Expects a root SensorState element with text; if the text node is absent,
        /// SelectSingleNode returns null and reading Value throws NullReferenceException.
        /// </summary>
        public SensorState ParseSensorState(string message) {
            var doc = new XPathDocument(new StringReader(message));
            var nav = doc.CreateNavigator();
            var state = new SensorState {
                StateString = nav.SelectSingleNode("/SensorState/text()").Value
            };
            return state;
        }

        /// <summary>
        /// Same pattern as ParseSensorState, for a TrackerState root element.
        /// </summary>
        public TrackerState ParseTrackerState(string message) {
            var doc = new XPathDocument(new StringReader(message));
            var nav = doc.CreateNavigator();
            var state = new Interfaces.TrackerState {
                StateString = nav.SelectSingleNode("/TrackerState/text()").Value
            };
            return state;
        }

        /// <summary>
        /// The navigator starts at the document root, so the helper's relative paths expect
        /// LaunchData to be the root element.
        /// </summary>
        public LaunchData ParseLaunchData(string message) {
            var doc = new XPathDocument(new StringReader(message));
            return ParseLaunchData(doc.CreateNavigator());
        }

        /// <summary>
        /// Fills only fields whose element has text; absent ones keep LaunchData's defaults.
        /// ValueAsDouble parses XML number format, independent of culture, and throws
        /// FormatException on non-numeric text.
        /// </summary>
        private static LaunchData ParseLaunchData(XPathNavigator nav) {
            var data = new LaunchData();

            XPathNavigator node;
            if ((node = nav.SelectSingleNode("LaunchData/ClubSpeed/text()")) != null) {
                data.ClubSpeed = node.ValueAsDouble;
            }
            if ((node = nav.SelectSingleNode("LaunchData/BallSpeed/text()")) != null) {
                data.BallSpeed = node.ValueAsDouble;
            }
            if ((node = nav.SelectSingleNode("LaunchData/SmashFactor/text()")) != null) {
                data.SmashFactor = node.ValueAsDouble;
            }
            if ((node = nav.SelectSingleNode("LaunchData/BallHorizontalAngle/text()")) != null) {
                data.BallHorizontalAngle = node.ValueAsDouble;
            }
            if ((node = nav.SelectSingleNode("LaunchData/BallVerticalAngle/text()")) != null) {
                data.BallVerticalAngle = node.ValueAsDouble;
            }
            if ((node = nav.SelectSingleNode("LaunchData/DynamicLoft/text()")) != null) {
                data.DynamicLoft = node.ValueAsDouble;
            }
            if ((node = nav.SelectSingleNode("LaunchData/FaceAngle/text()")) != null) {
                data.FaceAngle = node.ValueAsDouble;
            }
            if ((node = nav.SelectSingleNode("LaunchData/SpinRate/text()")) != null) {
                data.SpinRate = node.ValueAsDouble;
            }
            if ((node = nav.SelectSingleNode("LaunchData/SpinAxisHorizontal/text()")) != null) {
                data.SpinAxisHorizontal = node.ValueAsDouble;
            }
            if ((node = nav.SelectSingleNode("LaunchData/SpinAxisVertical/text()")) != null) {
                data.SpinAxisVertical = node.ValueAsDouble;
            }
            if ((node = nav.SelectSingleNode("LaunchData/ClubPath/text()")) != null) {
                data.ClubPath = node.ValueAsDouble;
            }
            if ((node = nav.SelectSingleNode("LaunchData/AttackAngle/text()")) != null) {
                data.AttackAngle = node.ValueAsDouble;
            }
            if ((node = nav.SelectSingleNode("LaunchData/SwingPlaneHorizontal/text()")) != null) {
                data.SwingPlaneHorizontal = node.ValueAsDouble;
            }
            if ((node = nav.SelectSingleNode("LaunchData/SwingPlaneVertical/text()")) != null) {
                data.SwingPlaneVertical = node.ValueAsDouble;
            }
            return data;
        }

        public LandingData ParseLandingData(string message) {
            var doc = new XPathDocument(new StringReader(message));
            // "*" moves to the root element whatever its name, so the helper's child paths such as
            // Valid and Time resolve under it.
            return ParseLandingData(doc.CreateNavigator().SelectSingleNode("*"));
        }

        /// <summary>
        /// All seven children are required: a missing one makes SelectSingleNode return null and
        /// the read throws. Valid is true only for the text True, in any letter case.
        /// </summary>
        private static LandingData ParseLandingData(XPathNavigator nav) {
            var data = new LandingData {
                Valid = nav.SelectSingleNode("Valid/text()").Value.Equals("True", StringComparison.OrdinalIgnoreCase),
                Time = nav.SelectSingleNode("Time/text()").ValueAsDouble,
                Carry = nav.SelectSingleNode("Carry/text()").ValueAsDouble,
                Side = nav.SelectSingleNode("Side/text()").ValueAsDouble,
                HorizontalAngle = nav.SelectSingleNode("HorizontalAngle/text()").ValueAsDouble,
                VerticalAngle = nav.SelectSingleNode("VerticalAngle/text()").ValueAsDouble,
                Speed = nav.SelectSingleNode("Speed/text()").ValueAsDouble
            };
            return data;
        }

        public StrokeData ParseStrokeData(string message) {
            var doc = new XPathDocument(new StringReader(message));
            var nav = doc.CreateNavigator();
            var shot = new StrokeData();

            XPathNavigator node;

            // Passing the StrokeData node lets the helper find StrokeData/LaunchData. Each section
            // is parsed only when present, and absent sections leave their properties unset.
            node = nav.SelectSingleNode("/StrokeData");
            if (node != null) {
                shot.LaunchData = ParseLaunchData(node);
            }
            node = nav.SelectSingleNode("/StrokeData/LandingDataLastMeasured");
            if (node != null) {
                shot.LandingLastMeasured = ParseLandingData(node);
            }
            node = nav.SelectSingleNode("/StrokeData/LandingDataFlatImpact");
            if (node != null) {
                shot.LandingFlatImpact = ParseLandingData(node);
            }
            node = nav.SelectSingleNode("/StrokeData/LandingDataTotal");
            if (node != null) {
                shot.LandingTotal = ParseLandingData(node);
            }

            node = nav.SelectSingleNode("/StrokeData/BallTrajectoryData");
            if (node != null) {
                shot.BallTrajectoryPoints = ParseBallTrajectoryData(node);
            }

            node = nav.SelectSingleNode("/StrokeData/ClubTrajectoryData");
            if (node != null) {
                shot.ClubTrajectoryPoints = ParseClubTrajectoryData(node);
            }

            return shot;
        }

        public StrokeConditions ParseStrokeConditions(string message) {
            var doc = new XPathDocument(new StringReader(message));
            var nav = doc.CreateNavigator();
            var conditions = new StrokeConditions();

            XPathNavigator node;

            // Text fields are copied as they are; PlayerID and Hole are parsed with ValueAsInt,
            // which throws on non-integer text, then cast to uint.
            if ((node = nav.SelectSingleNode("StrokeConditions/PlayerName/text()")) != null) {
                conditions.PlayerName = node.Value;
            }
            if ((node = nav.SelectSingleNode("StrokeConditions/PlayerID/text()")) != null) {
                conditions.PlayerID = (uint)node.ValueAsInt;
            }
            if ((node = nav.SelectSingleNode("StrokeConditions/CourseName/text()")) != null) {
                conditions.CourseName = node.Value;
            }
            if ((node = nav.SelectSingleNode("StrokeConditions/Hole/text()")) != null) {
                conditions.Hole = (uint)node.ValueAsInt;
            }
            if ((node = nav.SelectSingleNode("StrokeConditions/BallName/text()")) != null) {
                conditions.BallName = node.Value;
            }
            if ((node = nav.SelectSingleNode("StrokeConditions/ClubName/text()")) != null) {
                conditions.ClubName = node.Value;
            }

            return conditions;
        }
        
        private static IList<IBallTrajectoryPoint> ParseBallTrajectoryData(XPathNavigator nav) {
            var points = new List<IBallTrajectoryPoint>();

            try {
                // en-US fixes the decimal separator to a period, whatever the machine's current
                // culture.
                var culture = CultureInfo.CreateSpecificCulture("en-US");
                // All four attribute reads use this one namespace from the navigator's name table.
                var ns = new XmlNamespaceManager(nav.NameTable).DefaultNamespace;

                var trajectory = nav.Select("Trajectory/BallPosition");
                while (trajectory.MoveNext()) {
                    var cur = trajectory.Current;
                    var point = new BallTrajectoryPoint {
                        Time = Convert.ToDouble(cur.GetAttribute("Time", ns), culture),
                        X = Convert.ToDouble(cur.GetAttribute("X", ns), culture),
                        Y = Convert.ToDouble(cur.GetAttribute("Y", ns), culture),
                        Z = Convert.ToDouble(cur.GetAttribute("Z", ns), culture)
                    };
                    points.Add(point);
                }
            }
            catch (Exception ex) {
                Log.Collect.Debug("Error parsing ball trajectory data: " + ex);
            }

            return points;
        }

        /// <summary>
        /// Same reading and error handling as ParseBallTrajectoryData, for Trajectory/ClubPosition
        /// elements.
        /// </summary>
        private static IList<IClubTrajectoryPoint> ParseClubTrajectoryData(XPathNavigator nav) {
            var points = new List<IClubTrajectoryPoint>();

            try {
                var culture = CultureInfo.CreateSpecificCulture("en-US");
                var ns = new XmlNamespaceManager(nav.NameTable).DefaultNamespace;

                var trajectory = nav.Select("Trajectory/ClubPosition");
                while (trajectory.MoveNext()) {
                    var cur = trajectory.Current;
                    if (cur != null) {
                        var point = new ClubTrajectoryPoint();
                        point.Time = Convert.ToDouble(cur.GetAttribute("Time", ns), culture);
                        point.X = Convert.ToDouble(cur.GetAttribute("X", ns), culture);
                        point.Y = Convert.ToDouble(cur.GetAttribute("Y", ns), culture);
                        point.Z = Convert.ToDouble(cur.GetAttribute("Z", ns), culture);
                        // Offset and Speed are not read from the message and are set to zero.
                        point.Offset = 0;
                        point.Speed = 0;
                        points.Add(point);
                    }
                }
            }
            catch (Exception ex) {
                Log.Collect.Debug("Error parsing club trajectory data: " + ex);
            }

            return points;
        }
    }
}
