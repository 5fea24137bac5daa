/*
 * Immutable view-model holder that pairs a drawing tool with its display name and tooltip, all
 * fixed at construction.
 */
using MelraLin.WPF.Controls.Drawing;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

public sealed class DrawingToolVM(DrawingTool tool, string name, string tooltip) : MelraLin.WPF.VM.ViewModelBase, IDrawingToolVM
{
    public DrawingTool Tool { get; } = tool;
    public string Name { get; } = name;
    public string Tooltip { get; } = tooltip;
}
