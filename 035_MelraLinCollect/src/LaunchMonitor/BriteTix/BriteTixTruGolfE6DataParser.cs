/*
 * Reads TruGolf E6 ShotComplete messages into SI launch data, landing distances and a computed
 * ball trajectory. ParseStrokeData parses the text, calls ParseLaunchData on the same string and
 * passes the result to CalculateBallTrajectory. That method feeds an external trajectory
 * calculator, because the message itself supplies no trajectory. Numeric fields go through
 * ToInvariantDouble, which treats a missing node as 0 and a comma as the decimal mark. Speeds
 * arrive in mph and distances in feet. Both public methods catch their own exceptions:
 * ParseLaunchData returns what it has filled so far, and ParseStrokeData returns null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using MelraLin.Collect.Core.LaunchMonitor;
using TelnoRen.Services.Logging;
using UnitsNet;

namespace MelraLin.Collect.LaunchMonitor.BriteTix
{
    /// <summary>
    /// Parses TruGolf E6 shot messages.
    /// </summary>
    public class BriteTixTruGolfE6DataParser
    {
        private readonly CultureInfo _culture;
        public BriteTixTruGolfE6DataParser()
        {
            // A fixed en-US culture makes the dot the decimal separator regardless of the
            // machine's regional settings.
            _culture = CultureInfo.GetCultureInfo("en-us");
        }

        /// <summary>
        /// Parses the launch data.
        /// </summary>
        /// <param name="message">Message to parse</param>
        public LaunchData ParseLaunchData(string message)
        {
            LaunchData launchData, ret;

            using (TextReader textReader = new StringReader(message))
            {
                var doc = new XPathDocument(textReader);
                XPathNavigator shotCompleteNode = doc.CreateNavigator().SelectSingleNode("ShotComplete");
                {
                    launchData = new LaunchData();
                    try
                    {
                        // A message whose root is not ShotComplete, such as ShotBegin, returns an
                        // empty LaunchData rather than null.
                        if (shotCompleteNode == null)
                        {
                            return launchData;
                        }

                        // DisplayBallSpeed is read in mph, so 150 mph becomes about 67.06 m/s.
                        launchData.BallSpeed = Speed.FromMilesPerHour(ToInvariantDouble(shotCompleteNode.SelectSingleNode("DisplayBallSpeed"))).MetersPerSecond;
                        launchData.BackspinMagnitude = ToInvariantDouble(shotCompleteNode.SelectSingleNode("BackSpin"));
                        // SideSpin is stored with its sign flipped. CalculateBallTrajectory flips
                        // it back before calling the calculator.
                        launchData.SidespinMagnitude = -ToInvariantDouble(shotCompleteNode.SelectSingleNode("SideSpin"));
                        launchData.SpinRate = ToInvariantDouble(shotCompleteNode.SelectSingleNode("TotalSpin"));
                        launchData.BallHorizontalAngle = ToInvariantDouble(shotCompleteNode.SelectSingleNode("LaunchDirection"));
                        launchData.BallVerticalAngle = ToInvariantDouble(shotCompleteNode.SelectSingleNode("LaunchAngle"));
                        launchData.ClubSpeed = Speed.FromMilesPerHour(ToInvariantDouble(shotCompleteNode.SelectSingleNode("ClubHeadSpeed"))).MetersPerSecond;
                        // Club speeds above 1000 mph are stored as null rather than as a value.
                        if (launchData.ClubSpeed > Speed.FromMilesPerHour(1000).MetersPerSecond)
                        {
                            launchData.ClubSpeed = null;
                        }
                        launchData.ClubPath = ToInvariantDouble(shotCompleteNode.SelectSingleNode("ClubPathAngle"));
                        // Path and face angles above 360 degrees are likewise stored as null.
                        // There is no lower-bound check.
                        if (launchData.ClubPath > 360)
                        {
                            launchData.ClubPath = null;
                        }
                        launchData.FaceAngle = ToInvariantDouble(shotCompleteNode.SelectSingleNode("ClubFaceAngle"));
                        if (launchData.FaceAngle > 360)
                        {
                            launchData.FaceAngle = null;
                        }
                        // Both speeds are in m/s, so the ratio has no unit: a 150 mph ball off a
                        // 100 mph club gives 67.06 / 44.70 = 1.5. A null or zero club speed makes
                        // the comparison false and the smash factor 0.
                        launchData.SmashFactor = launchData.ClubSpeed > 0 ? launchData.BallSpeed / launchData.ClubSpeed : 0;

                        ret = launchData;
                    }
                    catch (Exception ex)
                    {
                        // A failure partway through keeps the fields already set and leaves the
                        // rest at their defaults. It is logged only at debug level.
                        Log.Collect.Debug(ex, "Unable to parse launch data");
                        ret = launchData;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Parses the stroke data.
        /// </summary>
        /// <param name="message">Message to parse</param>
        public StrokeData ParseStrokeData(string message)
        {
            try
            {
                // A null message makes StringReader throw, and the outer catch turns that into a
                // null result.
                using (TextReader textReader = new StringReader(message))
                {
                    var doc = new XPathDocument(textReader);
                    XPathNavigator shotCompleteNode = doc.CreateNavigator().SelectSingleNode("ShotComplete");

                    // The message is parsed a second time inside ParseLaunchData, which returns a
                    // LaunchData that is empty for non-ShotComplete input.
                    LaunchData launchData = ParseLaunchData(message);

                    LandingDataFlatImpact landingDataFlatImpact = new LandingDataFlatImpact();
                    LandingDataTotal landingDataTotal = new LandingDataTotal();
                    List<ClubTrajectoryPoint> clubTrajectoryPoints = new List<ClubTrajectoryPoint>();

                    if (shotCompleteNode != null)
                    {
                        // Carry, deviation and total are read in feet, so a carry of 600 ft
                        // becomes 182.88 m. The total's side distance is not set.
                        landingDataFlatImpact.ForwardDistance = Length.FromFeet(ToInvariantDouble(shotCompleteNode.SelectSingleNode("Carry"))).Meters;
                        landingDataFlatImpact.SideDistance = Length.FromFeet(ToInvariantDouble(shotCompleteNode.SelectSingleNode("Deviation"))).Meters;
                        landingDataTotal.ForwardDistance = Length.FromFeet(ToInvariantDouble(shotCompleteNode.SelectSingleNode("TotalDistance"))).Meters;
                    }

                    // The trajectory is computed even when there was no ShotComplete node; in that
                    // case every input is 0.
                    List<BallTrajectoryPoint> ballTrajectoryPoints = CalculateBallTrajectory(launchData);

                    StrokeData strokeData = new StrokeData(launchData, null, landingDataFlatImpact, landingDataTotal, ballTrajectoryPoints, clubTrajectoryPoints);

                    return strokeData;
                }
            }
            catch (Exception ex)
            {
                Log.Collect.Warn(ex, "Unable to parse strokedata");
            }
            return null;
        }

        private static List<BallTrajectoryPoint> CalculateBallTrajectory(LaunchData launchData)
        {
            try
            {
                var trajectoryCalculator = new JalreRen.TrajectoryCalculator();

                // Speed is converted back to mph for the calculator, and a null ball speed becomes
                // 0.
                double ballSpeedMiles = Speed.FromMetersPerSecond(launchData.BallSpeed.GetValueOrDefault()).MilesPerHour;

                // The third argument is a fixed 0. Negating the side spin restores the sign found
                // in the message.
                var ballTrajectories = trajectoryCalculator.GetTrajectoryData(ballSpeedMiles,
                    launchData.BallVerticalAngle.GetValueOrDefault(),
                    0,
                    launchData.BackspinMagnitude.GetValueOrDefault(),
                    -launchData.SidespinMagnitude.GetValueOrDefault()
                );

                // Each returned point is read as a time followed by three coordinates in yards.
                // Only the coordinates are converted to meters.
                return ballTrajectories.Select(point => new BallTrajectoryPoint
                {
                    Time = point[0],
                    X = Length.FromYards(point[1]).Meters,
                    Y = Length.FromYards(point[2]).Meters,
                    Z = Length.FromYards(point[3]).Meters
                }).ToList();
            }
            catch (Exception ex)
            {
                // Any failure, including one inside the external calculator, leaves the stroke
                // with an empty trajectory rather than failing the parse.
                Log.Collect.Error(ex, "Error calculating ball trajectory.");
                return new List<BallTrajectoryPoint>();
            }
        }

        private double ToInvariantDouble(XPathNavigator node)
        {
            if (node == null)
            {
                // A missing element reads as 0, so absent fields look the same as zero readings
                // rather than errors.
                return 0;
            }

            var stringValue = node.Value;
            // Replacing commas lets values written with a comma decimal mark parse; for example,
            // "12,5" becomes 12.5.
            stringValue = stringValue.Replace(",", ".");
            return Convert.ToDouble(stringValue, _culture);
        }
    }
}
