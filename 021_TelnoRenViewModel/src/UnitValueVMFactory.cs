/*
 * Builds display view models for measured values: angles, lengths, durations, forces, speeds,
 * torques, spin, plain numbers and percentages. The outer factory holds one converter per kind of
 * value and gives the same GeneralSettings to the converters whose units depend on it. Create maps
 * typed entries to view models by dispatching on their runtime type to those converters. Most
 * converters follow one path: a nullable raw double is wrapped in a UnitsNet quantity, a target
 * unit is chosen from the settings, and a private builder returns either an empty VM for null or a
 * VM holding a value delegate and a formatting delegate. Settings are read at each call, not at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Extensions;
using TelnoRen.Common;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.ViewModel
{
	public class UnitValueVMFactory
	{
		/// <summary>
		/// Angle, Duration, Numbers and Spin take no settings and use fixed units. Speed, Torque
		/// and AngularMomentum reject null settings here with ArgumentNullException; Distance and
		/// Force store whatever they are given.
		/// </summary>
		public UnitValueVMFactory(GeneralSettings generalSettings)
		{
			Angle           = new AngleConverter();
			Distance        = new DistanceConverter(generalSettings);
			Duration        = new DurationConverter();
			Force           = new ForceConverter(generalSettings);
			Numbers         = new NumberConverter();
			Speed           = new SpeedConverter(generalSettings);
			Spin            = new SpinConverter();
			Torque          = new TorqueConverter(generalSettings);
			AngularMomentum = new AngularMomentumConverter(generalSettings);
		}

		public AngleConverter Angle { get; }
		public ForceConverter Force { get; }
		public DistanceConverter Distance { get; }
		public SpeedConverter Speed { get; }
		public SpinConverter Spin { get; }
		public TorqueConverter Torque { get; }
		public NumberConverter Numbers { get; }
		public DurationConverter Duration { get; }
		public AngularMomentumConverter AngularMomentum { get; }
		/// <summary>
		/// ToList builds every VM immediately and keeps the input order, so an unsupported entry
		/// type throws during this call rather than later when the result is enumerated.
		/// </summary>
		public IEnumerable<IUnitValueVM> Create(IReadOnlyCollection<IUnitValue> unitValues) =>
			unitValues.Select(Create)
					  .ToList();
		/// <summary>
		/// Cases are tested top to bottom, so an entry matching more than one pattern takes the
		/// first. A null entry matches no type pattern and reaches the default branch, which throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private IUnitValueVM Create(IUnitValue unitValue)
		{
			switch (unitValue)
			{
				case UnitValue x:
					return Numbers.GetUnitValue(x.Value, x.Decimals, x.Title);
				case UnitValuePercentage x:
					return Numbers.GetPercentage(x.Value, x.Title);
				case UnitValueForce x:
					// Force entries are read as newtons and shown in N for metric or lbf for
					// imperial. This goes through GetForceInNewtons, not GetForceUnitValue, which
					// would show kgf for metric.
					return Force.GetForceInNewtons(x.Value, x.Title);
				case UnitValueDuration x:
					return Duration.GetTimingUnitValue(x.Value, x.Title);
				// An entry with its own unit bypasses the settings. Without one, the unit comes
				// from GeneralSettings.Units: mph for imperial, m/s for metric.
				case UnitValueSpeed x:
					return x.Unit != null
						   ? Speed.GetSpeedUnitValue(x.Value, x.Unit.Value, x.Title, x.IsReady)
						   : Speed.GetSpeedUnitValue(x.Value, x.Title, x.IsReady);
				case UnitValueTorque x:
					// Decimals is passed by name because the third positional parameter of this
					// overload is unitSystemType. A null Decimals gives the ten-decimal formatting
					// path, and a set one gives fixed "F<n>" output.
					return x.Decimals == null
						   ? Torque.GetTorqueUnitValue(x.Value, x.Title)
						   : Torque.GetTorqueUnitValue(x.Value, x.Title, decimals: x.Decimals);
				// Lengths are built inline, not through DistanceConverter, so the entry's
				// IsEditable flag and EditCallback can reach the VM; converter-built VMs never
				// receive them.
				case UnitValueUnitSystem<Length, LengthUnit> x:
					var              title      = x.Title;
					var              value      = x.Value;
					// Any setting other than Metric, not only Imperial, gives inches, and no
					// exception is raised here. The magnitude-based unit choice used by
					// DistanceConverter does not apply.
					LengthUnit       unit       = Distance.UnitSystem == UnitSystemType.Metric ? LengthUnit.Centimeter : LengthUnit.Inch;
					Func<Length?, LengthUnit, double?> format     = (v, u) => v?.As(u);
					Func<Length?, LengthUnit, CultureInfo, string> format2 = (v, u, c) => v?.As(u).ToStringWithNDecimals(decimals: 100, culture: c);
					CultureInfo      culture    = DefaultCulture;
					bool             showUnit   = true;
					var              editCallback   = x.EditCallback;
					return new UnitValueUnitSystemVM<Length, LengthUnit>(title, value, unit, format, format2, culture, showUnit: showUnit, isEditable: x.IsEditable, editCallback: editCallback);
				default:
					throw new ArgumentOutOfRangeException(nameof(unitValue));
			}
		}

		/// <summary>
		/// Fallback culture for every converter when the caller passes null culture. Its fixed "."
		/// decimal separator keeps output independent of the thread culture.
		/// </summary>
		internal static readonly CultureInfo DefaultCulture = new CultureInfo("en-US");

		public class AngleConverter
		{
			/// <summary>
			/// Angles are always shown in degrees with format "0.#". For example, 12.34° gives
			/// "12.3" and 12.0° gives "12". The formatting delegate returns "-" for a null value,
			/// and the value delegate returns 0 for one.
			/// </summary>
			public IUnitValueVM<Angle> GetAngleUnitValue(Angle? angle, string title, CultureInfo culture = null)
			{
				// Null returns an empty VM before any culture or unit work, so the title is the
				// only thing kept.
				if (!angle.HasValue) return UnitValueVM<Angle>.GetEmpty(title);
				if (culture == null) culture = UnitValueVMFactory.DefaultCulture;
				// Any exception from building the VM is logged and turned into an empty VM, so one
				// bad value does not stop a whole list from being built.
				try
				{
					return new UnitValueUnitSystemVM<Angle, AngleUnit>(title,
																	   angle.Value,
																	   AngleUnit.Degree,
																	   (v, u) => v.GetValueOrDefault().As(u),
																	   (v, u, c) => (v?.As(u)
																	                   .ToString("0.#", c) ?? "-"),
																	   culture,
																	   showUnit: true);
				}
				catch (Exception exception)
				{
					Log.VM.Error(exception, "Exception.");
					return UnitValueVM<Angle>.GetEmpty(title);
				}
			}
			public IUnitValueVM<Angle> GetAngleUnitValue(double? degrees, string title, CultureInfo culture = null)
			{
				// The explicit (Angle?) cast gives the conditional expression a nullable type, so
				// a null input stays null instead of failing to compile.
				var angle = degrees == null ? (Angle?)null : UnitsNet.Angle.FromDegrees(degrees.Value);
				return GetAngleUnitValue(angle, title, culture);
			}
		}

		/// <summary>
		/// Chooses length units by both unit system and magnitude. In metric, values under 1 m show
		/// in centimetres and others in metres. In imperial, values under 60 ft show in feet and
		/// others in yards. For example, 150 m in imperial is about 492 ft, so it is shown in
		/// yards.
		/// </summary>
		public class DistanceConverter
		{
			private readonly GeneralSettings _generalSettings;
			/// <summary>
			/// Read live from the settings. The inline length case in Create uses this to choose
			/// centimetres or inches.
			/// </summary>
			public UnitSystemType UnitSystem           => _generalSettings.Units;

			public DistanceConverter(GeneralSettings generalSettings)
			{
				_generalSettings = generalSettings;
			}

			public string GetStanceWidthString(Length? distance, UnitSystemType? unitSystemType = null, CultureInfo culture = null, string unitSuffix = null)
			{
				// Only the general Units setting is read here: inches for Imperial and centimetres
				// for anything else. The result is the string form of a VM with an empty title.
				var stanceWidthUnit = _generalSettings.Units == UnitSystemType.Imperial
									   ? LengthUnit.Inch
									   : LengthUnit.Centimeter;

				return GetDistanceUnitValue(distance, stanceWidthUnit, "", culture).ToString();
			}

			public IUnitValueVM<Length> GetDistanceUnitValue(Length? distance, string title, UnitSystemType? unitSystemType = null, CultureInfo culture = null, string unitSuffix = null)
			{
				// An explicit unitSystemType overrides the setting. A null distance is treated as
				// zero only to pick a unit, and the builder then returns an empty VM for it
				// anyway.
				var unit = GetLaunchMonitorLengthUnit(unitSystemType ?? _generalSettings.Units, distance ?? Length.Zero);
				return GetDistanceUnitValue(distance, unit, title, culture);
			}
			public IUnitValueVM<Length> GetDistanceUnitValue(double? meters, string title, UnitSystemType? unitSystemType = null, CultureInfo culture = null, string unitSuffix = null)
			{
				var distance = meters == null ? (Length?)null : Length.FromMeters(meters.Value);
				return GetDistanceUnitValue(distance, title, unitSystemType, culture, unitSuffix);
			}

			public IUnitValueVM<Length> GetLaunchMonitorDistanceUnitValue(Length? distance, string title, CultureInfo culture = null, string unitSuffix = null)
			{
				// Uses the separate LaunchMonitorDistanceUnit setting instead of the general
				// Units, but applies the same 1 m / 60 ft thresholds.
				var unit = GetLaunchMonitorLengthUnit(_generalSettings.LaunchMonitorDistanceUnit, distance ?? Length.Zero);
				return GetDistanceUnitValue(distance, unit, title, culture);
			}
			public IUnitValueVM<Length> GetLaunchMonitorDistanceUnitValue(double? meters, string title, CultureInfo culture = null, string unitSuffix = null)
			{
				var distance = meters == null ? (Length?)null : Length.FromMeters(meters.Value);
				return GetLaunchMonitorDistanceUnitValue(distance, title, culture, unitSuffix);
			}

			/// <summary>
			/// Shared builder for every distance overload. The unit has already been chosen by the
			/// caller, so a thrown unit-selection exception happens before this try block and
			/// reaches the caller.
			/// </summary>
			private static IUnitValueVM<Length> GetDistanceUnitValue(Length? distance, LengthUnit toUnit, string title, CultureInfo culture = null)
			{
				if (!distance.HasValue) return UnitValueVM<Length>.GetEmpty(title);
				if (culture == null) culture = UnitValueVMFactory.DefaultCulture;
				try
				{
					return new UnitValueUnitSystemVM<Length, LengthUnit>(title,
																		  distance.Value,
																		  toUnit,
																		  (v, u) => v?.As(u),
																		  (v, u, c) => v?.As(u)
																		    			.ToStringWithNDecimals(100, c),
																		  culture,
																		  showUnit: true);
				}
				catch (Exception exception)
				{
					Log.VM.Error(exception, "Exception.");
					return UnitValueVM<Length>.GetEmpty(title);
				}
			}


			/// <summary>
			/// The comparisons are strict, so exactly 1 m shows in metres and exactly 60 ft shows
			/// in yards. Negative distances fall below both thresholds and show in centimetres or
			/// feet. An unknown enum value throws NotImplementedException.
			/// </summary>
			private static LengthUnit GetLaunchMonitorLengthUnit(LaunchMonitorDistanceUnit unit, Length distance)
			{
				switch (unit)
				{
					case LaunchMonitorDistanceUnit.Metric:
						return distance < Length.FromMeters(1) ? LengthUnit.Centimeter : LengthUnit.Meter;
					case LaunchMonitorDistanceUnit.Imperial:
						return distance < Length.FromFeet(60) ? LengthUnit.Foot : LengthUnit.Yard;
					default:
						throw new NotImplementedException("DistanceUnit: " + unit.ToString());
				}
			}
			/// <summary>
			/// Maps the general unit system onto the launch-monitor enum so both settings share one
			/// set of thresholds.
			/// </summary>
			private static LengthUnit GetLaunchMonitorLengthUnit(UnitSystemType units, Length distance)
			{
				switch (units)
				{
					case UnitSystemType.Imperial:
						return GetLaunchMonitorLengthUnit(LaunchMonitorDistanceUnit.Imperial, distance);
					case UnitSystemType.Metric:
						return GetLaunchMonitorLengthUnit(LaunchMonitorDistanceUnit.Metric, distance);
					default:
						throw new NotImplementedException("UnitSystemType: " + units.ToString());
				}
			}
		}

		public class DurationConverter
		{
			/// <summary>
			/// Shows whole seconds when the magnitude is at least 1 s or the value is zero, and
			/// whole milliseconds otherwise. For example, 0.25 s gives "250" ms, 1.6 s gives "2" s,
			/// 0 gives "0" s and -0.5 s gives "-500" ms.
			/// </summary>
			public IUnitValueVM<TimeSpan> GetTimingUnitValue(TimeSpan? duration, string title, bool isReady = true, CultureInfo culture = null)
			{
				if (!duration.HasValue) return UnitValueVM<TimeSpan>.GetEmpty(title);
				if (culture == null) culture = UnitValueVMFactory.DefaultCulture;
				try
				{
					var ts = duration.Value;
					// Both bounds are inclusive, so exactly ±1 s stays in seconds. The zero check
					// keeps zero in seconds rather than showing "0 ms".
					if (ts <= TimeSpan.FromSeconds(-1) || ts >= TimeSpan.FromSeconds(1) || ts == TimeSpan.Zero)
					{
						return new UnitValueVM<TimeSpan>(title,
														 ts,
														 "s",
														 v => v?.TotalSeconds,
														 (v, c) => v?.TotalSeconds.ToString("0", c),
														 culture,
														 showUnit: true)
						{IsReady = isReady};
					}
					else
					{
						return new UnitValueVM<TimeSpan>(title,
														 ts,
														 "ms",
														 v => v?.TotalMilliseconds,
														 (v, c) => v?.TotalMilliseconds.ToString("0", c),
														 culture,
														 showUnit: true)
						{IsReady = isReady};
					}
				}
				catch (Exception exception)
				{
					Log.VM.Error(exception, "Exception.");
					return UnitValueVM<TimeSpan>.GetEmpty(title);
				}
			}

			public IUnitValueVM<TimeSpan> GetTimingUnitValue(double? seconds, string title, bool isReady = true, CultureInfo culture = null)
			{
				// Seconds are converted with TimeSpan.FromSeconds before the same unit choice as
				// above is applied.
				var duration = seconds == null ? (TimeSpan?)null : TimeSpan.FromSeconds(seconds.Value);
				return GetTimingUnitValue(duration, title, isReady, culture);
			}
		}

		/// <summary>
		/// Holds two unit maps that disagree for metric. GetForceUnitValue shows kilogram-force or
		/// pound-force, while GetForceInNewtons shows newtons or pound-force. Unlike most builders
		/// here, this one has no try/catch, so construction errors reach the caller.
		/// </summary>
		public class ForceConverter
		{
			private readonly GeneralSettings _generalSettings;

			public ForceConverter(GeneralSettings generalSettings)
			{
				_generalSettings = generalSettings;
			}

			public IUnitValueVM<Force> GetForceUnitValue(Force? force, string title, UnitSystemType? unitSystemType = null, CultureInfo culture = null)
			{
				// The unit comes from GeneralSettings.Units at call time; an unknown unit system
				// throws NotImplementedException.
				var unit = GetForceUnitCorrectValue(_generalSettings.Units);
				return GetForceUnitValue(force, unit, title, culture);
			}

			private static ForceUnit GetForceUnitCorrectValue(UnitSystemType speedUnit)
			{
				switch (speedUnit)
				{
					case UnitSystemType.Metric:
						return ForceUnit.KilogramForce;
					case UnitSystemType.Imperial:
						return ForceUnit.PoundForce;
					default:
						throw new NotImplementedException("SpeedUnitPerSecond: " + speedUnit.ToString());
				}
			}

			public IUnitValueVM<Force> GetForceInNewtons(double? newtons, string title)
			{
				// The input is read as newtons in both branches; only the display unit changes
				// with the setting.
				var force = newtons == null ? (Force?)null : UnitsNet.Force.FromNewtons(newtons.Value);
				var force1 = GetForceUnitCorrectValueInNewtons(_generalSettings.Units);
				return GetForceUnitValue(force, force1, title);
			}

			private static ForceUnit GetForceUnitCorrectValueInNewtons(UnitSystemType unitSystem)
			{
				switch (unitSystem)
				{
					case UnitSystemType.Metric:
						return ForceUnit.Newton;
					case UnitSystemType.Imperial:
						return ForceUnit.PoundForce;
					default:
						throw new NotImplementedException("ForceCorrectValue: " + unitSystem.ToString());
				}
			}
			public IUnitValueVM<Force> GetForceUnitValue(double? newtons, string title, UnitSystemType? unitSystemType = null, CultureInfo culture = null)
			{
				// Raw newtons go through the kilogram-force or pound-force path, not the newton
				// path used by GetForceInNewtons.
				var force = newtons == null ? (Force?)null : UnitsNet.Force.FromNewtons(newtons.Value);
				return GetForceUnitValue(force, title, unitSystemType, culture);
			}

			private static IUnitValueVM<Force> GetForceUnitValue(Force? force, ForceUnit toUnit, string title, CultureInfo culture = null)
			{
				if (!force.HasValue) return UnitValueVM<Force>.GetEmpty(title);
				if (culture == null) culture = UnitValueVMFactory.DefaultCulture;
				// The formatting delegate uses ToStringWithNDecimals with 10 and returns null for
				// a null value.
				return new UnitValueUnitSystemVM<Force, ForceUnit>(title,
																	force.Value,
																	toUnit,
																	(v, u) => v?.As(u),
																	(v, u, c) => v?.As(u)
																	  			   .ToStringWithNDecimals(10, c),
																	culture,
																	showUnit: true);
			}
		}

		/// <summary>
		/// Applies two different unit policies. GetLaunchMonitorSpeedUnitValue uses
		/// LaunchMonitorSpeedUnit: km/h for metric, mph for imperial. The other overloads use
		/// GeneralSettings.Units: m/s for metric, mph for imperial. So the same metric speed can
		/// appear in different units depending on which method is called.
		/// </summary>
		public class SpeedConverter
		{
			private readonly GeneralSettings _generalSettings;

			public SpeedConverter(GeneralSettings generalSettings)
			{
				_generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
			}

			public IUnitValueVM<Speed> GetLaunchMonitorSpeedUnitValue(Speed? speed, string title, bool isReady = true, CultureInfo culture = null, string unitSuffix = null)
			{
				// The launch-monitor setting is resolved through the LaunchMonitorSpeedUnit
				// overload of GetSpeedUnit.
				var unit = GetSpeedUnit(_generalSettings.LaunchMonitorSpeedUnit);
				return GetSpeedUnitValue(speed, unit, title, isReady, culture, unitSuffix);
			}
			public IUnitValueVM<Speed> GetLaunchMonitorSpeedUnitValue(double? metersPerSecond, string title, bool isReady = true, CultureInfo culture = null, string unitSuffix = null)
			{
				var speed = metersPerSecond == null ? (Speed?)null : UnitsNet.Speed.FromMetersPerSecond(metersPerSecond.Value);
				return GetLaunchMonitorSpeedUnitValue(speed, title, isReady, culture, unitSuffix);
			}

			public IUnitValueVM<Speed> GetSpeedUnitValue(Speed? speed, string title, bool isReady = true, UnitSystemType? unitSystemType = null, CultureInfo culture = null)
			{
				// A given unitSystemType overrides the general setting for this call only.
				var unit = GetSpeedUnit(unitSystemType ?? _generalSettings.Units);
				return GetSpeedUnitValue(speed, unit, title, isReady, culture);
			}

			private static SpeedUnit GetSpeedUnit(LaunchMonitorSpeedUnit speedUnit)
			{
				switch (speedUnit)
				{
					case LaunchMonitorSpeedUnit.Metric:
						return SpeedUnit.KilometerPerHour;
					case LaunchMonitorSpeedUnit.Imperial:
						return SpeedUnit.MilePerHour;
					default:
						throw new NotImplementedException("SpeedUnit: " + speedUnit.ToString());
				}
			}

			public IUnitValueVM<Speed> GetSpeedUnitValue(double? metersPerSecond, string title, bool isReady = true, UnitSystemType? unitSystemType = null, CultureInfo culture = null)
			{
				var speed = metersPerSecond == null ? (Speed?)null : UnitsNet.Speed.FromMetersPerSecond(metersPerSecond.Value);
				return GetSpeedUnitValue(speed, title, isReady, unitSystemType, culture);
			}

			public string GetString(Speed? speed, bool isReady = true, UnitSystemType? unitSystemType = null, CultureInfo culture = null)
			{
				// Returns the string form of a VM with an empty title; a null speed yields
				// whatever the empty VM renders as.
				return GetSpeedUnitValue(speed, "", isReady, unitSystemType, culture).ToString();
			}

			public string GetString(Speed? speed, UnitSystemType? toUnit, bool isReady = true, CultureInfo culture = null)
			{
				// Resolves the unit here and calls the public builder directly, so the result
				// matches GetSpeedUnitValue for the same unit system.
				var unit = GetSpeedUnit(toUnit ?? _generalSettings.Units);
				return GetSpeedUnitValue(speed, unit, "", isReady, culture).ToString();
			}

			private static SpeedUnit GetSpeedUnitPerSecondValue(UnitSystemType speedUnit)
			{
				switch (speedUnit)
				{
					case UnitSystemType.Metric:
						return SpeedUnit.MeterPerSecond;
					case UnitSystemType.Imperial:
						return SpeedUnit.FootPerSecond;
					default:
						throw new NotImplementedException("SpeedUnitPerSecond: " + speedUnit.ToString());
				}
			}
			/// <summary>
			/// Note that metric maps to m/s here but to km/h in the launch-monitor map above.
			/// </summary>
			private static SpeedUnit GetSpeedUnit(UnitSystemType units)
			{
				switch (units)
				{
					case UnitSystemType.Imperial:
						return SpeedUnit.MilePerHour;
					case UnitSystemType.Metric:
						return SpeedUnit.MeterPerSecond;
					default:
						throw new NotImplementedException("UnitSystemType: " + units.ToString());
				}
			}

			/// <summary>
			/// Public builder, so callers may force any SpeedUnit. IsReady is copied onto the VM,
			/// and failures are logged and replaced by an empty VM with the same title.
			/// </summary>
			public IUnitValueVM<Speed> GetSpeedUnitValue(Speed? speed, SpeedUnit toUnit, string title, bool isReady = true, CultureInfo culture = null, string unitSuffix = null)
			{
				if (!speed.HasValue) return UnitValueVM<Speed>.GetEmpty(title);
				if (culture == null) culture = UnitValueVMFactory.DefaultCulture;
				try
				{
					return new UnitValueUnitSystemVM<Speed, SpeedUnit>(title,
																	    speed.Value,
																	    toUnit,
																	    (v, u) => v?.As(u),
																	    (v, u, c) => v?.As(u)
																	    			   .ToStringWithNDecimals(decimals: 100, culture: c),
																	    culture,
																	    showUnit: true)
					{
					    IsReady = isReady
					};
				}
				catch (Exception exception)
				{
					Log.VM.Error(exception, "Exception.");
					return UnitValueVM<Speed>.GetEmpty(title);
				}
			}
		}

		public class TorqueConverter
		{
			private readonly GeneralSettings _generalSettings;
			public TorqueConverter(GeneralSettings generalSettings)
			{
				_generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
			}

			/// <summary>
			/// Always uses GeneralSettings.Units to pick newton-metres or pound-force-feet.
			/// </summary>
			public IUnitValueVM<Torque> GetTorqueUnitValue(Torque? force, string title, UnitSystemType? unitSystemType = null, CultureInfo culture = null, int? decimals = null)
			{
				var unit = GetCorrectTorqueUnitValue(_generalSettings.Units);
				return GetTorqueUnitValue(force, unit, title, culture, decimals);
			}

			/// <summary>
			/// Public so callers can learn the display unit. Values other than Metric and Imperial
			/// throw ArgumentOutOfRangeException.
			/// </summary>
			public TorqueUnit GetCorrectTorqueUnitValue(UnitSystemType units)
			{
				switch (units)
				{
					case UnitSystemType.Metric:
						return TorqueUnit.NewtonMeter;
					case UnitSystemType.Imperial:
						return TorqueUnit.PoundForceFoot;
					default:
						throw new ArgumentOutOfRangeException(nameof(units), units, null);
				}
			}

			public IUnitValueVM<Torque> GetTorqueUnitValue(double? newtonMeters, string title, UnitSystemType? unitSystemType = null, CultureInfo culture = null, int? decimals = null)
			{
				// Raw input is read as newton-metres before conversion.
				var torque = newtonMeters == null ? (Torque?)null : UnitsNet.Torque.FromNewtonMeters(newtonMeters.Value);
				return GetTorqueUnitValue(torque, title, unitSystemType, culture, decimals);
			}

			private static IUnitValueVM<Torque> GetTorqueUnitValue(Torque? force, TorqueUnit toUnit, string title, CultureInfo culture = null, int? decimals = null)
			{
				if (!force.HasValue) return UnitValueVM<Torque>.GetEmpty(title);
				if (culture == null) culture = UnitValueVMFactory.DefaultCulture;
				// With decimals set, the formatter builds a fixed-point format such as "F2", so
				// 12.346 N·m gives "12.35". Without decimals, output goes through
				// ToStringWithNDecimals with 10. The decimals value is captured by the lambda and
				// fixed for the life of the VM.
				if (decimals != null)
				{
					return new UnitValueUnitSystemVM<Torque, TorqueUnit>(title,
																		  force.Value,
																		  toUnit,
																		  (v, u) => v?.As(u),
																		  (v, u, c) =>
																		  {
																			  if (v == null) return null;

																			  var value = v.Value.As(u);
																			  const string format = "F";
																			  var f = format + decimals;
																			  return value.ToString(f, c);
																		  },
																		  culture,
																		  showUnit: true);
				}
				else
				{
					return new UnitValueUnitSystemVM<Torque, TorqueUnit>(title,
																		  force.Value,
																		  toUnit,
																		  (v, u) => v?.As(u),
																		  (v, u, c) => v?.As(u)
																		    			.ToStringWithNDecimals(10, c),
																		  culture,
																		  showUnit: true);
				}
			}

		}

		public class NumberConverter
		{
			/// <summary>
			/// Expects a fraction, not a percentage: "P0" multiplies by 100 and rounds to whole
			/// percent. For example, with en-US, 0.256 gives "26%". The unit string is empty, so
			/// only the formatted number carries the sign.
			/// </summary>
			public IUnitValueVM GetPercentage(double? fraction, string title, CultureInfo culture = null)
			{
				if (!fraction.HasValue) return UnitValueVM<double>.GetEmpty(title);
				if (culture == null) culture = UnitValueVMFactory.DefaultCulture;
				return new UnitValueVM<double>(title,
											    fraction.Value,
											    "",
											    v => v,
											    (v, c) => v?.ToString("P0", c),
											    culture,
											    showUnit: true);
			}
			/// <summary>
			/// Formats with "F" plus decimals. For example, decimals 1 turns 3.14159 into "3.1",
			/// and decimals 0 gives a whole number.
			/// </summary>
			public IUnitValueVM<double> GetUnitValue(double? number, int decimals, string title, CultureInfo culture = null)
			{
				if (!number.HasValue) return UnitValueVM<double>.GetEmpty(title);
				if (culture == null) culture = UnitValueVMFactory.DefaultCulture;
				try
				{
					return new UnitValueVM<double>(title,
												    number.Value,
												    "",
												    v => v,
												    (v, c) => v?.ToString("F" + decimals, c),
												    culture,
												    showUnit: true);
				}
				catch (Exception exception)
				{
					Log.VM.Error(exception, "Exception.");
					return UnitValueVM<double>.GetEmpty(title);
				}
			}

		}

		public class SpinConverter
		{
			/// <summary>
			/// Spin is always shown as whole revolutions per minute. For example, 2456.7 rpm gives
			/// "2457".
			/// </summary>
			public IUnitValueVM<RotationalSpeed> GetSpinUnitValue(RotationalSpeed? spin, string title, CultureInfo culture = null)
			{
				if (!spin.HasValue) return UnitValueVM<RotationalSpeed>.GetEmpty(title);
				if (culture == null) culture = UnitValueVMFactory.DefaultCulture;
				try
				{
					return new UnitValueUnitSystemVM<RotationalSpeed, RotationalSpeedUnit>(title,
																							spin.Value,
																							RotationalSpeedUnit.RevolutionPerMinute,
																							(v, u) => v?.As(u),
																							(v, u, c) => v?.As(u)
																							  			 .ToString("0", c),
																							culture,
																							showUnit: true);
				}
				catch (Exception exception)
				{
					Log.VM.Error(exception, "Exception.");
					return UnitValueVM<RotationalSpeed>.GetEmpty(title);
				}
			}
			public IUnitValueVM<RotationalSpeed> GetSpinUnitValue(double? rpm, string title, CultureInfo culture = null)
			{
				// Raw input is read as revolutions per minute, so the display value equals the
				// input before rounding.
				var spin = rpm == null ? (RotationalSpeed?)null : RotationalSpeed.FromRevolutionsPerMinute(rpm.Value);
				return GetSpinUnitValue(spin, title, culture);
			}
		}

		/// <summary>
		/// Returns a finished string, not a VM, with its unit text appended. The interpolation uses
		/// the current thread culture, not DefaultCulture, so the decimal separator can vary.
		/// </summary>
		public class AngularMomentumConverter
		{
			private readonly GeneralSettings _generalSettings;

			public AngularMomentumConverter(GeneralSettings generalSettings)
			{
				_generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
			}

			public string GetConvertedAngularMomentumValue(double value)
			{
				// The input is read as kg·m²/s. For imperial it is multiplied by 23.7303604, so
				// 1.5 becomes 35.5955… and is printed as "35.6 lb·ft²/s" by the "0.##" format.
				switch (_generalSettings.Units)
				{
					case UnitSystemType.Imperial:
						// Translate kg·m²/s to lb·ft²/s
						var lbftsValue = value * 23.7303604;
						return $"{lbftsValue:0.##} lb·ft²/s";
					case UnitSystemType.Metric:
						return $"{value:0.##} kg·m²/s";
					default:
						throw new ArgumentOutOfRangeException(nameof(value));
				}
			}
		}
	}
}
