/*
 * Turns launch-monitor XML messages into launch, landing and stroke records, converting speeds
 * from miles per hour to meters per second and distances from feet to meters. Each parse call
 * builds its own XPath document from the message and reads values under a top-level ShotComplete
 * or Shotcarry element. Every numeric read goes through one helper that treats a missing node as
 * zero. A full stroke also gets a ball flight path from TrajectoryCalculator, with each point
 * scaled from yards to meters. Sensor, tracker and condition messages are rejected with
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using JalreRen;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Services.Logging;

namespace TelnoRen.Collect.Devices.LaunchMonitor
{
    public class BriteTixDataParser : ILaunchMonitorDataParser
    {
        private const double meterToYards = 1.0936133;      
        private const double YardsToMeters = 0.9144;        //0.914 meters in 1 yard
        private const double msToKPH = 3.6;
        private const double msToMPH = 2.2371;
        private const double FeetToMeters = 0.3048;
        /// <summary>
        /// For example, a displayed speed of 100 mph becomes 44.704 m/s.
        /// </summary>
        private const double MilesPerHourToMetersPerSecond = 0.44704;


        /// <summary>
        /// Fixed culture, so parsing does not depend on the machine's regional settings.
        /// </summary>
        private readonly CultureInfo _culture;

        public BriteTixDataParser()
        {
            _culture = CultureInfo.GetCultureInfo("en-us");
        }

        public SensorState ParseSensorState(string message)
        {
            throw new NotSupportedException();
        }

        public TrackerState ParseTrackerState(string message)
        {
            throw new NotSupportedException();
        }

        public LaunchData ParseLaunchData(string message)
        {
            // Document creation sits outside the try, so malformed XML throws to the caller
            // instead of being logged.
            var doc = CreateDocument(message);
            var nav = doc.CreateNavigator();

            var shotComplete = nav.SelectSingleNode("ShotComplete");

            var launchData = new LaunchData();

            try
            {
                // With no ShotComplete root, an empty LaunchData with default values is returned.
                if (shotComplete != null)
                {
                    launchData.BallSpeed = ToInvariantDouble(shotComplete.SelectSingleNode("DisplayBallSpeed")) * MilesPerHourToMetersPerSecond;
                    launchData.BallVerticalAngle = ToInvariantDouble(shotComplete.SelectSingleNode("LaunchAngle"));
                    launchData.BackspinMagnitude = ToInvariantDouble(shotComplete.SelectSingleNode("BackSpin"));
                    launchData.SidespinMagnitude = ToInvariantDouble(shotComplete.SelectSingleNode("SideSpin"));
                    launchData.FaceAngle = ToInvariantDouble(shotComplete.SelectSingleNode("ClubFaceAngle"));
                    launchData.SpinRate = ToInvariantDouble(shotComplete.SelectSingleNode("TotalSpin"));
                    launchData.ClubPath = ToInvariantDouble(shotComplete.SelectSingleNode("ClubPathAngle"));
                }
            } catch (Exception ex)
            {
                // Fields assigned before the failing read keep their values, so the caller may get
                // a partly filled record.
                Log.Collect.Debug("Unable to parse launch data: " + ex);
            }

            return launchData;
        }

        public LandingData ParseLandingData(string message)
        {
            var doc = CreateDocument(message);
            var nav = doc.CreateNavigator();

            var landingData = new LandingData();

            try
            {
                // Unlike the stroke path, this carry value is stored as read, with no unit
                // conversion.
                landingData.Carry = ToInvariantDouble(nav.SelectSingleNode("Shotcarry"));
            }
            catch (Exception ex)
            {
                Log.Collect.Debug("Unable to parse landing data: " + ex);
            }

            return landingData;
        }

        public StrokeData ParseStrokeData(string message)
        {
            // Any failure in here, including bad XML, is logged as a warning and the method
            // returns null instead of a record.
            try
            {
                var doc = CreateDocument(message);
                var nav = doc.CreateNavigator();

                var shotComplete = nav.SelectSingleNode("ShotComplete");

                var strokeData = new StrokeData();

                var launchData = new LaunchData();
                var landingFlat = new LandingData();
                var landingTotal = new LandingData();
                // Kept in mph because the trajectory calculator takes the raw displayed speed,
                // while the stored BallSpeed is in m/s.
                var ballSpeedMph = 0.0;

                if (shotComplete != null)
                {
                    ballSpeedMph = ToInvariantDouble(shotComplete.SelectSingleNode("DisplayBallSpeed"));
                    launchData.BallSpeed = ballSpeedMph * MilesPerHourToMetersPerSecond;
                    launchData.BallHorizontalAngle = ToInvariantDouble(shotComplete.SelectSingleNode("DeviationAngle"));
                    launchData.BallVerticalAngle = ToInvariantDouble(shotComplete.SelectSingleNode("LaunchAngle"));
                    launchData.BackspinMagnitude = ToInvariantDouble(shotComplete.SelectSingleNode("BackSpin"));
                    launchData.SidespinMagnitude = ToInvariantDouble(shotComplete.SelectSingleNode("SideSpin"));
                    launchData.FaceAngle = ToInvariantDouble(shotComplete.SelectSingleNode("ClubFaceAngle"));
                    launchData.SpinRate = ToInvariantDouble(shotComplete.SelectSingleNode("TotalSpin"));
                    launchData.ClubPath = ToInvariantDouble(shotComplete.SelectSingleNode("ClubPathAngle"));
                    launchData.SmashFactor = launchData.BallSpeed/launchData.ClubSpeed;

                    // Feet to meters: a carry of 300 becomes 91.44.
                    landingFlat.Carry = ToInvariantDouble(shotComplete.SelectSingleNode("Carry")) * FeetToMeters;
                    landingFlat.Side = ToInvariantDouble(shotComplete.SelectSingleNode("Deviation")) * FeetToMeters;

                    landingTotal.Carry = ToInvariantDouble(shotComplete.SelectSingleNode("TotalDistance")) * FeetToMeters;
                }

                strokeData.LaunchData = launchData;
                strokeData.LandingTotal = landingTotal;
                strokeData.LandingFlatImpact = landingFlat;

                try
                {
                    var ballPoints = new List<IBallTrajectoryPoint>();
                    var calc = new TrajectoryCalculator();
                    // The third argument is passed as 0.0 rather than the parsed deviation angle.
                    var trajPoints = calc.GetTrajectoryData(ballSpeedMph, (double)launchData.BallVerticalAngle, 0.0, (double)launchData.BackspinMagnitude, (double)launchData.SidespinMagnitude);

                    foreach (var pnt in trajPoints)
                    {
                        // Each point arrives as [time, x, y, z]; positions are scaled from yards
                        // by 0.9144 and time is kept as is.
                        var telnoRenPoint = new BallTrajectoryPoint
                                                     {
                                                         Time = pnt[0],
                                                         X = pnt[1]*YardsToMeters,
                                                         Y = pnt[2] * YardsToMeters,
                                                         Z = pnt[3] * YardsToMeters
                                                     };
                        ballPoints.Add(telnoRenPoint);
                    }

                    strokeData.BallTrajectoryPoints = ballPoints;

                }
                catch (Exception)
                {
                    // A trajectory failure only empties the point list; the stroke with its launch
                    // and landing data is still returned.
                    strokeData.BallTrajectoryPoints = new List<IBallTrajectoryPoint>();
                }

                // No club path is available from this message, so the list is always empty.
                strokeData.ClubTrajectoryPoints = new List<IClubTrajectoryPoint>();

                return strokeData;
            } catch (Exception)
            {
                Log.Collect.Warn("BriteTixDataParser.ParseStrokeData(): Unable to parse strokedata");
            }


            return null;
        }

        public StrokeConditions ParseStrokeConditions(string message)
        {
            throw new NotSupportedException();
        }

        private static XPathDocument CreateDocument(string message)
        {
            // DTDs in the message are skipped and, with no resolver, no external resources are
            // fetched while reading.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            return new XPathDocument(XmlReader.Create(new StringReader(message), settings));
        }

        private double ToInvariantDouble(XPathNavigator node)
        {
            // A missing element reads as 0.0, so absent fields never throw here.
            if (node == null) return 0.0;
            // Commas are turned into dots before parsing, so "12,5" and "12.5" both give 12.5.
            return Double.Parse(node.Value.Replace(",","."), _culture);
        }
    }
}
