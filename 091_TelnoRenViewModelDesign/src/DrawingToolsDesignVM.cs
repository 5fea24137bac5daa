/*
 * Design-time drawing toolbar view model with fixed sample state. Every tool button reports
 * visible, Line is the selected tool, and yellow is the colour. Only DrawingColor raises
 * PropertyChanged; the other settable properties change silently. The methods do nothing, so a
 * designer can bind to the toolbar without any drawing surface behind it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed class DrawingToolsDesignVM : IDrawingToolsVM
{
    /// <summary>
    /// Backing value for DrawingColor, so that its setter can raise a change notification.
    /// </summary>
    private           Color _drawingColor;

    public DrawingToolsDesignVM ()
    {
        // Line is the tool that starts out selected.
        DrawingTool        = DrawingTool.Line;
        LineToolsGroupVM   = new LineToolsGroupDesignVM();
        ArrowToolsGroupVM  = new ArrowToolsGroupDesignVM();
        // Goes through the property setter, so PropertyChanged already fires here, before any view
        // has subscribed.
        DrawingColor       = Colors.Yellow;
    }

    /// <summary>
    /// Fixed true, so a bound Undo button shows as enabled.
    /// </summary>
    public bool CanUndo => true;
    /// <summary>
    /// The null-forgiving operator hands bindings a null command; the declared non-null type only
    /// quiets the compiler.
    /// </summary>
    public ICommand ClearDrawingsCommand => null!;
    public ICommand UndoDrawingCommand => null!;

    public Color DrawingColor
    {
        get { return this._drawingColor; }
        // Raises PropertyChanged on every set, even when the colour is unchanged.
        set { this._drawingColor = value; OnPropertyChanged (); }
    }
    public DrawingToolsLineThicknessEnum DrawingThickness { get; set; }
    public DrawingTool                   DrawingTool      { get; set; }
    /// <summary>
    /// Every Is...Visible flag is a constant true, so the designer shows every tool button at once.
    /// </summary>
    public bool                          IsSelectVisible => true;
    public bool                          IsUndoVisible => true;
    public bool                          IsEraserVisible => true;
    public bool                          IsTrashVisible => true;
    public bool                          IsLineVisible => true;
    public bool                          IsArrowsVisible => true;
    public bool                          IsFreeHandVisible => true;
    public bool                          IsCircleVisible => true;
    public bool                          IsRectangleVisible => true;
    public bool                          IsSwayFigureVisible => true;
    public bool                          IsAngleVisible => true;
    public bool                          IsTextVisible => true;
    public bool                          IsMeasureVisible => true;
    /// <summary>
    /// Line and arrow groups are set in the constructor.
    /// </summary>
    public IDrawingToolsGroupVM          LineToolsGroupVM { get; set; }
    public IDrawingToolsGroupVM          ArrowToolsGroupVM { get; set; }
    public IDrawingToolsGroupVM          MeasureToolsGroupVM { get; set; }
    public bool                          IsLineToolGroupEnabled { get; set; }
    public bool                          IsArrowToolGroupEnabled { get; set; }
    public bool                          IsMeasureToolGroupEnabled { get; set; }
    public bool                          ShowSwayTool { get; private set; }
    public bool                          IsTextEnabled { get; set; }
    public bool                          IsSelectEnabled { get; set; }
    public bool                          IsEraserEnabled { get; set; }
    public bool                          IsAngleEnabled { get; set; }
    public bool                          IsCircleEnabled { get; set; }
    public bool                          IsRectangleEnabled { get; set; }
    public bool                          IsSwayEnabled { get; set; }
    public bool                          IsFreehandEnabled { get; set; }
    public bool                          IsZoomEnabled { get; set; }
    public void AddViewPort (ViewPort viewPort, IVideoViewVM videoViewA)
    {
    }

    public void Reset ()
    {
    }

    public void ToggleDrawingTool (DrawingTool tool)
    {
    }

    public event Action<DrawingTool> DrawingToolChanged;
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so DrawingColor's setter reports
    /// "DrawingColor" without passing it.
    /// </summary>
    private void OnPropertyChanged ([CallerMemberName] string? propertyName = null)
    {
        this.PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
    }
}
