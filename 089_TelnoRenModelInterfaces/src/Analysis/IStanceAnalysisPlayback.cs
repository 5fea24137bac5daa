/*
 * Holds the stance samples of a played-back take as a read-only list.
 */
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IStanceAnalysisPlayback
{
	IReadOnlyList<IStanceSample> Samples { get; }
}
