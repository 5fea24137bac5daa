/*
 * Contract for the drawing toolbar. It holds the active DrawingTool, colour and line thickness,
 * and raises DrawingToolChanged when the tool changes. It exposes undo and clear commands and
 * groups the line, arrow and measure tools into IDrawingToolsGroupVM instances. AddViewPort pairs
 * a ViewPort with an IVideoViewVM, and Reset and ToggleDrawingTool change state directly.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using System;
using System.Windows.Media;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDrawingToolsVM
    {
        /* Properties */
        bool CanUndo { get; }
        ICommand ClearDrawingsCommand { get; }
        ICommand UndoDrawingCommand { get; }
        Color DrawingColor { get; set; }
        DrawingToolsLineThicknessEnum DrawingThickness { get; set; }
        DrawingTool DrawingTool { get; set; }
        event Action<DrawingTool> DrawingToolChanged;
        /// <summary>
        /// The Is...Visible flags are read-only to callers, while the matching Is...Enabled flags
        /// further down are settable, so visibility and enabled state are controlled separately.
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
        /// Each group has its own SelectedToolChanged event, separate from DrawingToolChanged here.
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

        /* Methods */
        void AddViewPort(ViewPort viewPort, IVideoViewVM videoViewA);
        void Reset();
        /// <summary>
        /// Takes a DrawingTool value rather than an IDrawingToolVM wrapper.
        /// </summary>
        void ToggleDrawingTool(DrawingTool tool);
    }
}
