/*
 * Turns XML messages from the GaldaRio launch monitor into sensor state, tracker state, stroke
 * data and stroke conditions. Each public method loads the string into an XPathDocument and looks
 * for one named element directly under the document root; if that element is missing, it returns a
 * default object. For stroke data, spin rate and spin axis are derived from backspin and sidespin.
 * The launch and landing values are copied across, a ball path is sampled from the PolyX, PolyY
 * and PolyZ coefficients over the flight time, and a club path is computed at the listed point
 * times. Every number goes through ToInvariantDouble, and errors inside the try blocks are logged,
 * keeping whatever was assigned before them.
 */
using System.Globalization;
using System.Xml.XPath;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.GaldaRio;

public sealed partial class GaldaRioDataParser : ILaunchMonitorDataParser {
    /// <summary>
    /// Used only after commas have been replaced by dots, so a value written as "12,5" parses as
    /// 12.5.
    /// </summary>
    static readonly CultureInfo _culture = CultureInfo.GetCultureInfo("en-us");

    /// <summary>
    /// Takes the outer XML of a GaldaRioExtendedStatus element; the selection is relative to the
    /// document root, so a message with a different root leaves StateString unset.
    /// </summary>
    public SensorState ParseSensorState(string message) {
        // The document is built outside the try block, so malformed XML throws out of this method
        // instead of being logged.
        using var stringReader = new StringReader(message);
        var doc = new XPathDocument(stringReader);
        var navigator = doc.CreateNavigator();

        var result = new SensorState();

        try {
            // XPathNavigator.Value of Connected is its text content, copied as is into
            // StateString.
            var extStatus = navigator.SelectSingleNode("GaldaRioExtendedStatus");
            var connected = extStatus?.SelectSingleNode("Connected");
            if (connected != null) {
                result.StateString = connected.Value;
            }
        }
        catch (Exception ex) {
            // Logged at debug level only; the caller gets a SensorState whose StateString was
            // never assigned.
            Log.Collect.Debug(ex, "Unable to parse sensor state");
        }

        return result;
    }

    /// <summary>
    /// Returns a default TrackerState when the GaldaRioTrackingStatus element is absent or
    /// parsing throws.
    /// </summary>
    public TrackerState ParseTrackerState(string message) {
        using var stringReader = new StringReader(message);
        var doc = new XPathDocument(stringReader);
        var navigator = doc.CreateNavigator();

        var result = new TrackerState();

        try {
            var trackingStatus = navigator.SelectSingleNode("GaldaRioTrackingStatus");
            if (trackingStatus != null) {
                Log.Collect.Debug("TrackerState set to: " + trackingStatus.Value);
                // Value is the concatenated text of the whole element, including any descendant
                // text, passed straight to the TrackerState constructor.
                return new TrackerState(trackingStatus.Value);
            }
        }
        catch (Exception ex) {
            Log.Collect.Error(ex, "Unable to parse tracker state");
        }

        return result;
    }

