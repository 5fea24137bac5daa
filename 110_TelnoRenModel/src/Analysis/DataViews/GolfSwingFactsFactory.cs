/*
 * Builds golf swing summary facts from phase intervals, a center-of-pressure view and force plate
 * views. Total duration and the tempo ratio come from the TakeAway and DownSwing phases. Per-phase
 * weight distribution, force shifts and smoothness values come from SwingFactsHelper, applied to
 * the COP distribution analysis and the first plate's samples within each phase interval.
 */
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using TimeInterval = MelraLin.Utils.Types.TimeInterval;
using MotionCatalyst.Logging;
using TelnoRen.Model.Analysis.Utils;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Activities.GolfSwing;
using UnitsNet;

namespace TelnoRen.Model.Analysis.DataViews;

internal static class GolfSwingFactsFactory
{
	public static GolfSwingFacts GetFacts(IDictionary<GolfSwingPhasesEnum, TimeInterval> phases, ICenterOfPressureView copView, IReadOnlyList<IForcePlateView> fpView)
	{
		ArgumentNullException.ThrowIfNull(phases);
		// Duration and ratio both need these two phases, so missing either one returns null rather
		// than partial facts.
		if (!phases.TryGetValue(GolfSwingPhasesEnum.TakeAway, out var backswing) || !phases.TryGetValue(GolfSwingPhasesEnum.DownSwing, out var downswing))
		{
			return null;
		}
		TimeSpan duration = backswing.Duration + downswing.Duration;
		// The ratio is downswing over backswing, rounded to two decimals: for example, 800 ms and
		// 250 ms give 0.3125, stored as 0.31.
		Ratio ratio = Ratio.FromDecimalFractions(Math.Round(downswing.Duration.TotalMilliseconds / backswing.Duration.TotalMilliseconds, 2));
		Dictionary<GolfSwingPhasesEnum, IntervalFacts> intervalFactsByPhase = new Dictionary<GolfSwingPhasesEnum, IntervalFacts>();
		foreach (KeyValuePair<GolfSwingPhasesEnum, TimeInterval> phase in phases)
		{
			GolfSwingPhasesEnum phaseType = phase.Key;
			TimeInterval interval = phase.Value;
			// These checks run inside the loop, so without COP or plate data every phase is
			// skipped and the result carries only duration, ratio and an empty phase map.
			if (copView == null || fpView == null || fpView.Count <= 0)
			{
				continue;
			}
			// The warning is logged once per phase, and only the first plate, fpView[0], is used.
			if (fpView.Count > 1)
			{
				Log.Model.Warn("Golf swing facts analysis is not supported for multiple forceplates");
			}
			IReadOnlyList<AnalyzeInfo2D> distributionAnalysis = copView.DistributionAnalysis;
			if (distributionAnalysis.IsNullOrEmpty())
			{
				// A phase with no distribution analysis gets no entry in the map.
				continue;
			}
			WeightDistribution maxWeightDistribution = SwingFactsHelper.GetMaxWeightDistribution(distributionAnalysis, interval);
			IForcePlateViewBase forcePlateView = fpView[0];
			Force totalXShift = SwingFactsHelper.GetTotalXShift(forcePlateView.Data.Select(f => new TimeSample<Force>(f.Time, f.Fx)), interval);
			Force totalYShift = SwingFactsHelper.GetTotalYShift(forcePlateView.Data.Select(f => new TimeSample<Force>(f.Time, f.Fy)), interval);
			double smoothness1 = SwingFactsHelper.GetSmoothness1(distributionAnalysis, interval);
			double smoothness2 = SwingFactsHelper.GetSmoothness2(distributionAnalysis, interval);
			double smoothness3 = SwingFactsHelper.GetSmoothness3(distributionAnalysis, interval);
			IntervalFacts intervalFacts = new IntervalFacts(maxWeightDistribution.LeftFoot, maxWeightDistribution.RightFoot, maxWeightDistribution.Heel, maxWeightDistribution.Toe, totalXShift, totalYShift, smoothness1, smoothness2, smoothness3);
			intervalFactsByPhase.Add(phaseType, intervalFacts);
		}
		return new GolfSwingFacts(duration, ratio, intervalFactsByPhase);
	}
}
