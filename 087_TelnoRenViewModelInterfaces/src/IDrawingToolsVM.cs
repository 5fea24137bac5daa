/*
 * Describes the drawing toolbar for analysis viewports. It holds the current tool, colour and line
 * thickness, undo and clear commands, and a visible and an enabled flag for most tools. Line,
 * arrow and measure tools are nested in IDrawingToolsGroupVM groups. DrawingToolChanged passes on
 * the tool value to listeners.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDrawingToolsVM
    {
        /// <summary>
        /// CanUndo is read-only, so undo availability is decided by the implementation behind
        /// UndoDrawingCommand.
        /// </summary>
        bool CanUndo { get; }
        ICommand ClearDrawingsCommand { get; }
        ICommand UndoDrawingCommand { get; }
        Color DrawingColor { get; set; }
        DrawingToolsLineThicknessEnum DrawingThickness { get; set; }
        DrawingTool DrawingTool { get; set; }
        /// <summary>
        /// The Is…Visible flags have no setters, while the Is…Enabled flags further down do, so
        /// callers can enable or disable a tool but not change whether it shows.
        /// </summary>
        bool IsSelectVisible { get; }
        bool IsUndoVisible { get; }
        bool IsEraserVisible { get; }
        bool IsTrashVisible { get; }
        bool IsLineVisible { get; }
        bool IsArrowsVisible { get; }
        bool IsFreeHandVisible { get; }
        bool IsCircleVisible { get; }
        bool IsRectangleVisible { get; }
        bool IsSwayFigureVisible { get; }
        bool IsAngleVisible { get; }
        bool IsTextVisible { get; }
        bool IsMeasureVisible { get; }
        /// <summary>
        /// Each group has a matching Is…ToolGroupEnabled flag below that switches the whole group.
        /// </summary>
        IDrawingToolsGroupVM LineToolsGroupVM { get; set; }
        IDrawingToolsGroupVM ArrowToolsGroupVM { get; set; }
        IDrawingToolsGroupVM MeasureToolsGroupVM { get; set; }
        bool IsLineToolGroupEnabled { get; set; }
        bool IsArrowToolGroupEnabled { get; set; }
        bool IsMeasureToolGroupEnabled { get; set; }
        bool ShowSwayTool { get; }
        bool IsTextEnabled { get; set; }
        bool IsSelectEnabled { get; set; }
        bool IsEraserEnabled { get; set; }
        bool IsAngleEnabled { get; set; }
        bool IsCircleEnabled { get; set; }
        bool IsRectangleEnabled { get; set; }
        bool IsSwayEnabled { get; set; }
        bool IsFreehandEnabled { get; set; }
        bool IsZoomEnabled { get; set; }
        event Action<DrawingTool> DrawingToolChanged;

        /// <summary>
        /// Links the tools to a ViewPort together with the IVideoViewVM that displays it.
        /// </summary>
        void AddViewPort(ViewPort viewPort, IVideoViewVM videoViewA);
        void Reset();
        /// <summary>
        /// An alternative to setting DrawingTool directly; it takes the tool to toggle.
        /// </summary>
        void ToggleDrawingTool(DrawingTool tool);
    }
}
