using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories;

/// <summary>
/// Feature flags for drawing tool menu system and navigation features.
/// Controls visibility of drawing tools, navigation tools, undo functionality, and task-specific drawing capabilities.
/// </summary>
public interface IDrawingToolFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Controls visibility of the "ERASER" menu option.
    /// </summary>
    IObservableProperty<bool> IsEraserVisible { get; }

    /// <summary>
    /// Controls visibility of the "TRASH" menu option.
    /// </summary>
    IObservableProperty<bool> IsTrashVisible { get; }

    /// <summary>
    /// Controls visibility of the "COLOR" menu option.
    /// </summary>
    IObservableProperty<bool> IsColorVisible { get; }

    /// <summary>
    /// Controls visibility of the "LINE" menu option.
    /// </summary>
    IObservableProperty<bool> IsLineVisible { get; }

    /// <summary>
    /// Controls visibility of the "LINE THICKNESS" menu option.
    /// </summary>
    IObservableProperty<bool> IsLineThicknessVisible { get; }

    /// <summary>
    /// Controls visibility of the "ARROW" submenu.
    /// </summary>
    IObservableProperty<bool> IsArrowsVisible { get; }

    /// <summary>
    /// Controls visibility of the "FREE HAND" menu option.
    /// </summary>
    IObservableProperty<bool> IsFreeHandVisible { get; }

    /// <summary>
    /// Controls visibility of the "CIRCLE" menu option.
    /// </summary>
    IObservableProperty<bool> IsCircleVisible { get; }

    /// <summary>
    /// Controls visibility of the "RECTANGLE" menu option.
    /// </summary>
    IObservableProperty<bool> IsRectangleVisible { get; }

    /// <summary>
    /// Controls visibility of the "ANGLE" menu option.
    /// </summary>
    IObservableProperty<bool> IsAngleVisible { get; }

    /// <summary>
    /// Controls visibility of the "TEXT" menu option.
    /// </summary>
    IObservableProperty<bool> IsTextVisible { get; }

    /// <summary>
    /// Controls visibility of the "MEASURE" menu option.
    /// </summary>
    IObservableProperty<bool> IsMeasureVisible { get; }

    /// <summary>
    /// Controls visibility of the "ZOOM" menu option.
    /// </summary>
    IObservableProperty<bool> IsZoomVisible { get; }

    /// <summary>
    /// Controls visibility of the "ZOOM TO ALL" menu option.
    /// </summary>
    IObservableProperty<bool> IsZoomAllVisible { get; }

    /// <summary>
    /// Controls visibility of the "SWAY SENSOR FIGURE" menu option.
    /// </summary>
    IObservableProperty<bool> IsSwayFigureVisible { get; }

    /// <summary>
    /// Controls visibility of the "SELECT" menu option.
    /// </summary>
    IObservableProperty<bool> IsSelectVisible { get; }

    /// <summary>
    /// Controls visibility of the "UNDO" menu option.
    /// </summary>
    IObservableProperty<bool> IsUndoVisible { get; }
}