    public StrokeData ParseStrokeData(string message) {
        using var stringReader = new StringReader(message);
        var doc = new XPathDocument(stringReader);
        var navigator = doc.CreateNavigator();

        var strokeData = new StrokeData();

        // A message without a GaldaRioResult root returns an empty StrokeData with no launch,
        // landing or trajectory data.
        var resultNode = navigator.SelectSingleNode("GaldaRioResult");
        if (resultNode is null) return strokeData;

        try {
            // The Mod value is preferred. GetValueOrDefault turns a missing or blank Mod into 0,
            // so the Mag value is used whenever Mod is absent, blank or exactly zero.
            var backspin = ToInvariantDouble(resultNode.SelectSingleNode("BackspinMod"));
            if (backspin.GetValueOrDefault() == 0) {
                backspin = ToInvariantDouble(resultNode.SelectSingleNode("BackspinMag"));
            }

            var sidespin = ToInvariantDouble(resultNode.SelectSingleNode("SidespinMod"));
            if (sidespin.GetValueOrDefault() == 0) {
                sidespin = ToInvariantDouble(resultNode.SelectSingleNode("SidespinMag"));
            }

            // The spin axis in degrees is atan2(sidespin, backspin); sidespin 500 and backspin 500
            // give 45, and sidespin -500 gives -45. It stays null unless both spins are known.
            var spinAxisVertical = sidespin != null && backspin != null
                ? (double?)MathUtils.ToDegrees(Math.Atan2(sidespin.Value, backspin.Value))
                : null;

            // The axis is converted back to radians only so the spin rate below can take its sine.
            var angle = spinAxisVertical != null
                ? (double?)MathUtils.ToRadians(spinAxisVertical.Value)
                : null;

            // Total spin is |sidespin / sin(axis)|; with 500 and 500 that is 500 / 0.7071, about
            // 707. When sidespin is 0 the sine is 0, so the backspin is the total.
            var computedSpinRate = sidespin != null && angle != null
                ? (double?)(sidespin.Value == 0 ? Math.Abs(backspin.Value) : Math.Abs(sidespin.Value / Math.Sin(angle.Value)))
                : null;

            // If any ToInvariantDouble call in this initializer throws, LaunchData is never
            // assigned. The spin rate is rounded to a whole number and sanitized, and
            // SpinAxisHorizontal is always 90.
            strokeData.LaunchData = new LaunchData {
                ClubSpeed = ToInvariantDouble(resultNode.SelectSingleNode("ClubheadSpeed")),
                BallSpeed = ToInvariantDouble(resultNode.SelectSingleNode("LaunchSpeed")),
                SmashFactor = ToInvariantDouble(resultNode.SelectSingleNode("Smash")),
                BallVerticalAngle = ToInvariantDouble(resultNode.SelectSingleNode("LaunchElev")),
                BallHorizontalAngle = ToInvariantDouble(resultNode.SelectSingleNode("LaunchAzim")),
                SpinRate = computedSpinRate.HasValue ? LaunchMonitorDataSanitizer.Sanitize(Math.Round(computedSpinRate.Value, 0)) : null,
                SpinAxisVertical = spinAxisVertical,
                SpinAxisHorizontal = 90,
                SwingPlaneHorizontal = ToInvariantDouble(resultNode.SelectSingleNode("SwingPlaneRotation")),
                SwingPlaneVertical = ToInvariantDouble(resultNode.SelectSingleNode("SwingPlaneTilt")),
                DCOR = ToInvariantDouble(resultNode.SelectSingleNode("DCOR")),
                AttackAngle = ToInvariantDouble(resultNode.SelectSingleNode("ClubStrikeDirVert")),
                FaceAngle = ToInvariantDouble(resultNode.SelectSingleNode("ClubFaceAngle")),
                DynamicLoft = ToInvariantDouble(resultNode.SelectSingleNode("EffectiveLoft")),
                ClubPath = ToInvariantDouble(resultNode.SelectSingleNode("ClubStrikeDir")),
            };

            // FlightTime is read here for the landing time and read again below for the trajectory
            // sampling.
            strokeData.LandingFlatImpact = new() {
                ForwardDistance = ToInvariantDouble(resultNode.SelectSingleNode("CarryDist")),
                SideDistance = ToInvariantDouble(resultNode.SelectSingleNode("Lateral")),
                Time = ToInvariantDouble(resultNode.SelectSingleNode("FlightTime"))
            };

            // For the total landing, only the forward distance is filled.
            strokeData.LandingTotal = new() {
                ForwardDistance = ToInvariantDouble(resultNode.SelectSingleNode("TotalDist")),
            };

            var flightTime = ToInvariantDouble(resultNode.SelectSingleNode("FlightTime"));

            // CalculateBallTrajectory catches its own errors and returns an empty list. It can
            // also return null when the flight time is missing or not positive.
            strokeData.BallTrajectoryPoints = CalculateBallTrajectory(resultNode, flightTime);

            // Without a ClubPrcInfo child, ClubTrajectoryPoints keeps its default value.
            var prcNode = resultNode.SelectSingleNode("ClubPrcInfo");
            if (prcNode != null) {
                strokeData.ClubTrajectoryPoints = CalculateClubTrajectory(prcNode);
            }
        }
        catch (Exception ex) {
            // Anything assigned before the failing step stays in strokeData; for example, a bad
            // TotalDist leaves LaunchData and LandingFlatImpact already set.
            Log.Collect.Error(ex, "Unable to parse stroke data");
        }

        return strokeData;
    }

