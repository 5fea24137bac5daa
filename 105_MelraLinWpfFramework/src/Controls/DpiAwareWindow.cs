using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using MelraLin.Utils.Extensions;
using MelraLin.Win32;
using MelraLin.Win32.InteropHelpers;
using MelraLin.WpfFramework.Helpers;
using Microsoft.Win32;
using MotionCatalyst.Logging;
using Vanara.PInvoke;
using static Vanara.PInvoke.SHCore;
using static Vanara.PInvoke.User32;
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;
using Window = MelraLin.Win32.InteropHelpers.Window;

namespace MelraLin.WpfFramework.Controls;

/// <summary>
/// Declares the two template parts that `OnApplyTemplateInternal` looks up by name. If a part is
/// absent, the matching `ScalingSelectorEnum` target is null and `UpdateTargetScaling` applies no
/// transform there.
/// </summary>
[TemplatePart(Name = LayoutRootName, Type = typeof( FrameworkElement ))]
[TemplatePart(Name = ContentRootName, Type = typeof( FrameworkElement ))]
public abstract class DpiAwareWindow : HookedWindow, INotifyPropertyChanged
{
    /// <summary>
    /// Cached result of `DisableWpfScaling`. It is null until the first call; after that
    /// `DisableWpfScalingCached` returns it unchanged, whether true or false.
    /// </summary>
    private static bool? _disableDpiLockResult;
    /// <summary>
    /// Serialises the first call to `DisableWpfScalingCached`, so the reflection writes run once
    /// even if several threads reach it together.
    /// </summary>
    private static readonly Lock DisableDpiLock = new Lock();

    /// <summary>
    /// Last work area read from the window's monitor, in logical units. It stays 0x0 until
    /// `UpdateDpi` gets a valid monitor read and keeps its old value when a read fails.
    /// </summary>
    private Size _WorkAreaSize = new Size( 0, 0 );

    public Size WorkAreaSize
    {
        get => _WorkAreaSize;
        // Raises `PropertyChanged` only when the size really changes, so repeated passes of
        // `UpdateDpi` over the same monitor stay silent.
        private set
        {
            if( value == _WorkAreaSize ) return;

            _WorkAreaSize = value;
            OnPropertyChanged();
        }
    }


    protected const string LayoutRootName = "PART_LayoutRoot";
    private const string ContentRootName = "PART_ContentRoot";
    /// <summary>
    /// Written only by the static constructor; true once the process ends up per-monitor aware.
    /// When false, the Source setter uses the system DPI for everything and WM_ENTERSIZEMOVE starts
    /// no drag tracking.
    /// </summary>
    private static readonly bool IsPerMonitorDpiEnabled;

    /// <summary>
    /// Update the dpi info in a thread-safe and non-blocking manner. Only the last info will be used and the others will
    /// be discarded.
    /// </summary>
    private object _blocker;

    /// <summary>
    /// Template part found by name in `OnApplyTemplateInternal`; used as the scaling target when
    /// `DpiScalingSelector` is `ContentRoot`.
    /// </summary>
    private FrameworkElement _contentRoot;
    /// <summary>
    /// Number of WM_MOVE messages seen in the current size-move loop; compared with
    /// `_countSizeChanged` to decide whether the drag is a move or a resize.
    /// </summary>
    private int _countLocationChanged;
    /// <summary>
    /// Number of restored-state WM_SIZE messages in the current size-move loop. Both counters are
    /// reset at WM_ENTERSIZEMOVE.
    /// </summary>
    private int _countSizeChanged;
    /// <summary>
    /// Kind of drag in progress. WM_DPICHANGED uses it to choose how to rescale and when to run the
    /// update, and WM_EXITSIZEMOVE resets it to None.
    /// </summary>
    private WindowStatus _currentStatus;
    /// <summary>
    /// Single-slot mailbox of the next DPI update. Every writer swaps in a whole new object, so
    /// only the newest request is processed and any older unprocessed one is dropped.
    /// </summary>
    private WindowUpdateInfo _dueUpdateInfo;
    /// <summary>
    /// Set when WM_DPICHANGED reports a new DPI, cleared at WM_ENTERSIZEMOVE. WM_EXITSIZEMOVE reads
    /// it to decide whether a move crossed monitors and needs a final update.
    /// </summary>
    private bool _isDpiChanged;
    /// <summary>
    /// True between WM_ENTERSIZEMOVE (per-monitor mode only) and WM_EXITSIZEMOVE. WM_MOVE and
    /// WM_SIZE do nothing unless it is set.
    /// </summary>
    private bool _isEnteredSizeMove;
    private FrameworkElement _layoutRoot;
    /// <summary>
    /// Window size from the start of a drag, rescaled by each DPI ratio met on the way.
    /// `Size.Empty` means it has not been captured yet.
    /// </summary>
    private Size _baseSize = Size.Empty;

    /// <summary>
    /// Ratio between the monitor work area and the current window size,
    /// taking the smaller of the width and height ratios.
    /// </summary>
    protected double UserScaleToFitWindow;

    /// <summary>
    /// Visual that last received the window transform, remembered so its `LayoutTransform` can be
    /// cleared when the target changes.
    /// </summary>
    private Visual _scalingTargetWindow;
    /// <summary>
    /// Visual that last received the content transform, for the same purpose as
    /// `_scalingTargetWindow`.
    /// </summary>
    private Visual _scalingTargetContent;
    /// <summary>
    /// Backing store for `UserScalingFactorDefault`; already cleaned of invalid numbers by its
    /// setter.
    /// </summary>
    private static double? _userScalingFactorDefault;

