/*
 * Parses BriteTix TruGolf E6 shot messages, which are XML documents with a ShotComplete root, into
 * launch and stroke data in SI units. ParseStrokeData checks for the root element, reuses
 * ParseLaunchData for the launch part, and adds carry, deviation and total distance. It then
 * computes a ball flight from the launch values. Every number goes through ToInvariantDouble, so a
 * missing element reads as zero rather than failing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using MelraLin.Collect.Core.LaunchMonitor;
using MotionCatalyst.Logging;
using JalreRen;
using UnitsNet;

namespace MelraLin.Collect.BriteTix.TruGolfE6;

public sealed class BriteTixTruGolfE6DataParser
{
  /// <summary>
  /// DTDs are ignored and no external resources are resolved while reading messages.
  /// </summary>
  internal static readonly XmlReaderSettings XmlSettings = new XmlReaderSettings
  {
    DtdProcessing = DtdProcessing.Ignore,
    XmlResolver = null
  };

  private readonly CultureInfo _culture;

  /// <summary>
  /// A fixed en-us culture makes '.' the decimal separator whatever the machine's locale is.
  /// </summary>
  public BriteTixTruGolfE6DataParser() => this._culture = CultureInfo.GetCultureInfo("en-us");

  public LaunchData ParseLaunchData(string message)
  {
    using (StringReader reader = new StringReader(message))
    {
      // The XML is parsed outside the try block, so malformed XML throws to the caller here, while
      // ParseStrokeData catches it.
      XPathNavigator? xpathNavigator = new XPathDocument(XmlReader.Create(reader, XmlSettings)).CreateNavigator()?.SelectSingleNode("ShotComplete");
      LaunchData source = new LaunchData();
      try
      {
        // Without a ShotComplete root, an empty LaunchData is returned with every value null.
        if (xpathNavigator == null)
          return source;
        source.BallSpeed = new double?(Speed.FromMilesPerHour(this.ToInvariantDouble(xpathNavigator.SelectSingleNode("DisplayBallSpeed"))).MetersPerSecond);
        source.BackspinMagnitude = new double?(this.ToInvariantDouble(xpathNavigator.SelectSingleNode("BackSpin")));
        // The side spin sign is flipped here, and CalculateBallTrajectory flips it back.
        source.SidespinMagnitude = new double?(-this.ToInvariantDouble(xpathNavigator.SelectSingleNode("SideSpin")));
        source.SpinRate = new double?(this.ToInvariantDouble(xpathNavigator.SelectSingleNode("TotalSpin")));
        source.BallHorizontalAngle = new double?(this.ToInvariantDouble(xpathNavigator.SelectSingleNode("LaunchDirection")));
        source.BallVerticalAngle = new double?(this.ToInvariantDouble(xpathNavigator.SelectSingleNode("LaunchAngle")));
        source.ClubSpeed = new double?(Speed.FromMilesPerHour(this.ToInvariantDouble(xpathNavigator.SelectSingleNode("ClubHeadSpeed"))).MetersPerSecond);
        // Club speeds above 1000 mph are treated as invalid and cleared to null; angles above 360
        // are cleared in the same way.
        double maxClubSpeed = Speed.FromMilesPerHour(1000.0).MetersPerSecond;
        if (source.ClubSpeed > maxClubSpeed)
          source.ClubSpeed = new double?();
        source.ClubPath = new double?(this.ToInvariantDouble(xpathNavigator.SelectSingleNode("ClubPathAngle")));
        if (source.ClubPath > 360.0)
          source.ClubPath = new double?();
        source.FaceAngle = new double?(this.ToInvariantDouble(xpathNavigator.SelectSingleNode("ClubFaceAngle")));
        if (source.FaceAngle > 360.0)
          source.FaceAngle = new double?();
        double? smashFactor;
        // A null or zero club speed gives a smash factor of 0 instead of a division by zero; for
        // example, 67 m/s ball over 44.7 m/s club gives about 1.5.
        if (!(source.ClubSpeed > 0.0))
        {
          smashFactor = new double?(0.0);
        }
        else
        {
          smashFactor = source.BallSpeed / source.ClubSpeed;
        }
        source.SmashFactor = smashFactor;
        return source;
      }
      catch (Exception ex)
      {
        Log.Collect.Debug(ex, "Unable to parse launch data");
        // Fields set before the failure are kept, so the caller can get partially filled data.
        return source;
      }
    }
  }

  public StrokeData? ParseStrokeData(string message)
  {
    try
    {
      XPathNavigator? xpathNavigator;
      using (StringReader reader = new StringReader(message))
      {
        xpathNavigator = new XPathDocument(XmlReader.Create(reader, XmlSettings)).CreateNavigator()?.SelectSingleNode("ShotComplete");
        if (xpathNavigator == null)
          return (StrokeData) null;
      }
      // The message is parsed a second time here. That is cheap next to the shot itself, and it
      // keeps ParseLaunchData usable on its own.
      LaunchData launchData = this.ParseLaunchData(message);
      LandingDataFlatImpact landingDataFlatImpact = new LandingDataFlatImpact();
      LandingDataTotal landingDataTotal = new LandingDataTotal();
      List<ClubTrajectoryPoint> clubTrajectoryPointList = new List<ClubTrajectoryPoint>();
      // Distances arrive in feet and are stored in meters; for example, 300 ft of carry becomes
      // 91.44 m.
      landingDataFlatImpact.ForwardDistance = new double?(Length.FromFeet(this.ToInvariantDouble(xpathNavigator.SelectSingleNode("Carry"))).Meters);
      landingDataFlatImpact.SideDistance = new double?(Length.FromFeet(this.ToInvariantDouble(xpathNavigator.SelectSingleNode("Deviation"))).Meters);
      landingDataTotal.ForwardDistance = new double?(Length.FromFeet(this.ToInvariantDouble(xpathNavigator.SelectSingleNode("TotalDistance"))).Meters);
      IReadOnlyList<BallTrajectoryPoint> trajectory = BriteTixTruGolfE6DataParser.CalculateBallTrajectory(launchData);
      // There is no last-measured landing, and the club trajectory is always empty.
      return new StrokeData(launchData, (LandingDataLastMeasured) null, landingDataFlatImpact, landingDataTotal, trajectory, (IReadOnlyList<ClubTrajectoryPoint>) clubTrajectoryPointList);
    }
    catch (Exception ex)
    {
      Log.Collect.Warn(ex, "Unable to parse strokeData");
    }
    return (StrokeData) null;
  }

  private static IReadOnlyList<BallTrajectoryPoint> CalculateBallTrajectory(LaunchData launchData)
  {
    try
    {
      TrajectoryCalculator trajectoryCalculator = new TrajectoryCalculator();
      // The calculator takes ball speed in mph, so the stored m/s value is converted back. Missing
      // launch values are passed as 0.
      double mph = Speed.FromMetersPerSecond(launchData.BallSpeed ?? 0.0).MilesPerHour;
      return ((IEnumerable<double[]>) trajectoryCalculator.GetTrajectoryData(mph, launchData.BallVerticalAngle ?? 0.0, 0.0, launchData.BackspinMagnitude ?? 0.0, -(launchData.SidespinMagnitude ?? 0.0))).Select<double[], BallTrajectoryPoint>((Func<double[], BallTrajectoryPoint>) (point => new BallTrajectoryPoint()
      {
        Time = point[0],
        X = Length.FromYards(point[1]).Meters,
        Y = Length.FromYards(point[2]).Meters,
        Z = Length.FromYards(point[3]).Meters
      })).ToList<BallTrajectoryPoint>();
    }
    catch (Exception ex)
    {
      // A failed calculation is logged and gives an empty trajectory, so the stroke is still
      // returned.
      Log.Collect.Error(ex, "Error calculating ball trajectory.");
      return (IReadOnlyList<BallTrajectoryPoint>) Array.Empty<BallTrajectoryPoint>();
    }
  }

  private double ToInvariantDouble(XPathNavigator? node)
  {
    // Commas become dots, so "12,5" parses as 12.5. The sanitizer may reject a value, and the
    // result then becomes 0.
    return LaunchMonitorDataSanitizer.Sanitize(node == null ? 0.0 : double.Parse(node.Value.Replace(",", "."), (IFormatProvider) this._culture)) ?? 0.0;
  }
}
