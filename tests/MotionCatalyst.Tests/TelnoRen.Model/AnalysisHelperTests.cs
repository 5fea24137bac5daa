using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Analysis.Stance;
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

/// <summary>
/// The stance playback keeps the stance sample of every frame of a take, all made on one thread.
/// </summary>
public sealed class DensePressureProcessorTests
{
    [Fact]
    public void EarlierFootprintKeepsItsCellsWhenTheNextFrameIsProcessed()
    {
        var layout = new SinglePressurePadLayout(32, 32, Length2d.FromMillimeters(840, 490), SIMargins.FromMillimeters(15, 15, 15, 15));
        var version = new PressurePadVersion01_Tactilus_Mat_850By500();
        PressureSample Frame(int row, int column, int value, int ms)
        {
            var data = new int[32, 32];
            for (var r = row; r < row + 3; r++)
                for (var c = column; c < column + 3; c++)
                    data[r, c] = value;
            return new PressureSample(data, layout.CellSpacing, null, 1, TimeSpan.FromMilliseconds(ms));
        }

        var first = DensePressureProcessor.Create(Frame(5, 2, 50, 0), version, layout, layout.CellBounds, isLeftHanded: false)!;
        DensePressureProcessor.Create(Frame(20, 20, 100, 10), version, layout, layout.CellBounds, isLeftHanded: false);

        Assert.Equal(Enumerable.Repeat(50, 9), first.LeftFoot.PressureData!.Samples.Select(s => s.Value));
    }
}
