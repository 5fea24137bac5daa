/*
 * Parses launch monitor XML messages whose document element is GaldaRioExtendedStatus,
 * GaldaRioTrackingStatus or GaldaRioResult into sensor state, tracker state, stroke data and
 * stroke conditions. Each public parse builds its own XPathDocument through CreateDocument, with
 * DTDs ignored and no resolver. ParseStrokeData reads scalar values with comma-tolerant number
 * parsing and derives spin rate and spin axis from side and back spin. It also samples a ball path
 * from quartic polynomials and, when club data is present, builds a club path from quadratic
 * polynomials. Launch-only and landing-only parsing throw NotSupportedException, since stroke data
 * carries both.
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
using TelnoRen.Utilities.Math;

namespace TelnoRen.Collect.Devices.LaunchMonitor
{
    public class GaldaRioDataParser : ILaunchMonitorDataParser
    {
        /// <summary>
        /// Number of ball trajectory samples; a flight is cut into this many equal time steps.
        /// </summary>
        private const int NUM_POINTS = 100;
        private readonly CultureInfo _culture;
        private bool _isFinished;

        public GaldaRioDataParser()
        {
            // A fixed culture makes '.' the decimal separator whatever the machine culture is,
            // which the comma-to-dot replacement elsewhere relies on.
            _culture = CultureInfo.GetCultureInfo("en-us");
        }

        /// <summary>
        /// A null message throws from StringReader, and malformed XML throws while the document
        /// loads. Every caller runs this outside its try block, so those errors reach the caller.
        /// </summary>
        private static XPathDocument CreateDocument(string message)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            return new XPathDocument(XmlReader.Create(new StringReader(message), settings));
        }

        public SensorState ParseSensorState(string message)
        {
            var doc = CreateDocument(message);
            var nav = doc.CreateNavigator();
            var state = new SensorState();
            try
            {
                // Selecting from the root navigator only matches the document element, so a
                // message with another root leaves this null; the next line then throws, and the
                // catch returns a state with no StateString set.
                var sensorStatusNode = nav.SelectSingleNode("GaldaRioExtendedStatus");
                var connectedNode = sensorStatusNode.SelectSingleNode("Connected");
                state.StateString = connectedNode.Value;
            }
            catch(Exception ex)
            {
                Log.Collect.Debug("Unable to parse sensor state: " + ex);
            }

            return state;
        }

        public TrackerState ParseTrackerState(string message)
        {
            var doc = CreateDocument(message);
            var nav = doc.CreateNavigator();
            var state = new TrackerState();
            try
            {
                // A message with another root gives a null node and an empty TrackerState. Value
                // is the concatenated text of the element.
                var trackingStatusNode = nav.SelectSingleNode("GaldaRioTrackingStatus");
                if (trackingStatusNode != null)
                {
                    Log.Collect.Debug("GaldaRioClient.MessageReceived(): TrackerState set to: " + trackingStatusNode.Value);
                    state.StateString = trackingStatusNode.Value;
                }
            }
            catch (Exception ex)
            {
                Log.Collect.Debug("Unable to parse tracker state: " + ex);
            }

            return state;
        }


        /// <exception cref="System.NotSupportedException">Not supported. Stroke data contains all information.</exception>
        public LaunchData ParseLaunchData(string message)
        {
            throw new NotSupportedException();
        }

        /// <exception cref="System.NotSupportedException">Not supported. Stroke data contains all information.</exception>
        public LandingData ParseLandingData(string message)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only the GaldaRioResult element is read; if it is absent resultNode is null and the
        /// call below throws outside the try, so the exception reaches the caller.
        /// </summary>
        public StrokeData ParseStrokeData(string message)
        {
            var doc = CreateDocument(message);
            var nav = doc.CreateNavigator();
            var ret = new StrokeData();
            // GaldaRioResult must be the document element, since the path is resolved from the
            // root node.
            var resultNode = nav.SelectSingleNode("GaldaRioResult");
            resultNode.ReadSubtree();

            try
            {
                // A missing or zero BackspinMod falls back to BackspinMag; the sidespin pair below
                // works the same way.
                double backSpin = ToInvariantDouble(resultNode.SelectSingleNode("BackspinMod"));
                if (backSpin == 0)
                {
                    backSpin = ToInvariantDouble(resultNode.SelectSingleNode("BackspinMag"));
                }
                double sideSpin = ToInvariantDouble(resultNode.SelectSingleNode("SidespinMod"));
                if (sideSpin == 0)
                {
                    sideSpin = ToInvariantDouble(resultNode.SelectSingleNode("SidespinMag"));
                }

                // Spin axis is the angle of the side/back spin vector: sideSpin 1000 and backSpin
                // 3000 give atan2 = 18.43 degrees, whose sine is 0.3162. The radian value used for
                // the sine is recomputed from the degrees.
                double degrees = MathUtils.ToDegrees(Math.Atan2(sideSpin, backSpin));
                double radians = MathUtils.ToRadians(degrees);
                // Total spin is recovered as side / sin(axis); with the numbers above that is 1000
                // / 0.3162 = about 3162 rpm. When sideSpin is zero the sine is zero, so the
                // backspin is the total.
                double spin = sideSpin == 0 ? Math.Abs(backSpin) : Math.Abs(sideSpin / Math.Sin(radians));

                // The horizontal spin axis is always reported as 90, and SpinRate is rounded to
                // whole units.
                ret.LaunchData = new LaunchData
                    {
                        ClubSpeed = ToInvariantDouble(resultNode.SelectSingleNode("ClubheadSpeed")),
                        BallSpeed = ToInvariantDouble(resultNode.SelectSingleNode("LaunchSpeed")),
                        SmashFactor = ToInvariantDouble(resultNode.SelectSingleNode("Smash")),
                        BallVerticalAngle = ToInvariantDouble(resultNode.SelectSingleNode("LaunchElev")),
                        BallHorizontalAngle = ToInvariantDouble(resultNode.SelectSingleNode("LaunchAzim")),
                        SpinRate = Math.Round(spin, 0),
                        SpinAxisVertical = degrees,
                        SpinAxisHorizontal = 90
                    };
                ret.LandingFlatImpact = new LandingData
                    {
                        Carry  = ToInvariantDouble(resultNode.SelectSingleNode("CarryDist")),
                        Side = ToInvariantDouble(resultNode.SelectSingleNode("Lateral")),
                        Time = ToInvariantDouble(resultNode.SelectSingleNode("FlightTime"))
                    };
                ret.LandingTotal = new LandingData
                    {
                        Carry = ToInvariantDouble(resultNode.SelectSingleNode("TotalDist"))
                    };
                // FlightTime is read a second time to size the trajectory sampling; zero or a
                // missing node yields no trajectory.
                double flightTime = ToInvariantDouble(resultNode.SelectSingleNode("FlightTime"));

                // Missing polynomial nodes leave five zero coefficients, so every sampled point of
                // that axis sits at 0.
                double[] polyX = new double[5];
                double[] polyY = new double[5];
                double[] polyZ = new double[5];

                if (resultNode.SelectSingleNode("PolyX") != null)
                {
                    // Commas become dots so that, for example, "1;2,5;0;0;0" parses as 1, 2.5, 0,
                    // 0, 0. The ';' separator is untouched.
                    string polyXValue = resultNode.SelectSingleNode("PolyX").Value.Replace(",", ".");
                    polyX = ParsePoly(polyXValue, polyX.Length);
                }

                if (resultNode.SelectSingleNode("PolyY") != null)
                {
                    string polyYValue = resultNode.SelectSingleNode("PolyY").Value.Replace(",", ".");
                    polyY = ParsePoly(polyYValue, polyY.Length);
                }

                if (resultNode.SelectSingleNode("PolyZ") != null)
                {
                    string polyZValue = resultNode.SelectSingleNode("PolyZ").Value.Replace(",", ".");
                    polyZ = ParsePoly(polyZValue, polyZ.Length);
                }

                // This returns null when flightTime is not positive.
                ret.BallTrajectoryPoints = CalculateTrajectoryPoints(flightTime, polyX, polyY, polyZ);

                // Club data is optional; without ClubPrcInfo, ClubTrajectoryPoints is left unset.
                var clubInfo = resultNode.SelectSingleNode("ClubPrcInfo");
                if (clubInfo != null)
                {
                    ret.ClubTrajectoryPoints = CalculateClubTrajectory(clubInfo);
                }

            }
            catch (Exception ex)
            {
                Log.Collect.Debug("Unable to parse stroke data: " + ex);
            }

            _isFinished = true;
            return ret;
        }


        /// <summary>
        /// Gets the poly from a provide node.
        /// </summary>
        private double[] GetPoly(XPathNavigator node, int nrOfValues)
        {
            // A missing node yields null rather than zeros. CalculateClubTrajectory then throws on
            // the first point that indexes it, and so logs and returns null.
            if (node != null)
            {
                var polyString = node.Value.Replace(",", ".");
                return ParsePoly(polyString, nrOfValues);
            }

            return null;
        }

        /// <summary>
        /// Calculates the trajectory of the club for the 3d swing view.
        /// </summary>
        /// <param name="clubNode">The club node.</param>
        private IList<IClubTrajectoryPoint> CalculateClubTrajectory(XPathNavigator clubNode)
        {
            //prepoly:
            //  x= a + t (b + tc);
            //  z= d + t (e + tf);
            //  y= g + t (h + ti);

            // postpoly:
            //  x= a + t (b + tc);
            //  z= d + t (e + tf);
            //  y= g + t (h + ti);
            IList<IClubTrajectoryPoint> list;
            try
            {
                // PrePolyY is stored as preZ and PrePolyZ as preY, matching the axis naming in the
                // formulas above; the post polynomials are mapped the same way.
                double[] preX = GetPoly(clubNode.SelectSingleNode("PrePolyX"), 3);
                double[] preZ = GetPoly(clubNode.SelectSingleNode("PrePolyY"), 3);
                double[] preY = GetPoly(clubNode.SelectSingleNode("PrePolyZ"), 3);

                double[] postX = GetPoly(clubNode.SelectSingleNode("PostPolyX"), 3);
                double[] postZ = GetPoly(clubNode.SelectSingleNode("PostPolyY"), 3);
                double[] postY = GetPoly(clubNode.SelectSingleNode("PostPolyZ"), 3);
                // A missing Points element makes ParseClubPoints throw, which lands in this
                // method's catch and returns null.
                IEnumerable<IClubTrajectoryPoint> points = ParseClubPoints(clubNode.SelectSingleNode("Points"));

                var trajectoryPoints = new List<IClubTrajectoryPoint>();
                var preTrajectoryPoints = new List<IClubTrajectoryPoint>();
                var postTrajectoryPoints = new List<IClubTrajectoryPoint>();

                foreach (var p in points)
                {
                    // Points are split on the sign of Time. Time 0 counts as post, and the result
                    // lists all pre points first, then all post points, each group in document
                    // order.
                    if (p.Time < 0)
                        preTrajectoryPoints.Add(p);
                    else
                        postTrajectoryPoints.Add(p);
                }

                foreach (var p in preTrajectoryPoints)
                {
                    // The quadratic is evaluated in Horner form. With preX = [0, 1, 2] and Time
                    // -0.5, X = 0 + -0.5 * (1 + -0.5 * 2) = 0.
                    var cp = new ClubTrajectoryPoint
                    {
                        X = preX[0] + (p.Time * (preX[1] + (p.Time * preX[2]))),
                        Z = preZ[0] + (p.Time * (preZ[1] + (p.Time * preZ[2]))),
                        Y = preY[0] + (p.Time * (preY[1] + (p.Time * preY[2]))),
                        Time = p.Time,
                        Speed = p.Speed,
                        Offset = p.Offset
                    };
                    trajectoryPoints.Add(cp);
                }

                foreach (var p in postTrajectoryPoints)
                {
                    var cp = new ClubTrajectoryPoint
                    {
                        X = postX[0] + (p.Time * (postX[1] + (p.Time * postX[2]))),
                        Z = postZ[0] + (p.Time * (postZ[1] + (p.Time * postZ[2]))),
                        Y = postY[0] + (p.Time * (postY[1] + (p.Time * postY[2]))),
                        Time = p.Time,
                        Speed = p.Speed,
                        Offset = p.Offset
                    };
                    trajectoryPoints.Add(cp);
                }

                list = trajectoryPoints;
            }
            catch (Exception ex)
            {
                Log.Collect.Warn("Calculate club trajectory failed: " + ex);
                return null;
            }
            return list;
        }

        private IEnumerable<IClubTrajectoryPoint> ParseClubPoints(XPathNavigator points)
        {
            var ret = new List<IClubTrajectoryPoint>();
            // Each Point child becomes one entry. A point whose Time, Speed or Offset text cannot
            // be parsed is logged and skipped, while missing children read as 0.
            XPathNodeIterator pointsIterator = points.Select("Point");
            while (pointsIterator.MoveNext())
            {
                var ctp = new ClubTrajectoryPoint();
                if (pointsIterator.Current != null)
                {
                    try
                    {
                        XPathNavigator point = pointsIterator.Current;
                        ctp.Time = ToInvariantDouble(point.SelectSingleNode("Time"));
                        ctp.Speed = ToInvariantDouble(point.SelectSingleNode("Speed"));
                        ctp.Offset = ToInvariantDouble(point.SelectSingleNode("Offset"));
                        ret.Add(ctp);
                    }
                    catch (Exception ex)
                    {
                        Log.Collect.Debug("Error parsing data: " + ex);
                    }
                }
            }

            return ret;
        }

        public StrokeConditions ParseStrokeConditions(string message)
        {
            var doc = CreateDocument(message);
            var nav = doc.CreateNavigator();
            var strokeConditionNode = nav.SelectSingleNode("GaldaRioResult");
            var ret = new StrokeConditions();
            // Without a GaldaRioResult root, or without either child, the matching property keeps
            // its default. ClubBallName is stored as ClubName.
            if (strokeConditionNode != null)
            {
                var playerNameNode = strokeConditionNode.SelectSingleNode("PlayerName");
                if (playerNameNode != null)
                {
                    ret.PlayerName = playerNameNode.Value;
                }
                var clubBallNameNode = strokeConditionNode.SelectSingleNode("ClubBallName");
                if (clubBallNameNode != null)
                {
                    ret.ClubName = clubBallNameNode.Value;
                }

            }

            return ret;
        }

        private double ToInvariantDouble(XPathNavigator clubHeadSpeedNode)
        {
            // A null node gives 0. Otherwise a comma decimal separator is turned into a dot before
            // parsing with the fixed culture, so "1,5" and "1.5" both give 1.5, and unparsable
            // text throws FormatException.
            return clubHeadSpeedNode == null ? 0 : Double.Parse(clubHeadSpeedNode.Value.Replace(",", "."), _culture);
        }

        private static double Poly(double[] coefficients, double time)
        {
            // This evaluates a quartic in Horner form and needs at least five coefficients. For
            // [1, 2, 0, 0, 0] at time 0.5 it gives 1 + 0.5 * 2 = 2.
            return coefficients[0] + time * (coefficients[1] + time * (coefficients[2] + time * (coefficients[3] + time * coefficients[4])));
        }

        private static List<IBallTrajectoryPoint> CalculateTrajectoryPoints(double flightTime, double[] polyX, double[] polyY, double[] polyZ)
        {
            if (flightTime <= 0.0)
            {
                return null;
            }
            var ret = new List<IBallTrajectoryPoint>();
            // For a 5 second flight the interval is 0.05, so samples run from 0 to 4.95. The
            // landing instant itself is not sampled.
            double interval = flightTime / (double)NUM_POINTS;
            for (int i = 0; i < NUM_POINTS; i++)
            {
                double time = interval * i;
                var trajectoryPoint = new BallTrajectoryPoint
                    {
                        Z = (float)Poly(polyX, time),
                        X = (float)Poly(polyY, time),
                        Y = (float)Poly(polyZ, time),
                        Time = (float)time
                    };
                ret.Add(trajectoryPoint);
            }
            return ret;
        }

        private double[] ParsePoly(string polyXValue, int nrOfValues)
        {
            var ret = new double[nrOfValues];
            // initialize poly values to prevent null exception
            if (!String.IsNullOrEmpty(polyXValue))
            {
                // Only the first nrOfValues entries are parsed and extra entries are ignored.
                // Fewer entries throw IndexOutOfRangeException, and a null or empty string leaves
                // all zeros.
                string[] polyValues = polyXValue.Split(';');
                for (int i = 0; i < ret.Length; i++)
                {
                    ret[i] = Double.Parse(polyValues[i], _culture);
                }
            }
            return ret;
        }

    }
}
