/*
 * Backs the screen settings page: it mirrors the stored window settings for full-screen mode and
 * user scaling, keeps a live list of connected monitors, and lets the user send the feedback
 * screen to one of them. The constructor loads stored values through the same property setters the
 * view uses, so loading also writes them back and applies the scaling. A DynamicData pipeline
 * turns each monitor of the owned monitor model into a list item whose click calls back into this
 * class. Refresh re-enumerates monitors, and the pipeline updates MonitorsList. Dispose ends both
 * the monitor model and that pipeline.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using MelraLin.Win32.Windowing;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Controls;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;
using TelnoRen.ViewModel.Interfaces.Platform;
using TelnoRen.ViewModel.Settings.Screen;

namespace TelnoRen.ViewModel.Settings
{
    public class ScreenSettingsVM : ReactiveObject, IScreenSettingsVM, IDisposable
    {
        #region Constructor, Destructor

        public ScreenSettingsVM(
            IFeedbackScreenVM feedbackScreenVM,
            IAudioTriggerDeviceSettingsVM audioTriggerDeviceSettings,
            ISettingsModel settingsModel,
            TelnoRen.Model.Interfaces.IProductModel productModel,
            TelnoRen.Model.Hardware.Audio.IAudioDevicesModel audioDevicesModel,
            IMessageDialogService messageDialogService,
            ITestDialogFactory testDialogFactory
        )
        {
            _messageDialogService = messageDialogService;
            _testDialogFactory = testDialogFactory;
            AudioTriggerDeviceSettings = audioTriggerDeviceSettings ?? throw new ArgumentNullException(nameof(audioTriggerDeviceSettings));

            ArgumentNullException.ThrowIfNull(productModel);
            ArgumentNullException.ThrowIfNull(audioDevicesModel);

            FeedbackScreenVM = feedbackScreenVM ?? throw new ArgumentNullException(nameof(feedbackScreenVM));

            _settingsModel = settingsModel;
            // Goes through the property setter, so the stored value is saved back and
            // OnFullScreenEvent runs. UseFullscreen cannot have handlers yet, so that raise
            // reaches no one.
            FullScreenEnabled = _settingsModel.Windows.MainWindowFullScreen;

            // Sets exactly one selection flag from the stored mode. The Small, Normal and Large
            // setters also assign their preset scaling (0.85, 1.0, 1.2) and save the mode again. A
            // mode outside the four cases aborts construction with ArgumentOutOfRangeException.
            switch (_settingsModel.Windows.WindowUserScalingMode)
            {
                case WindowSettings.WindowUserScalingEnum.Small:
                    IsSmallDpiSelected = true;
                    break;
                case WindowSettings.WindowUserScalingEnum.Normal:
                    IsNormalDpiSelected = true;
                    break;
                case WindowSettings.WindowUserScalingEnum.Large:
                    IsLargeDpiSelected = true;
                    break;
                case WindowSettings.WindowUserScalingEnum.Custom:
                    IsCustomDpiSelected = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Runs after the switch, so the stored scaling wins over the preset. For example, with
            // mode Small and a stored 0.9, the Small setter first moves the scaling from 0.0 to
            // 0.85, then this line sets 0.9; each change is saved and applied to the window
            // default. For Custom, only this line sets the scaling.
            WindowUserScaling = _settingsModel.Windows.WindowUserScaling;
            // The monitor model already exists because its field initializer runs before this
            // body. Each monitor becomes a FeedbackScreenListItemVM carrying the click callback,
            // and Bind keeps _monitorsList in step with the source. The subscription is kept in
            // _subscriptions so Dispose can end it.
            _subscriptions.Add(
               _monitorModel.Monitors.Connect()
                   .Transform(m => (IFeedbackScreenListItemVM)new FeedbackScreenListItemVM(m, OnFeedbackScreenListItemClick))
                   .Bind(out _monitorsList)
                   .Subscribe()
            );

            IdentifyDisplaysCommand = ReactiveCommand.Create(IdentifyDisplays);
            RefreshCommand = ReactiveCommand.Create(Refresh);
            // Called after the binding exists, so monitors found by UpdateMonitors flow into
            // MonitorsList.
            Refresh();

            ShowTestDialogCommand = ReactiveCommand.Create(() =>
            {
                _testDialogFactory.ShowTestDialog(_messageDialogService);
            });
        }

        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // The flag is set in finally, so even if one of these Dispose calls throws, later
            // calls return at the guard instead of trying again.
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

        /// <summary>
        /// Owned by this instance: it is created here, re-enumerated by Refresh and disposed in
        /// Dispose.
        /// </summary>
        private readonly MelraLin.Win32.Windowing.MonitorModel _monitorModel = new MelraLin.Win32.Windowing.MonitorModel();
        private readonly DisposableGroup _subscriptions = new DisposableGroup();
        private readonly ISettingsModel _settingsModel;
        private bool _fullScreenEnabled;
        private readonly IMessageDialogService _messageDialogService;
        private readonly ITestDialogFactory _testDialogFactory;

        public IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; }
        public ICommand IdentifyDisplaysCommand { get; }

        /// <summary>
        /// Every assignment, even of an unchanged value, passes the value to UpdateAndSaveIfNeeded
        /// and raises UseFullscreen. Only the PropertyChanged notification is skipped when nothing
        /// changed.
        /// </summary>
        public bool FullScreenEnabled
        {
            get { return _fullScreenEnabled; }
            set
            {
                this.RaiseAndSetIfChanged(ref _fullScreenEnabled, value);
                _settingsModel.Windows.UpdateAndSaveIfNeeded(v => v.MainWindowFullScreen, value);
                OnFullScreenEvent(value);
            }
        }

        /// <summary>
        /// Read straight from the monitor model with no change notification. A binding therefore
        /// sees a new value after Refresh only when it reads the property again; the same holds for
        /// Monitors.
        /// </summary>
        public int PrimaryMonitor
        {
            get { return _monitorModel.PrimaryMonitor.Number; }
        }

        public int Monitors
        {
            get { return _monitorModel.Monitors.Count; }
        }

        public IFeedbackScreenVM FeedbackScreenVM { get; }

        private readonly ReadOnlyObservableCollection<IFeedbackScreenListItemVM> _monitorsList;

        public ReadOnlyObservableCollection<IFeedbackScreenListItemVM> MonitorsList
        {
            get { return _monitorsList; }
        }

        public ICommand RefreshCommand { get; }
        public ICommand ShowTestDialogCommand { get; }

        /// <summary>
        /// Raised by the FullScreenEnabled setter with the new value. Handlers can only attach
        /// after construction, so the constructor's assignment reaches none.
        /// </summary>
        public event Action<bool> UseFullscreen;
        /// <summary>
        /// Only logs and asks the model to re-enumerate. MonitorsList changes through the
        /// constructor's binding, not here.
        /// </summary>
        public void Refresh()
        {
            MotionCatalyst.Logging.Log.VM.Info("Refresh list of monitors.");
            _monitorModel.UpdateMonitors();
        }

        private bool _isSmallDpiSelected;
        /// <summary>
        /// Setting true applies the 0.85 preset through WindowUserScaling and saves mode Small.
        /// Setting false changes only this flag, and the other three flags are not touched here.
        /// </summary>
        public bool IsSmallDpiSelected
        {
            get
            {
                return _isSmallDpiSelected;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isSmallDpiSelected, value);
                if (value)
                {
                    WindowUserScaling = 0.85;
                    _settingsModel.Windows.UpdateAndSaveIfNeeded(v => v.WindowUserScalingMode, WindowSettings.WindowUserScalingEnum.Small);
                }
            }
        }

        private bool _isNormalDpiSelected;
        public bool IsNormalDpiSelected
        {
            get
            {
                return _isNormalDpiSelected;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isNormalDpiSelected, value);
                if (value)
                {
                    WindowUserScaling = 1.0;
                    _settingsModel.Windows.UpdateAndSaveIfNeeded(v => v.WindowUserScalingMode, WindowSettings.WindowUserScalingEnum.Normal);
                }
            }
        }

        private bool _isLargeDpiSelected;
        public bool IsLargeDpiSelected
        {
            get
            {
                return _isLargeDpiSelected;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isLargeDpiSelected, value);
                if (value)
                {
                    WindowUserScaling = 1.2;
                    _settingsModel.Windows.UpdateAndSaveIfNeeded(v => v.WindowUserScalingMode, WindowSettings.WindowUserScalingEnum.Large);
                }
            }
        }

        private bool _isCustomDpiSelected;
        /// <summary>
        /// Unlike the presets, choosing Custom leaves WindowUserScaling at its current value and
        /// only saves the mode.
        /// </summary>
        public bool IsCustomDpiSelected
        {
            get
            {
                return _isCustomDpiSelected;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isCustomDpiSelected, value);
                if (value)
                {
                    _settingsModel.Windows.UpdateAndSaveIfNeeded(v => v.WindowUserScalingMode, WindowSettings.WindowUserScalingEnum.Custom);
                }
            }
        }

        /// <summary>
        /// Moves the feedback screen to the clicked item's monitor before making it visible.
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

        private static bool CanIdentifyDisplays()
        {
            return true;
        }

        private static void IdentifyDisplays()
        {
        }

        private double _windowUserScaling;

        public double WindowUserScaling 
        {
            get
            {
                return _windowUserScaling;
            }

            // Compares the value before and after RaiseAndSetIfChanged, so saving and setting the
            // static DpiAwareWindow.UserScalingFactorDefault happen only on a real change. For
            // example, assigning 1.0 when the value is already 1.0 does neither. Being static,
            // that default is shared across the process, not held per instance.
            set
            {
                var previousScaling = _windowUserScaling;
                this.RaiseAndSetIfChanged(ref _windowUserScaling, value);

                if (!object.Equals(previousScaling, _windowUserScaling))
                {
                    _settingsModel.Windows.UpdateAndSaveIfNeeded(v => v.WindowUserScaling, value);
                    DpiAwareWindow.UserScalingFactorDefault = value;
                }
            }
        }
    }
}
