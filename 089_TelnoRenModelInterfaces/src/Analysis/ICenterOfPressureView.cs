/*
 * Holds a center-of-pressure result: samples and distribution, each as a processed and a raw set,
 * plus distribution analysis and handedness.
 */
using System.Collections.Generic;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Utilities.Geometry;


namespace TelnoRen.Model.Interfaces.Analysis;


public interface ICenterOfPressureView
{
	IReadOnlyList<CopSample> CopSamples { get; }

	IReadOnlyList<CopSample> CopSamplesRaw { get; }

	/// <summary>
	/// Distributions are SortedLists keyed by long, so their entries stay in key order.
	/// </summary>
	SortedList<long, CopDistributionSample> Distribution { get; }

	SortedList<long, CopDistributionSample> DistributionRaw { get; }

	IReadOnlyList<AnalyzeInfo2D> DistributionAnalysis { get; }

	bool IsPersonStandingOnTop { get; }

    bool IsLeftHanded { get; }

    RectWithUnits AreaRect { get; }
}