    /// <summary>
    /// There is no try block here: the names are copied as raw text, and only malformed XML throws.
    /// </summary>
    public StrokeConditions ParseStrokeConditions(string message) {
        using var stringReader = new StringReader(message);
        var doc = new XPathDocument(stringReader);
        var navigator = doc.CreateNavigator();
        var resultNode = navigator.SelectSingleNode("GaldaRioResult");

        var strokeConditions = new StrokeConditions();

        if (resultNode != null) {
            var playerName = resultNode.SelectSingleNode("PlayerName");
            if (playerName != null) {
                strokeConditions.PlayerName = playerName.Value;
            }

            var clubName = resultNode.SelectSingleNode("ClubBallName");
            if (clubName != null) {
                strokeConditions.ClubName = clubName.Value;
            }
        }

        return strokeConditions;
    }

    /// <summary>
    /// Each axis starts as five zeros, so a missing PolyX, PolyY or PolyZ leaves that axis at 0 for
    /// every sample. Present ones are parsed to at most five coefficients and padded with zeros.
    /// </summary>
    IReadOnlyList<BallTrajectoryPoint> CalculateBallTrajectory(XPathNavigator node, double? flightTime) {
        try {
            double[] polyX = [0, 0, 0, 0, 0];
            double[] polyY = [0, 0, 0, 0, 0];
            double[] polyZ = [0, 0, 0, 0, 0];

            var polyXNode = node.SelectSingleNode("PolyX");
            var polyYNode = node.SelectSingleNode("PolyY");
            var polyZNode = node.SelectSingleNode("PolyZ");
            if (polyXNode != null) {
                // The null-forgiving operator is valid because GetPoly returns null only for a
                // null node, which has been ruled out.
                polyX = GetPoly(polyXNode, 5)!;
            }

            if (polyYNode != null) {
                polyY = GetPoly(polyYNode, 5)!;
            }

            if (polyZNode != null) {
                polyZ = GetPoly(polyZNode, 5)!;
            }

            return CalculateTrajectoryPoints(flightTime, polyX, polyY, polyZ);
        }
        catch (Exception ex) {
            Log.Collect.Error(ex, "Error parsing trajectory.");
            return [];
        }
    }

    /// <summary>
    /// All six polynomials must be present. A missing one makes GetPoly return null, the indexing
    /// below throws, and the method returns null. A missing Points element fails the same way.
    /// </summary>
    List<ClubTrajectoryPoint>? CalculateClubTrajectory(XPathNavigator clubNode) {
        try {
            var prePolyX = GetPoly(clubNode.SelectSingleNode("PrePolyX"), 3)!;
            var prePolyY = GetPoly(clubNode.SelectSingleNode("PrePolyY"), 3)!;
            var prePolyZ = GetPoly(clubNode.SelectSingleNode("PrePolyZ"), 3)!;
            var postPolyX = GetPoly(clubNode.SelectSingleNode("PostPolyX"), 3)!;
            var postPolyY = GetPoly(clubNode.SelectSingleNode("PostPolyY"), 3)!;
            var postPolyZ = GetPoly(clubNode.SelectSingleNode("PostPolyZ"), 3)!;

            var points = ParseClubPoints(clubNode.SelectSingleNode("Points")!);

            var trajectoryPoints = new List<ClubTrajectoryPoint>();
            var preimpactPoints = new List<ClubTrajectoryPoint>();
            var postimpactPoints = new List<ClubTrajectoryPoint>();

            // A negative time counts as pre-impact, while time 0 and later counts as post-impact.
            // The output lists all pre-impact points first, then all post-impact points, each
            // group in input order.
            foreach (var point in points) {
                switch (point.Time < 0) {
                    case true:
                        preimpactPoints.Add(point);
                        break;
                    case false:
                        postimpactPoints.Add(point);
                        break;
                }
            }

            // Quadratics are evaluated in Horner form c0 + t(c1 + t·c2); with coefficients 1;2;3
            // at t = -0.1, this gives 1 + -0.1·(2 - 0.3) = 0.83. The Y polynomial feeds Z and the
            // Z polynomial feeds Y. Speed and Offset are copied from the parsed point.
            foreach (var point in preimpactPoints) {
                var preImpact = new ClubTrajectoryPoint {
                    X = prePolyX[0] + point.Time * (prePolyX[1] + point.Time * prePolyX[2]),
                    Z = prePolyY[0] + point.Time * (prePolyY[1] + point.Time * prePolyY[2]),
                    Y = prePolyZ[0] + point.Time * (prePolyZ[1] + point.Time * prePolyZ[2]),
                    Time = point.Time,
                    Speed = point.Speed,
                    Offset = point.Offset
                };
                trajectoryPoints.Add(preImpact);
            }

            foreach (var point in postimpactPoints) {
                var postImpact = new ClubTrajectoryPoint {
                    X = postPolyX[0] + point.Time * (postPolyX[1] + point.Time * postPolyX[2]),
                    Z = postPolyY[0] + point.Time * (postPolyY[1] + point.Time * postPolyY[2]),
                    Y = postPolyZ[0] + point.Time * (postPolyZ[1] + point.Time * postPolyZ[2]),
                    Time = point.Time,
                    Speed = point.Speed,
                    Offset = point.Offset
                };
                trajectoryPoints.Add(postImpact);
            }

            return trajectoryPoints;
        }
        catch (Exception ex) {
            // Logged as a warning, and the caller stores null as ClubTrajectoryPoints.
            Log.Collect.Warn(ex, "Failed");
        }

        return null;
    }

