/*
 * Holds the screen settings page: full-screen mode, a window scaling factor with four preset
 * choices, and a live list of monitors. The constructor seeds each property from the stored window
 * settings. It then builds a DynamicData pipeline that turns each monitor from the monitor model
 * into a list item and binds the result into a read-only collection for the view. The setters
 * write changes back through UpdateAndSaveIfNeeded. Clicking a list item moves the feedback screen
 * to that monitor and shows it, and Dispose releases the monitor model and the pipeline
 * subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using DynamicData;
using MelraLin.Utils.Extensions;
using MelraLin.WPF.Controls;
using MelraLin.Win32.Windowing;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Present.Dialogs;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Program.WindowSettings;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;
using TelnoRen.Model.Hardware.Audio;
using TelnoRen.ViewModel.Settings.Screen;

namespace TelnoRen.ViewModel.Settings;

public class ScreenSettingsVM : ViewModelBase, IScreenSettingsVM
{
    #region Private members

    /// <summary>
    /// Created and owned by this instance, and disposed in Dispose.
    /// </summary>
    private readonly MonitorModel _monitorModel = new();
    private readonly ISettingsModel _settingsModel;
    private bool _fullScreenEnabled;
    private double _windowUserScaling;
    private bool _isSmallDpiSelected;
    private bool _isNormalDpiSelected;
    private bool _isLargeDpiSelected;
    private bool _isCustomDpiSelected;
    /// <summary>
    /// Collects subscriptions so that Dispose can end them together.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new();
    private readonly ReadOnlyObservableCollection<IFeedbackScreenListItemVM> _monitorsList;
    private bool _isDisposed;

    #endregion

    #region Construction

    public ScreenSettingsVM(
        IFeedbackScreenVM feedbackScreenVM,
        IAudioTriggerDeviceSettingsVM audioTriggerDeviceSettings,
        ISettingsModel settingsModel,
        IProductModel productModel,
        IAudioDevicesModel audioDevicesModel)
    {
        AudioTriggerDeviceSettings = audioTriggerDeviceSettings ?? throw new ArgumentNullException(nameof(audioTriggerDeviceSettings));
        ArgumentNullException.ThrowIfNull(productModel);
        ArgumentNullException.ThrowIfNull(audioDevicesModel);
        FeedbackScreenVM = feedbackScreenVM ?? throw new ArgumentNullException(nameof(feedbackScreenVM));
        _settingsModel = settingsModel;

        // Assigning through the property rather than the field also runs the setter, which calls
        // UpdateAndSaveIfNeeded with the value just read and raises UseFullscreen; no handler can
        // be attached yet during construction.
        FullScreenEnabled = _settingsModel.Windows.MainWindowFullScreen;
        // Exactly one of the four flags is set from the stored mode. The preset setters also
        // assign their fixed factor to WindowUserScaling.
        switch (_settingsModel.Windows.WindowUserScalingMode)
        {
            case WindowSettings.WindowUserScalingEnum.SmallDpi:
                IsSmallDpiSelected = true;
                break;
            case WindowSettings.WindowUserScalingEnum.Normal:
                IsNormalDpiSelected = true;
                break;
            case WindowSettings.WindowUserScalingEnum.LargeDpi:
                IsLargeDpiSelected = true;
                break;
            case WindowSettings.WindowUserScalingEnum.Custom:
                IsCustomDpiSelected = true;
                break;
            default:
                // An unrecognised stored mode makes construction fail.
                throw new ArgumentOutOfRangeException();
        }
        // This is read after the switch so the saved factor replaces a preset's fixed value. For
        // example, with SmallDpi stored, 0.85 is assigned first and is then overwritten by the
        // saved factor.
        WindowUserScaling = _settingsModel.Windows.WindowUserScaling;

        // Connect emits the current monitors and later changes. Transform wraps each monitor in a
        // list item whose click goes to OnFeedbackScreenListItemClick, and Bind keeps
        // _monitorsList in step. The subscription is kept so that Dispose can stop it.
        _subscriptions.Add(_monitorModel.Monitors
            .Connect()
            .Transform(m =>
            {
                var vm = new FeedbackScreenListItemVM(m, OnFeedbackScreenListItemClick);
                return (IFeedbackScreenListItemVM)vm;
            })
            .Bind(out _monitorsList)
            .Subscribe());

        IdentifyDisplaysCommand = new DelegateCommand(IdentifyDisplays, CanIdentifyDisplays);
        // RefreshCommand and the initial Refresh both call UpdateMonitors. The initial call comes
        // after the pipeline is built, so any monitor changes it produces reach MonitorsList.
        RefreshCommand = new DelegateCommand(Refresh);

        // Perform initial refresh
        Refresh();
        // Each execution creates a new TestDialog with a fresh view model and shows it without
        // blocking.
        ShowTestDialogCommand = new DelegateCommand(() =>
        {
            var testDialog = new TestDialog();
            var testDialogVM = new TestDialogVM();
            testDialog.DataContext = testDialogVM;
            testDialog.Show();
        });
    }

    #endregion

    #region Fields


    public IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; }

    #endregion

    #region Commands

    public ICommand IdentifyDisplaysCommand { get; }

    public ICommand ShowTestDialogCommand { get; }

    #endregion

    #region Properties

    /// <summary>
    /// Raised by the FullScreenEnabled setter with the new value.
    /// </summary>
    public event Action<bool> UseFullscreen;
    public bool FullScreenEnabled
    {
        get => _fullScreenEnabled;
        set
        {
            // The result of SetValue is not checked here, so the save call and UseFullscreen
            // happen on every set, even when the value is unchanged.
            SetValue(ref _fullScreenEnabled, value);
            _settingsModel.Windows.UpdateAndSaveIfNeeded(v => v.MainWindowFullScreen, value);
            OnFullScreenEvent(value);
        }
    }

    /// <summary>
    /// Both values are computed from the monitor model on each read.
    /// </summary>
    public int PrimaryMonitor => _monitorModel.PrimaryMonitor.Number;
    public int Monitors => _monitorModel.Monitors.Count;

    public IFeedbackScreenVM FeedbackScreenVM { get; }

    public ReadOnlyObservableCollection<IFeedbackScreenListItemVM> MonitorsList => _monitorsList;

    public ICommand RefreshCommand { get; }

    /// <summary>
    /// The four Is...Selected flags form a single choice. Setting a preset flag to true assigns its
    /// fixed factor (0.85, 1 or 1.2) and saves the mode, while setting one to false only stores
    /// false. Custom saves its mode and keeps the current factor.
    /// </summary>
    public bool IsSmallDpiSelected
    {
        get => _isSmallDpiSelected;
        set
        {
            SetValue(ref _isSmallDpiSelected, value);
            if (value)
            {
                WindowUserScaling = 0.85;
                _settingsModel.Windows.UpdateAndSaveIfNeeded(v => v.WindowUserScalingMode, WindowSettings.WindowUserScalingEnum.SmallDpi);
            }
        }
    }

    public bool IsNormalDpiSelected
    {
        get => _isNormalDpiSelected;
        set
        {
            SetValue(ref _isNormalDpiSelected, value);
            if (value)
            {
                WindowUserScaling = 1;
                _settingsModel.Windows.UpdateAndSaveIfNeeded(v => v.WindowUserScalingMode, WindowSettings.WindowUserScalingEnum.Normal);
            }
        }
    }

    public bool IsLargeDpiSelected
    {
        get => _isLargeDpiSelected;
        set
        {
            SetValue(ref _isLargeDpiSelected, value);
            if (value)
            {
                WindowUserScaling = 1.2;
                _settingsModel.Windows.UpdateAndSaveIfNeeded(v => v.WindowUserScalingMode, WindowSettings.WindowUserScalingEnum.LargeDpi);
            }           
        }
    }

    public bool IsCustomDpiSelected
    {
        get => _isCustomDpiSelected;
        set
        {
            SetValue(ref _isCustomDpiSelected, value);
            if (value)
            {
                _settingsModel.Windows.UpdateAndSaveIfNeeded(v => v.WindowUserScalingMode, WindowSettings.WindowUserScalingEnum.Custom);
            }
        }
    }

    /// <summary>
    /// Moves the feedback screen onto the clicked item's monitor before making it visible.
    /// </summary>
    private void OnFeedbackScreenListItemClick(IFeedbackScreenListItemVM vm)
    {
        FeedbackScreenVM.MoveToMonitor(vm.Monitor);
        FeedbackScreenVM.Visible = true;
    }

    private void OnFullScreenEvent(bool value)
    {
        UseFullscreen?.Invoke(value);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Asks the monitor model to re-read the monitors; resulting changes reach MonitorsList through
    /// the constructor's pipeline.
    /// </summary>
    public void Refresh()
    {
        Log.VM.Info("Refresh list of monitors.");
        _monitorModel.UpdateMonitors();
    }

    private static bool CanIdentifyDisplays()
    {
        return true;
    }

    private static void IdentifyDisplays()
    {
    }
    /// <summary>
    /// Only a real change is saved and copied to the static
    /// DpiAwareWindow.UserScalingFactorDefault, so selecting Normal twice in a row saves the factor
    /// once.
    /// </summary>
    public double WindowUserScaling
    {
        get => _windowUserScaling;
        set
        {
            if (SetValue(ref _windowUserScaling, value))
            {
                _settingsModel.Windows.UpdateAndSaveIfNeeded(v => v.WindowUserScaling, value);
                DpiAwareWindow.UserScalingFactorDefault = value;
            }

        }
    }

    #endregion

    #region IDisposable

    /// <summary>
    /// A second call returns at once. The flag is set in finally, so a dispose that throws is not
    /// attempted again.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _monitorModel.Dispose();
            _subscriptions.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    #endregion
}
