/*
 * A WPF window that draws its own title bar and frame through a WindowChrome, and that can switch
 * to a borderless fullscreen mode and back. The constructor saves the starting window state and
 * applies an initial chrome. OnApplyTemplate then finds the named template parts,
 * OnSourceInitialized sets up the grip, the border margin and the icon click handler, and the
 * Loaded handler centers the window on its owner or on the screen. Chrome, resize-grip and
 * border-margin updates all run through UpdateWindowChrome, UpdateStateChanges and
 * UpdateNonClientBorder. The saved state and the fullscreen transition flag are changed only
 * inside the _syncRoot scope. Measure and arrange go through the template's layout root, capped by
 * MaxWidth/MaxHeight and by the virtual screen size.
 */
using MelraLin.Win32;
using MelraLin.Win32.InteropHelpers;
using MelraLin.WpfFramework.Extensions.Validation_helpers;
using MelraLin.WpfFramework.Helpers;

using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shell;
using MelraLin.WpfFramework.Extensions.Boxing_helpers;
using MotionCatalyst.Logging;
using Vanara.PInvoke;

using static MotionCatalyst.Logging.Log;

using static Vanara.PInvoke.User32;

using Monitor = MelraLin.Win32.InteropHelpers.Monitor;
using MouseButtonState = System.Windows.Input.MouseButtonState;
using Window = System.Windows.Window;

namespace MelraLin.WpfFramework.Controls;

/// <summary>
/// Declares the named elements a control template is expected to supply; the code tolerates any of
/// them being absent and null-checks each one before use.
/// </summary>
[TemplatePart(Name = LayoutRootName, Type = typeof(FrameworkElement))]
[TemplatePart(Name = CaptionName, Type = typeof(FrameworkElement))]
[TemplatePart(Name = TitleName, Type = typeof(FrameworkElement))]
[TemplatePart(Name = MinimizeName, Type = typeof(FrameworkElement))]
[TemplatePart(Name = MaximizeName, Type = typeof(FrameworkElement))]
[TemplatePart(Name = RestoreName, Type = typeof(FrameworkElement))]
[TemplatePart(Name = CloseName, Type = typeof(FrameworkElement))]
[TemplatePart(Name = GripName, Type = typeof(ResizeGrip))]
[TemplatePart(Name = FullscreenName, Type = typeof(FrameworkElement))]
[TemplatePart(Name = TitleBarIconName, Type = typeof(FrameworkElement))]
// WPF logical pixels, monitor device pixels, effective DPI
public class CustomWindow : DpiAwareWindow
{
    #region Constants

    /// <summary>
    /// Names looked up in the applied template; a template that uses other names leaves the
    /// matching fields null.
    /// </summary>
    private const string TitleName = "PART_Title";
    private const string CaptionName = "PART_Caption";
    private const string MinimizeName = "PART_Minimize";
    private const string MaximizeName = "PART_Maximize";
    private const string RestoreName = "PART_Restore";
    private const string CloseName = "PART_Close";
    private const string GripName = "PART_Grip";
    private const string FullscreenName = "PART_Fullscreen";
    private const string TitleBarIconName = "PART_TitleBarIcon";

    #endregion Constants

    #region Data

    /// <summary>
    /// Snapshot of the window state, refreshed on every state change made outside fullscreen and
    /// restored when fullscreen is turned off.
    /// </summary>
    private readonly WindowStateInfo _savedWindowStateInfo = new();
    private readonly Lock _syncRoot = new();
    private FrameworkElement _caption;
    /// <summary>
    /// The last chrome this class applied, kept so later updates can skip rebuilds that change
    /// nothing and can tell whether some other chrome has replaced it.
    /// </summary>
    [SecurityCritical]
    private WindowChrome _chrome;
    private FrameworkElement _grip;
    private FrameworkElement _layoutRoot;
    private FrameworkElement _titleBarIcon;

    #endregion Data

    #region Constructors

