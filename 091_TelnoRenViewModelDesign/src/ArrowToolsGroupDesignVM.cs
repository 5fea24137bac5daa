/*
 * Offers three arrow drawing tools in a fixed order: Arrow, Horizontal Arrow and Vertical Arrow.
 */
namespace TelnoRen.ViewModel.Design;

using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using System.Collections.ObjectModel;
using TelnoRen.ViewModel.Interfaces;

public sealed class ArrowToolsGroupDesignVM : IDrawingToolsGroupVM
{
    public ArrowToolsGroupDesignVM()
    {
        this.ToolGroup = new ObservableCollection<IDrawingToolVM>()
        {
            new DrawingToolDesignVM(DrawingTool.Arrow, "Arrow"),
            new DrawingToolDesignVM(DrawingTool.HorizontalArrow, "Horizontal Arrow"),
            new DrawingToolDesignVM(DrawingTool.VerticalArrow, "Vertical Arrow"),
        };

        // Starts with Arrow selected; assigning SelectedTool later does not raise
        // SelectedToolChanged, which this class never invokes.
        this.SelectedTool = ToolGroup[0];
    }

    public ObservableCollection<IDrawingToolVM> ToolGroup { get; }

    public IDrawingToolVM SelectedTool { get; set; }

    public event Action<DrawingTool> SelectedToolChanged;
}
