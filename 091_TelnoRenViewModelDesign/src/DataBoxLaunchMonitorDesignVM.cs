/*
 * Supplies a fixed set of launch-monitor readings for a data box view model, all assigned once in
 * the constructor. Nearly every reading goes through one of the small converter helpers, which
 * wrap a single number as display text, a unit label, a UnitsNet quantity and a plain double in a
 * UnitValueDesignVM, always with metric labels. The ball flight path is parsed from an embedded
 * XML table, and that one list feeds both the trajectory points and the graph data. Properties the
 * constructor never assigns, such as MaxHeight, FlightTime, Model, SpinAxisTransform and
 * ClubTrajectoryPoints, keep their default values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Xml;
using System.Xml.XPath;
using MelraLin.Collect.Core.LaunchMonitor;
using MotionCatalyst.Settings.Gui;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using UnitsNet;

namespace TelnoRen.ViewModel.Design;
public sealed class DataBoxLaunchMonitorDesignVM : BaseDataBoxDesignVM, IDataBoxLaunchMonitorVM {
    public DataBoxLaunchMonitorDesignVM() {

        // UnitSystem has no setter, so this is the only place it gets a value; Metric matches the
        // m, km/h and ° labels that the helpers below always use.
        UnitSystem = MelraLin.MotionCatalyst.DomainModel.UnitSystemType.Metric;
        // ClubPathTab is get-only, so the club path view model is created here and never replaced.
        ClubPathTab = new ClubPathDesignVM();

        // Parsed before the property assignments so that one list can be passed to both
        // BallTrajectoryPoints and BallTrajectoryGraphData at the end rather than parsed twice.
        var ballTrajectory = GetDummyBallTrajectory();

        // These two are plain TimeSpans, not unit wrappers, so they carry no display text or unit
        // label.
        TotalDuration = TimeSpan.FromSeconds(4.3);
        Impact = TimeSpan.FromSeconds(3);
        // Speeds, distances and spin rates take whole numbers because their helpers accept int;
        // 256 is shown as "256" with the label km/h.
        BallSpeed = SpeedConverter(256);
        ClubSpeed = SpeedConverter(112);
        Carry = DistanceConverter(160);
        LandingTotal = DistanceConverter(183);
        // Angles take doubles and are rounded for display to at most one decimal by
        // AngleConverter.
        SpinAngle = AngleConverter(10);
        SpinRate = SpinConverter(6200);
        SideSpin = SpinConverter(900);
        BackSpin = SpinConverter(5500);
        ClubPath = AngleConverter(43);
        AttackAngle = AngleConverter(16);
        SwingPlaneHorizontal = AngleConverter(7);
        SwingPlaneVertical = AngleConverter(50);
        LandingHorizontalAngle = AngleConverter(13);
        LandingVerticalAngle = AngleConverter(13);
        BallHorizontalAngle = AngleConverter(13);
        BallVerticalAngle = AngleConverter(13);
        DynamicLoft = AngleConverter(12);
        FaceAngle = AngleConverter(6);
        // The only negative input; "0.#" keeps the sign and the single decimal, so it is shown as
        // "-3.6".
        FaceToPath = AngleConverter(-3.6);
        LandingSpeed = SpeedConverter(300);
        // Side is the only call that passes a suffix, " R"; the other distances leave unitSuffix
        // null, while the angle, speed and spin helpers pass an empty string in that position.
        Side = DistanceConverter(5, " R");
        // SmashFactor has no unit, so it uses TypelessConverter, which builds the non-generic
        // UnitValueDesignVM with an empty unit label.
        SmashFactor = TypelessConverter(1.42);
        Roll = DistanceConverter(5);
        BallTrajectoryPoints = ballTrajectory;
        // All three availability flags are set to true, so ball trajectory, spin and club data all
        // count as present.
        HasBallTrajectoryData = true;
        HasSpinData = true;
        HasClubData = true;
        // A fixed string, not derived from the angle or spin values above.
        TrajectoryCurveClassification = "Slice";
        // The two graph labels go through the same distance helper, so they show as "150" and
        // "300" with the label m.
        TrajectoryGraphMidLabel = DistanceConverter(150);
        TrajectoryGraphEndLabel = DistanceConverter(300);
        // Only DeviceType is assigned; LaunchMonitorType keeps the enum's default value.
        DeviceType = MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum.DTO;
        // Receives the same list already stored in BallTrajectoryPoints, together with two zero
        // spans and a 5 second span.
        BallTrajectoryGraphData = new BallTrajectoryGraphData(ballTrajectory, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.FromSeconds(5));
    }

    public bool HasBallTrajectoryData { get; set; }

    public TimeSpan Impact { get; set; }

    public TimeSpan TotalDuration { get; set; }
    public MelraLin.MotionCatalyst.DomainModel.UnitSystemType UnitSystem { get; }

    public BallTrajectoryGraphData BallTrajectoryGraphData { get; set; }
    public IUnitValueVM<Length> Roll { get; set; }
    public IUnitValueVM<Speed> BallSpeed { get; set; }
    public IUnitValueVM<Length> Carry { get; set; }
    public IUnitValueVM<RotationalSpeed> SpinRate { get; set; }
    public IUnitValueVM<Speed> ClubSpeed { get; set; }
    public IUnitValueVM<Length> LandingTotal { get; set; }
    public IUnitValueVM<Angle> ClubPath { get; set; }
    public IUnitValueVM<Angle> AttackAngle { get; set; }
    public IUnitValueVM<Angle> SwingPlaneHorizontal { get; set; }
    public IUnitValueVM<Angle> SwingPlaneVertical { get; set; }
    public IUnitValueVM<Length> Side { get; set; }
    public IUnitValueVM<Angle> LandingHorizontalAngle { get; set; }
    public IUnitValueVM<Angle> LandingVerticalAngle { get; set; }
    public IUnitValueVM<Angle> BallHorizontalAngle { get; set; }
    public IUnitValueVM<Angle> BallVerticalAngle { get; set; }
    public IUnitValueVM<Angle> DynamicLoft { get; set; }
    public IUnitValueVM<Angle> FaceAngle { get; set; }
    public IUnitValueVM<Angle> FaceToPath { get; set; }
    public IUnitValueVM<Speed> LandingSpeed { get; set; }
    public IUnitValueVM SmashFactor { get; set; }
    public MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum LaunchMonitorType { get; set; }
    public MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum DeviceType { get; set; }
    public bool HasSpinData { get; set; }
    public IUnitValueVM<RotationalSpeed> BackSpin { get; set; }
    public IUnitValueVM<RotationalSpeed> SideSpin { get; set; }
    public IUnitValueVM<Angle> SpinAngle { get; set; }

    public MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LaunchMonitorData Model { get; set; }
    public IReadOnlyList<BallTrajectoryPoint> BallTrajectoryPoints { get; set; }
    public IReadOnlyList<ClubTrajectoryPoint> ClubTrajectoryPoints { get; set; }
    public string FlightTime { get; set; }
    public IUnitValueVM<Length> MaxHeight { get; set; }
    public string TrajectoryCurveClassification { get; set; }
    public Transform SpinAxisTransform { get; set; }

    /// <summary>
    /// The box type is fixed to LaunchMonitorV2Box for this view model.
    /// </summary>
    public override DataBoxType Type => DataBoxType.LaunchMonitorV2Box;
    /// <summary>
    /// Computed and without a setter, so it is true for every instance.
    /// </summary>
    public bool HasTotalDistance => true;
    public bool HasClubData { get; set; }
    public IUnitValueVM<Length> TrajectoryGraphMidLabel { get; set; }
    public IUnitValueVM<Length> TrajectoryGraphEndLabel { get; set; }
    public IClubPathVM ClubPathTab { get; }

    /// <summary>
    /// Formats with "0.#" in the invariant culture, giving at most one decimal and a dot separator:
    /// 43 shows as "43", 12.34 would show as "12.3". The same degrees value also goes in as
    /// Angle.FromDegrees and as the plain double, and the last argument is an empty string.
    /// </summary>
    private UnitValueDesignVM<Angle> AngleConverter(double degrees) {

        return new UnitValueDesignVM<Angle>(
            degrees.ToString("0.#", CultureInfo.InvariantCulture),
            "°",
            Angle.FromDegrees(degrees),
            degrees,
            "");
    }

    /// <summary>
    /// Takes whole meters, so the text needs no decimal format; 160 becomes "160" with "m".
    /// unitSuffix is passed through as given and stays null when the caller omits it.
    /// </summary>
    private UnitValueDesignVM<Length> DistanceConverter(int meters, string? unitSuffix = null) {

        return new UnitValueDesignVM<Length>(
            meters.ToString(CultureInfo.InvariantCulture),
            "m",
            UnitsNet.Length.FromMeters(meters),
            meters,
            unitSuffix);
    }

    /// <summary>
    /// Turns the embedded XML into BallTrajectoryPoint objects in document order. Points are 0.1 s
    /// apart from 0.000 to 6.900, with one more at 6.905; only the Time, X, Y and Z attributes are
    /// read, while Type and Index are ignored.
    /// </summary>
    private List<BallTrajectoryPoint> GetDummyBallTrajectory() {
        var data = @"<Trajectory>
  <BallPosition Time=""0.000"" Type=""Measured"" Index=""0"" X=""0.00"" Y=""0.00"" Z=""0.00"" />
  <BallPosition Time=""0.100"" Type=""Measured"" Index=""0"" X=""5.84"" Y=""1.75"" Z=""-0.84"" />
  <BallPosition Time=""0.200"" Type=""Measured"" Index=""0"" X=""11.43"" Y=""3.51"" Z=""-1.66"" />
  <BallPosition Time=""0.300"" Type=""Measured"" Index=""0"" X=""16.79"" Y=""5.28"" Z=""-2.48"" />
  <BallPosition Time=""0.400"" Type=""Measured"" Index=""0"" X=""21.93"" Y=""7.04"" Z=""-3.28"" />
  <BallPosition Time=""0.500"" Type=""Measured"" Index=""0"" X=""26.86"" Y=""8.79"" Z=""-4.08"" />
  <BallPosition Time=""0.600"" Type=""Measured"" Index=""0"" X=""31.59"" Y=""10.52"" Z=""-4.86"" />
  <BallPosition Time=""0.700"" Type=""Measured"" Index=""0"" X=""36.13"" Y=""12.22"" Z=""-5.63"" />
  <BallPosition Time=""0.800"" Type=""Measured"" Index=""0"" X=""40.50"" Y=""13.90"" Z=""-6.40"" />
  <BallPosition Time=""0.900"" Type=""Measured"" Index=""0"" X=""44.70"" Y=""15.53"" Z=""-7.15"" />
  <BallPosition Time=""1.000"" Type=""Measured"" Index=""0"" X=""48.75"" Y=""17.13"" Z=""-7.89"" />
  <BallPosition Time=""1.100"" Type=""Measured"" Index=""0"" X=""52.65"" Y=""18.69"" Z=""-8.62"" />
  <BallPosition Time=""1.200"" Type=""Measured"" Index=""0"" X=""56.41"" Y=""20.19"" Z=""-9.34"" />
  <BallPosition Time=""1.300"" Type=""Measured"" Index=""0"" X=""60.03"" Y=""21.65"" Z=""-10.05"" />
  <BallPosition Time=""1.400"" Type=""Measured"" Index=""0"" X=""63.54"" Y=""23.05"" Z=""-10.75"" />
  <BallPosition Time=""1.500"" Type=""Measured"" Index=""0"" X=""66.92"" Y=""24.40"" Z=""-11.44"" />
  <BallPosition Time=""1.600"" Type=""Measured"" Index=""0"" X=""70.20"" Y=""25.69"" Z=""-12.12"" />
  <BallPosition Time=""1.700"" Type=""Measured"" Index=""0"" X=""73.37"" Y=""26.92"" Z=""-12.79"" />
  <BallPosition Time=""1.800"" Type=""Measured"" Index=""0"" X=""76.45"" Y=""28.08"" Z=""-13.45"" />
  <BallPosition Time=""1.900"" Type=""Measured"" Index=""0"" X=""79.44"" Y=""29.19"" Z=""-14.11"" />
  <BallPosition Time=""2.000"" Type=""Measured"" Index=""0"" X=""82.34"" Y=""30.23"" Z=""-14.75"" />
  <BallPosition Time=""2.100"" Type=""Measured"" Index=""0"" X=""85.16"" Y=""31.21"" Z=""-15.39"" />
  <BallPosition Time=""2.200"" Type=""Measured"" Index=""0"" X=""87.90"" Y=""32.12"" Z=""-16.02"" />
  <BallPosition Time=""2.300"" Type=""Measured"" Index=""0"" X=""90.57"" Y=""32.96"" Z=""-16.65"" />
  <BallPosition Time=""2.400"" Type=""Measured"" Index=""0"" X=""93.17"" Y=""33.74"" Z=""-17.26"" />
  <BallPosition Time=""2.500"" Type=""Measured"" Index=""0"" X=""95.71"" Y=""34.45"" Z=""-17.87"" />
  <BallPosition Time=""2.600"" Type=""Measured"" Index=""0"" X=""98.19"" Y=""35.09"" Z=""-18.47"" />
  <BallPosition Time=""2.700"" Type=""Measured"" Index=""0"" X=""100.62"" Y=""35.66"" Z=""-19.07"" />
  <BallPosition Time=""2.800"" Type=""Measured"" Index=""0"" X=""102.99"" Y=""36.16"" Z=""-19.66"" />
  <BallPosition Time=""2.900"" Type=""Measured"" Index=""0"" X=""105.31"" Y=""36.60"" Z=""-20.24"" />
  <BallPosition Time=""3.000"" Type=""Measured"" Index=""0"" X=""107.59"" Y=""36.96"" Z=""-20.82"" />
  <BallPosition Time=""3.100"" Type=""Measured"" Index=""0"" X=""109.82"" Y=""37.26"" Z=""-21.39"" />
  <BallPosition Time=""3.200"" Type=""Measured"" Index=""0"" X=""112.01"" Y=""37.48"" Z=""-21.96"" />
  <BallPosition Time=""3.300"" Type=""Measured"" Index=""0"" X=""114.16"" Y=""37.64"" Z=""-22.52"" />
  <BallPosition Time=""3.400"" Type=""Measured"" Index=""0"" X=""116.27"" Y=""37.72"" Z=""-23.07"" />
  <BallPosition Time=""3.500"" Type=""Measured"" Index=""0"" X=""118.35"" Y=""37.74"" Z=""-23.63"" />
  <BallPosition Time=""3.600"" Type=""Measured"" Index=""0"" X=""120.39"" Y=""37.69"" Z=""-24.17"" />
  <BallPosition Time=""3.700"" Type=""Measured"" Index=""0"" X=""122.41"" Y=""37.57"" Z=""-24.72"" />
  <BallPosition Time=""3.800"" Type=""Measured"" Index=""0"" X=""124.39"" Y=""37.38"" Z=""-25.25"" />
  <BallPosition Time=""3.900"" Type=""Measured"" Index=""0"" X=""126.35"" Y=""37.12"" Z=""-25.79"" />
  <BallPosition Time=""4.000"" Type=""Measured"" Index=""0"" X=""128.28"" Y=""36.80"" Z=""-26.32"" />
  <BallPosition Time=""4.100"" Type=""Measured"" Index=""0"" X=""130.19"" Y=""36.40"" Z=""-26.85"" />
  <BallPosition Time=""4.200"" Type=""Measured"" Index=""0"" X=""132.07"" Y=""35.95"" Z=""-27.37"" />
  <BallPosition Time=""4.300"" Type=""Measured"" Index=""0"" X=""133.93"" Y=""35.42"" Z=""-27.89"" />
  <BallPosition Time=""4.400"" Type=""Measured"" Index=""0"" X=""135.77"" Y=""34.83"" Z=""-28.40"" />
  <BallPosition Time=""4.500"" Type=""Measured"" Index=""0"" X=""137.59"" Y=""34.18"" Z=""-28.92"" />
  <BallPosition Time=""4.600"" Type=""Measured"" Index=""0"" X=""139.40"" Y=""33.46"" Z=""-29.42"" />
  <BallPosition Time=""4.700"" Type=""Measured"" Index=""0"" X=""141.18"" Y=""32.68"" Z=""-29.93"" />
  <BallPosition Time=""4.800"" Type=""Measured"" Index=""0"" X=""142.95"" Y=""31.83"" Z=""-30.43"" />
  <BallPosition Time=""4.900"" Type=""Measured"" Index=""0"" X=""144.70"" Y=""30.93"" Z=""-30.93"" />
  <BallPosition Time=""5.000"" Type=""Measured"" Index=""0"" X=""146.44"" Y=""29.96"" Z=""-31.43"" />
  <BallPosition Time=""5.100"" Type=""Measured"" Index=""0"" X=""148.17"" Y=""28.92"" Z=""-31.92"" />
  <BallPosition Time=""5.200"" Type=""Measured"" Index=""0"" X=""149.89"" Y=""27.83"" Z=""-32.42"" />
  <BallPosition Time=""5.300"" Type=""Measured"" Index=""0"" X=""151.59"" Y=""26.68"" Z=""-32.90"" />
  <BallPosition Time=""5.400"" Type=""Measured"" Index=""0"" X=""153.28"" Y=""25.46"" Z=""-33.39"" />
  <BallPosition Time=""5.500"" Type=""Measured"" Index=""0"" X=""154.97"" Y=""24.19"" Z=""-33.88"" />
  <BallPosition Time=""5.600"" Type=""Measured"" Index=""0"" X=""156.65"" Y=""22.85"" Z=""-34.36"" />
  <BallPosition Time=""5.700"" Type=""Measured"" Index=""0"" X=""158.32"" Y=""21.46"" Z=""-34.84"" />
  <BallPosition Time=""5.800"" Type=""Measured"" Index=""0"" X=""159.99"" Y=""20.00"" Z=""-35.32"" />
  <BallPosition Time=""5.900"" Type=""Measured"" Index=""0"" X=""161.65"" Y=""18.49"" Z=""-35.79"" />
  <BallPosition Time=""6.000"" Type=""Measured"" Index=""0"" X=""163.30"" Y=""16.92"" Z=""-36.27"" />
  <BallPosition Time=""6.100"" Type=""Measured"" Index=""0"" X=""164.96"" Y=""15.28"" Z=""-36.74"" />
  <BallPosition Time=""6.200"" Type=""Measured"" Index=""0"" X=""166.60"" Y=""13.59"" Z=""-37.21"" />
  <BallPosition Time=""6.300"" Type=""Measured"" Index=""0"" X=""168.25"" Y=""11.84"" Z=""-37.68"" />
  <BallPosition Time=""6.400"" Type=""Measured"" Index=""0"" X=""169.90"" Y=""10.03"" Z=""-38.15"" />
  <BallPosition Time=""6.500"" Type=""Measured"" Index=""0"" X=""171.54"" Y=""8.16"" Z=""-38.62"" />
  <BallPosition Time=""6.600"" Type=""Measured"" Index=""0"" X=""173.19"" Y=""6.24"" Z=""-39.09"" />
  <BallPosition Time=""6.700"" Type=""Measured"" Index=""0"" X=""174.83"" Y=""4.25"" Z=""-39.56"" />
  <BallPosition Time=""6.800"" Type=""Measured"" Index=""0"" X=""176.48"" Y=""2.20"" Z=""-40.02"" />
  <BallPosition Time=""6.900"" Type=""Measured"" Index=""0"" X=""178.13"" Y=""0.10"" Z=""-40.48"" />
  <BallPosition Time=""6.905"" Type=""Measured"" Index=""0"" X=""178.20"" Y=""0.00"" Z=""-40.51"" />
</Trajectory>";

        CultureInfo invariantCulture = CultureInfo.CreateSpecificCulture("en-US");


        // XPathDocument parses the whole literal up front; malformed XML would throw here, before
        // any point is created.
        XPathDocument xpathDoc = new XPathDocument(new StringReader(data));
        XPathNavigator xpath = xpathDoc.CreateNavigator();

        // The namespace manager is built only to supply the namespace argument that each
        // GetAttribute call below requires.
        XmlNamespaceManager nsManager = new XmlNamespaceManager(xpath.NameTable);

        string defaultNamespace = nsManager.DefaultNamespace;

        // Starting at the document root, this selects every BallPosition child of the Trajectory
        // element, in the order they appear.
        XPathNodeIterator nodesBallPosition = xpath.Select("Trajectory/BallPosition");

        List<BallTrajectoryPoint> positions = [];

        foreach (XPathNavigator xPathNavigator in nodesBallPosition) {
            // Each attribute is converted on its own; a value that is not a valid number throws
            // FormatException and stops the whole parse.
            BallTrajectoryPoint position = new BallTrajectoryPoint() {
                Time = Convert.ToDouble(xPathNavigator.GetAttribute("Time", defaultNamespace), invariantCulture),
                X = Convert.ToDouble(xPathNavigator.GetAttribute("X", defaultNamespace), invariantCulture),
                Y = Convert.ToDouble(xPathNavigator.GetAttribute("Y", defaultNamespace), invariantCulture),
                Z = Convert.ToDouble(xPathNavigator.GetAttribute("Z", defaultNamespace), invariantCulture),
            };
            positions.Add(position);
        }

        return positions;
    }

    /// <summary>
    /// Whole km/h values: 112 becomes "112" with "km/h", and Speed.FromKilometersPerHour(112) as
    /// the quantity.
    /// </summary>
    private UnitValueDesignVM<Speed> SpeedConverter(int kmh) {

        return new UnitValueDesignVM<Speed>(
            kmh.ToString(CultureInfo.InvariantCulture),
            "km/h",
            Speed.FromKilometersPerHour(kmh),
            kmh,
            "");
    }

    /// <summary>
    /// Whole revolutions per minute: 6200 becomes "6200" with "RPM", and the same number is stored
    /// through RevolutionsPerMinute.
    /// </summary>
    private UnitValueDesignVM<RotationalSpeed> SpinConverter(int rpm) {

        return new UnitValueDesignVM<RotationalSpeed>(rpm.ToString(CultureInfo.InvariantCulture),
            "RPM",
            RotationalSpeed.FromRevolutionsPerMinute(rpm),
            rpm,
            "");
    }

    /// <summary>
    /// "0.##" allows up to two decimals, so 1.42 keeps both digits and a value like 1.4237 would
    /// show only two. The value is passed twice, once where the unit-typed helpers pass a quantity
    /// and once as the plain double.
    /// </summary>
    private UnitValueDesignVM TypelessConverter(double value) {
        return new UnitValueDesignVM(value.ToString("0.##"), "", value, value, "");
    }
}
