/*
 * A group of drawing tools with one selected. SelectedToolChanged reports the DrawingTool value,
 * not the IDrawingToolVM wrapper.
 */
using System;
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDrawingToolsGroupVM
    {
        ObservableCollection<IDrawingToolVM> ToolGroup { get; }
        IDrawingToolVM SelectedTool { get; set; }
        event Action<DrawingTool> SelectedToolChanged;
    }
}
