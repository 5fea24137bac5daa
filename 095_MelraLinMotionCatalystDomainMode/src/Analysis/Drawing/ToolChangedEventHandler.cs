/*
 * Event callback signature carrying a single DrawingTool value.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing
{
    public delegate void ToolChangedEventHandler(DrawingTool tool);
}
