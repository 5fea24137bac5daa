using UnitsNet;

namespace TelnoRen.Model.Interfaces;

/// <summary>
/// Centre-of-pressure distribution at one time: the left/right and heel/toe shares of the load as
/// ratios (0.5 is an even split). A share is null when it could not be computed for the sample.
/// </summary>
public readonly record struct CopDistributionSample : MelraLin.MotionCatalyst.DomainModel.Types.ITimeSample
{
    public CopDistributionSample(Ratio? leftRightDistribution, Ratio? heelToeDistribution, TimeSpan time)
    {
        LeftRightDistribution = leftRightDistribution;
        HeelToeDistribution = heelToeDistribution;
        Time = time;
    }

    public Ratio? LeftRightDistribution { get; }

    public Ratio? HeelToeDistribution { get; }

    public TimeSpan Time { get; }
}
