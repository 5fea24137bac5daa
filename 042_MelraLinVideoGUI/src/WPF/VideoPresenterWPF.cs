/*
 * Base WPF element for showing video. Derived classes take frames and clear requests and hand over
 * a render source through RenderSourceChanged, which stores it, requests a new layout pass and
 * redraw, and raises RenderSourceUpdated. Layout sizes the element to the render source, and
 * OnRender draws the source over the full render size. It also keeps rotate and scale transforms,
 * exposed as dependency properties, that follow the mirror, flip and rotation settings of the
 * current processing transforms so external overlay elements can match the video.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using MelraLin.Video.Core;
using MelraLin.WpfFramework.Helpers;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.GUI.WPF;

public abstract class VideoPresenterWPF : FrameworkElement, IVideoPresenter
{
    public static readonly DependencyProperty ExternalElementsLayoutTransformProperty =
        For<VideoPresenterWPF>.Register(o => o.ExternalElementsLayoutTransform, null);

    public static readonly DependencyProperty ExternalElementsScaleTransformProperty =
        For<VideoPresenterWPF>.Register(o => o.ExternalElementsScaleTransform, null);

    private readonly RotateTransform _externalLayoutRotateTransform = new();

    private readonly ScaleTransform _externalLayoutScaleTransform = new();

    private readonly TransformGroup _externalLayoutTransformGroup = new();
    private bool _isDisposed;

    private ImageProcessingTransforms? _externalOverlaysTransforms;
    private IRenderSource? _renderSource;

    protected VideoPresenterWPF()
    {
        RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        _externalLayoutRotateTransform.CenterX = 0.5;
        _externalLayoutRotateTransform.CenterY = 0.5;
        // Within the group, rotation is applied before scaling.
        _externalLayoutTransformGroup.Children.Add(_externalLayoutRotateTransform);
        _externalLayoutTransformGroup.Children.Add(_externalLayoutScaleTransform);

        ExternalElementsLayoutTransform = _externalLayoutTransformGroup;
        ExternalElementsScaleTransform = _externalLayoutScaleTransform;

        // Deferred to the dispatcher so the initial transforms are applied after construction;
        // with no settings yet this gives 0 degrees and scale 1.
        Dispatcher.BeginInvoke(new Action(UpdateExternalOverlaysTransforms));
    }

    public Transform? ExternalElementsLayoutTransform
    {
        get => (Transform?)GetValue(ExternalElementsLayoutTransformProperty);
        set => SetValue(ExternalElementsLayoutTransformProperty, value);
    }

    public Transform? ExternalElementsScaleTransform
    {
        get => (Transform?)GetValue(ExternalElementsScaleTransformProperty);
        set => SetValue(ExternalElementsScaleTransformProperty, value);
    }
    
    public event Action? RenderSourceUpdated;

    protected void RenderSourceChanged(IRenderSource? renderSource)
    {
        _renderSource = renderSource;
        InvalidateMeasure();
        InvalidateVisual();
        RenderSourceUpdated?.Invoke();
    }


    public abstract void NotifyNewFrame(Ref<IVideoFrame> videoFrame, bool canDelayCopy);

    public abstract void NotifyClear();

    public virtual void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
        }
        finally
        {
            _isDisposed = true;
        }
    }

    protected void UpdateExternalOverlaysTransforms(ImageProcessingTransforms? value)
    {
        // Calls from other threads are re-queued on the UI thread at Render priority, because the
        // transform objects belong to that thread.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(() => { UpdateExternalOverlaysTransforms(value); }, DispatcherPriority.Render);

            return;
        }

        var localValue = _externalOverlaysTransforms;
        // An equal value is skipped. A null current value always falls through, so a null update
        // still reapplies the defaults.
        if (localValue != null && localValue.Equals(value))
            return;

        _externalOverlaysTransforms = value;
        UpdateExternalOverlaysTransforms();
    }


    protected override Size MeasureOverride(Size constraintSize)
        => MeasureArrangeHelper(constraintSize);

    protected override Size ArrangeOverride(Size arrangeSize) =>
        MeasureArrangeHelper(arrangeSize);

    private Size MeasureArrangeHelper(Size availableSize)
    {
        if (_isDisposed)
        {
            return base.MeasureOverride(availableSize);
        }

        // The element asks for exactly the render source size whatever space is offered, and for
        // zero size when there is no source.
        return _renderSource != null
            ? _renderSource.Size
            : new Size(0, 0);
    }

    protected override void OnRender(DrawingContext dc)
    {
        if (_isDisposed)
            return;


        this._renderSource?.Draw(dc, new Rect(new Point(), RenderSize));
    }

    private void UpdateExternalOverlaysTransforms()
    {
        var mirrorValue = _externalOverlaysTransforms?.Mirror == true
            ? -1
            : 1;

        var flipValue = _externalOverlaysTransforms?.Flip == true
            ? -1
            : 1;

        var rotation = _externalOverlaysTransforms?.RotateFilter?.Degrees ?? 0d;

        // The C# remainder keeps the sign: 450 becomes 90, while -90 stays -90.
        rotation %= 360;

        _externalLayoutRotateTransform.Angle = rotation;
        // Mirror sets ScaleX to -1 and flip sets ScaleY to -1; without them both stay 1.
        _externalLayoutScaleTransform.ScaleX = mirrorValue;
        _externalLayoutScaleTransform.ScaleY = flipValue;
        _externalLayoutScaleTransform.CenterX = 0.5;
        _externalLayoutScaleTransform.CenterY = 0.5;
        _externalLayoutRotateTransform.CenterX = 0.5;
        _externalLayoutRotateTransform.CenterY = 0.5;
    }
}
