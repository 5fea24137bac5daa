/*
 * Drives the student feedback screen by holding whether the screen is shown, a state string for
 * the view, and the video image control. The state string follows two sources: system-state
 * changes map Idle, Analyze and Record to the matching screen state, while opening or closing a
 * take in the left viewport switches it to Analyze or Idle, so the most recent event wins. The
 * license type arrives through a subscription and gates changes to Visible. Event handlers and the
 * subscription are attached in the constructor and removed in Dispose.
 */
using System;
using System.Windows;
using MelraLin.Win32.Windowing;
using JetBrains.Annotations;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Analysis;

public sealed class FeedbackScreenVM : ReactiveObject, IFeedbackScreenVM
{
    private readonly WindowSettings _windowSettings;
    private readonly WorkModel _workModel;
    private readonly ISystemStateModel _systemStateModel;
    /// <summary>
    /// Holds the license subscription so that Dispose can end it together with the event handlers.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new DisposableGroup();

    private bool _isDisposed;
    /// <summary>
    /// Last license type received; it is read by CanShow and by the Visible setter.
    /// </summary>
    private MotionCatalystLicense.LicenseType _licenseType;
    private string? _state;
    private FrameworkElement? _videoImageControl;
    private bool _visible;

    [UsedImplicitly]
    public FeedbackScreenVM(WorkModel workModel, ISystemStateModel systemStateModel,
        WindowSettings windowSettings, IAnalysisCaptureVM analysisCaptureVM,
        ILicensedProductModel productModel)
    {
        ArgumentNullException.ThrowIfNull(productModel);
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
        _windowSettings = windowSettings ?? throw new ArgumentNullException(nameof(windowSettings));
        AnalysisCaptureVM = analysisCaptureVM ?? throw new ArgumentNullException(nameof(analysisCaptureVM));

        // Handlers attached here are detached in Dispose, and until then the models keep this
        // instance reachable.
        _systemStateModel.SystemStateChanged += WorkspaceSystemStateChanged;
        _workModel.TakeOpened += TakeOpened;
        _workModel.TakeClosed += TakeClosed;

        _subscriptions.Add(productModel.LicenseType
            .SubCatchLog(OnLicenseTypeChanged));

        // Initial visibility comes straight from the saved settings and bypasses the license check
        // in the Visible setter; State is then seeded from the current system state.
        _visible = _windowSettings.StudentScreenEnabled;
        UpdateState(_systemStateModel.SystemState);
    }

    public event System.Action<Monitor>? RequestMoveToMonitor;

    /// <summary>
    /// Forwards the request to the subscribed window; with no subscriber it logs an error and
    /// returns without moving anything.
    /// </summary>
    public void MoveToMonitor(Monitor monitor)
    {
        if (RequestMoveToMonitor is null)
        {
            Log.VM.Error( "Bug? No event handlers for RequestToMoveMonitors. StudentScreenWindow should be subscribed.");
            return;
        }
        RequestMoveToMonitor.Invoke(monitor);
    }

    /// <summary>
    /// Only the full product license allows showing the screen, although the reviewer tiers are
    /// still accepted by the Visible setter.
    /// </summary>
    public bool CanShow => _licenseType == MotionCatalystLicense.LicenseType.FullProduct;
    public IAnalysisCaptureVM AnalysisCaptureVM { get; }

    public bool Visible
    {
        get => _visible;
        set
        {
            // None and any unlisted license type throw before anything changes, so neither the
            // field nor the saved setting is touched.
            switch (_licenseType)
            {
                case MotionCatalystLicense.LicenseType.None:
                    throw new ArgumentOutOfRangeException();
                case MotionCatalystLicense.LicenseType.ReviewerTier1:
                case MotionCatalystLicense.LicenseType.ReviewerTier2:
                case MotionCatalystLicense.LicenseType.FullProduct:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            this.RaiseAndSetIfChanged(ref _visible, value);
            // Every accepted value is written back to the window settings.
            _windowSettings.UpdateAndSaveIfNeeded(v => v.StudentScreenEnabled, value);
            // State is announced as changed after every accepted set, even though its value stays
            // the same here.
            this.RaisePropertyChanged(nameof(State));
        }
    }

    public string? State
    {
        get => _state;
        private set => this.RaiseAndSetIfChanged(ref _state, value);
    }

    public FrameworkElement? VideoImageControl
    {
        get => _videoImageControl;
        set => this.RaiseAndSetIfChanged(ref _videoImageControl, value);
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;
        // The finally block marks the instance disposed even if one of the unsubscribe steps
        // throws.
        try
        {
            _workModel.TakeClosed -= TakeClosed;
            _workModel.TakeOpened -= TakeOpened;
            _systemStateModel.SystemStateChanged -= WorkspaceSystemStateChanged;
            _subscriptions.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void OnLicenseTypeChanged(MotionCatalystLicense.LicenseType licenseType)
    {
        _licenseType = licenseType;
    }

    private void UpdateState(MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum systemState)
    {
        // System states other than the three listed leave State unchanged.
        switch (systemState)
        {
            case MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum.Idle:
                State = StudentScreenStateEnum.Idle.ToString();
                break;
            case MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum.Analyze:
                State = StudentScreenStateEnum.Analyze.ToString();
                break;
            case MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum.Record:
                State = StudentScreenStateEnum.Record.ToString();
                break;
        }
    }

    private void TakeOpened(TakeOpenedEventArgs args)
    {
        // Only the left viewport affects the screen state, so a take opened on the right is
        // ignored; TakeClosed applies the same rule.
        if (args.ViewPort == MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort.Left)
            State = StudentScreenStateEnum.Analyze.ToString();
    }

    private void TakeClosed(TakeClosedEventArgs args)
    {
        if (args.ViewPort == MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort.Left)
            State = StudentScreenStateEnum.Idle.ToString();
    }

    private void WorkspaceSystemStateChanged(MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum systemState)
    {
        UpdateState(systemState);
    }
}
