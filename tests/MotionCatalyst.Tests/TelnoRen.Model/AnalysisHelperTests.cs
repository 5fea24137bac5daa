using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Analysis.Utils;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// The force plate sync of old takes runs AnalysisHelper over the take's force series, which may hold fewer than three samples.
/// </summary>
public sealed class AnalysisHelperTests
{
    [Fact]
    public void SeriesOfTwoSamplesGivesAnEmptyAnalysis()
    {
        var data = new List<TimeSample<double>> { new(TimeSpan.Zero, 1.0), new(TimeSpan.FromMilliseconds(10), 2.0) };
        Assert.Empty(AnalysisHelper.CalculateAnalysisData(data));
    }
}
