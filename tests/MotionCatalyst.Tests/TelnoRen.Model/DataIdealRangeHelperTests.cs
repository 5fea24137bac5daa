using MelraLin.DomainModel.Core;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Tests.TelnoRenViewModel;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Interfaces.Analysis;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// The AnalysisEntryGraph* entries ask DataIdealRangeHelper for the ideal band under their own DataBoxType and axis:
/// each swing range the helper defines must be found under the type and axis its graph entry passes.
/// </summary>
public sealed class DataIdealRangeHelperTests
{
    [Theory]
    [InlineData(DataBoxType.ForceX, AxisEnum.X)]
    [InlineData(DataBoxType.ForceY, AxisEnum.Y)]
    [InlineData(DataBoxType.GraphForceZ, AxisEnum.Z)]
    [InlineData(DataBoxType.TorquePlateZ, AxisEnum.Z)]
    [InlineData(DataBoxType.VerticalForceByPressure, AxisEnum.Z)]
    [InlineData(DataBoxType.COPX, AxisEnum.X)]
    public void GraphEntryTypeFindsItsSwingIdealRange(DataBoxType graphType, AxisEnum axis)
    {
        var weightView = Fake.Of<IForcePlateViewBase>(("BodyMeasurementType", BodyMeasurementTypeEnum.Weight));
        Assert.NotNull(DataIdealRangeHelper.GetIdealRange(graphType, axis, ActivityEnum.Swing, weightView));
    }
}
