/*
 * Describes what an analysis runs with: activity, whether the setup uses two plates, and an
 * optional user weight.
 */
using MelraLin.DomainModel.Core;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;

public interface IAnalysisParameters
{
    ActivityEnum Activity { get; }
    bool DualPlateSetup { get; }
    Mass? UserWeight { get; }
}
