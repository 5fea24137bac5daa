/*
 * Holds a fixed group of three measuring tools (set reference, length, diameter) and tracks the
 * selected one, starting with set reference; each assignment to SelectedTool raises
 * SelectedToolChanged with that tool's DrawingTool value.
 */
using System;
using System.Collections.ObjectModel;
using MelraLin.WPF.Controls.Drawing;
using MelraLin.WPF.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

public sealed class MeasureToolsGroupVM : ViewModelBase, IDrawingToolsGroupVM
{
    private IDrawingToolVM _selectedTool;

    public MeasureToolsGroupVM()
    {
        ToolGroup = new ObservableCollection<IDrawingToolVM>
        {
            new DrawingToolVM(DrawingTool.MeasureReference, "Set reference", "Set reference"),
            new DrawingToolVM(DrawingTool.MeasureLength, "Measure length", "Measure length"),
            new DrawingToolVM(DrawingTool.MeasureDiameter, "Measure diameter", "Measure diameter")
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
            // Raised on every set regardless of whether the value changed; a null value cannot be
            // assigned here, since its Tool is read.
            SelectedToolChanged(_selectedTool.Tool);
        }
    }

    /// <summary>
    /// The empty default delegate keeps the invocation above from needing a null check.
    /// </summary>
    public event Action<DrawingTool> SelectedToolChanged = delegate { };
}
