/*
 * Attaches to a viewport element and turns its left-button gestures into play or stop, panning and
 * rubber-band zoom on a ZoomAndPanControl, while keeping a minimap and quick-zoom buttons in step
 * with that control. Mouse down picks the gesture: a checked selection toggle or a held Shift
 * starts a zoom rectangle, and any other press becomes a pending click that turns into a pan once
 * the cursor passes a threshold. Mouse up then runs the play or stop command, ends the pan, or
 * zooms to the rectangle. The minimap rectangle is recomputed from the control's scale, offsets
 * and sizes whenever one of them changes, and dragging that rectangle or clicking the minimap
 * background writes offsets back to the control. Handlers are hooked on Loaded and removed on
 * Unloaded or detach, so the parts named by the dependency properties need to be set by the time
 * the viewport loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MelraLin.WpfFramework.Controls.ZoomAndPan;
using Microsoft.Xaml.Behaviors;
using Vector = System.Windows.Vector;

namespace MelraLin.WpfFramework.Behaviors;

/// <summary>
/// Behavior whose dependency properties name the parts it drives; the handlers check most parts for
/// null and skip the features that need a missing part.
/// </summary>
public sealed class ZoomPanViewportBehavior : Behavior<FrameworkElement>
{
    /// <summary>
    /// Distance in device-independent pixels, measured in the associated element, that the cursor
    /// must move from the press point before a pending click becomes a pan; a move of exactly 5
    /// still counts as a click.
    /// </summary>
    private const double DragThreshold = 5.0;
    /// <summary>
    /// Multiplier for quick zoom in and divisor for quick zoom out, so one in followed by one out
    /// returns to the same scale, e.g. 2.0 to 3.0 and back to 2.0.
    /// </summary>
    private const double QuickZoomFactor = 1.5;
    /// <summary>
    /// Fallback minimap canvas size, used whenever the canvas has not been laid out yet and reports
    /// a zero width or height.
    /// </summary>
    private const double DefaultMinimapWidth = 132.0;
    private const double DefaultMinimapHeight = 82.0;
    /// <summary>
    /// Smallest width and height of the minimap viewport rectangle, so it stays visible and can
    /// still be grabbed at high zoom.
    /// </summary>
    private const double MinViewportRectSize = 4.0;
    /// <summary>
    /// A zoom selection must be strictly wider and taller than this, in element pixels; otherwise
    /// mouse up only clears it and does not zoom.
    /// </summary>
    private const double MinSelectionSize = 10.0;
    /// <summary>
    /// The minimap shows only when the visible content span is under 99 percent of the content on
    /// either axis, so it stays hidden at a full fit or just under one.
    /// </summary>
    private const double ZoomedInThreshold = 0.99;
    /// <summary>
    /// Scale applied to the play or stop icon while the button is held, shrinking it to 90 percent
    /// about its centre.
    /// </summary>
    private const double PressedScaleFactor = 0.90;

    /// <summary>
    /// Gesture state of the left button in the viewport; preview mouse down sets it, and preview
    /// mouse up returns it to Idle whenever a gesture is found.
    /// </summary>
    private enum ViewportInputState
    {
        Idle,
        ClickPending,
        Panning,
        SelectingZoomRect
    }

    /// <summary>
    /// Also read by the overlay visibility logic, so an active zoom selection hides the stop icon.
    /// </summary>
    private ViewportInputState _inputState = ViewportInputState.Idle;
    /// <summary>
    /// Press point relative to the associated element, used for the drag threshold and as the fixed
    /// corner of the selection rectangle.
    /// </summary>
    private Point _mouseDownPosition;
    /// <summary>
    /// Press point relative to the ZoomAndPanControl; panning and selection zoom measure their
    /// deltas from this point rather than from the element.
    /// </summary>
    private Point _mouseDownViewportPosition;
    /// <summary>
    /// Content offsets captured at press time; each pan step sets the offset from this base plus
    /// the total drag, so small moves do not build up error.
    /// </summary>
    private Point _mouseDownContentOffset;
    /// <summary>
    /// Content coordinate under the cursor at press time, found as offset plus viewport position
    /// divided by scale.
    /// </summary>
    private Point _mouseDownContentPosition;
    /// <summary>
    /// Content coordinate most recently under the cursor; the quick-zoom buttons zoom about this
    /// point, so it is refreshed on mouse down and on moves outside the chrome.
    /// </summary>
    private Point _lastCursorContentPosition;
    /// <summary>
    /// True between a press and a release on the minimap viewport rectangle; kept apart from the
    /// viewport gesture state because the minimap handles its own mouse events.
    /// </summary>
    private bool _isDraggingViewportRect;
    /// <summary>
    /// Minimap canvas point and content offsets at the start of a viewport-rectangle drag; each
    /// move sets the offsets from these values plus the scaled total delta.
    /// </summary>
    private Point _viewportDragStart;
    private double _viewportDragStartOffsetX;
    private double _viewportDragStartOffsetY;

    /// <summary>
    /// Control whose scale and offsets are read and written; its change events drive minimap
    /// updates and are hooked to the instance set when SubscribeEvents runs.
    /// </summary>
    public static readonly DependencyProperty ZoomAndPanControlProperty =
        DependencyProperty.Register(
            nameof(ZoomAndPanControl),
            typeof(ZoomAndPanControl),
            typeof(ZoomPanViewportBehavior));

    public ZoomAndPanControl ZoomAndPanControl
    {
        get => (ZoomAndPanControl)GetValue(ZoomAndPanControlProperty);
        set => SetValue(ZoomAndPanControlProperty, value);
    }

    /// <summary>
    /// Border that hosts the minimap; the minimap update switches its visibility, and hovering it
    /// counts as chrome.
    /// </summary>
    public static readonly DependencyProperty MinimapBorderProperty =
        DependencyProperty.Register(
            nameof(MinimapBorder),
            typeof(Border),
            typeof(ZoomPanViewportBehavior));

    public Border MinimapBorder
    {
        get => (Border)GetValue(MinimapBorderProperty);
        set => SetValue(MinimapBorderProperty, value);
    }

    /// <summary>
    /// Minimap surface whose background presses recentre the view; click positions are taken
    /// relative to it.
    /// </summary>
    public static readonly DependencyProperty MinimapGridProperty =
        DependencyProperty.Register(
            nameof(MinimapGrid),
            typeof(Grid),
            typeof(ZoomPanViewportBehavior));

    public Grid MinimapGrid
    {
        get => (Grid)GetValue(MinimapGridProperty);
        set => SetValue(MinimapGridProperty, value);
    }

    /// <summary>
    /// Rectangle on the minimap that marks the visible part of the content; it is sized and placed
    /// in canvas coordinates and can be dragged.
    /// </summary>
    public static readonly DependencyProperty MinimapViewportRectProperty =
        DependencyProperty.Register(
            nameof(MinimapViewportRect),
            typeof(Rectangle),
            typeof(ZoomPanViewportBehavior));

    public Rectangle MinimapViewportRect
    {
        get => (Rectangle)GetValue(MinimapViewportRectProperty);
        set => SetValue(MinimapViewportRectProperty, value);
    }

    /// <summary>
    /// Canvas that holds the minimap viewport rectangle; its actual size sets the minimap scale.
    /// </summary>
    public static readonly DependencyProperty MinimapViewportCanvasProperty =
        DependencyProperty.Register(
            nameof(MinimapViewportCanvas),
            typeof(Canvas),
            typeof(ZoomPanViewportBehavior));

    public Canvas MinimapViewportCanvas
    {
        get => (Canvas)GetValue(MinimapViewportCanvasProperty);
        set => SetValue(MinimapViewportCanvasProperty, value);
    }

    /// <summary>
    /// Canvas that is shown only while a zoom selection is being dragged.
    /// </summary>
    public static readonly DependencyProperty ZoomSelectionCanvasProperty =
        DependencyProperty.Register(
            nameof(ZoomSelectionCanvas),
            typeof(Canvas),
            typeof(ZoomPanViewportBehavior));

    public Canvas ZoomSelectionCanvas
    {
        get => (Canvas)GetValue(ZoomSelectionCanvasProperty);
        set => SetValue(ZoomSelectionCanvasProperty, value);
    }

    /// <summary>
    /// Rubber-band rectangle placed through Canvas attached properties using points relative to the
    /// associated element; it is reset to zero size after each selection.
    /// </summary>
    public static readonly DependencyProperty ZoomSelectionRectProperty =
        DependencyProperty.Register(
            nameof(ZoomSelectionRect),
            typeof(Rectangle),
            typeof(ZoomPanViewportBehavior));

    public Rectangle ZoomSelectionRect
    {
        get => (Rectangle)GetValue(ZoomSelectionRectProperty);
        set => SetValue(ZoomSelectionRectProperty, value);
    }

    /// <summary>
    /// When checked, a plain press starts a zoom selection instead of a click or pan, and the stop
    /// icon stays hidden while playing.
    /// </summary>
    public static readonly DependencyProperty ZoomSelectionToggleProperty =
        DependencyProperty.Register(
            nameof(ZoomSelectionToggle),
            typeof(ToggleButton),
            typeof(ZoomPanViewportBehavior));

    public ToggleButton ZoomSelectionToggle
    {
        get => (ToggleButton)GetValue(ZoomSelectionToggleProperty);
        set => SetValue(ZoomSelectionToggleProperty, value);
    }

    /// <summary>
    /// Icon shown on hover when not playing; it and StopIconOverlay must both be set for any
    /// overlay visibility change to happen.
    /// </summary>
    public static readonly DependencyProperty PlayIconOverlayProperty =
        DependencyProperty.Register(
            nameof(PlayIconOverlay),
            typeof(FrameworkElement),
            typeof(ZoomPanViewportBehavior));

    public FrameworkElement PlayIconOverlay
    {
        get => (FrameworkElement)GetValue(PlayIconOverlayProperty);
        set => SetValue(PlayIconOverlayProperty, value);
    }

    public static readonly DependencyProperty StopIconOverlayProperty =
        DependencyProperty.Register(
            nameof(StopIconOverlay),
            typeof(FrameworkElement),
            typeof(ZoomPanViewportBehavior));

    public FrameworkElement StopIconOverlay
    {
        get => (FrameworkElement)GetValue(StopIconOverlayProperty);
        set => SetValue(StopIconOverlayProperty, value);
    }

    /// <summary>
    /// Executed with a null parameter when a click ends over the viewport while not playing;
    /// CanExecute is not consulted.
    /// </summary>
    public static readonly DependencyProperty PlayCommandProperty =
        DependencyProperty.Register(
            nameof(PlayCommand),
            typeof(ICommand),
            typeof(ZoomPanViewportBehavior));

    public ICommand PlayCommand
    {
        get => (ICommand)GetValue(PlayCommandProperty);
        set => SetValue(PlayCommandProperty, value);
    }

    /// <summary>
    /// Executed with a null parameter when a click ends over the viewport while playing.
    /// </summary>
    public static readonly DependencyProperty StopCommandProperty =
        DependencyProperty.Register(
            nameof(StopCommand),
            typeof(ICommand),
            typeof(ZoomPanViewportBehavior));

    public ICommand StopCommand
    {
        get => (ICommand)GetValue(StopCommandProperty);
        set => SetValue(StopCommandProperty, value);
    }

    /// <summary>
    /// Chooses between play and stop, both for the overlay that is shown and for the command a
    /// click runs.
    /// </summary>
    public static readonly DependencyProperty IsPlayingProperty =
        DependencyProperty.Register(
            nameof(IsPlaying),
            typeof(bool),
            typeof(ZoomPanViewportBehavior));

    public bool IsPlaying
    {
        get => (bool)GetValue(IsPlayingProperty);
        set => SetValue(IsPlayingProperty, value);
    }

    /// <summary>
    /// Button that zooms in by QuickZoomFactor about the last cursor content position.
    /// </summary>
    public static readonly DependencyProperty QuickZoomInButtonProperty =
        DependencyProperty.Register(
            nameof(QuickZoomInButton),
            typeof(Button),
            typeof(ZoomPanViewportBehavior));

    public Button QuickZoomInButton
    {
        get => (Button)GetValue(QuickZoomInButtonProperty);
        set => SetValue(QuickZoomInButtonProperty, value);
    }

    /// <summary>
    /// Button that zooms out by QuickZoomFactor about the last cursor content position.
    /// </summary>
    public static readonly DependencyProperty QuickZoomOutButtonProperty =
        DependencyProperty.Register(
            nameof(QuickZoomOutButton),
            typeof(Button),
            typeof(ZoomPanViewportBehavior));

    public Button QuickZoomOutButton
    {
        get => (Button)GetValue(QuickZoomOutButtonProperty);
        set => SetValue(QuickZoomOutButtonProperty, value);
    }

    /// <summary>
    /// Counts as chrome: a press over it is ignored by the viewport gesture logic.
    /// </summary>
    public static readonly DependencyProperty ZoomControlsOverlayProperty =
        DependencyProperty.Register(
            nameof(ZoomControlsOverlay),
            typeof(FrameworkElement),
            typeof(ZoomPanViewportBehavior));

    public FrameworkElement ZoomControlsOverlay
    {
        get => (FrameworkElement)GetValue(ZoomControlsOverlayProperty);
        set => SetValue(ZoomControlsOverlayProperty, value);
    }

    /// <summary>
    /// Also counts as chrome for hover and press checks.
    /// </summary>
    public static readonly DependencyProperty QuickZoomPanelProperty =
        DependencyProperty.Register(
            nameof(QuickZoomPanel),
            typeof(FrameworkElement),
            typeof(ZoomPanViewportBehavior));

    public FrameworkElement QuickZoomPanel
    {
        get => (FrameworkElement)GetValue(QuickZoomPanelProperty);
        set => SetValue(QuickZoomPanelProperty, value);
    }

    /// <summary>
    /// Zoom relative to a fit of the whole content, written after a selection zoom; 1.0 means the
    /// content fits the control.
    /// </summary>
    public static readonly DependencyProperty ZoomProperty =
        DependencyProperty.Register(
            nameof(Zoom),
            typeof(double),
            typeof(ZoomPanViewportBehavior),
            new PropertyMetadata(1.0));

    public double Zoom
    {
        get => (double)GetValue(ZoomProperty);
        set => SetValue(ZoomProperty, value);
    }

    /// <summary>
    /// Set to ZoomFree after a selection zoom, alongside Zoom.
    /// </summary>
    public static readonly DependencyProperty ZoomModeProperty =
        DependencyProperty.Register(
            nameof(ZoomMode),
            typeof(MelraLin.MotionCatalyst.DomainModel.Analysis.VideoZoomModeEnum),
            typeof(ZoomPanViewportBehavior));

    public MelraLin.MotionCatalyst.DomainModel.Analysis.VideoZoomModeEnum ZoomMode
    {
        get => (MelraLin.MotionCatalyst.DomainModel.Analysis.VideoZoomModeEnum)GetValue(ZoomModeProperty);
        set => SetValue(ZoomModeProperty, value);
    }

    /// <summary>
    /// Hooks Loaded and Unloaded, and subscribes at once when the element is already loaded,
    /// because Loaded has already fired for it.
    /// </summary>
    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.Loaded += OnLoaded;
        AssociatedObject.Unloaded += OnUnloaded;

        if (AssociatedObject.IsLoaded)
        {
            SubscribeEvents();
        }
    }

    /// <summary>
    /// Removes the lifetime hooks and every part handler, so the behavior stops acting on the parts
    /// after detach.
    /// </summary>
    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.Loaded -= OnLoaded;
        AssociatedObject.Unloaded -= OnUnloaded;

        UnsubscribeEvents();
    }

    /// <summary>
    /// Draws the minimap right after subscribing, because no zoom or pan change may arrive to
    /// trigger a first update.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        SubscribeEvents();
        UpdateMinimapViewport();
    }

    /// <summary>
    /// Unhooks everything while the element is out of the tree; OnLoaded hooks the handlers again.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        UnsubscribeEvents();
    }

    /// <summary>
    /// Reads the part properties as they are at call time and skips null parts, while the
    /// associated element's handlers are always added. Preview events let the viewport decide a
    /// gesture before child elements see the press.
    /// </summary>
    private void SubscribeEvents()
    {
        if (ZoomAndPanControl != null)
        {
            ZoomAndPanControl.ContentScaleChanged += OnZoomPanChanged;
            ZoomAndPanControl.ContentOffsetXChanged += OnZoomPanChanged;
            ZoomAndPanControl.ContentOffsetYChanged += OnZoomPanChanged;
            ZoomAndPanControl.ContentViewportSizeChanged += OnZoomPanChanged;
            ZoomAndPanControl.ContentSizeChanged += OnZoomPanChanged;
        }

        // Only the background press is hooked here; the viewport rectangle has its own handlers,
        // and the background handler ignores presses that originate on it.
        if (MinimapGrid != null)
        {
            MinimapGrid.MouseLeftButtonDown += OnMinimapBackgroundClick;
        }

        if (MinimapViewportRect != null)
        {
            MinimapViewportRect.MouseLeftButtonDown += OnViewportRectMouseDown;
            MinimapViewportRect.MouseLeftButtonUp += OnViewportRectMouseUp;
            MinimapViewportRect.MouseMove += OnViewportRectMouseMove;
        }

        if (QuickZoomInButton != null)
        {
            QuickZoomInButton.Click += OnQuickZoomInClick;
        }

        if (QuickZoomOutButton != null)
        {
            QuickZoomOutButton.Click += OnQuickZoomOutClick;
        }

        AssociatedObject.MouseEnter += OnViewportMouseEnter;
        AssociatedObject.MouseLeave += OnViewportMouseLeave;
        AssociatedObject.PreviewMouseLeftButtonDown += OnViewportPreviewMouseDown;
        AssociatedObject.PreviewMouseMove += OnViewportPreviewMouseMove;
        AssociatedObject.PreviewMouseLeftButtonUp += OnViewportPreviewMouseUp;
    }

    /// <summary>
    /// Mirrors SubscribeEvents and likewise reads the part properties at call time.
    /// </summary>
    private void UnsubscribeEvents()
    {
        if (ZoomAndPanControl != null)
        {
            ZoomAndPanControl.ContentScaleChanged -= OnZoomPanChanged;
            ZoomAndPanControl.ContentOffsetXChanged -= OnZoomPanChanged;
            ZoomAndPanControl.ContentOffsetYChanged -= OnZoomPanChanged;
            ZoomAndPanControl.ContentViewportSizeChanged -= OnZoomPanChanged;
            ZoomAndPanControl.ContentSizeChanged -= OnZoomPanChanged;
        }

        if (MinimapGrid != null)
        {
            MinimapGrid.MouseLeftButtonDown -= OnMinimapBackgroundClick;
        }

        if (MinimapViewportRect != null)
        {
            MinimapViewportRect.MouseLeftButtonDown -= OnViewportRectMouseDown;
            MinimapViewportRect.MouseLeftButtonUp -= OnViewportRectMouseUp;
            MinimapViewportRect.MouseMove -= OnViewportRectMouseMove;
        }

        if (QuickZoomInButton != null)
        {
            QuickZoomInButton.Click -= OnQuickZoomInClick;
        }

        if (QuickZoomOutButton != null)
        {
            QuickZoomOutButton.Click -= OnQuickZoomOutClick;
        }

        AssociatedObject.MouseEnter -= OnViewportMouseEnter;
        AssociatedObject.MouseLeave -= OnViewportMouseLeave;
        AssociatedObject.PreviewMouseLeftButtonDown -= OnViewportPreviewMouseDown;
        AssociatedObject.PreviewMouseMove -= OnViewportPreviewMouseMove;
        AssociatedObject.PreviewMouseLeftButtonUp -= OnViewportPreviewMouseUp;
    }

    /// <summary>
    /// True when the cursor is over the zoom controls, the quick-zoom panel or the minimap; a
    /// missing part counts as not hovered.
    /// </summary>
    private bool IsMouseOverChrome()
    {
        return (ZoomControlsOverlay?.IsMouseOver ?? false) ||
               (QuickZoomPanel?.IsMouseOver ?? false) ||
               (MinimapBorder?.IsMouseOver ?? false);
    }

    /// <summary>
    /// Shows the play icon whenever the cursor is in the viewport and nothing is playing, even over
    /// chrome; while playing, the stop icon appears only in the viewport, off chrome and outside
    /// zoom mode. For example, playing with the selection toggle checked keeps both icons
    /// collapsed.
    /// </summary>
    private void UpdatePlayStopOverlayVisibility(bool isMouseInViewport)
    {
        if (PlayIconOverlay == null || StopIconOverlay == null)
        {
            return;
        }

        bool isOverChrome = IsMouseOverChrome();
        // Zoom mode covers both an active drag and an armed toggle, so Shift alone keeps the stop
        // icon showing until the drag starts.
        bool isInZoomMode = _inputState == ViewportInputState.SelectingZoomRect ||
                            (ZoomSelectionToggle?.IsChecked ?? false);

        if (IsPlaying)
        {
            PlayIconOverlay.Visibility = Visibility.Collapsed;
            StopIconOverlay.Visibility = isMouseInViewport && !isOverChrome && !isInZoomMode
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
        else
        {
            PlayIconOverlay.Visibility = isMouseInViewport
                ? Visibility.Visible
                : Visibility.Collapsed;
            StopIconOverlay.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Shrinks the icon that matches IsPlaying, or restores it by clearing the transform; this
    /// replaces any RenderTransform already set on that element.
    /// </summary>
    private void SetOverlayPressedState(bool isPressed)
    {
        FrameworkElement target = IsPlaying ? StopIconOverlay : PlayIconOverlay;
        if (target == null)
        {
            return;
        }

        if (isPressed)
        {
            // A centre origin makes the icon shrink in place instead of toward its top-left
            // corner.
            target.RenderTransformOrigin = new Point(0.5, 0.5);
            target.RenderTransform = new ScaleTransform(PressedScaleFactor, PressedScaleFactor);
        }
        else
        {
            target.RenderTransform = null;
        }
    }

    private void OnViewportMouseEnter(object sender, MouseEventArgs e)
    {
        UpdatePlayStopOverlayVisibility(isMouseInViewport: true);
    }

    private void OnViewportMouseLeave(object sender, MouseEventArgs e)
    {
        UpdatePlayStopOverlayVisibility(isMouseInViewport: false);
    }

    /// <summary>
    /// Starts a gesture unless the press is over chrome; in that case the state is reset and the
    /// event is left unhandled so the chrome controls receive it.
    /// </summary>
    private void OnViewportPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (IsMouseOverChrome())
        {
            _inputState = ViewportInputState.Idle;
            return;
        }

        // Positions are captured relative to both the element and the control, because the
        // threshold and the selection drawing use the first while the pan and zoom math use the
        // second.
        _mouseDownPosition = e.GetPosition(AssociatedObject);

        if (ZoomAndPanControl != null)
        {
            _mouseDownViewportPosition = e.GetPosition(ZoomAndPanControl);
            _mouseDownContentOffset = new Point(ZoomAndPanControl.ContentOffsetX, ZoomAndPanControl.ContentOffsetY);
            // Example: offset (100, 50), scale 2 and a press at (40, 20) in the control give the
            // content point (120, 60).
            _mouseDownContentPosition = new Point(
                _mouseDownContentOffset.X + _mouseDownViewportPosition.X / ZoomAndPanControl.ContentScale,
                _mouseDownContentOffset.Y + _mouseDownViewportPosition.Y / ZoomAndPanControl.ContentScale);
            _lastCursorContentPosition = _mouseDownContentPosition;
        }

        // Either Shift key turns a plain press into a zoom selection, the same as a checked
        // toggle.
        bool isShiftHeld = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        bool isZoomToolActive = (ZoomSelectionToggle?.IsChecked ?? false) || isShiftHeld;

        if (isZoomToolActive)
        {
            _inputState = ViewportInputState.SelectingZoomRect;

            if (ZoomSelectionCanvas != null)
            {
                ZoomSelectionCanvas.Visibility = Visibility.Visible;
            }

            // Capture keeps moves and the release coming to the element if the drag leaves it.
            AssociatedObject.CaptureMouse();
        }
        else
        {
            // A plain press is not yet a click; the icon looks pressed, and the move handler
            // decides whether the press becomes a pan.
            _inputState = ViewportInputState.ClickPending;
            SetOverlayPressedState(true);
        }

        // Marking the tunnelling press handled stops it from reaching content under the viewport.
        e.Handled = true;
    }

    /// <summary>
    /// Refreshes the cursor anchor and the overlay on every move, then advances the current
    /// gesture. Moves over chrome with no gesture stop after the overlay update, but a gesture
    /// already under way keeps being tracked when the cursor crosses chrome.
    /// </summary>
    private void OnViewportPreviewMouseMove(object sender, MouseEventArgs e)
    {
        // The cursor anchor is tracked on every move off chrome, whatever the gesture state is, and
        // a zero scale is skipped to avoid dividing by it.
        if (ZoomAndPanControl != null && ZoomAndPanControl.ContentScale > 0 && !IsMouseOverChrome())
        {
            Point cursorInViewport = e.GetPosition(ZoomAndPanControl);
            _lastCursorContentPosition = new Point(
                ZoomAndPanControl.ContentOffsetX + cursorInViewport.X / ZoomAndPanControl.ContentScale,
                ZoomAndPanControl.ContentOffsetY + cursorInViewport.Y / ZoomAndPanControl.ContentScale);
        }

        UpdatePlayStopOverlayVisibility(AssociatedObject.IsMouseOver);

        if (IsMouseOverChrome() && _inputState == ViewportInputState.Idle)
        {
            return;
        }

        Point currentPosition = e.GetPosition(AssociatedObject);

        switch (_inputState)
        {
            case ViewportInputState.ClickPending:
            {
                // A pending click whose button is already up here is dropped rather than run.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    SetOverlayPressedState(false);
                    _inputState = ViewportInputState.Idle;
                    return;
                }

                // Example: a press at (10, 10) and a move to (13, 14) give length 5, which does
                // not exceed the threshold; (14, 14) gives about 5.66 and starts a pan.
                Vector delta = currentPosition - _mouseDownPosition;
                if (delta.Length > DragThreshold)
                {
                    SetOverlayPressedState(false);
                    _inputState = ViewportInputState.Panning;
                    // Capture is taken only at this point, so only real drags capture the mouse.
                    AssociatedObject.CaptureMouse();
                }
                break;
            }

            case ViewportInputState.Panning:
            {
                if (ZoomAndPanControl != null &&
                    ZoomAndPanControl.ContentScale > 0 &&
                    e.LeftButton == MouseButtonState.Pressed)
                {
                    // The whole drag since the press is divided by scale and subtracted from the
                    // press-time offset, so the content follows the cursor; e.g. a 60 pixel drag
                    // to the right at scale 2 lowers the X offset by 30 content units.
                    Vector currentVector = e.GetPosition(ZoomAndPanControl) - _mouseDownViewportPosition;

                    ZoomAndPanControl.ContentOffsetX =
                        _mouseDownContentOffset.X - currentVector.X / ZoomAndPanControl.ContentScale;

                    ZoomAndPanControl.ContentOffsetY =
                        _mouseDownContentOffset.Y - currentVector.Y / ZoomAndPanControl.ContentScale;
                }
                break;
            }

            case ViewportInputState.SelectingZoomRect:
            {
                // The rectangle is drawn from the fixed press corner to the cursor, in element
                // coordinates.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    UpdateZoomSelectionRect(_mouseDownPosition, currentPosition);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Finishes the gesture chosen on press and returns to Idle; the event is marked handled only
    /// when the gesture acted, so a click released over chrome passes through.
    /// </summary>
    private void OnViewportPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (_inputState == ViewportInputState.Idle)
        {
            return;
        }

        Point upPosition = e.GetPosition(AssociatedObject);
        bool handled = false;

        switch (_inputState)
        {
            case ViewportInputState.ClickPending:
            {
                SetOverlayPressedState(false);

                // A release over chrome cancels the click, so a press in the viewport released
                // over a panel runs neither command.
                if (!IsMouseOverChrome())
                {
                    if (IsPlaying)
                    {
                        StopCommand?.Execute(null);
                    }
                    else
                    {
                        PlayCommand?.Execute(null);
                    }
                    handled = true;
                }
                break;
            }

            case ViewportInputState.Panning:
            {
                AssociatedObject.ReleaseMouseCapture();
                handled = true;
                break;
            }

            case ViewportInputState.SelectingZoomRect:
            {
                if (ZoomSelectionCanvas != null)
                {
                    ZoomSelectionCanvas.Visibility = Visibility.Collapsed;
                }

                AssociatedObject.ReleaseMouseCapture();

                // Measured in element coordinates for the size test, while the zoom itself uses
                // control coordinates.
                var selection = GetSelectionRect(_mouseDownPosition, upPosition);

                if (selection.Width > MinSelectionSize &&
                    selection.Height > MinSelectionSize &&
                    ZoomAndPanControl != null &&
                    ZoomAndPanControl.ContentScale > 0)
                {
                    var upViewportPosition = e.GetPosition(ZoomAndPanControl);
                    // The zoom centre is the midpoint of the drag in the control, converted to
                    // content coordinates with the current offset and scale.
                    double centerVpX = (_mouseDownViewportPosition.X + upViewportPosition.X) / 2.0;
                    double centerVpY = (_mouseDownViewportPosition.Y + upViewportPosition.Y) / 2.0;

                    double dragDistX = Math.Abs(upViewportPosition.X - _mouseDownViewportPosition.X);
                    double dragDistY = Math.Abs(upViewportPosition.Y - _mouseDownViewportPosition.Y);

                    double scale = ZoomAndPanControl.ContentScale;
                    double panX = ZoomAndPanControl.ContentOffsetX;
                    double panY = ZoomAndPanControl.ContentOffsetY;

                    var contentCenterPoint = new Point(
                        panX + centerVpX / scale,
                        panY + centerVpY / scale);

                    // The dragged box in content units; the fit factor is the smaller of the two
                    // axis ratios so the whole box stays visible. Example: a 400 by 300 content
                    // viewport at scale 1 and a 100 by 50 drag give factors 4 and 6, so the new
                    // scale is 4.
                    double targetContentWidth = dragDistX / scale;
                    double targetContentHeight = dragDistY / scale;

                    double zoomX = ZoomAndPanControl.ContentViewportWidth / targetContentWidth;
                    double zoomY = ZoomAndPanControl.ContentViewportHeight / targetContentHeight;

                    double newAbsoluteScale = scale * Math.Min(zoomX, zoomY);

                    // The animation zooms about the selection centre, given in content
                    // coordinates.
                    ZoomAndPanControl.AnimatedZoomAboutPoint(newAbsoluteScale, contentCenterPoint);

                    // The same box is rebuilt around its centre and passed on so the bound Zoom
                    // and ZoomMode are updated.
                    var selectedContentRect = new Rect(
                        contentCenterPoint.X - targetContentWidth / 2.0,
                        contentCenterPoint.Y - targetContentHeight / 2.0,
                        targetContentWidth,
                        targetContentHeight);

                    UpdateZoomAfterSelectionZoom(selectedContentRect);
                }

                // Collapsing the rectangle to zero size stops it from appearing at its old size
                // when the canvas shows for the next selection.
                if (ZoomSelectionRect != null)
                {
                    ZoomSelectionRect.Width = 0;
                    ZoomSelectionRect.Height = 0;
                }

                handled = true;
                break;
            }
        }

        // Reset after every gesture, including a click that ended over chrome.
        _inputState = ViewportInputState.Idle;

        if (handled)
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Turns a content rectangle into the bound relative Zoom: the scale needed to fit the
    /// rectangle is clamped to the control's limits, then divided by the scale at which the whole
    /// content fits the control. Example: a fit scale of 0.5 and a target scale of 2 give Zoom 4.
    /// The starting scale is the control's ContentScale at call time.
    /// </summary>
    private void UpdateZoomAfterSelectionZoom(Rect contentRect)
    {
        if (ZoomAndPanControl == null)
        {
            return;
        }

        var content = ZoomAndPanControl.GetContent();
        if (content == null || content.ActualWidth <= 0 || content.ActualHeight <= 0)
        {
            return;
        }

        double maxZoomX = ZoomAndPanControl.ContentViewportWidth / contentRect.Width;
        double maxZoomY = ZoomAndPanControl.ContentViewportHeight / contentRect.Height;
        double newAbsoluteScale = ZoomAndPanControl.ContentScale * Math.Min(maxZoomX, maxZoomY);

        // Clamping keeps the reported Zoom within the range the control can reach.
        newAbsoluteScale = Math.Max(
            ZoomAndPanControl.MinContentScale,
            Math.Min(newAbsoluteScale, ZoomAndPanControl.MaxContentScale));

        // The fit uses the control's actual size in screen pixels, not its content viewport span.
        double viewportWidth = ZoomAndPanControl.ActualWidth;
        double viewportHeight = ZoomAndPanControl.ActualHeight;

        double scaleToFitX = viewportWidth / content.ActualWidth;
        double scaleToFitY = viewportHeight / content.ActualHeight;
        double scaleToFitBoth = Math.Min(scaleToFitX, scaleToFitY);

        // A zero fit scale, as when the control has no size yet, falls back to Zoom 1 instead of
        // dividing by zero.
        double newRelativeZoom = scaleToFitBoth > 0
            ? newAbsoluteScale / scaleToFitBoth
            : 1.0;

        // The mode is set before Zoom, so anything reacting to the Zoom change already sees free
        // zoom.
        ZoomMode = MelraLin.MotionCatalyst.DomainModel.Analysis.VideoZoomModeEnum.ZoomFree;
        Zoom = newRelativeZoom;
    }

    /// <summary>
    /// Moves and resizes the rubber band; without a rectangle, selection still works but shows no
    /// feedback.
    /// </summary>
    private void UpdateZoomSelectionRect(Point start, Point current)
    {
        if (ZoomSelectionRect == null)
        {
            return;
        }

        var rect = GetSelectionRect(start, current);

        Canvas.SetLeft(ZoomSelectionRect, rect.X);
        Canvas.SetTop(ZoomSelectionRect, rect.Y);
        ZoomSelectionRect.Width = rect.Width;
        ZoomSelectionRect.Height = rect.Height;
    }

    /// <summary>
    /// Normalises two corners into a rectangle with non-negative size so that dragging up or left
    /// works; e.g. (50, 80) to (20, 30) gives x 20, y 30, width 30 and height 50.
    /// </summary>
    private static Rect GetSelectionRect(Point start, Point end)
    {
        double x = Math.Min(start.X, end.X);
        double y = Math.Min(start.Y, end.Y);
        double width = Math.Abs(end.X - start.X);
        double height = Math.Abs(end.Y - start.Y);
        return new Rect(x, y, width, height);
    }

    private void OnZoomPanChanged(object sender, EventArgs e)
    {
        UpdateMinimapViewport();
    }

    /// <summary>
    /// Maps the visible content span onto the minimap. The content is scaled uniformly to fit the
    /// canvas and centred, and the viewport rectangle uses the same scale and padding. Example:
    /// content 1320 by 820 on a 132 by 82 canvas gives scale 0.1, and a 660 by 410 span at offset
    /// (200, 100) gives a 66 by 41 rectangle at (20, 10) with no padding.
    /// </summary>
    private void UpdateMinimapViewport()
    {
        if (ZoomAndPanControl == null ||
            MinimapViewportRect == null ||
            MinimapViewportCanvas == null ||
            MinimapBorder == null)
        {
            return;
        }

        var content = ZoomAndPanControl.GetContent();
        // With no content, or content not yet measured, the minimap is hidden rather than drawn at
        // a meaningless scale.
        if (content == null || content.ActualWidth <= 0 || content.ActualHeight <= 0)
        {
            MinimapBorder.Visibility = Visibility.Collapsed;
            return;
        }

        double contentWidth = content.ActualWidth;
        double contentHeight = content.ActualHeight;

        double mmCanvasWidth = MinimapViewportCanvas.ActualWidth;
        double mmCanvasHeight = MinimapViewportCanvas.ActualHeight;

        if (mmCanvasWidth <= 0 || mmCanvasHeight <= 0)
        {
            mmCanvasWidth = DefaultMinimapWidth;
            mmCanvasHeight = DefaultMinimapHeight;
        }

        double scaleX = mmCanvasWidth / contentWidth;
        double scaleY = mmCanvasHeight / contentHeight;
        // The smaller axis scale keeps the whole content inside the canvas; the other axis gets
        // padding.
        double uniformMapScale = Math.Min(scaleX, scaleY);

        double viewportWidth = ZoomAndPanControl.ContentViewportWidth;
        double viewportHeight = ZoomAndPanControl.ContentViewportHeight;

        // The floor applies only to size, so at deep zoom the rectangle can be larger than the
        // true span while its position still follows the offset.
        double rectWidth = Math.Max(MinViewportRectSize, viewportWidth * uniformMapScale);
        double rectHeight = Math.Max(MinViewportRectSize, viewportHeight * uniformMapScale);

        double rectLeft = ZoomAndPanControl.ContentOffsetX * uniformMapScale;
        double rectTop = ZoomAndPanControl.ContentOffsetY * uniformMapScale;

        double renderedWidth = contentWidth * uniformMapScale;
        double renderedHeight = contentHeight * uniformMapScale;

        // Half of the unused canvas on each axis; e.g. content 1000 by 1000 on a 132 by 82 canvas
        // gives scale 0.082, a rendered width of 82 and 25 pixels of left padding.
        double paddingLeft = (mmCanvasWidth - renderedWidth) / 2.0;
        double paddingTop = (mmCanvasHeight - renderedHeight) / 2.0;

        rectLeft += paddingLeft;
        rectTop += paddingTop;

        MinimapViewportRect.Width = rectWidth;
        MinimapViewportRect.Height = rectHeight;
        Canvas.SetLeft(MinimapViewportRect, rectLeft);
        Canvas.SetTop(MinimapViewportRect, rectTop);

        // Example: content 1000 wide with a 995 span is not zoomed in by width, since 995 is not
        // under 990.
        bool isZoomedIn = viewportWidth < contentWidth * ZoomedInThreshold ||
                          viewportHeight < contentHeight * ZoomedInThreshold;

        MinimapBorder.Visibility = isZoomedIn
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>
    /// Recentres the view on a press over the minimap background; presses that originate on the
    /// viewport rectangle are left to the drag handlers.
    /// </summary>
    private void OnMinimapBackgroundClick(object sender, MouseButtonEventArgs e)
    {
        if (ZoomAndPanControl == null)
        {
            return;
        }

        if (e.OriginalSource == MinimapViewportRect)
        {
            return;
        }

        Point minimapPosition = e.GetPosition(MinimapGrid);
        PanToMinimapPosition(minimapPosition);
        e.Handled = true;
    }

    /// <summary>
    /// Starts a minimap drag by recording the press point on the canvas and the current offsets,
    /// and captures the mouse on the rectangle so moves keep arriving while the cursor is off it.
    /// </summary>
    private void OnViewportRectMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (ZoomAndPanControl == null || MinimapViewportCanvas == null || MinimapViewportRect == null)
        {
            return;
        }

        _isDraggingViewportRect = true;
        _viewportDragStart = e.GetPosition(MinimapViewportCanvas);
        _viewportDragStartOffsetX = ZoomAndPanControl.ContentOffsetX;
        _viewportDragStartOffsetY = ZoomAndPanControl.ContentOffsetY;

        MinimapViewportRect.CaptureMouse();
        e.Handled = true;
    }

    /// <summary>
    /// Ends the drag only if one is active; a stray release on the rectangle is left unhandled.
    /// </summary>
    private void OnViewportRectMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (_isDraggingViewportRect && MinimapViewportRect != null)
        {
            _isDraggingViewportRect = false;
            MinimapViewportRect.ReleaseMouseCapture();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Moves the view by the total minimap drag, converted back to content units with the same
    /// uniform scale the minimap drawing uses. Example: at map scale 0.1, a 12 pixel drag to the
    /// right adds 120 to the starting X offset.
    /// </summary>
    private void OnViewportRectMouseMove(object sender, MouseEventArgs e)
    {
        if (!_isDraggingViewportRect || e.LeftButton != MouseButtonState.Pressed)
        {
            return;
        }

        if (ZoomAndPanControl == null || MinimapViewportCanvas == null)
        {
            return;
        }

        var content = ZoomAndPanControl.GetContent();
        if (content == null || content.ActualWidth <= 0 || content.ActualHeight <= 0)
        {
            return;
        }

        Point currentPosition = e.GetPosition(MinimapViewportCanvas);
        Vector delta = currentPosition - _viewportDragStart;

        double contentWidth = content.ActualWidth;
        double contentHeight = content.ActualHeight;
        double mmCanvasWidth = MinimapViewportCanvas.ActualWidth;
        double mmCanvasHeight = MinimapViewportCanvas.ActualHeight;

        // The same fallback size as the drawing keeps drag and display in proportion.
        if (mmCanvasWidth <= 0 || mmCanvasHeight <= 0)
        {
            mmCanvasWidth = DefaultMinimapWidth;
            mmCanvasHeight = DefaultMinimapHeight;
        }

        double scaleX = mmCanvasWidth / contentWidth;
        double scaleY = mmCanvasHeight / contentHeight;
        double uniformMapScale = Math.Min(scaleX, scaleY);

        double deltaScaleX = delta.X / uniformMapScale;
        double deltaScaleY = delta.Y / uniformMapScale;

        ZoomAndPanControl.ContentOffsetX = _viewportDragStartOffsetX + deltaScaleX;
        ZoomAndPanControl.ContentOffsetY = _viewportDragStartOffsetY + deltaScaleY;

        e.Handled = true;
    }

    /// <summary>
    /// Inverts the minimap mapping for a point: removes the centring padding, divides by the map
    /// scale, then subtracts half the viewport span so the point lands in the centre of the view.
    /// Example: with scale 0.1, no padding and a 660 by 410 span, a click at (50, 30) gives content
    /// (500, 300) and offsets (170, 95).
    /// </summary>
    private void PanToMinimapPosition(Point minimapPosition)
    {
        if (ZoomAndPanControl == null || MinimapViewportCanvas == null)
        {
            return;
        }

        var content = ZoomAndPanControl.GetContent();
        if (content == null || content.ActualWidth <= 0 || content.ActualHeight <= 0)
        {
            return;
        }

        double contentWidth = content.ActualWidth;
        double contentHeight = content.ActualHeight;
        double mmCanvasWidth = MinimapViewportCanvas.ActualWidth;
        double mmCanvasHeight = MinimapViewportCanvas.ActualHeight;

        if (mmCanvasWidth <= 0 || mmCanvasHeight <= 0)
        {
            mmCanvasWidth = DefaultMinimapWidth;
            mmCanvasHeight = DefaultMinimapHeight;
        }

        double scaleX = mmCanvasWidth / contentWidth;
        double scaleY = mmCanvasHeight / contentHeight;
        double uniformMapScale = Math.Min(scaleX, scaleY);

        double renderedWidth = contentWidth * uniformMapScale;
        double renderedHeight = contentHeight * uniformMapScale;

        double paddingLeft = (mmCanvasWidth - renderedWidth) / 2.0;
        double paddingTop = (mmCanvasHeight - renderedHeight) / 2.0;

        double contentTargetX = (minimapPosition.X - paddingLeft) / uniformMapScale;
        double contentTargetY = (minimapPosition.Y - paddingTop) / uniformMapScale;

        contentTargetX -= ZoomAndPanControl.ContentViewportWidth / 2.0;
        contentTargetY -= ZoomAndPanControl.ContentViewportHeight / 2.0;

        // Offsets are written as computed, with no clamping here, so clicks near the minimap edge
        // can give values outside the content.
        ZoomAndPanControl.ContentOffsetX = contentTargetX;
        ZoomAndPanControl.ContentOffsetY = contentTargetY;
    }

    /// <summary>
    /// Zooms in about the content point last under the cursor outside chrome; because the button is
    /// itself chrome, moving to it leaves that anchor on the point the user was looking at.
    /// </summary>
    private void OnQuickZoomInClick(object sender, RoutedEventArgs e)
    {
        if (ZoomAndPanControl == null)
        {
            return;
        }

        ZoomAndPanControl.AnimatedZoomAboutPoint(
            ZoomAndPanControl.ContentScale * QuickZoomFactor,
            _lastCursorContentPosition);
    }

    /// <summary>
    /// Divides by the same factor and zooms out about the same anchor.
    /// </summary>
    private void OnQuickZoomOutClick(object sender, RoutedEventArgs e)
    {
        if (ZoomAndPanControl == null)
        {
            return;
        }

        ZoomAndPanControl.AnimatedZoomAboutPoint(
            ZoomAndPanControl.ContentScale / QuickZoomFactor,
            _lastCursorContentPosition);
    }
}
