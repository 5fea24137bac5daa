/*
 * Holds a fixed group of three line-drawing tools (plain, vertical, horizontal) and tracks which
 * one is selected, starting with the plain line tool; each assignment to SelectedTool raises
 * SelectedToolChanged with that tool's DrawingTool value.
 */
using System;
using System.Collections.ObjectModel;
using MelraLin.WPF.Controls.Drawing;
using MelraLin.WPF.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

public sealed class LineToolsGroupVM : ViewModelBase, IDrawingToolsGroupVM
{
    private IDrawingToolVM _selectedTool;

    public LineToolsGroupVM()
    {
        ToolGroup = new ObservableCollection<IDrawingToolVM>
        {
            new DrawingToolVM(DrawingTool.DrawingLine, "Line", "Line (L)"),
            new DrawingToolVM(DrawingTool.DrawingVerticalLine, "Vertical Line", "Vertical Line"),
            new DrawingToolVM(DrawingTool.DrawingHorizontalLine, "Horizontal Line", "Horizontal Line")
        };

        _selectedTool = ToolGroup[0];
    }

    public ObservableCollection<IDrawingToolVM> ToolGroup { get; }

    public IDrawingToolVM SelectedTool
    {
        get => _selectedTool;
        set
        {
            SetValue(ref _selectedTool, value);
            // The event is raised on every set, whether or not SetValue saw a change; the value
            // must not be null, because its Tool is read here.
            SelectedToolChanged(_selectedTool.Tool);
        }
    }

    /// <summary>
    /// The empty default delegate lets the event be invoked without a null check when nothing has
    /// subscribed.
    /// </summary>
    public event Action<DrawingTool> SelectedToolChanged = delegate { };
}
