/*
 * Pairs a drawing tool with a display name for design-time binding.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed class DrawingToolDesignVM : IDrawingToolVM
{
    public DrawingToolDesignVM (DrawingTool line, string name)
    {
        Tool = line;
        // Name and Tooltip always hold the same string.
        Tooltip = Name = name;
    }

    public DrawingTool Tool { get; }
    public string      Name { get; }
    public string      Tooltip { get; }
}