    static CustomWindow()
    {
        // Points the default style lookup at this type, so the themed template for CustomWindow is
        // used rather than the plain Window one.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomWindow), new FrameworkPropertyMetadata(typeof(CustomWindow)));
        // Routes every WindowState change to OnWindowStateChanged, which keeps the saved state,
        // the fullscreen flag and the chrome in step with maximize and restore.
        WindowStateProperty.OverrideMetadata(typeof(CustomWindow), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnWindowStateChanged)));
    }

    [SecuritySafeCritical]
    public CustomWindow()
    {
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // Stores the initial state so that leaving fullscreen has something to restore even if no
        // state change happened first.
        _savedWindowStateInfo.StoreState(this);
        // Runs before any template or handle exists, so UpdateNonClientBorder returns early here
        // and only the WindowChrome itself is set.
        UpdateWindowChrome();
        Loaded += OnLoadedInternal;
        // Each command gets a binding, so template buttons can use these commands without any
        // code-behind.
        CommandBindings.Add(new CommandBinding(CustomWindowCommands.ToggleFullscreen, (_, _) => IsFullscreen = !IsFullscreen));
        CommandBindings.Add(new CommandBinding(CustomWindowCommands.Minimize, (_, _) => WindowState = WindowState.Minimized));
        CommandBindings.Add(new CommandBinding(CustomWindowCommands.Maximize, (_, _) => WindowState = WindowState.Maximized));
        CommandBindings.Add(new CommandBinding(CustomWindowCommands.Restore, (_, _) => WindowState = WindowState.Normal));
        CommandBindings.Add(new CommandBinding(CustomWindowCommands.Close, (_, _) => Close()));
        // SetCurrentValue hides the window without replacing a binding or style value on
        // Visibility.
        CommandBindings.Add(new CommandBinding(CustomWindowCommands.Hide, (_, _) => SetCurrentValue(VisibilityProperty, Visibility.Hidden)));
    }

    [SecuritySafeCritical]
    public CustomWindow(Window ownerWindow) : this()
    {
        Owner = ownerWindow;
        // An absent or hidden owner gives no useful rectangle to center on, so the window centers
        // on the screen instead.
        if (Owner == null || Owner.IsVisible == false)
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        else
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }

    [SecuritySafeCritical]
    public CustomWindow(DependencyObject ownerObject) : this(GetWindow(ownerObject))
    {
    }

    #endregion Constructors

    #region Properties

    public static readonly DependencyProperty IsClosedProperty = For<CustomWindow>.Register(v => v.IsClosed, false);

    public bool IsClosed
    {
        get => (bool)(GetValue(IsClosedProperty) ?? false);
        set => SetValue(IsClosedProperty, value);
    }
    #endregion Properties

    #region Template Methods

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        OnApplyTemplateInternal();
    }

    #endregion Public Methods

    #region Methods

    /// <inheritdoc cref="Window.ShowDialog" />
    [SecurityCritical]
    public bool? ShowDialog()
    {
        // Once closed, a WPF window cannot be shown again, so the method returns null instead of
        // calling the base method.
        if (IsClosed)
        {
            return null;
        }

        return base.ShowDialog();
    }

    /// <summary>
    /// Shows the dialog asynchronously. 
    /// It is up to the caller to ensure this method isn't called when the window is closed.
    /// In other words, this method isn't thread safe and will throw an exception if the underlying window is closed before / while the caller tries to use it.
    /// </summary>
    /// <returns>Task containing the bool</returns>
    /// <exception cref="InvalidOperationException"></exception>
    public async Task<bool?> ShowDialogAsync()
    {
        if (IsClosed)
        {
            return null;
        }

        bool? result = null;

        // BeginInvoke queues ShowDialog on the window's dispatcher, and the await completes after
        // the modal loop has ended, so result then holds the dialog's outcome.
        await Dispatcher.BeginInvoke(() => result = ShowDialog());

        return result;
    }

    /// <inheritdoc cref="Window.OnClosed" />
    protected override void OnClosed(EventArgs e)
    {
        // Set before the base call so that handlers of the Closed event already see IsClosed as
        // true.
        IsClosed = true;
        base.OnClosed(e);
    }

    /// <inheritdoc cref="UIElement.OnKeyDown" />
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Marking the key event handled here only stops handlers that come after it; the current
        // key state is read from the Keyboard, not from the event.
        if (DisableAltF4Close && e.KeyboardDevice.Modifiers == ModifierKeys.Alt && Keyboard.IsKeyDown(Key.F4))
        {
            e.Handled = true;
        }

        // Enter and Escape each close the window when their flag is on, and the base handler still
        // runs after Close.
        if (EnableCloseOnEnterKey && Keyboard.IsKeyDown(Key.Enter))
        {
            e.Handled = true;
            Close();
        }

        if (EnableCloseOnEscapeKey && Keyboard.IsKeyDown(Key.Escape))
        {
            e.Handled = true;
            Close();
        }

        base.OnKeyDown(e);
    }

    /// <inheritdoc cref="UIElement.OnMouseLeftButtonDown" />
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        if (EnableDragMove)
        {
            // DragMove throws when the left button is no longer pressed, for example after a fast
            // click, so failures are logged at debug level and ignored.
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                Present.Debug(ex, (StringIfNotFormattableStringAdapter)"Failed to drag move");
            }
        }
    }

    #endregion Methods

    #region Callbacks

    #region WndProc
    [SecurityCritical]
    protected override nint CustomWndProc(nint hWnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        // Raw focus messages keep WindowHasFocus current for template triggers, and handled is
        // left unchanged so the base procedure still processes them.
        const int WM_SETFOCUS = 0x0007;
        const int WM_KILLFOCUS = 0x0008;

        switch (msg)
        {
            case WM_SETFOCUS:
                WindowHasFocus = true;
                break;

            case WM_KILLFOCUS:
                WindowHasFocus = false;
                break;
        }
        return base.CustomWndProc(hWnd, msg, wParam, lParam, ref handled);
    }

    #endregion WndProc

    /// <inheritdoc cref="Window.OnSourceInitialized" />
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);

        // The handle exists from this point on, so the grip and border-margin updates, which need
        // InteropWindow, can run for the first time.
        UpdateResizeGrip();
        UpdateNonClientBorder();
        // _titleBarIcon is set only if the template was applied and the icon was visible at that
        // moment; otherwise icon clicks get no handler.
        if (_titleBarIcon != null)
        {
            _titleBarIcon.MouseDown += OnTitleBarIconMouseDown;
        }
    }

    private void OnTitleBarIconMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Marked handled so that the click does not also reach OnMouseLeftButtonDown and start a
        // drag move.
        e.Handled = true;
        ManageTitleBarIconClick(e);
    }

    // Manages single clicks (show menu) and double clicks (close window)
    private void ManageTitleBarIconClick(MouseButtonEventArgs e)
    {
        if (e.ClickCount == 1)
        {
            // The click position relative to the window is turned into a screen point, moved down
            // and right by one pixel, and converted with the monitor's DPI before the system menu
            // is opened there.
            var windowsPosition = PointToScreen(e.GetPosition(null));
            var p = new Point(windowsPosition.X + 1, windowsPosition.Y + 1);
            Point physicalPoint = MonitorDPI.DevicePixelsToLogical(p);
            SystemCommands.ShowSystemMenu(this, physicalPoint);
        }
        else if (e.ClickCount == 2 && e.LeftButton == MouseButtonState.Pressed)
        {
            SystemCommands.CloseWindow(this);
        }
    }

    [SecurityCritical]
    private void OnApplyTemplateInternal()
    {
        if (Template == null)
        {
            return;
        }

        // A missing part only produces a trace error; every later use of these fields checks for
        // null.
        _caption = Template.FindName(CaptionName, this) as FrameworkElement;
        if (_caption == null)
        {
            Trace.TraceError("PART_Caption not found.");
        }
        else
        {
            // When the caption height changes, the chrome is re-evaluated; UpdateWindowChrome
            // rebuilds it from the CaptionHeight property, not from the element's size.
            _caption.SizeChanged += OnCaptionSizeChanged;
        }

        _grip = Template.FindName(GripName, this) as FrameworkElement;
        if (_grip == null)
        {
            Trace.TraceError("PART_Grip not found.");
        }

        _layoutRoot = Template.FindName(LayoutRootName, this) as FrameworkElement;
        if (_layoutRoot == null)
        {
            Trace.TraceError("PART_LayoutRoot not found.");
        }

        var titleBarIcon = GetTemplateChild(TitleBarIconName) as FrameworkElement;
        // An icon that is collapsed or hidden when the template is applied is never stored, so it
        // never gets a click handler.
        if (titleBarIcon?.Visibility == Visibility.Visible)
        {
            _titleBarIcon = titleBarIcon;
        }
    }

    [SecurityCritical]
    private void OnCaptionSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Skipped when some other WindowChrome has replaced the one this class applied, so that
        // outside chrome is not overwritten.
        if (e.HeightChanged && Equals(WindowChrome.GetWindowChrome(this), _chrome))
        {
            UpdateWindowChrome();
        }
    }

    [SecurityCritical]
    private void OnLoadedInternal(object sender, RoutedEventArgs e)
    {
        var owner = Owner;

        if (InteropWindow == null)
        {
            // Hook is called here if no interop window exists yet, so that the positioning below
            // has a handle to work with.
            Hook();
        }

        // A CenterOwner window falls back to screen centering when there is no owner or the owner
        // is maximized; this keeps the maximized case away from SetLocationCenterOwner, which
        // throws for it.
        if ((WindowStartupLocation == WindowStartupLocation.CenterScreen) || (WindowStartupLocation == WindowStartupLocation.CenterOwner && (owner == null || owner.WindowState == WindowState.Maximized)))
        {
            SetLocationCenterScreen(this, InteropWindow);
        }
        else if (WindowStartupLocation == WindowStartupLocation.CenterOwner)
        {
            SetLocationCenterOwner(this, InteropWindow, owner);
        }

        // Runs after the window has been placed, because the margin depends on the final window
        // state and monitor.
        UpdateNonClientBorder();
    }

    private void SetLocationCenterOwner(Window thisWindow, MelraLin.Win32.InteropHelpers.Window thisWindowInterop, Window ownerWindow)
    {
        ArgumentNullException.ThrowIfNull(thisWindow, nameof(thisWindow));
        ArgumentNullException.ThrowIfNull(ownerWindow, nameof(ownerWindow));
        if (ownerWindow.WindowState == WindowState.Maximized)
        {
            throw new NotSupportedException();
        }

        // The two windows' centers are lined up: an owner at Left 100 with width 800 and this
        // window at width 400 gives Left = 100 + (400 − 200) = 300.
        thisWindow.Left = ownerWindow.Left + (((ownerWindow.ActualWidth / 2) - (thisWindow.ActualWidth / 2)));
        thisWindow.Top = ownerWindow.Top + (((ownerWindow.ActualHeight / 2) - (thisWindow.ActualHeight / 2)));
        // A window that starts maximized is also shifted up and left by its non-client border,
        // converted from device pixels to logical units.
        if (thisWindow.WindowState == WindowState.Maximized)
        {
            thisWindowInterop.Invalidate();
            var nonClientSizeOfWindowThatStartedMaximized = new Point(thisWindowInterop.NonClientBorderWidth, thisWindowInterop.NonClientBorderHeight);
            Point nonClientSize = MonitorDPI.DevicePixelsToLogical(nonClientSizeOfWindowThatStartedMaximized);
            thisWindow.Left -= nonClientSize.X;
            thisWindow.Top -= nonClientSize.Y;
        }
    }
    private void SetLocationCenterScreen(Window thisWindow, MelraLin.Win32.InteropHelpers.Window thisWindowInterop)
    {
        ArgumentNullException.ThrowIfNull(thisWindow, nameof(thisWindow));
        // Without an interop window there is no monitor to measure, so the position is left
        // unchanged.
        if (thisWindowInterop == null)
        {
            return;
        }

        thisWindowInterop.Invalidate();
        Monitor monitor = thisWindowInterop.GetCurrentMonitor();
        // If the monitor data cannot be refreshed, a warning is logged and the window stays where
        // Windows placed it.
        if (!monitor.TryRefresh())
        {
            Present.Warn("Could not read the window's monitor; leaving the window where Windows placed it.");
            return;
        }

        // The center of the work area is computed in device pixels. For example, a work area at
        // (0,0) with size 1920×1040 gives (960,520). That point is converted to logical units, and
        // half of the window's actual size is subtracted from it.
        var centerInMonitor = new Point(
            monitor.WorkArea.left + (monitor.WorkArea.Width / 2.0),
            monitor.WorkArea.top + (monitor.WorkArea.Height / 2.0));
        var desiredCenterInDevicePixels = MonitorDPI.DevicePixelsToLogical(centerInMonitor);
        thisWindow.Left = desiredCenterInDevicePixels.X - (thisWindow.ActualWidth / 2.0);
        thisWindow.Top = desiredCenterInDevicePixels.Y - (thisWindow.ActualHeight / 2.0);
    }

    private static void OnWindowStateChanged(object obj, DependencyPropertyChangedEventArgs e)
    {
        // The static callback checks the sender, unboxes the old and new states, and hands them to
        // the instance method.
        ValidationHelper.NotNull(obj, nameof(obj));
        ((CustomWindow)obj).OnWindowStateChanged(BoxingHelper<WindowState>.Unbox(e.OldValue), BoxingHelper<WindowState>.Unbox(e.NewValue));
    }

    [SecurityCritical]
    private void OnWindowStateChanged(WindowState oldValue, WindowState newValue)
    {
        // While not fullscreen, every state change is recorded. In fullscreen, any state other
        // than Maximized, such as a user minimize, turns fullscreen off, and that restores the
        // saved state. This does not happen while SetFullscreenEnabled itself is changing the
        // state.
        using (_syncRoot.EnterScope())
        {
            if (IsFullscreen == false)
            {
                _savedWindowStateInfo.StoreState(this);
            }
            else
            {
                if (WindowState != WindowState.Maximized && !_isTransitioningToFullscreen)
                {
                    IsFullscreen = false;
                }
            }

            // Every state change refreshes both the resize grip and the chrome.
            UpdateStateChanges();
        }
    }
    #endregion Callbacks

    #region Implementation

    #region Dependency Properties

    /// <summary>
    /// The default resize border is 3 on each side, and negative values are coerced to zero. A
    /// change rebuilds the chrome and invalidates arrange.
    /// </summary>
    public static readonly DependencyProperty ResizeBorderThicknessProperty = For<CustomWindow>.Register(v => v.ResizeBorderThickness, new Thickness(3), FrameworkPropertyMetadataOptions.AffectsArrange, (c, _) => c.UpdateWindowChrome(), ThicknessUtil.CoerceNonNegative);

    [Category("Appearance")]
    [Description("Size of the invisible on the border where the window resize handles are active")]
    public Thickness ResizeBorderThickness
    {
        get => (Thickness)(GetValue(ResizeBorderThicknessProperty) ?? new Thickness(0));
        set => SetValue(ResizeBorderThicknessProperty, value);
    }
    /// <summary>
    /// Setting the unscaled caption height recomputes CaptionHeight with the window's DPI factor:
    /// 30 at a factor of 1.5 becomes 45. That change in turn rebuilds the chrome.
    /// </summary>
    public static readonly DependencyProperty CaptionHeightNonScaledProperty = For<CustomWindow>.Register(v => v.CaptionHeightNonScaled, SystemParameters.WindowCaptionHeight, (c, e) => c.CaptionHeight = c.NonScaledToScaledCaptionHeight(e.NewValue));

    public double CaptionHeightNonScaled
    {
        get => (double)(GetValue(CaptionHeightNonScaledProperty) ?? 0d);
        set => SetValue(CaptionHeightNonScaledProperty, value);
    }
    public static readonly DependencyProperty CaptionHeightProperty = For<CustomWindow>.Register(v => v.CaptionHeight, SystemParameters.WindowCaptionHeight, (c, _) => c.UpdateWindowChrome());

    public double CaptionHeight
    {
        get => (double)(GetValue(CaptionHeightProperty) ?? 0d);
        set => SetValue(CaptionHeightProperty, value);
    }
    /// <summary>
    /// Defaults to true and is updated from WM_SETFOCUS and WM_KILLFOCUS in CustomWndProc.
    /// </summary>
    public static readonly DependencyProperty WindowHasFocusProperty = For<CustomWindow>.Register(v => v.WindowHasFocus, true);

    public bool WindowHasFocus
    {
        get => (bool)(GetValue(WindowHasFocusProperty) ?? false);
        set => SetValue(WindowHasFocusProperty, value);
    }

    public static readonly DependencyProperty CanFullscreenProperty = For<CustomWindow>.Register(v => v.CanFullscreen, false);

    public bool CanFullscreen
    {
        get => (bool)(GetValue(CanFullscreenProperty) ?? false);
        set => SetValue(CanFullscreenProperty, value);
    }

    /// <summary>
    /// Each change of this value runs SetFullscreenEnabled with the new value.
    /// </summary>
    public static readonly DependencyProperty IsFullscreenProperty = For<CustomWindow>.Register(v => v.IsFullscreen, false, (d, e) => d.SetFullscreenEnabled(e.NewValue));

    public static readonly DependencyProperty DisableCloseButtonProperty = For<CustomWindow>.Register(v => v.DisableCloseButton, false);

    public bool DisableCloseButton
    {
        get => (bool)(GetValue(DisableCloseButtonProperty) ?? false);
        set => SetValue(DisableCloseButtonProperty, value);
    }

    public static readonly DependencyProperty GlassFrameThicknessProperty = For<CustomWindow>.Register(v => v.GlassFrameThickness, new Thickness(0), (obj, _) => obj.UpdateWindowChrome());

    public Thickness GlassFrameThickness
    {
        get => (Thickness)(GetValue(GlassFrameThicknessProperty) ?? false);
        set => SetValue(GlassFrameThicknessProperty, value);
    }

    public bool IsFullscreen
    {
        get => (bool)(GetValue(IsFullscreenProperty) ?? false);
        set => SetValue(IsFullscreenProperty, value);
    }
    public static readonly DependencyProperty DisableAltF4CloseProperty = For<CustomWindow>.Register(v => v.DisableAltF4Close, false);

    public bool DisableAltF4Close
    {
        get => (bool)(GetValue(DisableAltF4CloseProperty) ?? false);
        set => SetValue(DisableAltF4CloseProperty, value);
    }

    public static readonly DependencyProperty EnableCloseOnEscapeKeyProperty = For<CustomWindow>.Register(v => v.EnableCloseOnEscapeKey, false);

    public bool EnableCloseOnEscapeKey
    {
        get => (bool)(GetValue(EnableCloseOnEscapeKeyProperty) ?? false);
        set => SetValue(EnableCloseOnEscapeKeyProperty, value);
    }

    public static readonly DependencyProperty EnableCloseOnEnterKeyProperty = For<CustomWindow>.Register(v => v.EnableCloseOnEnterKey, false);
   
    /// <summary>
    ///     Use this value to determine if pressing the 'Enter' key should close
    ///     the window.
    /// </summary>
    public bool EnableCloseOnEnterKey
    {
        get => (bool)(GetValue(EnableCloseOnEnterKeyProperty) ?? false);
        set => SetValue(EnableCloseOnEnterKeyProperty, value);
    }

    public static readonly DependencyProperty EnableDragMoveProperty = For<CustomWindow>.Register(v => v.EnableDragMove, false);

    public bool EnableDragMove
    {
        get => (bool)(GetValue(EnableDragMoveProperty) ?? false);
        set => SetValue(EnableDragMoveProperty, value);
    }

    public static readonly DependencyProperty MinimizeVisibleProperty = For<CustomWindow>.Register(v => v.MinimizeVisible, true);

    public bool MinimizeVisible
    {
        get => (bool)(GetValue(MinimizeVisibleProperty) ?? false);
        set => SetValue(MinimizeVisibleProperty, value);
    }

    /// <summary>
    /// Raised after each fullscreen transition with the new value, while the sync lock is still
    /// held.
    /// </summary>
    public event Action<bool> IsFullScreenChanged;

    #endregion Dependency Properties

    #region Private Implementation

    /// <summary>
    /// True only while SetFullscreenEnabled is running, so that the WindowState changes it makes
    /// are not taken as the user leaving fullscreen.
    /// </summary>
    private bool _isTransitioningToFullscreen;

    private void SetFullscreenEnabled(bool useFullscreen)
    {
        using (_syncRoot.EnterScope())
        {
            // OnWindowStateChanged runs synchronously from the WindowState assignments below, so
            // it sees this flag as true.
            _isTransitioningToFullscreen = true;
            try
            {
                if (useFullscreen)
                {
                    // The pre-fullscreen state is saved before style, resize mode and state are
                    // changed, so that turning fullscreen off can return to it.
                    _savedWindowStateInfo.StoreState(this);

                    ResizeMode = ResizeMode.NoResize;
                    WindowStyle = WindowStyle.None;
                    // Setting Normal first makes the Maximized assignment a real change even when
                    // the window is already maximized, because setting the same value again raises
                    // no change callback.
                    WindowState = WindowState.Normal;
                    WindowState = WindowState.Maximized;
                }
                else
                {
                    _savedWindowStateInfo.RestoreState(this);
                }

                // While fullscreen, the rebuilt chrome uses the complete glass frame thickness.
                UpdateStateChanges();
                IsFullScreenChanged?.Invoke(useFullscreen);
            }
            finally
            {
                // The flag is reset in finally, so an exception during the transition does not
                // leave later state changes treated as part of it.
                _isTransitioningToFullscreen = false;
            }
        }
    }

    [SecurityCritical]
    private Size GetSizeFromHwnd()
    {
        // The method returns Size.Empty when there is no handle or source, when the window
        // rectangle cannot be read, or when there is no composition target.
        if (InteropWindow == null || Source == null)
        {
            return Size.Empty;
        }

        RECT r;
        try
        {
            if (!GetWindowRect(InteropWindow.Handle, out r))
            {
                return Size.Empty;
            }
        }
        catch
        {
            return Size.Empty;
        }

        HwndTarget compositionTarget = Source.CompositionTarget;
        if (compositionTarget == null)
        {
            return Size.Empty;
        }

        // TransformFromDevice turns device pixels into logical units: a 1500×900 device rectangle
        // at 150% scaling becomes 1000×600.
        Point size = compositionTarget.TransformFromDevice.Transform(new Point(r.right - r.left, r.bottom - r.top));
        return new(size.X, size.Y);
    }
    #region Instance Methods
    // We still need this code even when not activated as all of the calculations are based off the window being 'Maximized'.
    private void UpdateNonClientBorder()
    {
        // The margin is managed only while this class's chrome is the active one, the layout root
        // exists and the window has a handle.
        if (!Equals(WindowChrome.GetWindowChrome(this), _chrome) || _layoutRoot == null || InteropWindow == null)
        {
            return;
        }

        if (WindowState == WindowState.Maximized)
        {
            InteropWindow.Invalidate();
            // A tool window, or a fullscreen window with no glass frame, gets no inset. Any other
            // maximized window insets its content by the non-client border thickness, converted to
            // logical units.
            if (WindowStyle == WindowStyle.ToolWindow || (IsFullscreen && GlassFrameThickness == new Thickness(0)))
            {
                _layoutRoot.Margin = new(0);
            }
            else
            {
                _layoutRoot.Margin = MonitorDPI.DeviceThicknessToLogical(new Thickness(InteropWindow.NonClientBorderWidth, InteropWindow.NonClientBorderHeight, InteropWindow.NonClientBorderWidth, InteropWindow.NonClientBorderHeight));
            }
        }
        else
        {
            // Every state other than Maximized resets the margin to zero, so a margin left from
            // maximizing does not persist.
            _layoutRoot.Margin = new(0);
        }
    }
    #endregion Instance Methods

    #region Window Overrides

    /// <inheritdoc cref="FrameworkElement.MeasureOverride" />
    protected override Size MeasureOverride(Size availableSize)
    {
        if (_layoutRoot == null)
        {
            return base.MeasureOverride(availableSize);
        }

        // The longest side of the virtual screen caps the space offered to the content whenever
        // MaxWidth or MaxHeight does not cap it first.
        double maxWindowExtent = MaxWindowExtent();

        double width = InferAvailableSize(availableSize.Width, MaxWidth, maxWindowExtent);
        double height = InferAvailableSize(availableSize.Height, MaxHeight, maxWindowExtent);

        availableSize = new(width, height);

        // The template's layout root stands in for the window content during measuring.
        _layoutRoot.Measure(availableSize);
        Size desiredSize = _layoutRoot.DesiredSize;

        // The size reported is the content size for the axes that SizeToContent covers, and the
        // explicit Width or Height for the others.
        double w = InferSize(SizeToContent == SizeToContent.Width || SizeToContent == SizeToContent.WidthAndHeight, availableSize.Width, desiredSize.Width, Width, MinWidth);

        double h = InferSize(SizeToContent == SizeToContent.Height || SizeToContent == SizeToContent.WidthAndHeight, availableSize.Height, desiredSize.Height, Height, MinHeight);

        return new(w, h);
    }

    /// <summary>
    /// Example: if sizing to content, a desired 900 with 800 available gives 800, and MinWidth 1000
    /// then raises it to 1000. If not sizing to content, an explicit Width of 640 is used as is,
    /// even above the available space. A NaN Width falls back to the desired size capped by the
    /// available space.
    /// </summary>
    private static double InferSize(bool sizeToContent, double available, double desired, double current, double minRequired)
    {
        double configured;
        if (sizeToContent)
        {
            configured = desired;
            if (configured > available)
            {
                configured = available;
            }
        }
        else if (!double.IsNaN(current))
        {
            configured = current;
        }
        else
        {
            configured = desired;
            if (configured > available)
            {
                configured = available;
            }
        }

        if (minRequired > configured)
        {
            configured = minRequired;
        }

        return configured;
    }

    private double MaxWindowExtent()
    {
        // The virtual screen size in device pixels spans all monitors.
        Size virtualScreen = new(GetSystemMetrics(SystemMetric.SM_CXVIRTUALSCREEN), GetSystemMetrics(SystemMetric.SM_CYVIRTUALSCREEN));
        return MaxWindowExtent(virtualScreen, WpfDPI);
    }

    public static double MaxWindowExtent(Size virtualScreenDevice, DpiInfo wpfDpi)
    {
        // A non-positive DPI would break the conversion, so the default DPI is used instead.
        if (wpfDpi.PixelsPerInchX <= 0 || wpfDpi.PixelsPerInchY <= 0)
        {
            wpfDpi = DpiInfo.Default;
        }

        Size virtualScreen = wpfDpi.DeviceSizeToLogical(virtualScreenDevice);

        // Returns the longer side: a 3840×1080 virtual screen at 96 DPI gives 3840.
        return Math.Max(virtualScreen.Width, virtualScreen.Height);
    }

    /// <summary>
    /// The available size is capped by MaxWidth or MaxHeight; only if that cap does not apply is it
    /// capped by the screen extent. For example, infinite space with MaxWidth 1200 gives 1200,
    /// infinite space with no limit and a 3840 extent gives 3840, and infinite space with MaxWidth
    /// 6000 gives 6000.
    /// </summary>
    private static double InferAvailableSize(double availableSize, double maxWindow, double maxWindowExtent)
    {
        bool allowContentToDistort = false;
        double width = availableSize;
        if (width > maxWindow)
        {
            width = maxWindow;
            allowContentToDistort = true;
        }

        if (!allowContentToDistort && width > maxWindowExtent)
        {
            width = maxWindowExtent;
        }

        return width;
    }

    /// <inheritdoc cref="FrameworkElement.ArrangeOverride" />
    protected override Size ArrangeOverride(Size finalSize)
    {
        if (_layoutRoot == null)
        {
            return base.ArrangeOverride(finalSize);
        }

        // The layout root is placed at the origin and fills the whole final size.
        _layoutRoot.Arrange(new(new(), finalSize));
        return finalSize;
    }

    private void UpdateResizeGrip()
    {
        // The grip is hidden when maximized and shown only for CanResizeWithGrip. In any other
        // non-maximized mode its visibility is left unchanged.
        if (WindowState == WindowState.Maximized)
        {
            if (_grip != null)
            {
                _grip.Visibility = Visibility.Hidden;
            }
        }
        else
        {
            if (ResizeMode == ResizeMode.CanResizeWithGrip && _grip != null)
            {
                _grip.Visibility = Visibility.Visible;
            }
        }
    }

    private void UpdateStateChanges()
    {
        UpdateResizeGrip();
        UpdateWindowChrome();
    }

    #region DPI Update Window

    protected override void OnWindowDpiUpdated()
    {
        // A DPI change rescales the caption height from its unscaled value, and the CaptionHeight
        // change then rebuilds the chrome.
        CaptionHeight = NonScaledToScaledCaptionHeight(CaptionHeightNonScaled);
    }

    private double NonScaledToScaledCaptionHeight(double nonscaled)
    {
        return WindowDPI.PixelsPerInchYFactor * nonscaled;
    }

    #endregion

    private void UpdateWindowChrome()
    {
        // A new chrome is built from the current properties every time, but it is applied only if
        // it differs from the last applied one.
        var chrome = new WindowChrome
        {
            CaptionHeight = CaptionHeight,
            CornerRadius = new (0),
            GlassFrameThickness = GlassFrameThickness,
            NonClientFrameEdges = NonClientFrameEdges.None,
            ResizeBorderThickness = ResizeBorderThickness,
            UseAeroCaptionButtons = false
        };

        // Fullscreen overrides the configured glass thickness with the complete glass frame.
        chrome.GlassFrameThickness = IsFullscreen ? WindowChrome.GlassFrameCompleteThickness : GlassFrameThickness;
        if (_chrome == null ||
            _chrome.GlassFrameThickness != chrome.GlassFrameThickness ||
            _chrome.NonClientFrameEdges != chrome.NonClientFrameEdges ||
            _chrome.ResizeBorderThickness != chrome.ResizeBorderThickness ||
            _chrome.UseAeroCaptionButtons != chrome.UseAeroCaptionButtons ||
            _chrome.CornerRadius != chrome.CornerRadius ||
            Math.Abs(_chrome.CaptionHeight - chrome.CaptionHeight) > double.Epsilon)
        {
            _chrome = chrome;
            // The chrome is frozen before it is applied, so it can no longer be modified once it
            // is in use.
            _chrome.Freeze();
            WindowChrome.SetWindowChrome(this, _chrome);
            // Each new chrome also refreshes the border margin, which depends on this chrome being
            // the active one.
            UpdateNonClientBorder();
        }
    }

    #endregion Window Overrides

    #region CustomWindow - DependencyProperty(Glass Behavior)

    /// <summary>
    /// Called when the drop shadow setting changed.
    /// </summary>
    protected virtual void OnHasDropShadowChanged(bool oldHasDropShadow, bool newHasDropShadow)
    {
        // Any change of the drop-shadow setting rebuilds the chrome.
        UpdateWindowChrome();
    }

    /// <summary>
    /// Coerces the HasDropShadow value.
    /// </summary>
    private static object CoerceHasDropShadow(DependencyObject obj, object basevalue)
    {
        ValidationHelper.NotNull(obj, () => obj);

        try
        {
            // The coerced value is true only when the base value is true and the OS major version
            // is 6 or higher. If unboxing fails, the base value is returned unchanged.
            return BooleanBoxingHelper.Unbox(basevalue) && Environment.OSVersion.Version.Major >= 6;
        }
        catch
        {
            return basevalue;
        }
    }
    #endregion CustomWindow - DependencyProperty(Glass Behavior)

    #region CustomWindow - DependencyProperty - Glass

    /// <summary>
    /// Defaults to true.
    /// </summary>
    public static readonly DependencyProperty CloseButtonJustHidesWindowProperty = For<CustomWindow>.Register(v => v.CloseButtonJustHidesWindow, true);

    public bool CloseButtonJustHidesWindow
    {
        get => (bool)(GetValue(CloseButtonJustHidesWindowProperty) ?? false);
        set => SetValue(CloseButtonJustHidesWindowProperty, value);
    }

    #endregion CustomWindow - DependencyProperty - Glass

    /// <inheritdoc />
    protected override bool CalculateMinMax(ref MINMAXINFO mmi, Monitor monitor)
    {
        // When fullscreen or maximized, the maximized position is the top-left corner of the
        // monitor and the maximized size is the full monitor bounds rather than the work area. For
        // example, bounds from −1920 to 0 give a width of 1920. Returning true reports that the
        // values were set.
        if (IsFullscreen || WindowState == WindowState.Maximized)
        {
            mmi.maxPosition.X = 0;
            mmi.maxPosition.Y = 0;
            mmi.maxSize.cx = Math.Abs(monitor.Bounds.right -monitor.Bounds.left);
            mmi.maxSize.cy = Math.Abs(monitor.Bounds.bottom -monitor.Bounds.top);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Declares the uxtheme SetWindowTheme entry point, which takes the window handle plus the two
    /// theme name strings.
    /// </summary>
    [DllImport("uxtheme.dll", CharSet = CharSet.Auto, BestFitMapping = false)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern int SetWindowTheme(
        HandleRef hWnd,
        string subAppName,
        string subIdList);

    /// <summary>
    /// Declares user32's RegisterWindowMessage, which returns the id registered for the given
    /// message string.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, BestFitMapping = false, EntryPoint = "RegisterWindowMessage")]
    public static extern uint RegisterWindowMessage(string msg);
    #endregion Private Implementation

    #endregion Implementation
}
