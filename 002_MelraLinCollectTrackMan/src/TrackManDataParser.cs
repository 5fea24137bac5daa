/*
 * Turns TrackMan XML text messages into launch-monitor model objects: sensor and tracker state
 * strings, launch data, stroke data with landing and trajectory sections, and stroke conditions.
 * Each public method loads its string into a read-only XPathDocument. It then hands a navigator to
 * private static helpers that query child elements with relative XPath paths, so one helper can
 * serve either the document root or a nested element. Absent elements are skipped and leave the
 * model's defaults in place, while numeric text goes through LaunchMonitorDataSanitizer.Sanitize
 * before it is assigned. Trajectory points are the one place where parse errors are caught and
 * logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using MelraLin.Collect.Core.LaunchMonitor;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.TrackMan;

/// <summary>
/// Parses TrackMan XML messages into strongly typed objects.
/// </summary>
public sealed class TrackManDataParser : ILaunchMonitorDataParser
{
    /// <summary>
    /// Returns the text of the root SensorState element as it stands. If the root has another name
    /// or no text, StateString stays null instead of throwing, but malformed XML still throws from
    /// the XPathDocument constructor.
    /// </summary>
    public SensorState ParseSensorState(string message)
    {
        // The reader only feeds the XPathDocument constructor, which loads the whole message into
        // memory, so disposing the reader at method exit does not affect the navigator used
        // afterwards.
        using var sr = new System.IO.StringReader(message);
        var doc = new XPathDocument(sr);
        var nav = doc.CreateNavigator();
        return new SensorState
        {
            StateString = nav.SelectSingleNode("/SensorState/text()")?.Value
        };
    }

    /// <summary>
    /// Same shape as ParseSensorState but reads the root TrackerState element's text, so keep the
    /// two in step when changing either.
    /// </summary>
    public TrackerState ParseTrackerState(string message)
    {
        using var sr = new System.IO.StringReader(message);
        var doc = new XPathDocument(sr);
        var nav = doc.CreateNavigator();
        return new TrackerState
        {
            StateString = nav.SelectSingleNode("/TrackerState/text()")?.Value
        };
    }

    // XML structure (indented for readability):
    //
    // <LaunchData>
    //   <ClubSpeed Unit="meter per second">78.668576399999998</ClubSpeed>
    //   <BallSpeed Unit="meter per second">106.2202236</BallSpeed>
    //   <SmashFactor>1.3499992</SmashFactor>
    //   <BallHorizontalAngle Unit="degree">0.86091627647353247</BallHorizontalAngle>
    //   <BallVerticalAngle Unit="degree">7.8330299392609916</BallVerticalAngle>
    //   <HorizontalLaunchAngle Unit="degree">0.86091627647353247</HorizontalLaunchAngle>
    //   <VerticalLaunchAngle Unit="degree">7.8330299392609916</VerticalLaunchAngle>
    //   <DynamicLoft Unit="degree">26.568784501763408</DynamicLoft>
    //   <SwingPlaneHorizontal Unit="degree">0.17889603051176156</SwingPlaneHorizontal>
    //   <SwingPlaneVertical Unit="degree">-14.287822687472995</SwingPlaneVertical>
    //   <AttackAngle Unit="degree">-1.3744614456737848</AttackAngle>
    //   <ClubPath Unit="degree">-0.69061645681621523</ClubPath>
    //   <FaceAngle Unit="degree">1.5516330869036917</FaceAngle>
    //   <SpinRate Unit="rpm">6984.0503753816082</SpinRate>
    //   <SpinAxisHorizontal Unit="degree">-6.134537572605694</SpinAxisHorizontal>
    //   <SpinAxisVertical Unit="degree">79.234465219148024</SpinAxisVertical>
    //   <TotalBackSpin Unit="rpm">848.52351053400735</TotalBackSpin>
    //   <TotalSideSpin Unit="rpm">-124.44064660177764</TotalSideSpin>
    //   <TriggerTime Unit="s">7469448.6999999993</TriggerTime>
    // </LaunchData>
    public LaunchData ParseLaunchData(string message)
    {
        // The navigator sits on the document node, so the helper's relative paths resolve to the
        // root LaunchData element.
        using var sr = new System.IO.StringReader(message);
        var doc = new XPathDocument(sr);
        var nav = doc.CreateNavigator();
        return ParseLaunchData(nav);
    }

    /// <summary>
    /// Reads a fixed set of fields from a LaunchData child of nav, so both the document root and
    /// the StrokeData element are valid contexts. Elements in the sample above that are not queried
    /// here are ignored, such as TotalBackSpin, TotalSideSpin, the launch-angle pair and
    /// TriggerTime. Every Unit attribute is also ignored, so values are taken in whatever unit the
    /// device sends.
    /// </summary>
    private static LaunchData ParseLaunchData(XPathNavigator nav)
    {
        // A new LaunchData is returned even when nav has no LaunchData child, and in that case
        // every property keeps its default.
        var launchData = new LaunchData();
        XPathNavigator? node;

        // Each block follows one pattern: select the element's text node, and only if it is
        // present convert and store it. ValueAsDouble parses with XML schema number rules, so
        // "78.6685764" reads the same on any machine culture, but non-numeric text throws and
        // aborts the whole parse.
        if ((node = nav.SelectSingleNode("LaunchData/ClubSpeed/text()")) != null)
        {
            // Every numeric field passes through the sanitizer before assignment, and new fields
            // should follow the same pattern.
            launchData.ClubSpeed = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("LaunchData/BallSpeed/text()")) != null)
        {
            launchData.BallSpeed = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("LaunchData/SmashFactor/text()")) != null)
        {
            launchData.SmashFactor = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("LaunchData/BallHorizontalAngle/text()")) != null)
        {
            launchData.BallHorizontalAngle = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("LaunchData/BallVerticalAngle/text()")) != null)
        {
            launchData.BallVerticalAngle = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("LaunchData/DynamicLoft/text()")) != null)
        {
            launchData.DynamicLoft = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("LaunchData/FaceAngle/text()")) != null)
        {
            launchData.FaceAngle = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("LaunchData/SpinRate/text()")) != null)
        {
            launchData.SpinRate = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("LaunchData/SpinAxisHorizontal/text()")) != null)
        {
            launchData.SpinAxisHorizontal = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("LaunchData/SpinAxisVertical/text()")) != null)
        {
            launchData.SpinAxisVertical = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("LaunchData/ClubPath/text()")) != null)
        {
            launchData.ClubPath = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("LaunchData/AttackAngle/text()")) != null)
        {
            launchData.AttackAngle = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("LaunchData/SwingPlaneHorizontal/text()")) != null)
        {
            launchData.SwingPlaneHorizontal = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("LaunchData/SwingPlaneVertical/text()")) != null)
        {
            launchData.SwingPlaneVertical = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        return launchData;
    }

    // XML structure (indented for readability):
    //
    // <LandingDataLastMeasured>
    //   <Valid>True</Valid>
    //   <Time Unit="s">5.9510618000000003</Time>
    //   <Carry Unit="Yard">229.2237929254743</Carry>
    //   <Side Unit="Yard">-12.142403677044411</Side>
    //   <HorizontalAngle Unit="degree">-3.0312629724422509</HorizontalAngle>
    //   <VerticalAngle Unit="degree">34.452193191550746</VerticalAngle>
    //   <Speed Unit="meter per second">12.402656003410156</Speed>
    //   <Surface>G</Surface>
    // </LandingDataLastMeasured>
    //
    // Very similar structure for LandingDataFlatImpact and LandingDataTotal.
    private static LandingDataLastMeasured ParseLandingDataLastMeasured(XPathNavigator nav)
    {
        // nav must be positioned on the landing element itself, because every path here is a
        // relative child such as Valid or Carry. Carry maps to ForwardDistance and Side to
        // SideDistance, while Surface and the Unit attributes are not read.
        var result = new LandingDataLastMeasured();
        XPathNavigator? node;
        if ((node = nav.SelectSingleNode("Valid/text()")) != null)
        {
            // The match ignores case, so "True", "true" and "TRUE" give true while any other text,
            // such as "1" or "yes", gives false. A missing Valid element leaves the default.
            result.Valid = node.Value.Equals("True", StringComparison.OrdinalIgnoreCase);
        }

        if ((node = nav.SelectSingleNode("Time/text()")) != null)
        {
            result.Time = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("Carry/text()")) != null)
        {
            result.ForwardDistance = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("Side/text()")) != null)
        {
            result.SideDistance = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("HorizontalAngle/text()")) != null)
        {
            result.HorizontalAngle = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("VerticalAngle/text()")) != null)
        {
            result.VerticalAngle = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("Speed/text()")) != null)
        {
            result.Speed = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        return result;
    }

    /// <summary>
    /// Same field mapping as ParseLandingDataLastMeasured, differing only in the result type, so a
    /// change to one of the three landing parsers normally has to be made in all of them.
    /// </summary>
    private static LandingDataFlatImpact ParseLandingDataFlatImpact(XPathNavigator nav)
    {
        var result = new LandingDataFlatImpact();
        XPathNavigator? node;
        if ((node = nav.SelectSingleNode("Valid/text()")) != null)
        {
            result.Valid = node.Value.Equals("True", StringComparison.OrdinalIgnoreCase);
        }

        if ((node = nav.SelectSingleNode("Time/text()")) != null)
        {
            result.Time = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("Carry/text()")) != null)
        {
            result.ForwardDistance = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("Side/text()")) != null)
        {
            result.SideDistance = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("HorizontalAngle/text()")) != null)
        {
            result.HorizontalAngle = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("VerticalAngle/text()")) != null)
        {
            result.VerticalAngle = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("Speed/text()")) != null)
        {
            result.Speed = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        return result;
    }

    /// <summary>
    /// Third copy of the landing mapping, used for the LandingDataTotal element, and it reads the
    /// same Valid, Time, Carry, Side, angle and Speed children.
    /// </summary>
    private static LandingDataTotal ParseLandingDataTotal(XPathNavigator nav)
    {
        var result = new LandingDataTotal();
        XPathNavigator? node;
        if ((node = nav.SelectSingleNode("Valid/text()")) != null)
        {
            result.Valid = node.Value.Equals("True", StringComparison.OrdinalIgnoreCase);
        }

        if ((node = nav.SelectSingleNode("Time/text()")) != null)
        {
            result.Time = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("Carry/text()")) != null)
        {
            result.ForwardDistance = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("Side/text()")) != null)
        {
            result.SideDistance = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("HorizontalAngle/text()")) != null)
        {
            result.HorizontalAngle = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("VerticalAngle/text()")) != null)
        {
            result.VerticalAngle = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        if ((node = nav.SelectSingleNode("Speed/text()")) != null)
        {
            result.Speed = LaunchMonitorDataSanitizer.Sanitize(node.ValueAsDouble);
        }

        return result;
    }

    /// <summary>
    /// Builds a StrokeData from the StrokeData root, parsing each section only if its element
    /// exists, so absent sections keep StrokeData's defaults. Number parse errors in launch or
    /// landing values reach the caller, while trajectory errors are logged and swallowed.
    /// </summary>
    public StrokeData ParseStrokeData(string message)
    {
        using var sr = new System.IO.StringReader(message);
        var doc = new XPathDocument(sr);
        var nav = doc.CreateNavigator();
        var strokeData = new StrokeData();

        // The StrokeData element itself is passed, not its LaunchData child, because the launch
        // helper adds the LaunchData step itself. When StrokeData exists without LaunchData, the
        // result still gets a LaunchData with all defaults.
        XPathNavigator? node = nav.SelectSingleNode("/StrokeData");
        if (node != null)
        {
            strokeData.LaunchData = ParseLaunchData(node);
        }

        // Each landing section is passed as its own element node, so the landing helpers' relative
        // child paths resolve inside it.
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

        // The trajectory helpers return a read-only list that may be empty, or partial if a point
        // failed to parse.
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

    /// <summary>
    /// Reads optional text and integer fields from the StrokeConditions root. From the document
    /// node these relative paths are the same as absolute ones, and a missing element leaves its
    /// property unset.
    /// </summary>
    public StrokeConditions ParseStrokeConditions(string message)
    {
        using var sr = new System.IO.StringReader(message);
        var doc = new XPathDocument(sr);
        var nav = doc.CreateNavigator();

        var strokeConditions = new StrokeConditions();
        XPathNavigator? node;

        if ((node = nav.SelectSingleNode("StrokeConditions/PlayerName/text()")) != null)
        {
            strokeConditions.PlayerName = node.Value;
        }

        if ((node = nav.SelectSingleNode("StrokeConditions/PlayerID/text()")) != null)
        {
            // ValueAsInt throws on non-integer text. The cast from int to uint? does not reject
            // negatives: in an unchecked context, -1 becomes 4294967295.
            strokeConditions.PlayerID = (uint?)node.ValueAsInt;
        }

        if ((node = nav.SelectSingleNode("StrokeConditions/CourseName/text()")) != null)
        {
            strokeConditions.CourseName = node.Value;
        }

        if ((node = nav.SelectSingleNode("StrokeConditions/Hole/text()")) != null)
        {
            // Hole uses the same int-to-uint conversion as PlayerID and behaves the same way for
            // negative or non-numeric text.
            strokeConditions.Hole = (uint?)node.ValueAsInt;
        }

        if ((node = nav.SelectSingleNode("StrokeConditions/BallName/text()")) != null)
        {
            strokeConditions.BallName = node.Value;
        }

        if ((node = nav.SelectSingleNode("StrokeConditions/ClubName/text()")) != null)
        {
            strokeConditions.ClubName = node.Value;
        }

        return strokeConditions;
    }

    /// <summary>
    /// Builds one point per BallPosition element under a Trajectory child of nav, reading the Time,
    /// X, Y and Z attributes. The whole loop sits in one try block, so the first bad point ends
    /// parsing. For example, if the third point has an unreadable X, the result holds the first two
    /// points, the rest are dropped, and a debug entry is logged.
    /// </summary>
    private static ReadOnlyCollection<BallTrajectoryPoint> ParseBallTrajectoryData(XPathNavigator nav)
    {
        var list = new List<BallTrajectoryPoint>();

        try
        {
            // A fixed en-US culture makes the period decimal separator parse the same on every
            // machine. Under a culture such as de-DE, "1.5" would otherwise be read differently.
            CultureInfo numberFormatCulture = CultureInfo.CreateSpecificCulture("en-US");
            // GetAttribute below needs a namespace URI, so attributes are looked up in the
            // namespace that this new manager reports as its default.
            var xnamespace = new XmlNamespaceManager(nav.NameTable);
            var ns = xnamespace.DefaultNamespace;

            var nodes = nav.Select("Trajectory/BallPosition");

            foreach (XPathNavigator node in nodes)
            {
                var point = new BallTrajectoryPoint
                {
                    Time = Convert.ToDouble(node.GetAttribute("Time", ns), numberFormatCulture),
                    X = Convert.ToDouble(node.GetAttribute("X", ns), numberFormatCulture),
                    Y = Convert.ToDouble(node.GetAttribute("Y", ns), numberFormatCulture),
                    Z = Convert.ToDouble(node.GetAttribute("Z", ns), numberFormatCulture)
                };
                list.Add(point);
            }
        }
        catch (Exception ex)
        {
            Log.Collect.Debug(ex, "Error parsing ball trajectory data");
        }
        
        // This line runs even after an error, so callers get a non-null collection, possibly
        // empty.
        return list.AsReadOnly();
    }

    /// <summary>
    /// Mirrors ParseBallTrajectoryData for ClubPosition elements, with the same culture, namespace
    /// lookup and stop-at-first-error behavior. It iterates with MoveNext and skips a null Current,
    /// which the ball version's foreach does not check.
    /// </summary>
    private static ReadOnlyCollection<ClubTrajectoryPoint> ParseClubTrajectoryData(XPathNavigator nav)
    {
        var list = new List<ClubTrajectoryPoint>();
        try
        {
            CultureInfo numberFormatCulture = CultureInfo.CreateSpecificCulture("en-US");
            var xnamespace = new XmlNamespaceManager(nav.NameTable);
            var ns = xnamespace.DefaultNamespace;

            var nodes = nav.Select("Trajectory/ClubPosition");

            while (nodes.MoveNext())
            {
                var node = nodes.Current;
                if (node != null)
                {
                    // Offset and Speed are not read from the element's attributes and are set to 0
                    // for every point.
                    var point = new ClubTrajectoryPoint
                    {
                        Time = Convert.ToDouble(node.GetAttribute("Time", ns), numberFormatCulture),
                        X = Convert.ToDouble(node.GetAttribute("X", ns), numberFormatCulture),
                        Y = Convert.ToDouble(node.GetAttribute("Y", ns), numberFormatCulture),
                        Z = Convert.ToDouble(node.GetAttribute("Z", ns), numberFormatCulture),
                        Offset = 0,
                        Speed = 0
                    };
                    list.Add(point);
                }
            }
        }
        catch (Exception ex)
        {
            // Points added before the failure stay in the list returned below.
            Log.Collect.Debug(ex, "Error parsing club trajectory data");
        }
        
        return list.AsReadOnly();
    }
}
