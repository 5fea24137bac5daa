/*
 * Holds filtered and raw centre-of-pressure samples, and whether someone is standing on top.
 */
using TelnoRen.Model.Interfaces.Analysis.DataViews;

namespace TelnoRen.Model.Analysis.CenterOfPressure;

internal sealed record CopSamplesAnalysis(
	CopSample[] CopSamplesFiltered,
	CopSample[] CopSamplesRaw,
	bool IsPersonStandingOnTop);
