using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Interfaces.Analysis;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// Graph data boxes take their series colour from ChartStyleHelper, and the view model turns that colour into a brush
/// through 071 GraphColorBrushes, which knows only the palette below: every graph entry type must get one of those.
/// </summary>
public sealed class ChartStyleHelperTests
{
    private static readonly ChartColorEnum[] BrushPalette =
    {
        ChartColorEnum.Blue2, ChartColorEnum.Teal2, ChartColorEnum.Green, ChartColorEnum.Magenta, ChartColorEnum.Pink,
        ChartColorEnum.Grey, ChartColorEnum.Purple, ChartColorEnum.Blue, ChartColorEnum.Teal, ChartColorEnum.Green2,
        ChartColorEnum.Green3, ChartColorEnum.Yellow, ChartColorEnum.Red, ChartColorEnum.LightGrey, ChartColorEnum.Green4,
        ChartColorEnum.Orange, ChartColorEnum.Orange2, ChartColorEnum.Red2,
    };

    [Theory]
    [InlineData(DataBoxType.ForceX)]
    [InlineData(DataBoxType.ForceY)]
    [InlineData(DataBoxType.GraphForceZ)]
    [InlineData(DataBoxType.TorquePlate_X)]
    [InlineData(DataBoxType.TorquePlate_Y)]
    [InlineData(DataBoxType.TorquePlateZ)]
    [InlineData(DataBoxType.TorquePerson)]
    [InlineData(DataBoxType.FrontalPlaneTorque)]
    [InlineData(DataBoxType.COPX)]
    [InlineData(DataBoxType.COPY)]
    [InlineData(DataBoxType.COP_VelocityX)]
    [InlineData(DataBoxType.VerticalForceByPressure)]
    [InlineData(DataBoxType.VerticalVelocity)]
    [InlineData(DataBoxType.ForwardAngularMomentum)]
    public void GraphEntryTypeGetsAColourTheBrushesKnow(DataBoxType graphType)
    {
        Assert.Contains(graphType.GetChartColor(), BrushPalette);
    }

    [Fact]
    public void TypeWithoutAChartColourThrows()
    {
        Assert.Throws<NotImplementedException>(() => DataBoxType.Comments.GetChartColor());
    }
}
