/*
 * Supplies fixed launch-monitor readings for the designer. The constructor picks imperial units,
 * turns sample numbers into display strings through four helpers, and then builds the impact
 * key-value list from those strings. Speed and distance text comes from LMDataConverter with the
 * stored unit system. Spin and unitless values are formatted with a fixed en-US culture.
 * Properties the constructor leaves alone keep their defaults, such as a null Frame and zero
 * numeric values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Present.Common.ValueConverters;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class DataBoxLaunchMonitorDesignVM : BaseDataBoxDesignVM, IDataBoxLaunchMonitorVM
    {
        /// <summary>
        /// Passed as the converter parameter in every LMDataConverter call, so it must be set
        /// before SpeedConverter or DistanceConverter runs.
        /// </summary>
        private readonly object _unitSystem;

        public DataBoxLaunchMonitorDesignVM()
        {
            TotalDuration = TimeSpan.FromSeconds(4.3);
            Impact = TimeSpan.FromSeconds(3.0);

            // Assigned before the first converter call below; moving it later would pass null as
            // the unit system.
            _unitSystem = UnitSystem.Imperial;


            BallSpeed = SpeedConverter(256.0);
            ClubSpeed = SpeedConverter(112.0);
            Carry = DistanceConverter(160.0);
            LandingTotal = DistanceConverter(183.0);

            SpinAngle = 10;

            // For example, 6200 becomes "6200 rpm", while a zero or missing value becomes "-".
            SpinRate = SpinConverter(6200);
            SpinAxisHorizontal = SpinConverter(40);
            SpinAxisVertical = SpinConverter(40);

            // Unitless values get no suffix, so 43 becomes "43".
            ClubPath = TypelessConverter(43);
            AttackAngle = TypelessConverter(16);
            SwingPlaneHorizontal = TypelessConverter(7);
            SwingPlaneVertical = TypelessConverter(7);
            HorizontalAngle = TypelessConverter(13);
            VerticalAngle = TypelessConverter(13);
            BallHorizontalAngle = TypelessConverter(13);
            BallVerticalAngle = TypelessConverter(13);
            DynamicLoft = TypelessConverter(12);
            FaceAngle = TypelessConverter(6);
            Speed = SpeedConverter(300);

            Side = DistanceConverter(10);

            // The en-US culture keeps the decimal point, giving "1.42" whatever the machine's
            // culture is.
            SmashFactor = TypelessConverter(1.42);
            Roll = DistanceConverter(5);

            var sideValue = Math.Abs(23);
            // Unlike DistanceConverter, this call asks the converter for a string target and casts
            // the result directly.
            SideValue = (string)LMDataConverter.Distance.Convert(sideValue, typeof (string), _unitSystem,
                                                                   null);
            SideLeftRight = "R";
            // Overwrites Side by appending the converted 23, a space and "R" to the text already
            // produced from 10.
            Side = Side + SideValue + " " + SideLeftRight;

            BallTrajectoryPoints = new List<Vector3Time>();
            HasBallTrajectoryData = true;

            // Entries copy strings that are already computed, so this list must be built after
            // Carry, SideValue, Roll and LandingTotal are set.
            var impactValues = new ThreadSafeObservableCollection<ILaunchMonitorKeyValue>();
            impactValues.Add(new LaunchMonitorKeyValueDesignVM("Carry", Carry));
            impactValues.Add(new LaunchMonitorKeyValueDesignVM("Side Carry", SideValue));
            impactValues.Add(new LaunchMonitorKeyValueDesignVM("Roll", Roll));
            impactValues.Add(new LaunchMonitorKeyValueDesignVM("Roll", Roll));
            impactValues.Add(new LaunchMonitorKeyValueDesignVM("Total Distance", LandingTotal));
            ImpactValues = impactValues;

            DeviceType = LaunchMonitorType.GCPlate;
            HasSpinData = true;
        }

        public string Roll { get; set; }

        /// <summary>
        /// Returns "-" for null or zero, and otherwise the invariant en-US number text followed by
        /// " rpm".
        /// </summary>
        private static string SpinConverter(double? spin)
        {
            if (!spin.HasValue || spin == 0)
            {
                return "-";
            }
            return spin.Value.ToString(Culture) + " rpm";
        }

        private static string TypelessConverter(double? value)
        {
            if (!value.HasValue || value == 0)
            {
                return "-";
            }
            return Convert.ToString(value.Value.ToString(Culture));
        }

        /// <summary>
        /// An instance method, because it reads _unitSystem; the result is turned into text with
        /// Convert.ToString.
        /// </summary>
        private string DistanceConverter(double value)
        {
            return Convert.ToString(LMDataConverter.Distance.Convert(value, typeof(double), _unitSystem, null));
        }

        /// <summary>
        /// Converts a value into a string for the requested speed property. 
        /// </summary>
        /// <param name="value">Value to convert from</param>
        private string SpeedConverter(double value)
        {
            return Convert.ToString(LMDataConverter.Speed.Convert(value, typeof(double), _unitSystem, null));
        }

        /// <summary>
        /// Static initializers run before any instance constructor, so this culture is ready when
        /// the constructor calls SpinConverter and TypelessConverter.
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.CreateSpecificCulture("en-US");

        [ExcludeFromCodeCoverage]
        public override DataBoxType Type
        {
            get { return DataBoxType.Launchmonitor; }
        }

        public string BallSpeed { get; set; }
        public string Carry { get; set; }
        public string SpinRate { get; set; }
        public string ClubSpeed { get; set; }
        public string LandingTotal { get; set; }

        public string SpinAxisHorizontal { get; set; }

        public string SpinAxisVertical { get; set; }

        public string ClubPath { get; set; }
        public string AttackAngle { get; set; }

        public string SwingPlaneHorizontal { get; set; }

        public string SwingPlaneVertical { get; set; }

        public string Side { get; set; }
        public string HorizontalAngle { get; set; }
        public string VerticalAngle { get; set; }
        public string BallHorizontalAngle { get; set; }
        public string BallVerticalAngle { get; set; }

        public string DynamicLoft { get; set; }
        public string FaceAngle { get; set; }
        public string Speed { get; set; }
        public string SmashFactor { get; set; }

        public string SideValue { get; set; }

        public string SideLeftRight { get; set; }

        /// <summary>
        /// Never set, so it keeps the enum's default; DeviceType carries GCPlate instead.
        /// </summary>
        public LaunchMonitorType LaunchMonitorType { get; set; }

        public LaunchMonitorType DeviceType { get; set; }

        public bool HasSpinData { get; set; }

        public bool HasClubTrajectoryData { get; set; }

        public int SelectedTab { get; set; }

        public bool ShowGaldaRioLogo { get; set; }

        public bool ShowTrackManLogo { get; set; }

        public double FaceAngleValue { get; set; }

        public double DynamicLoftValue { get; set; }

        public double SwingPlaneHorizontalValue { get; set; }

        public double SwingPlaneVerticalValue { get; set; }

        public string BackSpin { get; set; }
        public string SideSpin { get; set; }

        public double SpinAngle { get; set; }

        public ILaunchMonitorData Frame { get; set; }

        public bool HasBallTrajectoryData { get; set; }
        public TimeSpan Position { get; set; }

        /// <summary>
        /// The list is empty even though HasBallTrajectoryData is true, so a view sees trajectory
        /// data flagged but has no points to draw.
        /// </summary>
        public List<Vector3Time> BallTrajectoryPoints { get; set; }
        /// <summary>
        /// Left null, and HasClubTrajectoryData stays false.
        /// </summary>
        public List<System.Tuple<double, double, double, double, double, double>> ClubTrajectoryPoints { get; set; }
        public ThreadSafeObservableCollection<ILaunchMonitorKeyValue> ImpactValues { get; set; }

        public TimeSpan TotalDuration { get; set; }

        public TimeSpan Impact { get; set; }

        public string FlightTime { get; set; }

        public string MaxHeight { get; set; }
    }
}
