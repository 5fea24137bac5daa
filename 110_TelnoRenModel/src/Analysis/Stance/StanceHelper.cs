/*
 * Builds synthetic two-foot stance samples with fixed foot positions, for cases where a stance is
 * placed rather than measured. GetActivityOverrideStance produces one only for ski jumps on a
 * plate with a force plate, no multi-force version and no pressure pads, placing the feet from the
 * foot length and a per-plate heel offset supplied by GetPlateHeelOffsetFromEdge.
 * GetFullForcePlateStance picks positions by activity, with the putting case reading the device
 * layout. Each sample has zero time and passes the handedness through to StanceSampleForce.
 */
using MelraLin.Collect.Core.ForcePlate.Layout;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.Stance.TestData;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Stance;

public static class StanceHelper
{
	/// <summary>
	/// Returns null in each case it does not override: no force plate, a multi-force plate, any
	/// pressure pad, or an activity other than SkiJump.
	/// </summary>
	public static IStanceSample? GetActivityOverrideStance(ISensorPlateVersion sensorPlateVersion, ActivityEnum activity, Length footLength, bool isLeftHanded)
	{
		ArgumentNullException.ThrowIfNull(sensorPlateVersion, nameof(sensorPlateVersion));
		IForcePlateVersion? forcePlate = sensorPlateVersion.ForcePlate;
		if (forcePlate == null)
		{
			return null;
		}

		if (sensorPlateVersion is IMultiForceSensorPlateVersion || sensorPlateVersion.NumPressurePads >= 1)
		{
			return null;
		}

		if (activity == ActivityEnum.SkiJump)
		{
			var centerAverage = Length2d.Zero;

			// A zero foot length (checked with zero tolerance) becomes 26 cm so the half-length
			// offset below is not zero.
			if (footLength.Equals(Length.Zero, Length.Zero))
			{
				footLength = Length.FromCentimeters(26); // fallback to reasonable average size
				Log.Model.Warn("No foot length provided, falling back to 26cm");
			}

			var plateHeelOffsetFromEdge = GetPlateHeelOffsetFromEdge(sensorPlateVersion); // distance of the heel from the plate edge for a centered foot
			// Example with a 0.6 m plate depth, the 14.5 cm heel offset and a 26 cm foot: y =
			// -0.30 + 0.145 + 0.13 = -0.025 m from the plate center.
			var heelHalfOffset = footLength * 0.5;

			// place the heel centered right above the plate edge
			var rightHeelPos = centerAverage + new Length2d(0, -forcePlate.TotalArea.Y.Meters * 0.5 + plateHeelOffsetFromEdge.Meters + heelHalfOffset.Meters);

			var sampleWidth = Length.FromCentimeters(30);
			// Both feet share that y and sit 15 cm either side of x = 0.
			var rightFootPos = rightHeelPos + new Length2d(sampleWidth / 2, Length.Zero);
			var leftFootPos = rightHeelPos - new Length2d(sampleWidth / 2, Length.Zero);

			return new StanceSampleForce(TimeSpan.Zero, rightFootPos, leftFootPos, isLeftHanded);
		}

		// fallback
		return null;
	}

	/// <summary>
	/// Generates a synthetic stance for a full-force-plate state.
	/// </summary>
	public static IStanceSample GetFullForcePlateStance(ActivityEnum activity, bool isLeftHanded, DeviceLayoutSetting deviceLayoutSetting, double stanceWidthCm = 30)
	{
		// Drive stances spread the feet along y, the other cases along x.
		switch (activity)
		{
			case ActivityEnum.Drive:
			case ActivityEnum.FinishedDrive:
			{
				var centerAveragePos = Length2d.FromCentimeters(0, -40);
				// The 80 cm width is split along y around (0, -40 cm), putting the right foot at
				// (0, 0) and the left at (0, -80 cm).
				var sampleWidth = Length.FromCentimeters(80);
				var rightFootPos = centerAveragePos + new Length2d(Length.Zero, sampleWidth / 2);
				var leftFootPos = centerAveragePos - new Length2d(Length.Zero, sampleWidth / 2);

				return new StanceSampleForce(TimeSpan.Zero, rightFootPos, leftFootPos, isLeftHanded);
			}
			
			case ActivityEnum.Putt:
			case ActivityEnum.FinishedPutt:
			{
				Length2d stanceCenter;
				if (deviceLayoutSetting.ForcePlateLayout is TripleForcePlateLayout tripleLayout)
				{
					// Centers the stance on the midpoint between the front-left plate rectangle's
					// top and bottom.
					Length yOffset = (tripleLayout.FrontLeftSensorTotalAreaRect.Top + tripleLayout.FrontLeftSensorTotalAreaRect.Bottom) / 2;
					stanceCenter = new Length2d(Length.FromCentimeters(0), yOffset);
				}
				else
				{
					Length gapBetweenPlates = deviceLayoutSetting.Gap.Value;
					// default if not a dual sensor plate layout
					Length calibratedForcePlateLength = Length.FromCentimeters(100);
					// Dual layouts replace the 100 cm default with the left plate's measured
					// height.
					if (deviceLayoutSetting.ForcePlateLayout is IDualSensorPlateLayout dualForcePlateLayout)
					{
						calibratedForcePlateLength = dualForcePlateLayout.LeftSensorTotalAreaRect.Height;
					}
					// Example: a 100 cm length and a 5 cm gap give a center of (0, 55 cm).
					stanceCenter = new Length2d(Length.FromCentimeters(0), calibratedForcePlateLength / 2 + gapBetweenPlates);
				}

				// Putting feet sit 35 cm either side of the center along x.
				var sampleWidth = Length.FromCentimeters(70);
				var rightFootPos = stanceCenter + new Length2d(sampleWidth / 2, Length.Zero);
				var leftFootPos = stanceCenter - new Length2d(sampleWidth / 2, Length.Zero);

				return new StanceSampleForce(TimeSpan.Zero, rightFootPos, leftFootPos, isLeftHanded);
			}
			
			default:
			{
				var centerAverage = Length2d.Zero;
				// Other activities center on the origin; the default 30 cm width gives feet at x =
				// ±15 cm.
				var sampleWidth = Length.FromCentimeters(stanceWidthCm);
				var rightFootPos = centerAverage + new Length2d(sampleWidth / 2, Length.Zero);
				var leftFootPos = centerAverage - new Length2d(sampleWidth / 2, Length.Zero);

				return new StanceSampleForce(TimeSpan.Zero, rightFootPos, leftFootPos, isLeftHanded);
			}
		}
	}

	/// <summary>
	/// Maps concrete plate versions to the heel's distance from the plate edge for a centered foot;
	/// unmatched versions log a warning and yield zero, which leaves the ski jump position half a
	/// foot length inside the plate edge.
	/// </summary>
	private static Length GetPlateHeelOffsetFromEdge(ISensorPlateVersion sensorPlateVersion)
	{
		if (sensorPlateVersion is SensorPlateVersion16_TorbetroForcePlate5098)
		{
			return Length.FromCentimeters(14.5);
		}

		// skijumphack, torbetro 4060
		if (sensorPlateVersion is SensorPlateVersion17_TorbetroForcePlate5098_skijumphack or SensorPlateVersion11_TorbetroForcePlate4060)
		{
			return Length.FromCentimeters(4.5);
		}

		// Unsupported hardware
		Log.Model.Warn($"Using unsupported sensor plate {sensorPlateVersion}");

		// fallback, nothing matches!
		return Length.Zero;
	}
}
