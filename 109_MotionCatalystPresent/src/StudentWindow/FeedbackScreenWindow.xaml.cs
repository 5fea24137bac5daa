/*
 * Runs the feedback screen as a custom window that saves and restores its placement through
 * program window settings. It moves to another monitor when the bound view model requests it, and
 * it hides instead of closing until AllowClose is called. The placement service receives read and
 * save delegates. Both read _windowSettings when called, so until Init supplies settings there is
 * no saved placement and saves are dropped.
 */
using MelraLin.WpfFramework.Managers;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Vanara.PInvoke;
using MelraLin.WpfFramework.Controls;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WpfFramework.Behaviors;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings;
using MelraLin.WpfFramework.Helpers;
using MelraLin.Win32.Windowing;
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;

namespace MotionCatalyst.Present.StudentWindow;

[SuppressMessage("csharpsquid", "S6581: Use 'MemoryExtensions.Contains' on " +
    "'ReadOnlySpan<char>' or 'Span<char>' when no string-specific logic or culture knowledge is required.",
    Justification = "Does not apply to WPF XAML.")]
public sealed partial class FeedbackScreenWindow : CustomWindow, IBindWindow<IFeedbackScreenVM>
{
    private MotionCatalyst.Settings.Program.WindowSettings? _windowSettings;
    private readonly MonitorModel _monitorModel = new();
    #region Constructors
    public FeedbackScreenWindow()
    {
        InitializeComponent();

        // The delegates are bound to methods rather than values, so Init may run after
        // construction and still take effect.
        _placementService = new RestoreWindowPlacement(
            this,
            GetSavedPlacement,  // delegate that returns WINDOWPLACEMENT?
            SavePlacement       // delegate that accepts WINDOWPLACEMENT
        );
    }
    #endregion Constructors
    #region IBindWindow Implementation
    public void Bind(IFeedbackScreenVM viewModel)
    {
        viewModel.RequestMoveToMonitor += OnRequestMoveToMonitor;
    }
    /// <summary>
    /// Must be given the same view model that was bound, or the handler stays subscribed and keeps
    /// this window reachable from it.
    /// </summary>
    public void Unbind(IFeedbackScreenVM viewModel)
    {
        viewModel.RequestMoveToMonitor -= OnRequestMoveToMonitor;
    }
    #endregion IBindWindow Implementation
    #region Window Placement Persistence
    private void SavePlacement(User32.WINDOWPLACEMENT placement)
    {
        if (_windowSettings is null) return;
        // The placement is converted to the settings' stored form before UpdateAndSaveIfNeeded
        // receives it.
        _windowSettings.UpdateAndSaveIfNeeded(v => v.FeedbackWindowPlacement, WindowPlacementExtensions.ToWINDOWPLACEMENT(placement));
    }
    internal User32.WINDOWPLACEMENT? GetSavedPlacement()
    {
        if (_windowSettings?.FeedbackWindowPlacement == null)
            return null;

        return _windowSettings.FeedbackWindowPlacement.Value.ToWINDOWPLACEMENT();
    }
    #endregion Window Placement Persistence
    #region MainWindow methods
    public void Init(MotionCatalyst.Settings.Program.WindowSettings windowSettings)
    {
        _windowSettings = windowSettings;
    }
    protected override void OnClosing(CancelEventArgs e)
    {
        // Until AllowClose runs, a close request is cancelled and the window is hidden, so the
        // same instance can be shown again.
        if (!_appIsClosing)
        {
            e.Cancel = true;
            SetCurrentValue(VisibilityProperty, System.Windows.Visibility.Hidden);
        }
        // The base class still runs, so Closing handlers see the cancelled arguments.
        base.OnClosing(e);
    }
    public void AllowClose()
    {
        _appIsClosing = true;
    }
    #endregion MainWindow methods
    #region Event Handlers
    private void OnRequestMoveToMonitor(Monitor monitor)
    {
        // A maximized window is first returned to normal state, so the move applies to its normal
        // bounds.
        if (WindowState == System.Windows.WindowState.Maximized)
        {
            WindowState = System.Windows.WindowState.Normal;
        }
        _monitorModel.MoveWindowToMonitor(this, monitor);
    }
    #endregion Event Handlers
    private readonly RestoreWindowPlacement _placementService;
    private bool _appIsClosing;
}
