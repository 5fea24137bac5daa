using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using TelnoRen.ViewModel.Analysis;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// The measure tools' combo box (MeasureToolsGroupVM) is bound two-way to SelectedTool.
/// </summary>
public sealed class MeasureToolsGroupVMTests
{
    [Fact]
    public void ClearedSelection_KeepsTheSelectedTool()
    {
        VmTestEnvironment.Init();
        var vm = new MeasureToolsGroupVM();

        vm.SelectedTool = null;

        Assert.Equal(DrawingTool.ReferenceMeasure, vm.SelectedTool.Tool);
    }
}
