/*
 * Converts the device's XML messages into the program's sensor, tracker, stroke and condition
 * structures. Each public parse method loads its own document from the string it receives, with
 * DTD processing ignored and no resolver. Numbers may use a comma or a period as the decimal mark:
 * commas are replaced before parsing under the en-US culture. Stroke parsing derives the spin rate
 * and spin axis from the backspin and sidespin components, and samples a trajectory from
 * polynomial coefficients. `ParseStrokeData` sets a finish flag that the next `ParseTrackerState`
 * call without a tracking-status node reports once and then clears, so the order of calls matters.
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

namespace TelnoRen.Collect.Galdario
{
    public class GaldaRioDataParser : ILaunchMonitorDataParser
    {
        private readonly CultureInfo _culture;
        /// <summary>
        /// Set by every `ParseStrokeData` call and cleared when `ParseTrackerState` reports
        /// Finished, giving a one-shot Finished signal per stroke.
        /// </summary>
        private bool _isFinished;


        /// <summary>
        /// Initializes a new instance of the <see cref="T:GaldaRioDataParser"></see> class.
        /// </summary>
        public GaldaRioDataParser()
        {
            _culture = CultureInfo.GetCultureInfo("en-us");
        }

        /// <summary>
        /// Ignoring the DTD and using no resolver means a DOCTYPE is skipped and no external
        /// resource is fetched. Malformed XML throws here, and the parse methods call this outside
        /// their try blocks, so the exception reaches the caller.
        /// </summary>
        internal static XPathDocument LoadDocument(string xml)
        {
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null
            };
            return new XPathDocument(XmlReader.Create(new StringReader(xml), settings));
        }

        /// <summary>
        /// If the root is not GaldaRioExtendedStatus or has no Connected child, the resulting null
        /// dereference is caught and logged. The method then returns a state whose StateString is
        /// left at its default.
        /// </summary>
        public SensorState ParseSensorState(string message)
        {
            var doc = LoadDocument(message);
            XPathNavigator nav = doc.CreateNavigator();

            var state = new SensorState();
            try
            {
                var resultNode = nav.SelectSingleNode("GaldaRioExtendedStatus");
                var connectedNode = resultNode.SelectSingleNode("Connected");
               
                state.StateString = connectedNode.Value;
            }
            catch (Exception ex)
            {
                Log.Collect.Debug("Unable to parse sensor state: " + ex);
            }

            return state;
        }

        public TrackerState ParseTrackerState(string message)
        {
            var doc = LoadDocument(message);
            XPathNavigator nav = doc.CreateNavigator();

            var state = new TrackerState();
            try
            {
                var extNode = nav.SelectSingleNode("GaldaRioTrackingStatus");
                // An element's Value is the concatenated text of all its descendants.
                if (extNode != null)
                    state.StateString = extNode.Value;
                else
                {
                    var resultNode = nav.SelectSingleNode("GaldaRioStatus");
                    // Reports Finished only on the first such call after a stroke, then resets the
                    // flag so later calls leave StateString unset.
                    if (_isFinished)
                    {
                        state.StateString = "Finished";
                        _isFinished = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Collect.Debug("Unable to parse tracker state: " + ex);
            }

            return state;
        }

        public LaunchData ParseLaunchData(string message)
        {
            throw new NotSupportedException();
        }

        public LandingData ParseLandingData(string message)
        {
            throw new NotSupportedException();
        }

        public StrokeData ParseStrokeData(string message)
        {
            var doc = LoadDocument(message);
            XPathNavigator nav = doc.CreateNavigator();

            var strokeData = new StrokeData();

            var resultNode = nav.SelectSingleNode("GaldaRioResult");
            resultNode.ReadSubtree();
            try
            {
                // The Mod value is preferred. A missing node also reads as 0, so the Mag value is
                // used when Mod is absent or zero.
                var backspin = ToInvariantDouble(resultNode.SelectSingleNode("BackspinMod"));
                if (Equals(backspin, 0.0))
                    backspin = ToInvariantDouble(resultNode.SelectSingleNode("BackspinMag"));

                var sidespin = ToInvariantDouble(resultNode.SelectSingleNode("SidespinMod"));
                if (Equals(sidespin, 0.0))
                    sidespin = ToInvariantDouble(resultNode.SelectSingleNode("SidespinMag"));

                // Spin axis tilt in degrees. For example, backspin 3000 and sidespin 500 give
                // atan2(500, 3000) ≈ 9.46°, and the spin rate becomes |500 / sin(9.46°)| ≈ 3041,
                // which equals sqrt(3000² + 500²).
                var axiskzAngle = MathUtils.ToDegrees(System.Math.Atan2(sidespin, backspin));
                var angleToRadian = MathUtils.ToRadians(axiskzAngle);
                // With zero sidespin the sine is zero, so the backspin magnitude is used directly
                // instead of dividing by zero.
                var spinRate = sidespin == 0.0
                    ? System.Math.Abs(backspin)
                    : System.Math.Abs(sidespin / System.Math.Sin(angleToRadian));

                // Any missing node leaves its field at 0. SpinRate is rounded to a whole number,
                // and SpinAxisHorizontal is always 90.
                strokeData.LaunchData = new LaunchData
                {
                    ClubSpeed = ToInvariantDouble(resultNode.SelectSingleNode("ClubheadSpeed")),
                    BallSpeed = ToInvariantDouble(resultNode.SelectSingleNode("LaunchSpeed")),
                    SmashFactor = ToInvariantDouble(resultNode.SelectSingleNode("Smash")),
                    BallVerticalAngle = ToInvariantDouble(resultNode.SelectSingleNode("LaunchElev")),
                    BallHorizontalAngle = ToInvariantDouble(resultNode.SelectSingleNode("LaunchAzim")),
                    SpinRate = System.Math.Round(spinRate,0),
                    SpinAxisVertical = axiskzAngle,
                    SpinAxisHorizontal = 90
                };

                strokeData.LandingFlatImpact = new LandingData
                {
                    Carry = ToInvariantDouble(resultNode.SelectSingleNode("CarryDist")),
                    Side = ToInvariantDouble(resultNode.SelectSingleNode("Lateral")),
                    Time = ToInvariantDouble(resultNode.SelectSingleNode("FlightTime")),
                };

                // The total distance is stored in the Carry field of the total-landing record.
                strokeData.LandingTotal = new LandingData
                {
                    Carry = ToInvariantDouble(resultNode.SelectSingleNode("TotalDist")),
                };

                var time = ToInvariantDouble(resultNode.SelectSingleNode("FlightTime"));
                // The coefficient arrays stay all zero when their node is absent.
                var polyX = new double[5];
                var polyY = new double[5];
                var polyZ = new double[5];
                if (resultNode.SelectSingleNode("PolyX") != null)
                {
                    // Commas are replaced first, so "1,5;2,0" becomes "1.5;2.0" before it is split
                    // on semicolons.
                    var PolyXValue = resultNode.SelectSingleNode("PolyX").Value.Replace(",", ".");
                    polyX = ParsePoly(PolyXValue);
                }

                if (resultNode.SelectSingleNode("PolyY") != null)
                {
                    var PolyYValue = resultNode.SelectSingleNode("PolyY").Value.Replace(",", ".");
                    polyY = ParsePoly(PolyYValue);
                }

                if (resultNode.SelectSingleNode("PolyZ") != null)
                {
                    var PolyZValue = resultNode.SelectSingleNode("PolyZ").Value.Replace(",", ".");
                    polyZ = ParsePoly(PolyZValue);
                }

                strokeData.BallTrajectoryPoints = CalculateTrajectoryPoints(time, polyX, polyY, polyZ);
     
            }
            catch (Exception ex)
            {
                // On any error, fields assigned before the failure are kept and the partly filled
                // object is returned.
                Log.Collect.Debug("Unable to parse stroke data: " + ex);
            }

            // for galdaRio we need only one stroke data report
            _isFinished = true;

            return strokeData;
        }

        /// <summary>
        /// Missing root, player or club nodes leave the corresponding properties at their defaults.
        /// </summary>
        public StrokeConditions ParseStrokeConditions(string message)
        {
            var doc = LoadDocument(message);
            var nav = doc.CreateNavigator();

            var resultNode = nav.SelectSingleNode("GaldaRioResult");
            var conditions = new StrokeConditions();
            if (resultNode != null)
            {
                var playerNode = resultNode.SelectSingleNode("PlayerName");
                if (playerNode != null)
                {
                    conditions.PlayerName = playerNode.Value;
                }
                var clubNode = resultNode.SelectSingleNode("ClubBallName");
                if (clubNode != null)
                {
                    conditions.ClubName = clubNode.Value;
                }
            }
            return conditions;
        }

        /// <summary>
        /// A missing node yields 0.0. Commas are turned into periods so that "12,5" parses as 12.5
        /// under en-US.
        /// </summary>
        private double ToInvariantDouble(XPathNavigator clubHeadSpeedNode)
        {
            if (clubHeadSpeedNode == null)
                return 0.0;

            return double.Parse(clubHeadSpeedNode.Value.Replace(",", "."), _culture);
        }

        /// <summary>
        /// Returns null for a zero or negative flight time. Otherwise it takes 100 samples at t = i
        /// × flightTime / 100 for i from 0 to 99. With a flight time of 5, t runs from 0 to 4.95 in
        /// steps of 0.05, so the exact end time is never sampled. Each axis is a quartic c0 + c1·t
        /// + … + c4·t⁴ evaluated in Horner form. PolyX feeds Z, PolyY feeds X and PolyZ feeds Y.
        /// </summary>
        private static List<IBallTrajectoryPoint> CalculateTrajectoryPoints(double flightTime, double[] polyX, double[] polyY, double[] polyZ)
        {
            if (flightTime <= 0.0)
                return null;
            
            var result = new List<IBallTrajectoryPoint>();
            var dx = flightTime/100;
            for (int i = 0; i < 100; i++)
            {
                var t = dx*i;
                var pt = new BallTrajectoryPoint
                {
                    Z = (float) (polyX[0] + t*(polyX[1] + t*(polyX[2] + t*(polyX[3] + t*polyX[4])))),
                    X = (float) (polyY[0] + t*(polyY[1] + t*(polyY[2] + t*(polyY[3] + t*polyY[4])))),
                    Y = (float) (polyZ[0] + t*(polyZ[1] + t*(polyZ[2] + t*(polyZ[3] + t*polyZ[4])))),
                    Time = (float) t
                };

                result.Add(pt);
            }
            return result;
        }

        /// <summary>
        /// Splits on semicolons and parses exactly the first five entries, ignoring any extra.
        /// Fewer than five entries throws IndexOutOfRangeException, which `ParseStrokeData`
        /// catches. A null or empty string returns all zeros.
        /// </summary>
        private double[] ParsePoly(string polyXValue)
        {
            var result = new double[5];
            if (!string.IsNullOrEmpty(polyXValue))
            {
                var poly = polyXValue.Split(';');
                for (int x = 0; x < result.Length; x++)
                {
                    result[x] = double.Parse(poly[x], _culture);
                }
            }
            return result;
        }
    }
}