    /// <summary>
    /// Commas become dots before the ';' split, so "1,5;2" with a count of 3 yields [1.5, 2, 0].
    /// ParsePoly throws on an empty string and on more parts than the count.
    /// </summary>
    static double[]? GetPoly(XPathNavigator? node, int compactCoefficientCount) {
        if (node is null) {
            return null;
        }

        return PolynomialParser.ParsePoly(
            delimiterSeparatedCoefficients: node.Value.Replace(",", "."),
            delimiter: ';',
            compactCoefficientCount: compactCoefficientCount);
    }

    /// <summary>
    /// Only Point children with Time, Speed and Offset all present and non-blank are kept. A point
    /// whose number fails to parse is logged and skipped, and the rest continue.
    /// </summary>
    List<ClubTrajectoryPoint> ParseClubPoints(XPathNavigator points) {
        var clubTrajectory = new List<ClubTrajectoryPoint>();

        XPathNodeIterator nodeEnumerator = points.Select("Point");

        while (nodeEnumerator.MoveNext()) {
            var point = new ClubTrajectoryPoint();

            if (nodeEnumerator.Current != null) {
                try {
                    var node = nodeEnumerator.Current;
                    var time = ToInvariantDouble(node.SelectSingleNode("Time"));
                    var speed = ToInvariantDouble(node.SelectSingleNode("Speed"));
                    var offset = ToInvariantDouble(node.SelectSingleNode("Offset"));

                    if (time.HasValue && speed.HasValue && offset.HasValue) {
                        point.Time = time.Value;
                        point.Speed = speed.Value;
                        point.Offset = offset.Value;

                        clubTrajectory.Add(point);
                    }
                }
                catch (Exception ex) {
                    Log.Collect.Error(ex, "Error parsing data");
                }
            }
        }

        return clubTrajectory;
    }

    /// <summary>
    /// Takes 100 samples spaced flightTime/100 apart, from t = 0 to 99/100 of the flight time; a 5
    /// s flight gives steps of 0.05 and a last t of 4.95. Each sample is a quartic evaluated in
    /// Horner form and cast to float, with PolyX feeding Z, PolyY feeding X and PolyZ feeding Y.
    /// </summary>
    static List<BallTrajectoryPoint>? CalculateTrajectoryPoints(double? flightTime, double[] polyX, double[] polyY, double[] polyZ) {
        if (!flightTime.HasValue || flightTime.Value <= 0) {
            return null;
        }

        var points = new List<BallTrajectoryPoint>();

        var increment = flightTime.Value / 100;
        for (var i = 0; i < 100; i += 1) {
            var t = increment * i;
            var point = new BallTrajectoryPoint {
                Z = (float)(polyX[0] + t * (polyX[1] + t * (polyX[2] + t * (polyX[3] + t * polyX[4])))),
                X = (float)(polyY[0] + t * (polyY[1] + t * (polyY[2] + t * (polyY[3] + t * polyY[4])))),
                Y = (float)(polyZ[0] + t * (polyZ[1] + t * (polyZ[2] + t * (polyZ[3] + t * polyZ[4])))),
                Time = (float)t,
            };
            points.Add(point);
        }

        return points;
    }

    /// <summary>
    /// Returns null for a missing or blank element. Non-numeric text makes double.Parse throw a
    /// FormatException, which the calling method's catch handles.
    /// </summary>
    static double? ToInvariantDouble(XPathNavigator? node) {
        if (node is null) {
            return null;
        }

        if (node.Value.IsNullOrWhiteSpace()) {
            return null;
        }

        return LaunchMonitorDataSanitizer.Sanitize(double.Parse(node.Value.Replace(",", "."), _culture));
    }
}
