/*
 * Turns GaldaRio XML messages into sensor state, tracker state, stroke data and stroke conditions.
 * Each public method loads the text into an XPathDocument outside any try, so malformed XML throws
 * to the caller. It then looks for its own root element and fills a new result object, returning
 * it empty when the element is missing. Numbers go through ToInvariantDouble, which accepts a
 * comma or a point as decimal mark and yields null for absent or blank fields. Stroke parsing also
 * derives spin axis and rate from spin components and evaluates polynomial coefficients into ball
 * and club trajectory points.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Utils.Extensions.StringExtensions;
using MelraLin.Utils.Math;
using TelnoRen.Services.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.XPath;

namespace MelraLin.Collect.LaunchMonitor.GaldaRio
{
    public class GaldaRioDataParser : ILaunchMonitorDataParser
    {
        /// <summary>
        /// Fixed culture so a point always parses as the decimal mark, whatever the machine's
        /// culture.
        /// </summary>
        private static readonly CultureInfo _culture = CultureInfo.GetCultureInfo("en-us");

        public SensorState ParseSensorState(string message)
        {
            using (var stringReader = new System.IO.StringReader(message))
            {
                var xpath = new XPathDocument(stringReader);
                var xpathNavigator = xpath.CreateNavigator();

                var sensorState = new SensorState();

                try
                {
                    var node = xpathNavigator.SelectSingleNode("GaldaRioExtendedStatus");
                    if (node == null)
                        return sensorState;

                    // Only the Connected child is read; a missing one leaves StateString unset.
                    var connectedNode = node.SelectSingleNode("Connected");
                    if (connectedNode != null)
                        sensorState.StateString = connectedNode.Value;


                }
                catch (Exception ex)
                {
                    // Failures inside the lookup are logged at debug level and the state is
                    // returned as filled so far.
                    Log.Collect.Debug(ex, "Unable to parse sensor state");
                }

                return sensorState;
            }
        }

        public TrackerState ParseTrackerState(string message)
        {
            using (var stringReader = new System.IO.StringReader(message))
            {
                var xpath = new XPathDocument(stringReader);
                var xpathNavigator = xpath.CreateNavigator();

                var trackerState = new TrackerState();

                try
                {
                    var node = xpathNavigator.SelectSingleNode("GaldaRioTrackingStatus");
                    if (node != null)
                    {
                        Log.Collect.Debug($"TrackerState set to: {node.Value}");
                        // Value is the element's full text content, including the text of any
                        // child elements.
                        trackerState.StateString = node.Value;
                    }
                }
                catch (Exception ex)
                {
                    Log.Collect.Error(ex, "Unable to parse tracker state");
                }

                return trackerState;
            }
        }

        public LaunchData ParseLaunchData(string message)
        {
            throw new NotImplementedException();
        }

        public StrokeData ParseStrokeData(string message)
        {
            using (var stringReader = new System.IO.StringReader(message))
            {
                var xpath = new XPathDocument(stringReader);
                var xpathNavigator = xpath.CreateNavigator();

                var strokeData = new StrokeData();

                // A message without GaldaRioResult yields a StrokeData with no launch, landing or
                // trajectory parts.
                var node = xpathNavigator.SelectSingleNode("GaldaRioResult");
                if (node == null)
                    return strokeData;

                try
                {
                    // Mod values are preferred; a missing or zero Mod falls back to the Mag field,
                    // e.g. BackspinMod 0 and BackspinMag 3000 give 3000.
                    var backspinMod = ToInvariantDouble(node.SelectSingleNode("BackspinMod"));
                    if ((backspinMod ?? 0) == 0)
                        backspinMod = ToInvariantDouble(node.SelectSingleNode("BackspinMag"));

                    var sidespinMod = ToInvariantDouble(node.SelectSingleNode("SidespinMod"));
                    if ((sidespinMod ?? 0) == 0)
                        sidespinMod = ToInvariantDouble(node.SelectSingleNode("SidespinMag"));

                    // Spin axis tilt in degrees is atan2(sidespin, backspin); e.g. sidespin 1000
                    // and backspin 3000 give about 0.3217 rad, 18.43 degrees, and a sidespin of
                    // -1000 gives -18.43.
                    var spinAxisVertical = (sidespinMod != null && backspinMod != null) ? MathUtils.ToDegrees(Math.Atan2(sidespinMod.Value, backspinMod.Value)) : (double?)null;
                    // Converts back to radians, giving the same angle atan2 returned.
                    var spinAxisHorizontalRadians = spinAxisVertical != null ? MathUtils.ToRadians(spinAxisVertical.Value) : (double?)null;
                    // sidespin / sin(axis) equals the total spin magnitude: with 1000 and 3000 it
                    // is 1000 / 0.3162, about 3162.3, the same as sqrt(1000² + 3000²). With zero
                    // sidespin the sine is zero, so the absolute backspin is used instead; with
                    // either component missing the rate is null.
                    var calcSpinRate = (sidespinMod != null && spinAxisHorizontalRadians != null) ? (sidespinMod.Value == 0 ? Math.Abs(backspinMod.Value) : Math.Abs((sidespinMod.Value / Math.Sin(spinAxisHorizontalRadians.Value)))) : (double?)null;

                    // SpinRate is rounded to a whole number with Math.Round's default to-even rule
                    // (3162.28 gives 3162, 2.5 gives 2); SpinAxisHorizontal is always 90, and each
                    // field read from an element is null when that element is absent or blank.
                    strokeData.LaunchData = new LaunchData
                    {
                        ClubSpeed = ToInvariantDouble(node.SelectSingleNode("ClubheadSpeed")),
                        BallSpeed = ToInvariantDouble(node.SelectSingleNode("LaunchSpeed")),
                        SmashFactor = ToInvariantDouble(node.SelectSingleNode("Smash")),
                        BallVerticalAngle = ToInvariantDouble(node.SelectSingleNode("LaunchElev")),
                        BallHorizontalAngle = ToInvariantDouble(node.SelectSingleNode("LaunchAzim")),
                        SpinRate = calcSpinRate == null ? (double?)null : System.Math.Round(calcSpinRate.Value, 0),
                        SpinAxisVertical = spinAxisVertical,
                        SpinAxisHorizontal = 90,
                        SwingPlaneHorizontal = ToInvariantDouble(node.SelectSingleNode("SwingPlaneRotation")),
                        SwingPlaneVertical = ToInvariantDouble(node.SelectSingleNode("SwingPlaneTilt")),
                        DCOR = ToInvariantDouble(node.SelectSingleNode("DCOR")),
                        AttackAngle = ToInvariantDouble(node.SelectSingleNode("ClubStrikeDirVert")),
                        FaceAngle = ToInvariantDouble(node.SelectSingleNode("ClubFaceAngle")),
                        DynamicLoft = ToInvariantDouble(node.SelectSingleNode("EffectiveLoft")),
                        ClubPath = ToInvariantDouble(node.SelectSingleNode("ClubStrikeDir")),
                    };
                    strokeData.LandingFlatImpact = new LandingDataFlatImpact
                    {
                        ForwardDistance = ToInvariantDouble(node.SelectSingleNode("CarryDist")),
                        SideDistance = ToInvariantDouble(node.SelectSingleNode("Lateral")),
                        Time = ToInvariantDouble(node.SelectSingleNode("FlightTime")),
                    };
                    strokeData.LandingTotal = new LandingDataTotal
                    {
                        ForwardDistance = ToInvariantDouble(node.SelectSingleNode("TotalDist")),
                    };

                    // FlightTime is read a second time to set the trajectory's time span; a
                    // missing or non-positive value leaves BallTrajectoryPoints null.
                    var flightTime = ToInvariantDouble(node.SelectSingleNode("FlightTime"));
                    strokeData.BallTrajectoryPoints = CalculateBallTrajectory(node, flightTime);

                    // The club trajectory is computed only when ClubPrcInfo is present; otherwise
                    // ClubTrajectoryPoints keeps its default.
                    var clubPrcInfo = node.SelectSingleNode("ClubPrcInfo");
                    if (clubPrcInfo != null)
                        strokeData.ClubTrajectoryPoints = CalculateClubTrajectory(clubPrcInfo);

                }
                catch (Exception ex)
                {
                    // A number that fails to parse throws FormatException and lands here; parts
                    // assigned before it stay set, while the part being built when it fails is not
                    // assigned.
                    Log.Collect.Error(ex, "Unable to parse stroke data");
                }

                return strokeData;
            }
        }

        /// <summary>
        /// There is no try here. Absent fields leave properties unset, and an absent
        /// GaldaRioResult yields empty conditions.
        /// </summary>
        public StrokeConditions ParseStrokeConditions(string message)
        {
            using (var stringReader = new System.IO.StringReader(message))
            {
                var xpath = new XPathDocument(stringReader);
                var xpathNavigator = xpath.CreateNavigator();

                var node = xpathNavigator.SelectSingleNode("GaldaRioResult");

                var strokeConditions = new StrokeConditions();

                if (node != null)
                {
                    var playerNameNode = node.SelectSingleNode("PlayerName");
                    if (playerNameNode != null)
                        strokeConditions.PlayerName = playerNameNode.Value;

                    // ClubBallName is stored as the club name.
                    var clubBallNameNode = node.SelectSingleNode("ClubBallName");
                    if (clubBallNameNode != null)
                        strokeConditions.ClubName = clubBallNameNode.Value;

                }

                return strokeConditions;
            }
        }

        /// <summary>
        /// Ball path coefficients come as five per axis; a missing PolyX, PolyY or PolyZ leaves
        /// that axis all zeros, so its coordinate stays 0. Errors give an empty list, whereas a bad
        /// flight time gives null from CalculateTrajectoryPoints.
        /// </summary>
        private List<BallTrajectoryPoint> CalculateBallTrajectory(XPathNavigator node, double? flightTime)
        {
            try
            {
                var polyX = new double[5];
                var polyY = new double[5];
                var polyZ = new double[5];

                var xNode = node.SelectSingleNode("PolyX");
                var yNode = node.SelectSingleNode("PolyY");
                var zNode = node.SelectSingleNode("PolyZ");

                if (xNode != null) polyX = GetPoly(xNode, 5);
                if (yNode != null) polyY = GetPoly(yNode, 5);
                if (zNode != null) polyZ = GetPoly(zNode, 5);

                return CalculateTrajectoryPoints(flightTime, polyX, polyY, polyZ);

            }
            catch (Exception ex)
            {
                Log.Collect.Error(ex, "Error parsing trajectory.");
                return new List<BallTrajectoryPoint>();
            }
        }

        /// <summary>
        /// The club path uses three coefficients per axis, one set for before contact and one for
        /// after. If any of the six coefficient elements or Points is missing, a null is indexed or
        /// selected from, the exception is logged as a warning and null is returned.
        /// </summary>
        private IList<ClubTrajectoryPoint> CalculateClubTrajectory(XPathNavigator clubNode)
        {
            try
            {
                var prePolyX = GetPoly(clubNode.SelectSingleNode("PrePolyX"), 3);
                var prePolyY = GetPoly(clubNode.SelectSingleNode("PrePolyY"), 3);
                var prePolyZ = GetPoly(clubNode.SelectSingleNode("PrePolyZ"), 3);

                var postPolyX = GetPoly(clubNode.SelectSingleNode("PostPolyX"), 3);
                var postPolyY = GetPoly(clubNode.SelectSingleNode("PostPolyY"), 3);
                var postPolyZ = GetPoly(clubNode.SelectSingleNode("PostPolyZ"), 3);

                var points = ParseClubPoints(clubNode.SelectSingleNode("Points"));

                var result = new List<ClubTrajectoryPoint>();
                var pre = new List<ClubTrajectoryPoint>();
                var post = new List<ClubTrajectoryPoint>();

                // split into pre and post contact points
                foreach (var point in points)
                {
                    // Time 0 counts as after contact; negative times are before it.
                    if (point.Time < 0)
                        pre.Add(point);
                    else
                        post.Add(point);
                }

                // The result lists every pre-contact point before any post-contact point, each
                // group in input order, so interleaved input times are regrouped.
                foreach (var point in pre)
                {
                    // Quadratic in Horner form, c0 + t(c1 + t c2); e.g. coefficients 1, 2, 3 at t
                    // = -0.01 give 1 - 0.01 × 1.97 = 0.9803. PrePolyY feeds Z and PrePolyZ feeds
                    // Y, and the post-contact loop swaps them the same way.
                    var p = new ClubTrajectoryPoint
                    {
                        X = prePolyX[0] + point.Time * (prePolyX[1] + point.Time * prePolyX[2]),
                        Z = prePolyY[0] + point.Time * (prePolyY[1] + point.Time * prePolyY[2]),
                        Y = prePolyZ[0] + point.Time * (prePolyZ[1] + point.Time * prePolyZ[2]),
                        Time = point.Time,
                        Speed = point.Speed,
                        Offset = point.Offset,
                    };
                    result.Add(p);
                }

                foreach (var point in post)
                {
                    var p = new ClubTrajectoryPoint
                    {
                        X = postPolyX[0] + point.Time * (postPolyX[1] + point.Time * postPolyX[2]),
                        Z = postPolyY[0] + point.Time * (postPolyY[1] + point.Time * postPolyY[2]),
                        Y = postPolyZ[0] + point.Time * (postPolyZ[1] + point.Time * postPolyZ[2]),
                        Time = point.Time,
                        Speed = point.Speed,
                        Offset = point.Offset
                    };

                    result.Add(p);
                }

                //must concat pre and post to produce result
                return result;
            }
            catch (Exception ex)
            {
                Log.Collect.Warn(ex, "Failed");
            }

            return null;
        }

        /// <summary>
        /// Commas become points before parsing, so ';' is the only separator between coefficients;
        /// a null node gives null rather than a zero array.
        /// </summary>
        private static double[] GetPoly(XPathItem node, int compactCoefficientCount)
        {
            if (node == null)
                return null;

            return PolynomialParser.ParsePoly(node.Value.Replace(",", "."), ';', compactCoefficientCount);
        }

        /// <summary>
        /// A point missing Time, Speed or Offset is skipped silently; one whose number fails to
        /// parse is logged and skipped, and the remaining points are still read.
        /// </summary>
        private IEnumerable<ClubTrajectoryPoint> ParseClubPoints(XPathNavigator points)
        {

            var result = new List<ClubTrajectoryPoint>();

            var nodeIterator = points.Select("Point");
            while (nodeIterator.MoveNext())
            {
                var point = new ClubTrajectoryPoint();

                if (nodeIterator.Current != null)
                {
                    try
                    {
                        var current = nodeIterator.Current;
                        var time = ToInvariantDouble(current.SelectSingleNode("Time"));
                        var speed = ToInvariantDouble(current.SelectSingleNode("Speed"));
                        var offset = ToInvariantDouble(current.SelectSingleNode("Offset"));

                        if (time != null & speed != null && offset != null)
                        {
                            point.Time = time.Value;
                            point.Speed = speed.Value;
                            point.Offset = offset.Value;

                            result.Add(point);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Collect.Error(ex, "Error parsing data");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Samples 100 points at t = i × flightTime / 100 for i from 0 to 99, so the last point
        /// falls one step short of the flight time; e.g. a flight time of 5 s gives steps of 0.05 s
        /// and a last t of 4.95. Each axis is a quartic in Horner form, and the results are cast to
        /// float.
        /// </summary>
        private static List<BallTrajectoryPoint> CalculateTrajectoryPoints(double? flightTime, double[] polyX, double[] polyY, double[] polyZ)
        {
            // A missing or non-positive flight time returns null, not an empty list.
            if (flightTime == null || flightTime <= 0)
                return null;

            var result = new List<BallTrajectoryPoint>();
            var delta = flightTime.Value / 100;

            for (var i = 0; i < 100; i++)
            {
                //t is always center screen, z is out from the golfer
                var t = delta * i;
                var point = new BallTrajectoryPoint
                {
                    //NOTE order here has been adjusted based on comming from the sensor
                    Z = (float)(polyX[0] + t * (polyX[1] + t * (polyX[2] + t * (polyX[3] + t * polyX[4])))),
                    X = (float)(polyY[0] + t * (polyY[1] + t * (polyY[2] + t * (polyY[3] + t * polyY[4])))),
                    Y = (float)(polyZ[0] + t * (polyZ[1] + t * (polyZ[2] + t * (polyZ[3] + t * polyZ[4])))),
                    Time = (float)t,
                };

                result.Add(point);
            }

            return result;
        }

        /// <summary>
        /// "1,5" becomes "1.5" and parses as 1.5; text with both marks, such as "1,234.5", becomes
        /// "1.234.5" and throws FormatException, which the callers catch and log.
        /// </summary>
        private double? ToInvariantDouble(XPathItem node)
        {
            if (node == null)
                return null;

            if (node.Value.IsNullOrWhiteSpace())
                return null;

            //reformat to fit smoothly between cultures
            return double.Parse(node.Value.Replace(",", "."), _culture);
        }
    }
}
