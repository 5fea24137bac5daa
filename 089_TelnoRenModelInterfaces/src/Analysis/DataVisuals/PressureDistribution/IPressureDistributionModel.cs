/*
 * Exposes center-of-pressure distribution samples as three observable properties, one each for A,
 * B and Live.
 */
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;

public interface IPressureDistributionModel : IDisposable
{
    IObservableProperty<CopDistributionSample> CopSampleA { get; }
    IObservableProperty<CopDistributionSample> CopSampleB { get; }
    IObservableProperty<CopDistributionSample> CopSampleLive { get; }
}