    /// <summary>
    /// Runs once per process, before the type is first used. Any exception escaping the body is
    /// wrapped in `DpiAwareWindowException`, so type initialisation fails and the class cannot be
    /// used at all.
    /// </summary>
    static DpiAwareWindow()
    {
        try
        {
            // The SHCore DPI-awareness calls exist from Windows 8.1 (6.3). On older systems it
            // returns early, leaving `IsPerMonitorDpiEnabled` false and WPF scaling untouched.
            if( !OperatingSystem.IsWindowsVersionAtLeast( 6, 3 ) ) return;

              // Attempts to disable WPF scaling here, before any window exists; the result is
              // cached, and every constructor reads it back.
              DisableWpfScalingCached();

              AppContext.TryGetSwitch( "Switch.System.Windows.DoNotScaleForDpiChanges", out var _ );

            // `GetDpiAwareness` throws on a failed HRESULT; that exception reaches the outer catch
            // and is wrapped.
            var currentLevel = GetDpiAwareness();

            switch( currentLevel )
            {
                case PROCESS_DPI_AWARENESS.PROCESS_DPI_UNAWARE:
                case PROCESS_DPI_AWARENESS.PROCESS_SYSTEM_DPI_AWARE:
                {
                    // If the upgrade fails, the level is read again, and the actual level in force
                    // decides whether per-monitor handling is still enabled.
                    try
                    {
                        SHCore
                           .SetProcessDpiAwareness( PROCESS_DPI_AWARENESS.PROCESS_PER_MONITOR_DPI_AWARE )
                           .ThrowIfFailed();

                        // Re-read so the log line at the end reports the level actually in force,
                        // not the level that was requested.
                        currentLevel = GetDpiAwareness();
                        IsPerMonitorDpiEnabled = true;

                        break;
                    }
                    catch( Exception e )
                    {
                        currentLevel = GetDpiAwareness();

                        // A failed upgrade is only logged and never rethrown. System-aware gets a
                        // warning; per-monitor still counts as enabled; unaware or unknown is
                        // logged as an error.
                        switch( currentLevel )
                        {
                            case PROCESS_DPI_AWARENESS.PROCESS_SYSTEM_DPI_AWARE:
                                Log.Present.Warn( e,
                                    "Could not upgrade DPI awareness to per-monitor; falling back to system DPI awareness" );

                                break;
                            case PROCESS_DPI_AWARENESS.PROCESS_PER_MONITOR_DPI_AWARE:
                                IsPerMonitorDpiEnabled = true;

                                break;
                            case PROCESS_DPI_AWARENESS.PROCESS_DPI_UNAWARE:
                            default:
                                Log.Present.Error( e, "Failed to set DPI awareness to per-monitor" );

                                break;
                        }
                    }

                    break;
                }

                case PROCESS_DPI_AWARENESS.PROCESS_PER_MONITOR_DPI_AWARE:
                {
                    IsPerMonitorDpiEnabled = true;

                    break;
                }

                // An unexpected awareness value throws here; the outer catch wraps it in
                // `DpiAwareWindowException`.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            Log.Present.Info( $"Process DPI-awareness is {currentLevel}" );
        }
        catch( Exception e )
        {
            throw new DpiAwareWindowException(
                "Enabling Per-monitor DPI Failed.  Do you have [assembly: DisableDpiAwareness] in your assembly manifest [AssemblyInfo.cs]?",
                e );
        }
    }

    /// <summary>
    /// Replaceable within the assembly. `SetAllWindowsUserScaling` and the
    /// `UserScalingFactorDefault` setter get the application through this delegate instead of
    /// calling `Application.Current` directly.
    /// </summary>
    internal static Func<Application?> CurrentApplication { get; set; } = () => Application.Current;

    /// <summary>
    /// The Source setter and `FetchMonitorSize` find the monitor through this delegate.
    /// `WmGetMinMaxInfo` calls `GetCurrentMonitor` directly instead.
    /// </summary>
    internal static Func<Window, Monitor> CurrentMonitorOf { get; set; } = w => w.GetCurrentMonitor();

    /// <summary>
    /// Sets `WpfScalingEnabled` to the opposite of the cached disable result: if disabling failed,
    /// WPF scaling counts as on. Its coercion still forces it to false when per-monitor scaling is
    /// unsupported.
    /// </summary>
    protected DpiAwareWindow()
    {
        var enabled = this.IsPerMonitorScalingSupported();
        Log.Present.Info( $"WPF Per-Monitor scaling support: {enabled}" );
        WpfScalingEnabled = !DisableWpfScalingCached();

        // SystemEvents is static, so this handler keeps the window reachable until `OnClosed`
        // removes it again.
        SystemEvents.DisplaySettingsChanged += OnSystemEventsDisplaySettingsChanged;
        DpiChanged += HandleWpfDpiChanged;
    }

    /// <summary>
    /// Undoes the two subscriptions made in the constructor before passing the close on to the base
    /// class.
    /// </summary>
    protected override void OnClosed( EventArgs e )
    {
        SystemEvents.DisplaySettingsChanged -= OnSystemEventsDisplaySettingsChanged;
        DpiChanged -= HandleWpfDpiChanged;
        base.OnClosed( e );
    }


    /// <summary>
    /// First attempt to disable WPF scaling using the old method
    /// </summary>
    private static bool DisableWpfScalingV1()
    {
        // Writes four private static members of HwndTarget and UIElement. Each missing member is
        // only logged, and only the two DPI scale lists decide the return value. Any exception is
        // logged and gives false.
        try
        {
#pragma warning disable CS0612     // 'HwndTarget._setDpi' is obsolete: 'This property has been deprecated'
            var setDpiField = typeof( HwndTarget ).GetField( "_setDpi", BindingFlags.Static | BindingFlags.NonPublic );

            if( setDpiField != null ) setDpiField.SetValue( null, false );
            else Log.Present.Error( "Failed to get reference to private field HwndTarget._setDpi" );
#pragma warning restore CS0612     // 'HwndTarget._setDpi' is obsolete: 'This property has been deprecated'

            var dpiAwarenessProperty = typeof( HwndTarget ).GetProperty( "ProcessDpiAwareness",
                BindingFlags.Static | BindingFlags.NonPublic );

            // Writes a boxed int directly. If the property type does not accept it, `SetValue`
            // throws and the catch below returns false.
            if( dpiAwarenessProperty != null ) dpiAwarenessProperty.SetValue( null, 1, null );
            else Log.Present.Error( "Failed to get reference to private property HwndTarget.ProcessDpiAwareness" );

            var setDpiFieldUiElement =
                typeof( UIElement ).GetField( "_setDpi", BindingFlags.Static | BindingFlags.NonPublic );

            if( setDpiFieldUiElement != null ) setDpiFieldUiElement.SetValue( null, false );
            else Log.Present.Error( "Failed to get reference to private field UIElement._setDpi" );

            var dpiXValues = (List<double>)typeof( UIElement )
                .GetField( "DpiScaleXValues", BindingFlags.Static | BindingFlags.NonPublic )
                ?.GetValue( null );

            var dpiYValues = (List<double>)typeof( UIElement )
                .GetField( "DpiScaleYValues", BindingFlags.Static | BindingFlags.NonPublic )
                ?.GetValue( null );

            // Puts 1.0 at index 0 of both scale lists. This runs only when both lists were found;
            // if either is missing, it returns false and neither list changes.
            if( dpiXValues != null && dpiYValues != null )
            {
                dpiXValues.Insert( 0, 1.0 );
                dpiYValues.Insert( 0, 1.0 );
            }
            else
            {
                Log.Present.Error( "Failed to disable built-in WPF scaling" );

                return false;
            }

            Log.Present.Info( "Disabled built-in WPF scaling" );

            return true;
        }
        catch( Exception e )
        {
            Log.Present.Error( e, "Failed to disable WPF scaling" );

            return false;
        }
    }


    // <!--
    // Working solution
    // See: https://github.com/dotnet/wpf/blob/master/src/Microsoft.DotNet.Wpf/src/PresentationCore/System/Windows/Interop/HwndTarget.cs
    // See: https://github.com/dotnet/wpf/blob/master/src/Microsoft.DotNet.Wpf/src/PresentationCore/System/Windows/UIElement.cs
    // -->
    private static bool DisableWpfScalingV2()
    {
        // Unlike V1, it has no try block; exceptions reach the catch in `DisableWpfScaling`. The
        // number 1 is first converted to the enum underlying the property's `Nullable<T>` type. If
        // the type is not nullable, `GetUnderlyingType` returns null and `Enum.ToObject` throws.
        var dpiAwarenessProperty = typeof( HwndTarget ).GetProperty( "ProcessDpiAwareness",
            BindingFlags.Static | BindingFlags.NonPublic );

        if( dpiAwarenessProperty != null )
        {
            var dpiAwarenessEnum = Enum.ToObject(
                Nullable.GetUnderlyingType( dpiAwarenessProperty.PropertyType ),
                1 );

            dpiAwarenessProperty.SetValue( null, dpiAwarenessEnum, null );
        }
        else
        {
            Log.Present.Error( "Failed to get reference to private property HwndTarget.ProcessDpiAwareness" );
        }

        // Same conversion as above, applied to the manifest-awareness property; a missing property
        // is only logged.
        var setDpiManifestProperty = typeof( HwndTarget ).GetProperty( "AppManifestProcessDpiAwareness",
            BindingFlags.Static | BindingFlags.NonPublic );

        if( setDpiManifestProperty != null )
        {
            var gdiScalingEnum = Enum.ToObject(
                Nullable.GetUnderlyingType( setDpiManifestProperty.PropertyType ), 1 );

            setDpiManifestProperty.SetValue( null, gdiScalingEnum, null );
        }
        else
        {
            Log.Present.Error( "Failed to get reference to private property HwndTarget.AppManifestProcessDpiAwareness" );
        }

        var setDpiFieldUiElement =
            typeof( UIElement ).GetField( "_setDpi", BindingFlags.Static | BindingFlags.NonPublic );

        if( setDpiFieldUiElement != null ) setDpiFieldUiElement.SetValue( null, false );
        else Log.Present.Error( "Failed to get reference to private field UIElement._setDpi" );

        var dpiXValues = (List<double>)typeof( UIElement )
            .GetField( "DpiScaleXValues", BindingFlags.Static | BindingFlags.NonPublic )
            ?.GetValue( null );

        var dpiYValues = (List<double>)typeof( UIElement )
            .GetField( "DpiScaleYValues", BindingFlags.Static | BindingFlags.NonPublic )
            ?.GetValue( null );

        // As in V1, the return value depends only on finding both scale lists.
        if( dpiXValues != null && dpiYValues != null )
        {
            dpiXValues.Insert( 0, 1.0 );
            dpiYValues.Insert( 0, 1.0 );
        }
        else
        {
            Log.Present.Error( "Failed to disable built-in WPF scaling" );

            return false;
        }

        Log.Present.Info( "Disabled built-in WPF scaling" );

        return true;
    }

    /// <summary>
    /// Disables WPF scaling. The method does not trigger any more DPI updates.
    /// If scaling was already disabled, then no DPI updates are triggered
    /// </summary>
    private static bool DisableWpfScalingCached()
    {
        // The `??=` runs `DisableWpfScaling` only while the cache is null, so later calls return
        // the first result, true or false, without repeating any reflection.
        using( DisableDpiLock.EnterScope() )
            return _disableDpiLockResult ??= DisableWpfScaling();
    }

    /// <summary>
    /// Tries to disable WPF scaling twice - by using two different approaches
    /// </summary>
    private static bool DisableWpfScaling()
    {
        try
        {
            // The path is chosen by whether HwndTarget still has a `_setDpi` field: if present, V1
            // runs; if absent, V2 runs.
            var hwndTarget = typeof( HwndTarget );

            // Field _setDpi is marked obsolete in .net. Then this is going to use version 2 method to workaround
            bool obsoleteDpiToBeRemoved = hwndTarget.GetField( "_setDpi", BindingFlags.Static | BindingFlags.NonPublic )
                                       == null;

            return obsoleteDpiToBeRemoved
                ? DisableWpfScalingV2()
                : DisableWpfScalingV1();
        }
        catch( Exception e )
        {
            // Exceptions thrown by V2 and by the field lookup land here.
            Log.Present.Error( e, "Failed to disable WPF scaling" );
            _disableDpiLockResult = false;
        }


        return false;
    }

    /// <summary>
    /// Handles WPF's own DpiChanged event. An equal DPI is ignored; otherwise `WpfDPI` is updated
    /// and a full update is queued with the current `MonitorDPI`.
    /// </summary>
    private void HandleWpfDpiChanged( object sender, DpiChangedEventArgs e )
    {
        var newDpi = new DpiInfo( e.NewDpi );
        if( WpfDPI.Equals( newDpi ) ) return;

        WpfDPI = newDpi;
        ForceUpdateDpi();

        // Prevent the event being passed to parent windows
        e.Handled = true;
    }

    /// <summary>
    /// The default scaling factor applied to new windows. This value is used when existing
    /// windows or new windows don't specify a custom scaling factor.
    /// </summary>
    public static double? UserScalingFactorDefault
    {
        get => _userScalingFactorDefault;
        set
        {
            // NaN, infinity, zero or a negative number are replaced by 1.0 with a warning.
            // Example: setting -2 stores 1.0 and pushes 1.0 to every open window.
            if( value is { } d )
            {
                if( double.IsNaN( d ) || double.IsInfinity( d ) || d <= 0 )
                {
                    Log.Present.Warn( $"Invalid UserScalingFactorDefault {value}, defaulting to 1.0" );

                    value = 1.0;
                }
            }

            _userScalingFactorDefault = value;

            // Null is stored but pushes nothing, so open windows keep their own factors.
            if( !value.HasValue ) return;

            // Update any existing windows on the UI dispatcher.
            var application = CurrentApplication();

            if( application == null ) return;

            // When called off the UI thread, the push is queued with `BeginInvoke` and the setter
            // returns before windows change.
            if( !application.Dispatcher.CheckAccess() )
            {
                application.Dispatcher.BeginInvoke( () => SetAllWindowsUserScaling( value ) );

                return;
            }

            SetAllWindowsUserScaling( value );
        }
    }

    /// <summary>
    /// Visits every window in `Application.Windows` but changes only `DpiAwareWindow` instances.
    /// Each assignment goes through `CoerceUserScalingFactor`, and each change calls
    /// `ForceUpdateDpi`. A stored default of 3.0 therefore reaches a window as the coerced value.
    /// </summary>
    private static void SetAllWindowsUserScaling( double? value )
    {
        var application = CurrentApplication();

        if( application is null ) return;

        foreach( System.Windows.Window? window in application.Windows )
            if( window is DpiAwareWindow dpiAwareWindow )
                if( value.HasValue )
                    dpiAwareWindow.UserScalingFactor = value.Value;
    }


    /// <summary>
    /// The scaling factor that's applied to the window content. This value defaults
    /// to the UserScalingFactorDefault value, but can be adjusted on a per-window basis.
    /// </summary>
    public double UserScalingFactor
    {
        // The value read here has already passed `CoerceUserScalingFactor`, so NaN and infinity
        // never reach `UpdateDpi` through it.
        get => (double)( GetValue( UserScalingFactorProperty ) ?? 0 );
        set => SetValue( UserScalingFactorProperty, value );
    }

    /// <summary>
    /// Selects the target element on which to apply the UserScalingFactor,
    /// allowing interaction with the scaling system.
    /// </summary>
    public ScalingSelectorEnum DpiScalingSelector
    {
        // The registration default is `ContentRoot`; the `Window` fallback applies only if
        // `GetValue` returns null.
        get => (ScalingSelectorEnum)( GetValue( DpiScalingSelectorProperty ) ?? ScalingSelectorEnum.Window );
        set => SetValue( DpiScalingSelectorProperty, value );
    }

    /// <summary>
    /// Runs when the HWND source is attached. In order, it applies the default zoom, resolves the
    /// monitor DPI, takes `WpfDPI` from the composition target, assigns the base source, then
    /// queues and runs an update.
    /// </summary>
    protected override HwndSource Source
    {
        get => base.Source;
        set
        {
            if( UserScalingFactorDefault != null ) UserScalingFactor = UserScalingFactorDefault.Value;

            if( IsPerMonitorDpiEnabled )
            {
                // Reads the DPI of the window's current monitor, falling back to system DPI if the
                // monitor cannot be refreshed.
                MonitorDPI = ReadMonitorDpi( CurrentMonitorOf( InteropWindow ) );

                // `WindowDPI` is set early only when the monitor matches system DPI; otherwise
                // `UpdateDpi` sets it below from the queued info.
                if( MonitorDPI.Equals( SystemDpi.DPI ) ) WindowDPI = SystemDpi.DPI;
            }
            else
            {
                // Without per-monitor awareness, monitor, window and system DPI are all the same
                // value.
                WindowDPI = MonitorDPI = SystemDpi.DPI;
            }

            // Example: a `TransformToDevice` M11 of 1.5 gives 96 × 1.5 = 144 horizontally; the
            // cast truncates any fraction.
            if( value?.CompositionTarget != null )
                WpfDPI = new DpiInfo(
                    (int)( 96.0 * value.CompositionTarget.TransformToDevice.M11 ),
                    (int)( 96.0 * value.CompositionTarget.TransformToDevice.M22 ) );
            else
                WpfDPI = SystemDpi.DPI;

            // The base source is assigned before `UpdateDpi`, so its `Source is null` check
            // passes.
            base.Source = value;

            // This is the queued request that carries the current Width and Height. `UpdateDpi`
            // uses the size only to build the rectangle for the LocationChanged DPI check.
            var wui = new WindowUpdateInfo { Dpi = MonitorDPI, Width = Width, Height = Height };

            Interlocked.Exchange( ref _dueUpdateInfo, wui );
            UpdateDpi();
        }
    }

    /// <summary>
    /// DPI after the user zoom, recomputed by each accepted pass of `UpdateDpi`; notifies only on
    /// change.
    /// </summary>
    public DpiInfo EffectiveDPI
    {
        get;
        private set
        {
            if( value.Equals( field ) ) return;

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// DPI reported for the monitor. Written by the Source setter and WM_DPICHANGED, with no change
    /// notification.
    /// </summary>
    public DpiInfo MonitorDPI { get; private set; }

    /// <summary>
    /// DPI used for the window transform. The setter runs `OnWindowDpiUpdated` before raising
    /// `PropertyChanged`, and does both only when the value really changes.
    /// </summary>
    public DpiInfo WindowDPI
    {
        get;
        private set
        {
            if( value.Equals( field ) ) return;

            field = value;
            OnWindowDpiUpdated();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// DPI that WPF itself reports, from the composition target or from the DpiChanged event.
    /// </summary>
    public DpiInfo WpfDPI { get; private set; }

    /// <summary>
    /// Marshalled to the window's dispatcher. It runs only once the window has a source and is
    /// minimized, and it queues nothing, so it only drains an update that is already pending.
    /// </summary>
    private void OnSystemEventsDisplaySettingsChanged( object? sender, EventArgs e )
    {
        Dispatcher.BeginInvoke( () =>
        {
            if( Source != null && WindowState == WindowState.Minimized ) UpdateDpi();
        } );
    }

    /// <summary>
    /// NaN and infinity become 1.0; any other value, including zero or negatives, is passed through
    /// `Clamp` with the bounds 0.5 and 1.5.
    /// </summary>
    private static double CoerceUserScalingFactor( DpiAwareWindow o, double newValue )
    {
        if( double.IsNaN( newValue ) || double.IsInfinity( newValue ) )
        {
            Log.Present.Warn( $"CoerceUserScalingFactor received invalid value {newValue}, defaulting to 1.0" );

            return 1.0;
        }

        return newValue.Clamp( 0.5, 1.5 );
    }

    /// <summary>
    /// Any accepted change to the zoom re-runs the full DPI update.
    /// </summary>
    private static void OnUserScalingFactorChanged( DpiAwareWindow o, DependencyPropertyChangedEventArgs<double> arg2 )
    {
        o.ForceUpdateDpi();
    }

    /// <summary>
    /// Does nothing before the HWND exists. Otherwise it replaces any pending request with one
    /// holding `MonitorDPI` and no size, then runs `UpdateDpi` with status None, so the rectangle
    /// check is skipped.
    /// </summary>
    private void ForceUpdateDpi()
    {
        if( Source is null ) return;

        Interlocked.Exchange( ref _dueUpdateInfo,
            new WindowUpdateInfo
            {
                Dpi = MonitorDPI
            } );

        UpdateDpi();
    }

    private static void OnDpiScalingSelectorChanged( DpiAwareWindow o,
        DependencyPropertyChangedEventArgs<ScalingSelectorEnum> arg2 )
    {
        // Changing the target element re-runs the update, so `UpdateTargetScaling` moves the
        // transform to the new target.
        o.ForceUpdateDpi();
    }

    /// <summary>
    /// Reads the monitor's effective DPI, falling back to the system DPI when the monitor cannot be refreshed.
    /// </summary>
    internal static DpiInfo ReadMonitorDpi( Monitor monitor )
    {
        if( !monitor.TryRefresh() )
        {
            Log.Present.Warn( "Could not read the window's monitor; using the system DPI." );
            return SystemDpi.DPI;
        }

        return monitor.DPI;
    }

    private static (Size Size, bool IsValid) FetchMonitorSize( Window? wnd )
    {
        // A null window gives an invalid result, so the caller keeps its last work area.
        return wnd is null ? ( Size.Empty, false ) : FetchMonitorSize( CurrentMonitorOf( wnd ) );
    }

    /// <summary>
    /// Reads the monitor's work area, or an empty size (invalid) when the monitor cannot be refreshed
    /// so the caller can keep its last known work area.
    /// </summary>
    internal static (Size Size, bool IsValid) FetchMonitorSize( Monitor monitor )
    {
        if( !monitor.TryRefresh() )
        {
            Log.Present.Warn( "Could not read the window's monitor; keeping the last work area." );
            return ( Size.Empty, false );
        }

        return ( new Size( monitor.WorkArea.Width, monitor.WorkArea.Height ), true );
    }

    /// <summary>
    /// Queues the current monitor DPI the same way `ForceUpdateDpi` does, but first sets the
    /// WindowSizeScaling flag, so the next `Rescale` runs with that flag set.
    /// </summary>
    public void TestUpdateDpi()
    {
        var wui = new WindowUpdateInfo
        {
            Dpi = MonitorDPI
        };

        Interlocked.Exchange( ref _dueUpdateInfo, wui );

        _windowSizeScaling.SkipNextRedundancyCheck = true;
        UpdateDpi();
    }

    /// <summary>
    /// Drains `_dueUpdateInfo` until it is empty, applying each request. `status` decides whether a
    /// request must first match the DPI found under the window's rectangle.
    /// </summary>
    protected void UpdateDpi( WindowStatus status = WindowStatus.None )
    {
        var wnd = InteropWindow;
        // Before the HWND exists, nothing runs; the queued request stays in the slot for a later
        // call.
        if( Source is null || wnd is null ) return;

        // Installs a fresh object only while `_blocker` is null. A concurrent or reentrant call
        // sees it set and returns at once; its queued request is picked up by the running loop,
        // which re-reads the slot after each pass.
        if( Interlocked.CompareExchange( ref _blocker, new object(), null ) != null ) return;

        try
        {
            // Takes the pending request and empties the slot in one step.
            var wui = Interlocked.Exchange( ref _dueUpdateInfo, null );

            while( wui is { } )
            {
                // Built from the window's current Left and Top and the request's size; a request
                // without a size gives a 0x0 rectangle.
                var rect = new Rect( new Point( Left, Top ), wui.Size );
                var dpiInfoIsMatch = true;

                // Only LocationChanged checks the DPI under the rectangle against the request;
                // SizeChanged and None accept the request as it is.
                switch( status )
                {
                    case WindowStatus.LocationChanged:
                    {
                        // When per monitor dpi aware, if user is transfering the window to other monitor manually, new DPI is read here.
                        var rectDpi = DpiChecker.GetDpiFromRect( rect );
                        dpiInfoIsMatch = wui.Dpi.Equals( rectDpi );

                        break;
                    }
                    case WindowStatus.SizeChanged:
                    case WindowStatus.None:

                        break;
                    default:
                        throw new ArgumentOutOfRangeException( nameof( status ), status, null );
                }

                if( dpiInfoIsMatch )
                {
                    WindowDPI = wui.Dpi;

                    // Example: 144 × 1.25 = 180. The int cast truncates, so 96 × 1.3 = 124.8
                    // becomes 124.
                    var ppiX = (int)( WindowDPI.PixelsPerInchX * UserScalingFactor );
                    var ppiY = (int)( WindowDPI.PixelsPerInchY * UserScalingFactor );

                    // A non-positive result falls back to the unzoomed window DPI, so
                    // `EffectiveDPI` always holds positive values.
                    if( ppiX <= 0 || ppiY <= 0 )
                    {
                        Log.Present.Warn(
                            $"EffectiveDPI computation produced invalid values " +
                            $"(X={ppiX}, Y={ppiY}) from WindowDPI=({WindowDPI.PixelsPerInchX},{WindowDPI.PixelsPerInchY}), " +
                            $"UserScalingFactor={UserScalingFactor}; falling back to WindowDPI" );

                        ppiX = WindowDPI.PixelsPerInchX;
                        ppiY = WindowDPI.PixelsPerInchY;
                    }

                    EffectiveDPI = new DpiInfo( ppiX, ppiY );

                    // WPF does automatic DPI scaling which we need to turn off
                    if( WpfScalingEnabled )
                        UpdateTransforms( DpiInfo.Default, new DpiInfo( UserScalingFactor ) );
                    else
                        UpdateTransforms( WindowDPI, new DpiInfo( UserScalingFactor ) );

                    // On a failed monitor read, `WorkAreaSize`, the fit flag and
                    // `UserScaleToFitWindow` keep their previous values.
                    var ( monitorSize, isValid ) = FetchMonitorSize( wnd );

                    if( isValid )
                    {
                        WorkAreaSize = EffectiveDPI.DeviceSizeToLogical( monitorSize );
                        // `Rescale` is given the device work area and the effective DPI factors,
                        // and returns the size the window should have.
                        var newSize = _windowSizeScaling.Rescale( this, monitorSize, EffectiveDPI.PixelsPerInchXFactor,
                            EffectiveDPI.PixelsPerInchYFactor );
                        // True when the new size, multiplied by the effective DPI factors, fits
                        // the device work area.
                        WillWindowFitOnMonitor = newSize.Height * EffectiveDPI.PixelsPerInchXFactor <=
                                                 monitorSize.Height
                                              && newSize.Width * EffectiveDPI.PixelsPerInchYFactor <=
                                                 monitorSize.Width;

                        // Also need to take into account the PPI factor that is not
                        // included with the current window size. WPF does not enforce
                        // SizeToContent in per-monitor mode like it does in system mode
                        var currentWidthToWorkArea =
                            monitorSize.Width / ( newSize.Width * WindowDPI.PixelsPerInchXFactor );

                        var currentHeightToWorkArea =
                            monitorSize.Height / ( newSize.Height * WindowDPI.PixelsPerInchYFactor );

                        // The smaller ratio decides. Example: a 1920×1040 work area, a 1000×800
                        // window and factors of 1.5 give 1920/1500 = 1.28 and 1040/1200 ≈ 0.87, so
                        // the result is about 0.87.
                        UserScaleToFitWindow = Math.Min( currentWidthToWorkArea, currentHeightToWorkArea );
                    }

                    // The request is consumed; whatever was queued during this pass is taken next,
                    // and the loop ends once the slot is empty.
                    wui = Interlocked.Exchange( ref _dueUpdateInfo, null );
                }
                else
                {
                    // On a DPI mismatch, the request goes back into the slot and whatever was
                    // there is taken. If nothing newer was queued, the loop ends with this request
                    // still pending for a later call, such as the one at WM_EXITSIZEMOVE.
                    wui = Interlocked.Exchange( ref _dueUpdateInfo, wui );
                }
            }
        }
        finally
        {
            // Released in `finally` so an exception in a pass does not block every later update.
            Interlocked.Exchange( ref _blocker, null );
        }
    }

    /// <summary>
    /// Copies MINMAXINFO out of `lParam`, lets the subclass edit it, and always writes it back in
    /// `finally`. Its return value becomes the message's handled flag.
    /// </summary>
    private bool WmGetMinMaxInfo( IntPtr lParam )
    {
        var mmi = Marshal.PtrToStructure<MINMAXINFO>( lParam );

        try
        {
            var monitor = InteropWindow.GetCurrentMonitor();

            if( !monitor.TryRefresh() )
            {
                // If the monitor cannot be read, the unchanged copy is written back and the
                // message is left unhandled.
                Log.Present.Warn( "Could not read the monitor for WM_GETMINMAXINFO; using the default size limits." );
                return false;
            }

            return CalculateMinMax( ref mmi, monitor );
        }
        finally
        {
            Marshal.StructureToPtr( mmi, lParam, true );
        }
    }

    /// <summary>
    /// Subclasses adjust the size limits for the given monitor and return true to mark
    /// WM_GETMINMAXINFO as handled.
    /// </summary>
    protected abstract bool CalculateMinMax( ref MINMAXINFO mmi, Monitor monitor );
    /// <summary>
    /// Starts true and keeps its last value whenever `UpdateDpi` cannot read the monitor.
    /// </summary>
    protected bool WillWindowFitOnMonitor = true;

    /// <summary>
    /// Subclass hook; runs inside the `WindowDPI` setter, after the field changes and before
    /// `PropertyChanged`.
    /// </summary>
    protected virtual void OnWindowDpiUpdated()
    {
    }

    /// <summary>
    /// Per-window helper that `UpdateDpi` uses to resize the window for the current monitor and
    /// DPI.
    /// </summary>
    private readonly WindowSizeScaling _windowSizeScaling = new WindowSizeScaling();

    /// <summary>
    /// Every message still reaches `base.CustomWndProc`; the cases below only update state and may
    /// set `handled`.
    /// </summary>
    protected override IntPtr CustomWndProc( IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled )
    {
        var windowMessage = (WindowMessage)msg;

        switch( windowMessage )
        {
            case WindowMessage.WM_GETMINMAXINFO:
            {
                // Before the source exists, the size limits are not touched.
                if( Source != null ) handled = WmGetMinMaxInfo( lParam );

                break;
            }

            case WindowMessage.WM_DPICHANGED:
            {
                var oldDpi = MonitorDPI;
                // For WM_DPICHANGED, the low word of `wParam` holds the X DPI and the high word
                // holds the Y DPI.
                MonitorDPI = new DpiInfo( InteropUtils.LOWORD( (int)wParam ), InteropUtils.HIWORD( (int)wParam ) );

                if( !MonitorDPI.Equals( oldDpi ) )
                {
                    _isDpiChanged = true;

                    var wui = new WindowUpdateInfo
                    {
                        Dpi = MonitorDPI
                    };

                    switch( _currentStatus )
                    {
                        case WindowStatus.None:
                        case WindowStatus.LocationChanged:
                        {
                            // Outside a drag, or before any size is captured, the base is the
                            // current size; during a move it keeps the already-rescaled size.
                            // Example: 800×600 going from 96 to 144 becomes 1200×900.
                            if( _baseSize == Size.Empty || _currentStatus == WindowStatus.None )
                                _baseSize = new Size( Width, Height );

                            _baseSize = new Size(
                                _baseSize.Width * MonitorDPI.PixelsPerInchX / oldDpi.PixelsPerInchX,
                                _baseSize.Height * MonitorDPI.PixelsPerInchY / oldDpi.PixelsPerInchY );

                            wui.Size = _baseSize;

                            break;
                        }
                        // During a resize the request carries no size, since the user's drag sets
                        // the size.
                        case WindowStatus.SizeChanged:
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    Interlocked.Exchange( ref _dueUpdateInfo, wui );

                    // For None and SizeChanged, the update runs now; for LocationChanged it is
                    // left to WM_MOVE and WM_EXITSIZEMOVE, which check DPI against the rectangle.
                    // In all three cases the message is marked handled.
                    switch( _currentStatus )
                    {
                        case WindowStatus.None:
                            UpdateDpi();

                            goto case WindowStatus.LocationChanged;

                        case WindowStatus.SizeChanged:
                            UpdateDpi( WindowStatus.SizeChanged );

                            goto case WindowStatus.LocationChanged;

                        case WindowStatus.LocationChanged:
                            handled = true;

                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                break;
            }
            case WindowMessage.WM_ENTERSIZEMOVE:
            {
                // Drag tracking starts only in per-monitor mode; otherwise `_isEnteredSizeMove`
                // stays false and the move, size and exit cases do nothing.
                if( IsPerMonitorDpiEnabled )
                {
                    _baseSize = new Size( Width, Height );

                    _isEnteredSizeMove = true;
                    _isDpiChanged = false;
                    _countLocationChanged = 0;
                    _countSizeChanged = 0;
                }

                break;
            }
            case WindowMessage.WM_EXITSIZEMOVE:
            {
                if( _isEnteredSizeMove )
                {
                    _isEnteredSizeMove = false;

                    // A move that crossed a DPI boundary queues the final monitor DPI with the
                    // rescaled base size, and checks it against where the window came to rest.
                    if( _isDpiChanged && _currentStatus == WindowStatus.LocationChanged )
                    {
                        var wui = new WindowUpdateInfo
                        {
                            Dpi = MonitorDPI,
                            Size = _baseSize
                        };

                        Interlocked.Exchange( ref _dueUpdateInfo, wui );
                        UpdateDpi( WindowStatus.LocationChanged );
                    }

                    // Every size-move loop ends with the status back at None, so later DPI changes
                    // outside a drag take the None path.
                    _currentStatus = WindowStatus.None;
                }

                break;
            }
            case WindowMessage.WM_MOVE:
            {
                if( _isEnteredSizeMove )
                {
                    _countLocationChanged += 1;

                    // More moves than resizes marks the drag as a move; on a tie the previous
                    // status stays.
                    if( _countLocationChanged > _countSizeChanged ) _currentStatus = WindowStatus.LocationChanged;

                    // Runs the location check on each move; if nothing is queued, the call does
                    // nothing.
                    UpdateDpi( WindowStatus.LocationChanged );
                }

                break;
            }
            case WindowMessage.WM_SIZE:
            {
                // 0 is SIZE_RESTORED
                if( (uint)wParam == 0 && _isEnteredSizeMove )
                {
                    _countSizeChanged += 1;
                    // More resizes than moves marks the drag as a resize; only restored-state
                    // WM_SIZE messages are counted.
                    if( _countLocationChanged < _countSizeChanged ) _currentStatus = WindowStatus.SizeChanged;
                }

                break;
            }
        }

        return base.CustomWndProc( hWnd, msg, wParam, lParam, ref handled );
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Runs after the base template logic, so `Template.FindName` can see the applied template.
        OnApplyTemplateInternal();
    }

    [SecurityCritical]
    private void OnApplyTemplateInternal()
    {
        // With no template, the part fields keep their previous values.
        if( Template == null ) return;

        _layoutRoot = Template.FindName( LayoutRootName, this ) as FrameworkElement;
        if( _layoutRoot == null ) Trace.TraceError( "PART_LayoutRoot not found." );

        _contentRoot = Template.FindName( ContentRootName, this ) as FrameworkElement;
        if( _contentRoot == null ) Trace.TraceError( "PART_ContentRoot not found." );

        // Drains any pending request now that the template parts are known; with nothing queued,
        // nothing changes.
        UpdateDpi();
    }

    /// <summary>
    /// A queued DPI update. Width and Height can be read only through `Size`, and both default to 0
    /// when no size is given.
    /// </summary>
    private sealed class WindowUpdateInfo
    {
        public DpiInfo Dpi { get; set; }
        public double Width { private get; set; }
        public double Height { private get; set; }


        public Size Size
        {
            get => new( Width, Height );
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }
    }

    /// <summary>
    /// Kind of drag, as judged by the move and size counters; `UpdateDpi` also uses it to choose
    /// its DPI check.
    /// </summary>
    protected enum WindowStatus
    {
        None,
        LocationChanged,
        SizeChanged
    }

    private void UpdateTransforms( DpiInfo windowScaling, DpiInfo contentScaling )
    {
        // The Window selector puts the user zoom on the window's own visual, so it is folded into
        // the window transform, which is set last so the content call cannot replace or clear it.
        if( DpiScalingSelector == ScalingSelectorEnum.Window )
        {
            // Example: 144 DPI with a 1.25 zoom factor gives 180. The content call below then
            // writes to that same first child, and the window call replaces it.
            windowScaling = new DpiInfo( (int)( windowScaling.PixelsPerInchX * contentScaling.PixelsPerInchXFactor ),
                (int)( windowScaling.PixelsPerInchY * contentScaling.PixelsPerInchYFactor ) );
        }

        UpdateTargetScaling( ref _scalingTargetContent, contentScaling, DpiScalingSelector );
        // With `ContentRoot` or `LayoutRoot`, the zoom sits on that part while the window matrix
        // sits on the window's first visual child.
        UpdateTargetScaling( ref _scalingTargetWindow, windowScaling, ScalingSelectorEnum.Window );
    }

    /// <summary>
    /// Enables WPF scaling. If currently false, then immediately triggers a DPI update.
    /// If already true, then no additional DPI updates are triggered.
    /// </summary>
    public bool WpfScalingEnabled
    {
        // Init-only. Its coercion keeps it false unless per-monitor scaling is supported, and any
        // change re-runs the DPI update.
        get => (bool)( GetValue( WpfScalingEnabledProperty ) ?? false );
        init => SetValue( WpfScalingEnabledProperty, value );
    }

    /// <summary>
    /// Moves a transform between targets. If the target changed, the old one loses its
    /// `LayoutTransform`. A null target leaves nothing scaled, and the field remembers the new
    /// target.
    /// </summary>
    private void UpdateTargetScaling( ref Visual? currentScalingTarget, DpiInfo scaling,
        ScalingSelectorEnum scalingTargetSelector )
    {
        var scalingTarget = GetScalingTarget( scalingTargetSelector );

        /*
        * If we've already set a matrix on a previous target, we remove it.
        */

        var current = currentScalingTarget;

        if( ReferenceEquals( current, scalingTarget ) == false ) current?.SetValue( LayoutTransformProperty, null );

        currentScalingTarget = scalingTarget;

        if( currentScalingTarget == null ) return;

        var transformValue = currentScalingTarget.GetValue( LayoutTransformProperty );

        // reuse the existing transform to avoid unnecessary layout invalidation
        if( transformValue is not MatrixTransform transform || transformValue is Freezable { IsFrozen: true } )
        {
            transform = new MatrixTransform( scaling.TransformToDevice );
            currentScalingTarget.SetValue( LayoutTransformProperty, transform );
        }
        else
        {
            transform.Matrix = scaling.TransformToDevice;
        }
    }

    private Visual? GetScalingTarget( ScalingSelectorEnum scalingTargetSelector )
    {
        switch( scalingTargetSelector )
        {
            case ScalingSelectorEnum.Window:
                // The window's single template root, or null before the template has produced any
                // visual child.
                return VisualChildrenCount > 0 ? GetVisualChild( 0 ) : null;

            case ScalingSelectorEnum.ContentRoot:
                return _contentRoot;

            case ScalingSelectorEnum.LayoutRoot:
                return _layoutRoot;

            default:
                // An unknown selector value throws, and the whole `UpdateDpi` pass is abandoned.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Default false. Changes call `ForceUpdateDpi`, and coercion turns any requested true into
    /// false when per-monitor scaling is unsupported.
    /// </summary>
    public static readonly DependencyProperty WpfScalingEnabledProperty = For<DpiAwareWindow>.Register(
        v => v.WpfScalingEnabled,
        false,
        static ( o, _ ) => o.ForceUpdateDpi(),
        static ( o, v ) => v && o.IsPerMonitorScalingSupported() );

    private static PROCESS_DPI_AWARENESS GetDpiAwareness()
    {
        // A null process handle asks about the current process.
        var result = SHCore.GetProcessDpiAwareness( HPROCESS.NULL, out var dpiAwareness );
        if( result.Failed ) result.ThrowIfFailed();

        return dpiAwareness;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Shared by the CLR properties above; the caller name becomes the property name.
    /// </summary>
    protected virtual void OnPropertyChanged( [CallerMemberName] string? propertyName = null )
    {
        PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
    }

    /// <summary>
    /// Default 1.0. Every value passes through `CoerceUserScalingFactor`, and every change triggers
    /// `ForceUpdateDpi`.
    /// </summary>
    public static readonly DependencyProperty UserScalingFactorProperty = For<DpiAwareWindow>.Register(
        o => o.UserScalingFactor,
        1.0,
        OnUserScalingFactorChanged,
        CoerceUserScalingFactor );

    /// <summary>
    /// Default `ContentRoot`, so unless set otherwise the zoom goes on `PART_ContentRoot` and the
    /// window visual gets only the DPI matrix.
    /// </summary>
    public static readonly DependencyProperty DpiScalingSelectorProperty = For<DpiAwareWindow>.Register(
        o => o.DpiScalingSelector,
        ScalingSelectorEnum.ContentRoot,
        OnDpiScalingSelectorChanged );
}
