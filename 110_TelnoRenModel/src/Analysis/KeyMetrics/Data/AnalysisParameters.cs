/*
 * Immutable set of key-metric analysis inputs: an activity, a dual-plate flag and an optional user
 * mass, all fixed at construction, with ToString printing all three.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using UnitsNet;

namespace TelnoRen.Model.Analysis.KeyMetrics.Data;

public sealed class AnalysisParameters : IAnalysisParameters
{

	public ActivityEnum Activity { get; }

	public bool DualPlateSetup { get; }

	public Mass? UserWeight { get; }

	public AnalysisParameters(
		ActivityEnum activity,
		bool dualPlateSetup,
		Mass? userWeight)
	{
		Activity = activity;
		DualPlateSetup = dualPlateSetup;
		UserWeight = userWeight;
	}

	public override string ToString() =>
		$"Activity: {Activity}, DualPlateSetup: {DualPlateSetup}, UserWeight: {UserWeight}";
}
