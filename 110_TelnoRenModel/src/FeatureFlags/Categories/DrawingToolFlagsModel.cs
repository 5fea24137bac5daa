/*
 * Holds one observable visibility switch for each drawing tool, all starting as true, and sets
 * them from a licence's boolean features when SubscribeFlags is called. Consumers read or observe
 * the exposed properties, while only the private ObservableProperty fields behind them are
 * assigned. SubscribeFlags can run any number of times before Dispose, and each call rewrites all
 * seventeen values from the licence it is given. Dispose releases every switch once and turns
 * later SubscribeFlags calls into no-ops.
 */
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;

using MelraLin.Utils.Rx;

namespace TelnoRen.Model.FeatureFlags.Categories;

/// <summary>
/// Exposes seventeen boolean switches. Each public property returns its private field, so anyone
/// holding a property sees the values that SubscribeFlags later assigns to it.
/// </summary>
public sealed class DrawingToolFlagsModel : IDrawingToolFlagsModel
{
    public IObservableProperty<bool> IsEraserVisible => _isEraserVisible;
    public IObservableProperty<bool> IsTrashVisible => _isTrashVisible;
    public IObservableProperty<bool> IsColorVisible => _isColorVisible;
    public IObservableProperty<bool> IsLineVisible => _isLineVisible;
    public IObservableProperty<bool> IsLineThicknessVisible => _isLineThicknessVisible;
    public IObservableProperty<bool> IsArrowsVisible => _isArrowsVisible;
    public IObservableProperty<bool> IsFreeHandVisible => _isFreeHandVisible;
    public IObservableProperty<bool> IsCircleVisible => _isCircleVisible;
    public IObservableProperty<bool> IsRectangleVisible => _isRectangleVisible;
    public IObservableProperty<bool> IsAngleVisible => _isAngleVisible;
    public IObservableProperty<bool> IsTextVisible => _isTextVisible;
    public IObservableProperty<bool> IsMeasureVisible => _isMeasureVisible;
    public IObservableProperty<bool> IsZoomVisible => _isZoomVisible;
    public IObservableProperty<bool> IsZoomAllVisible => _isZoomAllVisible;
    public IObservableProperty<bool> IsSwayFigureVisible=> _isSwayFigureVisible;
    public IObservableProperty<bool> IsSelectVisible => _isSelectVisible;
    public IObservableProperty<bool> IsUndoVisible => _isUndoVisible;

    /// <summary>
    /// Every switch starts at true, so before the first SubscribeFlags call every tool reads as
    /// visible.
    /// </summary>
    private readonly ObservableProperty<bool> _isEraserVisible = new(true);
    private readonly ObservableProperty<bool> _isTrashVisible = new(true);
    private readonly ObservableProperty<bool> _isColorVisible = new(true);
    private readonly ObservableProperty<bool> _isLineVisible = new(true);
    private readonly ObservableProperty<bool> _isLineThicknessVisible = new(true);
    private readonly ObservableProperty<bool> _isArrowsVisible = new(true);
    private readonly ObservableProperty<bool> _isFreeHandVisible = new(true);
    private readonly ObservableProperty<bool> _isCircleVisible = new(true);
    private readonly ObservableProperty<bool> _isRectangleVisible = new(true);
    private readonly ObservableProperty<bool> _isAngleVisible = new(true);
    private readonly ObservableProperty<bool> _isTextVisible = new(true);
    private readonly ObservableProperty<bool> _isMeasureVisible = new(true);
    private readonly ObservableProperty<bool> _isZoomVisible = new(true);
    private readonly ObservableProperty<bool> _isZoomAllVisible = new(true);
    private readonly ObservableProperty<bool> _isSwayFigureVisible = new(true);
    private readonly ObservableProperty<bool> _isSelectVisible = new(true);
    private readonly ObservableProperty<bool> _isUndoVisible = new(true);

    /// <summary>
    /// Set by Dispose, even when one of the property disposals throws. Both public methods return
    /// at once when it is true.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Copies the licence values once per call rather than keeping a link to the licence, so a
    /// changed licence only takes effect after SubscribeFlags is called again with it.
    /// </summary>
    public void SubscribeFlags(MotionCatalystLicense license)
    {
        if (_isDisposed)
        {
            return;
        }

        // The second argument is the value used when the licence has no entry for the tool. It is
        // true on all seventeen lines, so only an explicit false entry hides a tool. For example,
        // a licence whose only drawing entry sets Trash to false leaves sixteen tools visible.
        _isEraserVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.Eraser, true);
        _isTrashVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.Trash, true);
        _isColorVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.Color, true);
        _isLineVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.Line, true);
        _isLineThicknessVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.LineThickness, true);
        _isArrowsVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.Arrows, true);
        _isFreeHandVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.FreeHand, true);
        _isCircleVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.Circle, true);
        _isRectangleVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.Rectangle, true);
        _isAngleVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.Angle, true);
        _isTextVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.Text, true);
        _isMeasureVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.Measure, true);
        _isZoomVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.Zoom, true);
        _isZoomAllVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.ZoomAll, true);
        _isSwayFigureVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.SwayFigure, true);
        _isSelectVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.Select, true);
        _isUndoVisible.Value = license.Features.GetBooleanFeature(FlagDrawingToolEnum.Undo, true);
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally block marks the object disposed even when a property's Dispose throws. In
        // that case the properties after the failing one stay undisposed, and a repeat call stops
        // at the guard instead of retrying them.
        try
        {
            _isEraserVisible.Dispose();
            _isTrashVisible.Dispose();
            _isColorVisible.Dispose();
            _isLineVisible.Dispose();
            _isLineThicknessVisible.Dispose();
            _isArrowsVisible.Dispose();
            _isFreeHandVisible.Dispose();
            _isCircleVisible.Dispose();
            _isRectangleVisible.Dispose();
            _isAngleVisible.Dispose();
            _isTextVisible.Dispose();
            _isMeasureVisible.Dispose();
            _isZoomVisible.Dispose();
            _isZoomAllVisible.Dispose();
            _isSwayFigureVisible.Dispose();
            _isSelectVisible.Dispose();
            _isUndoVisible.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
