/*
 * Hosts the application's main WPF window and turns view-model requests into UI. Bind subscribes a
 * handler to each dialog event the view model exposes, and Unbind detaches them and disposes the
 * toast subscription. Most handlers first re-enter themselves on the UI thread with a blocking
 * Dispatcher.Invoke, then show a modal child window or message box and write the outcome back into
 * the event arguments or view model, so the raising code can read it when its call returns. Init
 * must run to supply settings; until then window placement is neither restored nor saved. On load
 * the window shows pending dialogs and may offer to scale itself down when it does not fit the
 * monitor.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Autofac;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Win32;
using MelraLin.Win32.Windowing;
using MelraLin.WpfFramework.Audio;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.Helpers;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Logging;
using MotionCatalyst.Present.Dialogs;
using MotionCatalyst.Present.Dialogs.Analysis;
using MotionCatalyst.Present.Dialogs.Content;
using MotionCatalyst.Present.Dialogs.DataBoxes.KeyMetrics;
using MotionCatalyst.Present.Dialogs.Onboarding;
using MotionCatalyst.Present.Dialogs.Users;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DataSharing;
using TelnoRen.ViewModel.Interfaces.Dialogs;
using TelnoRen.ViewModel.Interfaces.Dialogs.Analysis;
using TelnoRen.ViewModel.Interfaces.Dialogs.Analysis.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Content;
using TelnoRen.ViewModel.Interfaces.Dialogs.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Dialogs.DataBoxes.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.DataSharing.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Onboarding;
using TelnoRen.ViewModel.Interfaces.Dialogs.Privacy.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Recordings.Events;
using TelnoRen.ViewModel.Interfaces.Dialogs.Users;
using TelnoRen.ViewModel.Interfaces.Dialogs.Users.Events;
using TelnoRen.ViewModel.Interfaces.Hardware;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings.ConfigurationDialog;
using TelnoRen.ViewModel.Interfaces.Onboarding;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Users;
using Vanara.PInvoke;
using Xceed.Wpf.Toolkit;
using Ookii.Dialogs.Wpf;
using MessageBoxButton = TelnoRen.Model.Interfaces.Messages.MessageBoxButton;
using MessageBoxResult = TelnoRen.Model.Interfaces.Messages.MessageBoxResult;
using WINDOWPLACEMENT = Vanara.PInvoke.User32.WINDOWPLACEMENT;
using DpiInfo = MelraLin.Win32.InteropHelpers.DpiInfo;
using WindowState = System.Windows.WindowState;
using IVideoDeviceConfigDialogVM = TelnoRen.ViewModel.Interfaces.Settings.Camera.IVideoDeviceConfigDialogVM;
using Color = System.Windows.Media.Color;

namespace MotionCatalyst.Present;

/// <summary>
/// Interaction logic for TelnoRenMainGui.xaml
/// </summary>
public sealed partial class TelnoRenMainGui : CustomWindow, IBindWindow<ITelnoRenVM>
{
    /// <summary>
    /// Stored accent background for toast notifications (should be defined once).
    /// </summary>
    private static readonly SolidColorBrush ToastBackgroundBrush =
        CreateFrozenBrush(Color.FromRgb(37, 37, 37));

    /// <summary>
    /// Stored accent foreground for toast notifications (should be defined once).
    /// </summary>
    private static readonly SolidColorBrush ToastForegroundBrush =
        CreateFrozenBrush(Colors.White);

    /// <summary>
    /// Stored accent border for toast notifications (should be defined once).
    /// </summary>
    private static readonly SolidColorBrush ToastBorderBrush =
        CreateFrozenBrush(Colors.DimGray);

    /// <summary>
    /// Creates a frozen solid color brush for use in WPF resources.
    /// </summary>
    /// <param name="color">The color to use.</param>
    /// <returns>A frozen solid color brush instance.</returns>
    private static SolidColorBrush CreateFrozenBrush(Color color)
    {
        var brush = new SolidColorBrush(color);
        // Freezing makes the brush read-only, which lets WPF share the single static instance
        // across every toast and use it from any thread.
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Set by Init; watches key input and fires the debug-viewer toggle registered there.
    /// </summary>
    private KeyHistoryObserver? _keyHistoryObserver;
    private ITelnoRenVM? _viewModel;
    /// <summary>
    /// Restores and persists the main window placement through GetSavedPlacement and SavePlacement;
    /// both read _windowSettings, so they do nothing until Init supplies settings.
    /// </summary>
    private readonly RestoreWindowPlacement _placementService;
    private readonly MonitorModel _mm = new();
    /// <summary>
    /// Holds the persisted "do not show again" answer for the low-resolution dialog, read by
    /// OfferScaleDownIfWindowDoesNotFitAsync and written by RememberSkipLowResolutionDialog.
    /// </summary>
    private readonly UserDecisions _userDecisions = new();
    /// <summary>
    /// Null until Init runs, which is why every use of it is null-checked.
    /// </summary>
    private WindowSettings? _windowSettings;

    /// <summary>
    /// Registration returned by AddKeyHistoryHandler in Init.
    /// </summary>
    private IDisposable? _keyHistoryRegistration;
    /// <summary>
    /// Subscription to the view model's toast event, created in Bind and disposed in Unbind.
    /// </summary>
    private IDisposable? _toastSub;

    /// <summary>
    /// Constructs a new instance of the <see cref="TelnoRenMainGui"/> class.
    /// </summary>
    public TelnoRenMainGui()
    {
        InitializeComponent();

        // These handlers are attached in the constructor, before any view model is bound, so they
        // check _viewModel or DataContext themselves.
        Loaded += TelnoRenMainGuiLoaded;
        KeyDown += HandleKeyDownEvent;
        // Placement is passed as callbacks rather than values, so settings are read only when the
        // service asks, which may be after Init has filled _windowSettings.
        _placementService = new RestoreWindowPlacement(
    this,
    () => GetSavedPlacement(),
    p => SavePlacement(p)
);

        // A DPI change to the value WPF already uses, or one before Bind, is ignored; otherwise
        // the low-resolution warning is offered without the "do not show again" checkbox, so it
        // appears even if the user chose to skip it at startup.
        DpiChanged += (_, e) =>
        {
            var newInfo = new DpiInfo(e.NewDpi);
            if (WpfDPI.Equals(newInfo))
                return;

            if (_viewModel is null)
                return;

            GiveDpiWarning();
        };
    }

    /// <summary>
    /// Gets the Settings Model.
    /// </summary>
    public ISettingsModel SettingsModel { get; private set; } = null!;

    /// <summary>
    /// Called fire-and-forget from the Loaded handler. It stops when the window fits or no view
    /// model is bound, then when the stored decision says to skip; only then does it show the
    /// warning with a checkbox whose state is remembered.
    /// </summary>
    private async Task OfferScaleDownIfWindowDoesNotFitAsync()
    {
        if (WillWindowFitOnMonitor || _viewModel is null)
        {
            return;
        }

        // A stored skip decision suppresses only this startup offer; the DPI-change path goes
        // straight to GiveDpiWarning and does not consult it.
        if (await _userDecisions.GetSkipLowResolutionDialogAsync())
        {
            return;
        }

        // InvokeAsync queues the call on the window's dispatcher; GiveDpiWarning then posts the
        // message box once more with BeginInvoke.
        await Dispatcher.InvokeAsync(() =>
        {
            GiveDpiWarning(
                checkboxChoice: new UserChoice("Do not show this message again", RememberSkipLowResolutionDialog)
            );
        });
    }

    /// <summary>
    /// Checkbox callback: an indeterminate (null) state changes nothing, while true or false is
    /// stored as the new skip decision.
    /// </summary>
    private void RememberSkipLowResolutionDialog(bool? isChecked)
    {
        if (!isChecked.HasValue)
            return;

        _userDecisions.SetSkipLowResolutionDialog(isChecked.Value);
    }

    private void GiveDpiWarning(UserChoice? checkboxChoice = null)
    {
        // With no monitor resolved for the window there is nothing to measure against, so no
        // warning is shown.
        if (InteropWindow?.GetCurrentMonitor() is null)
            return;

        // WillWindowFitOnMonitor is checked here as well as by the caller because the DPI-change
        // path comes straight to this method.
        if (!WillWindowFitOnMonitor)
        {
            var header = "Low resolution detected";
            var msg =
                "We've detected that the resolution on your monitor is too low.\nSwing Catalyst will work, but the window may be cut off.\nWould you like us to automatically scale down the window?";
            // BeginInvoke returns at once; the dialog and any settings change happen later on the
            // UI thread.
            Dispatcher.BeginInvoke(() =>
            {
                var choice = MessageDialog
                    .Current.ShowWarningDialog(this, header, msg, MessageBoxButton.YesNo, checkboxChoice);

                // Accepting switches to a custom DPI and sets the user scaling to
                // UserScaleToFitWindow; declining leaves both settings unchanged.
                if (choice == MessageBoxResult.Yes)
                {
                    _viewModel.Settings.ScreenSettings.WindowUserScaling = UserScaleToFitWindow;
                    _viewModel.Settings.ScreenSettings.IsCustomDpiSelected = true;
                }
            });
        }
    }

    /// <inheritdoc />
    public void Bind(ITelnoRenVM vm)
    {
        Log.VM.Debug("Binding to VM.");
        // Storing the view model first lets the Loaded, DPI, scale-down and fullscreen paths act
        // on it; Unbind clears it again.
        _viewModel = vm;
        // Each subscription here has a matching removal in Unbind, so adding a dialog event means
        // changing both lists.
        vm.DataBaseError += HandleDatabaseError;
        vm.Dialogs.OpenLicenseDialog += HandleOpenLicenseDialog;
        vm.Dialogs.OpenUserChoiceDialog += HandleOpenUserChoiceDialog;
        vm.Dialogs.OpenLightingControlConfigurationDialog += HandleOpenLightingControlConfigurationDialog;
        vm.Dialogs.OpenSensorPlateConfigurationDialog += HandleOpenSensorPlateConfigurationDialog;
        vm.Dialogs.OpenFileBrowserDialog += HandleOpenFileBrowserDialog;
        vm.Dialogs.OpenNewFileBrowserDialog += HandleOpenNewFileBrowserDialogs;
        vm.Dialogs.OpenBrowseDirectoryDialog += DialogsOnOpenBrowseDirectoryDialog;
        vm.Dialogs.OpenMessageDialog += OnOpenMessageDialog;
        vm.Dialogs.OpenQuestionDialog += HandleOpenQuestionDialog;
        vm.Dialogs.OpenPleaseWaitDialog += HandleOpenPleaseWaitDialog;
        vm.Dialogs.OpenChooseNewStudentOrGroupDialog += HandleChooseNewStudentOrGroupDialog;
        vm.Dialogs.OpenCreateOrEditStudentDialog += HandleCreateOrEditStudentDialog;
        vm.Dialogs.OpenCreateOrEditGroupDialog += HandleCreateOrEditGroupDialog;
        vm.Dialogs.OpenSelectStudentOrGroupDialog += HandleSelectStudentOrGroupDialog;
        vm.Dialogs.OpenSelectRecordingsToImportDialog += HandleRecordingsToImportDialog;
        vm.Dialogs.OpenProcessImportRecordingsDialog += HandleProcessImportRecordingsDialog;
        vm.Dialogs.OpenSelectStudentImportRecordingsDialog += HandleSelectStudentImportRecordingsDialog;
        vm.Dialogs.OpenKeyMetricsMissingDialog += HandleKeyMetricsMissingDialog;
        vm.Dialogs.OpenExportDataDialog += HandleExportDataDialog;
        vm.Dialogs.OpenBodyweightDialog += HandleBodyweightDialog;
        vm.Dialogs.OpenDataSharingConsentDialog += HandleDataSharingConsentDialog;
        vm.Dialogs.OpenDownloadableRecordingDialog += HandleDownloadableRecordingDialog;
        vm.Dialogs.OpenOnboardingGuideDialog += HandleOnboardingGuideDialog;
        vm.Dialogs.OpenPrivacyDialog += HandlePrivacyDialog;
        // Fullscreen is synced both ways: the view model's UseFullscreen request sets the window
        // state, and the window's IsFullScreenChanged writes back to FullScreenEnabled.
        vm.Settings.ScreenSettings.UseFullscreen += HandleUseFullScreen;
        vm.ListOfVideoDevices.ShowConfigDialog += HandleShowConfigDialog;
        IsFullScreenChanged += HandleIsFullScreenChanged;

        // When the ViewModel ask us to update show a toast notification.
        var src = Observable.FromEvent<ToastOptions>(v => vm.ToastVM.ShowToastNotification += v, v => vm.ToastVM.ShowToastNotification -= v);

        // FromEvent hooks the view model's event only once subscribed, and DelaySubscription holds
        // that off by 5.s(), so toasts raised during that delay are not received at all rather
        // than queued.
        _toastSub = src.DelaySubscription(5.s())
            .Subscribe(ToastVMOnShowToastNotification);
    }

    /// <summary>
    /// May be called on whichever thread the view model raises the event from, so the toast is
    /// built and shown on the UI thread through BeginInvoke.
    /// </summary>
    private void ToastVMOnShowToastNotification(ToastOptions toastOptions)
    {
        Dispatcher.BeginInvoke(() =>
        {
            // The toast is tied to the ToastBorder element at the bottom-centre location, with
            // text, accent, duration and click behaviour taken from the options and 6-pixel
            // rounded corners.
            var toast = new MaterialToast(ToastBorder, MaterialToastLocationEnum.BottomCenter)
            {
                MaterialAccentBrush = toastOptions.AccentBrush,
                Content = toastOptions.Text,
                DisplayTime = toastOptions.Duration,
                HideOnClick = toastOptions.HideOnClick,
                IsCloseButtonVisible = toastOptions.IsCloseButtonVisible,
                CornerRadius = new CornerRadius(6)
            };
            try
            {
                // The styling properties are looked up by name at run time and each is set only if
                // the toast type has it and it is writable, so a missing or read-only property is
                // skipped silently.
                var toastType = toast.GetType();
                var borderBrushProp = toastType.GetProperty("BorderBrush");
                if (borderBrushProp != null && borderBrushProp.CanWrite)
                {
                    // Uses the shared frozen brushes from the static fields; the same instances go
                    // to every toast.
                    borderBrushProp.SetValue(toast, ToastBorderBrush);
                }
                var borderThicknessProp = toastType.GetProperty("BorderThickness");
                if (borderThicknessProp != null && borderThicknessProp.CanWrite)
                {
                    borderThicknessProp.SetValue(toast, new Thickness(1));
                }
                var foregroundProp = toastType.GetProperty("Foreground");
                if (foregroundProp != null && foregroundProp.CanWrite)
                {
                    foregroundProp.SetValue(toast, ToastForegroundBrush);
                }
                var backgroundProp = toastType.GetProperty("Background");
                if (backgroundProp != null && backgroundProp.CanWrite)
                {
                    backgroundProp.SetValue(toast, ToastBackgroundBrush);
                }
                var opacityProp = toastType.GetProperty("Opacity");
                if (opacityProp != null && opacityProp.CanWrite)
                {
                    opacityProp.SetValue(toast, 1.0);
                }
            }
            catch (Exception ex)
            {
                // A failure while styling is only logged; the toast is still shown with whatever
                // styling was applied before the exception.
                Log.Present.Warn(ex, "Failed to set toast styling properties");
            }
            toast.ShowToast();
        });
    }

    /// <summary>
    /// Like most handlers here, a call from another thread re-enters this method on the UI thread
    /// with a blocking Dispatcher.Invoke and returns, so the caller waits until the dialog is
    /// closed.
    /// </summary>
    private void HandleShowConfigDialog(IVideoDeviceConfigDialogVM vm)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleShowConfigDialog, vm);
            return;
        }

        // Not in loaded state, so don't handle.
        if (!IsLoaded)
            return;

        // Requests made before the window is loaded are dropped without notice to the view model;
        // the using declaration disposes the child window wrapper after the modal ShowDialog has
        // ended.
        using var dlg = WindowManager.Instance.CreateChildWindow<AdvancedCameraSettingsDialog, IVideoDeviceConfigDialogVM>(this, vm,
            WindowProperties.SizeRelativeToParentLarge);
        dlg.ShowDialog();
    }

    /// <summary>
    /// Returns the chosen save path through e.Result; because Dispatcher.Invoke blocks the caller,
    /// the result is set before this method returns.
    /// </summary>
    private void HandleOpenNewFileBrowserDialogs(object? sender, OpenNewFileBrowserDialogEventArgs? e)
    {
        if (e is null)
            return;

        Dispatcher.Invoke(() =>
        {
            // Configure save file dialog box
            var dlg = new VistaSaveFileDialog
            {
                Title = e.HelpText,
                FileName = e.DefaultFileName,
                DefaultExt = e.DefaultExtension,
            };

            // Show save file dialog box
            var result = dlg.ShowDialog();

            // Process save file dialog box results
            e.Result.Success = result ?? false;
            // For example, a cancelled dialog yields null from ShowDialog, so Success becomes
            // false and File stays null.
            e.Result.File = e.Result.Success ? new FileInfo(dlg.FileName) : null;
        });
    }

    /// <inheritdoc />
    public void Unbind(ITelnoRenVM vm)
    {
        // Disposing the toast subscription first stops further toasts; the removals mirror Bind,
        // plus the new-version handler that the Loaded handler attaches.
        Log.VM.Debug("Unbinding from VM.");
        _toastSub?.Dispose();
        vm.DataBaseError -= HandleDatabaseError;
        vm.ListOfVideoDevices.ShowConfigDialog -= HandleShowConfigDialog;
        vm.Dialogs.OpenLicenseDialog -= HandleOpenLicenseDialog;
        vm.Dialogs.OpenNewVersionAvailableDialog -= HandleOpenNewVersionAvailableDialog;
        vm.Dialogs.OpenUserChoiceDialog -= HandleOpenUserChoiceDialog;
        vm.Dialogs.OpenLightingControlConfigurationDialog -= HandleOpenLightingControlConfigurationDialog;
        vm.Dialogs.OpenSensorPlateConfigurationDialog -= HandleOpenSensorPlateConfigurationDialog;
        vm.Dialogs.OpenFileBrowserDialog -= HandleOpenFileBrowserDialog;
        vm.Dialogs.OpenBrowseDirectoryDialog -= DialogsOnOpenBrowseDirectoryDialog;
        vm.Dialogs.OpenMessageDialog -= OnOpenMessageDialog;
        vm.Dialogs.OpenQuestionDialog -= HandleOpenQuestionDialog;
        vm.Dialogs.OpenPleaseWaitDialog -= HandleOpenPleaseWaitDialog;
        vm.Dialogs.OpenNewFileBrowserDialog -= HandleOpenNewFileBrowserDialogs;
        vm.Dialogs.OpenChooseNewStudentOrGroupDialog -= HandleChooseNewStudentOrGroupDialog;
        vm.Dialogs.OpenCreateOrEditStudentDialog -= HandleCreateOrEditStudentDialog;
        vm.Dialogs.OpenCreateOrEditGroupDialog -= HandleCreateOrEditGroupDialog;
        vm.Dialogs.OpenSelectRecordingsToImportDialog -= HandleRecordingsToImportDialog;
        vm.Dialogs.OpenProcessImportRecordingsDialog -= HandleProcessImportRecordingsDialog;
        vm.Dialogs.OpenSelectStudentImportRecordingsDialog -= HandleSelectStudentImportRecordingsDialog;
        vm.Dialogs.OpenKeyMetricsMissingDialog -= HandleKeyMetricsMissingDialog;
        vm.Dialogs.OpenExportDataDialog -= HandleExportDataDialog;
        vm.Dialogs.OpenSelectStudentOrGroupDialog -= HandleSelectStudentOrGroupDialog;
        vm.Dialogs.OpenBodyweightDialog -= HandleBodyweightDialog;
        vm.Dialogs.OpenDataSharingConsentDialog -= HandleDataSharingConsentDialog;
        vm.Dialogs.OpenDownloadableRecordingDialog -= HandleDownloadableRecordingDialog;
        vm.Dialogs.OpenOnboardingGuideDialog -= HandleOnboardingGuideDialog;
        vm.Dialogs.OpenPrivacyDialog -= HandlePrivacyDialog;
        vm.Settings.ScreenSettings.UseFullscreen -= HandleUseFullScreen;
        IsFullScreenChanged -= HandleIsFullScreenChanged;
        // Clearing the reference makes the DPI, fullscreen, exit and scale-down paths treat the
        // window as unbound.
        _viewModel = null;
    }

    /// <summary>
    /// Called to initialize the UI when we need it.
    /// </summary>
    /// <param name="settingsModel">Settings Model.</param>
    public void Init(ISettingsModel settingsModel)
    {
        // Must run for placement persistence and the debug toggle to work; SettingsModel is
        // declared non-null but holds null until this call.
        SettingsModel = settingsModel;
        _windowSettings = settingsModel.Windows;
        _keyHistoryObserver = new KeyHistoryObserver(this);
        // Registers a trigger built from the text "debug" with the Alt and Control modifiers; when
        // it fires, the debug viewer flag is flipped and saved at once, so the choice persists.
        _keyHistoryRegistration = _keyHistoryObserver.AddKeyHistoryHandler(
            new KeyHistoryTrigger("debug", ModifierKeys.Alt | ModifierKeys.Control),
            () => {
                SettingsModel.Debug.EnableDebugViewer = !SettingsModel.Debug.EnableDebugViewer;
                SettingsModel.Debug.Save();
            });

        // The sound setting is copied once here; later changes to UseSounds in settings are not
        // picked up by this line.
        SoundPlayerService.UseSounds = SettingsModel.General.UseSounds;
    }

    /// <summary>
    /// Escape only matters while the view model reports the Loading state, where it asks to confirm
    /// exit. The state comes from DataContext but the exit request goes to the bound _viewModel, so
    /// nothing exits if Bind has not run.
    /// </summary>
    private void HandleKeyDownEvent(object sender, KeyEventArgs e)
    {
        var vm = DataContext as ITelnoRenVM;
        if (vm is not null)
            if (e.Key == Key.Escape)
                if (vm.ActiveScreenState == TelnoRenProgramStateEnum.Loading)
                {
                    var choice = MessageDialog.Current.ShowQuestionDialog(this, "Confirm Exit", $"Really exit {ProductInformation.ProductName}?", MessageBoxButton.YesNo);
                    if (choice == MessageBoxResult.Yes)
                    {
                        _viewModel?.RequestExitApplication(this);
                    }
                    // The key is marked handled whether the user answered Yes or No, so Escape
                    // goes no further during loading.
                    e.Handled = true;
                }
    }

    private void HandleUseFullScreen(bool obj)
    {
        IsFullscreen = obj;
    }

    /// <summary>
    /// Writes the window's fullscreen state back to settings; ignored when no view model is bound.
    /// </summary>
    private void HandleIsFullScreenChanged(bool obj)
    {
        if (_viewModel is not null)
            _viewModel.Settings.ScreenSettings.FullScreenEnabled = obj;
    }

    private void HandleOpenQuestionDialog(object sender, OpenQuestionDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleOpenQuestionDialog, sender, e);
            return;
        }

        var vm = e.ViewModel;
        // The answer is written into the view model while the caller is blocked in
        // Dispatcher.Invoke, so it can read Result right after raising the event.
        vm.Result = MessageDialog.Current.ShowQuestionDialog(this, vm.Header, vm.Text, vm.Buttons, vm.ButtonTexts, vm.ShowAsWarning);
    }

    private void HandleOpenPleaseWaitDialog(object sender, OpenPleaseWaitDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleOpenPleaseWaitDialog, sender, e);
            return;
        }

        Log.Present.Debug("Showing dialog.");
        // ShowDialog blocks until the wait dialog closes; the wrapper is disposed when the method
        // returns.
        using var dlg = WindowManager.Instance.CreateChildWindow<PleaseWaitDialog, IPleaseWaitDialogVM>(this, e.ViewModel);
        dlg.ShowDialog();
    }

    /// <summary>
    /// Unlike the other handlers, this one posts with BeginInvoke and returns at once, so the
    /// raiser does not wait for the message to be dismissed.
    /// </summary>
    private void OnOpenMessageDialog(object sender, OpenMessageDialogEventArgs args)
    {
        var vm = args.ViewModel;
        Dispatcher.BeginInvoke(() =>
        {
            switch (args.MessageDialogType)
            {
                case MessageDialogType.Error:
                    MessageDialog.Current.ShowErrorDialog(this, vm.Header, vm.Text);
                    break;
                case MessageDialogType.Warning:
                    MessageDialog.Current.ShowWarningDialog(this, vm.Header, vm.Text);
                    break;
                case MessageDialogType.Info:
                    MessageDialog.Current.ShowInfoDialog(this, vm.Header, vm.Text);
                    break;
                default:
                    // An unknown dialog type throws inside the dispatcher callback on the UI
                    // thread, not in the code that raised the event.
                    throw new NotImplementedException("MessageDialogType: " + args.MessageDialogType);
            }
        });
    }

    /// <summary>
    /// Fixed to calibration files: the filter offers .zip and .mxd, or all files, with single
    /// selection only.
    /// </summary>
    private void HandleOpenFileBrowserDialog(object sender, OpenFileBrowserDialogEventArgs e)
    {
        if (e == null) return;

        Dispatcher.Invoke(() =>
        {
            // Configure open file dialog box
            var dlg = new VistaOpenFileDialog
            {
                Filter = "Calibration files (*.zip,*.mxd)|*.zip;*.mxd|All files (*.*)|*.*",
                Multiselect = false,
                Title = "Locate the calibration file.",
                DefaultExt = "*.zip;*.mxd",
            };

            // Show open file dialog box
            var result = dlg.ShowDialog();

            // Process open file dialog box results
            e.Result.Success = result ?? false;
            // As with the save dialog, File is set only when the dialog returned true.
            e.Result.File = e.Result.Success ? new FileInfo(dlg.FileName) : null;
        });
    }

    private void DialogsOnOpenBrowseDirectoryDialog(object sender, OpenBrowseDirectoryDialogEventArgs args)
    {
        if (args is null)
            return;

        Dispatcher.Invoke(() =>
        {
            var dlg = new VistaFolderBrowserDialog
            {
                ShowNewFolderButton = true,
                Description = "Browse to new database directory",
            };

            bool? result = dlg.ShowDialog();

            // A directory is returned only when the dialog was confirmed and the chosen path
            // exists; any other outcome yields a result wrapping null.
            var res = result == true && dlg.SelectedPath != null && Directory.Exists(dlg.SelectedPath)
                ? new DirectoryInfo(dlg.SelectedPath)
                : null;

            args.Result = new BrowseDirectoryResult(res);
        });
    }

    /// <summary>
    /// A null argument is dropped before the thread switch, so nothing is marshalled for it.
    /// </summary>
    private void HandleOpenSensorPlateConfigurationDialog(object? sender, OpenSensorPlateConfigurationDialogEventArgs e)
    {
        if (e is null)
            return;

        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleOpenSensorPlateConfigurationDialog, sender, e);
            return;
        }

        var vm = e.ViewModel;
        using var dlg = WindowManager.Instance.CreateChildWindow<SensorPlateConfigurationDialog, ISensorPlateConfigurationDialogVM>(this, vm);

        dlg.ShowDialog();
    }

    private void HandleOpenLightingControlConfigurationDialog(object? sender, OpenLightingControlConfigurationDialogEventArgs e)
    {
        if (e is null)
            return;

        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleOpenLightingControlConfigurationDialog, sender, e);
            return;
        }

        using var dlg = WindowManager.Instance.CreateChildWindow<ConfigureLightingControlDialog, ILightingConfigureDialogVM>(this, e.ViewModel);
        dlg.ShowDialog();
    }

    private void HandleOpenUserChoiceDialog(object sender, OpenUserChoiceDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleOpenUserChoiceDialog, sender, e);
            return;
        }

        var vm = e.ViewModel;
        // Same flow as HandleOpenQuestionDialog but without custom button texts or warning
        // styling.
        var res = MessageDialog.Current.ShowQuestionDialog(this, vm.Header, vm.Text, vm.Buttons);
        vm.Result = res;
    }

    private void HandleDatabaseError(string error)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleDatabaseError, error);
            return;
        }
        // Shown without the window as owner, unlike the other message dialogs here.
        MessageDialog.Current.ShowErrorDialog("Database Error", error);
    }

    /// <summary>
    /// A null window counts as not visible in the Normal state, since the property pattern is false
    /// for null.
    /// </summary>
    private static WindowStateInfo GetWindowStateInfo(Window window)
    {
        bool isVisible = window is { IsVisible: true };
        var state = window?.WindowState ?? WindowState.Normal;
        return new WindowStateInfo(isVisible, state);
    }

    private void HandleOpenNewVersionAvailableDialog(INewVersionAvailableDialogVM vm)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleOpenNewVersionAvailableDialog, vm);
            return;
        }

        SoundPlayerService.PlaySound(SoundType.UpdateAvailable);
        // This dialog is modeless and Show returns at once, so a using declaration would dispose
        // it immediately; disposal is wired to closing instead.
        var dialog = WindowManager.Instance.CreateChildWindow<NewVersionAvailableDialog, INewVersionAvailableDialogVM>(this, vm);

        // Runs when the view model raises CloseDialog or when the window closes; it detaches from
        // CloseDialog and disposes the dialog wrapper.
        void HandleCloseOnce()
        {
            vm.CloseDialog -= HandleCloseOnce;
            dialog.Dispose();
        }

        vm.CloseDialog += HandleCloseOnce;
        dialog.Window.Closed += (_, _) => HandleCloseOnce();

        dialog.Show();
    }

    private void HandleOpenLicenseDialog(ILicenseDialogVM vm)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleOpenLicenseDialog, vm);
            return;
        }

        using var dlg = WindowManager.Instance.CreateChildWindow<LicenseDialog, ILicenseDialogVM>(this, vm);
        dlg.ShowDialog();
    }

    private void HandleChooseNewStudentOrGroupDialog(object? sender, OpenChooseNewStudentOrGroupDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleChooseNewStudentOrGroupDialog, sender, e);
            return;
        }

        // While the view model is loading, this request is dropped and the event arguments are
        // left untouched; the same guard appears in the group, selection, key-metrics, export and
        // bodyweight handlers.
        if (DataContext is ITelnoRenVM vm &&
            vm.ActiveScreenState == TelnoRenProgramStateEnum.Loading)
            return;

        using var dlg = WindowManager.Instance
            .CreateChildWindow<ChooseNewStudentOrGroupDialog, IChooseNewStudentOrGroupVM>(this, e.ViewModel);
        dlg.ShowDialog();
    }

    private void HandleCreateOrEditStudentDialog(object? sender, OpenCreateOrEditStudentDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleCreateOrEditStudentDialog, sender, e);
            return;
        }

        if (DataContext is ITelnoRenVM vm &&
            vm.ActiveScreenState == TelnoRenProgramStateEnum.Loading)
            return;

        using var dlg = WindowManager.Instance.CreateChildWindow<StudentDialog, ICreateOrEditStudentVM>(this, e.ViewModel);
        dlg.ShowDialog();
    }

    private void HandleCreateOrEditGroupDialog(object? sender, OpenCreateOrEditGroupDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleCreateOrEditGroupDialog, sender, e);
            return;
        }

        if (DataContext is ITelnoRenVM vm &&
            vm.ActiveScreenState == TelnoRenProgramStateEnum.Loading)
            return;

        using var dlg = WindowManager.Instance.CreateChildWindow<GroupDialog, ICreateOrEditGroupVM>(this, e.ViewModel);
        dlg.ShowDialog();
    }

    private void HandleSelectStudentOrGroupDialog(object? sender, OpenSelectStudentOrGroupDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleSelectStudentOrGroupDialog, sender, e);
            return;
        }

        if (DataContext is ITelnoRenVM vm &&
            vm.ActiveScreenState == TelnoRenProgramStateEnum.Loading)
            return;

        using var dlg = WindowManager.Instance.CreateChildWindow<SelectStudentOrGroupDialog, ISelectStudentOrGroupDialogVM>(this, e.ViewModel);
        dlg.ShowDialog();
    }

    private void HandleRecordingsToImportDialog(object? sender, OpenSelectRecordingsToImportDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleRecordingsToImportDialog, sender, e);
            return;
        }
        var dlg = new VistaOpenFileDialog
        {
            Filter = ProductGlobals.ImportDialogFilter,
            FilterIndex = 1,
            RestoreDirectory = true,
            Title = e.Title,
            Multiselect = e.AllowMultiple,
        };

        // The dialog's result is discarded: AfterSelectFiles runs in every case with whatever
        // FileNames holds, so the callback has to cope with a cancelled selection.
        _ = dlg.ShowDialog(this);

        e.AfterSelectFiles.Invoke(dlg.FileNames);
    }

    private void HandleProcessImportRecordingsDialog(object? sender, OpenProcessImportRecordingsDialogEventArgs e)
    {
        // The using declaration disposes the view model when this method returns, including on the
        // path that returns right after Dispatcher.Invoke.
        using var viewModel = e.ViewModel;

        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleProcessImportRecordingsDialog, sender, e);
            return;
        }

        using var dlg = WindowManager.Instance.CreateChildWindow<ProcessingPleaseWaitDialog, IProcessingPleaseWaitVM>(this, e.ViewModel);
        // RunAsync is started without awaiting so processing runs while the modal wait dialog is
        // shown; ShowDialog then blocks until that dialog closes.
        e.ViewModel.RunAsync();
        dlg.ShowDialog();
        _ = e.ViewModel.Failed;
    }

    private void HandleSelectStudentImportRecordingsDialog(object? sender, OpenSelectStudentImportRecordingsDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleSelectStudentImportRecordingsDialog, sender, e);
            return;
        }

        using var dlg = WindowManager.Instance.CreateChildWindow<ImportVideoDialog, IImportVideoVM>(this, e.ViewModel);
        dlg.ShowDialog();
        // The student callback runs only if the dialog was not cancelled and a student was
        // selected, and it receives that student's StudentID.
        if (e.ViewModel.Cancelled)
            return;

        if (e.ViewModel.SelectedStudent is null)
            return;

        e.StudentSelectedAction.Invoke(e.ViewModel.SelectedStudent.StudentID);
    }

    private void HandleKeyMetricsMissingDialog(object? sender, OpenKeyMetricsMissingDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleKeyMetricsMissingDialog, sender, e);
            return;
        }

        if (DataContext is ITelnoRenVM vm &&
            vm.ActiveScreenState == TelnoRenProgramStateEnum.Loading)
            return;

        using var dlg = WindowManager.Instance.CreateChildWindow<KeyMetricsMissingDialog, IKeyMetricsMissingVM>(this, e.ViewModel);
        dlg.ShowDialog();
    }

    private void HandleExportDataDialog(object? sender, OpenExportDataDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleExportDataDialog, sender, e);
            return;
        }

        if (DataContext is ITelnoRenVM vm &&
            vm.ActiveScreenState == TelnoRenProgramStateEnum.Loading)
            return;

        using var dlg = WindowManager.Instance.CreateChildWindow<ExportDataDialog, IExportDataDialogVM>(this, e.ViewModel);
        dlg.ShowDialog();
    }

    private void HandleBodyweightDialog(object? sender, OpenBodyweightDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleBodyweightDialog, sender, e);
            return;
        }

        if (DataContext is ITelnoRenVM vm &&
            vm.ActiveScreenState == TelnoRenProgramStateEnum.Loading)
            return;

        using var dlg = WindowManager.Instance.CreateChildWindow<BodyweightDialog, IBodyweightDialogVM>(this, e.ViewModel);
        dlg.ShowDialog();
    }

    private void HandleDataSharingConsentDialog(object? sender, OpenDataSharingConsentDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleDataSharingConsentDialog, sender, e);
            return;
        }

        // Consent and privacy dialogs have no Loading-state guard, so they can open while the view
        // model is loading; both bind an IDataSharingConsentVM.
        using var dlg = WindowManager.Instance.CreateChildWindow<DataSharingConsentDialog, IDataSharingConsentVM>(this, e.ViewModel);
        dlg.ShowDialog();
    }

    private void HandleDownloadableRecordingDialog(object? sender, PromoteDownloadableRecordingEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleDownloadableRecordingDialog, sender, e);
            return;
        }

        // Also has no Loading-state guard, unlike the student and export dialogs.
        using var dlg = WindowManager.Instance.CreateChildWindow<PromoteDownloadableRecordingDialog, IPromoteDownloadableRecordingVM>(this, e.ViewModel);
        dlg.ShowDialog();
    }

    private void HandleOnboardingGuideDialog(object? sender, OnboardingGuideEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandleOnboardingGuideDialog, sender, e);
            return;
        }

        using var dlg = WindowManager.Instance.CreateChildWindow<OnboardingGuideDialog, IOnboardingGuideVM>(this, e.ViewModel);
        dlg.ShowDialog();
    }

    private void HandlePrivacyDialog(object? sender, OpenPrivacyDialogEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(HandlePrivacyDialog, sender, e);
            return;
        }

        using var dlg = WindowManager.Instance.CreateChildWindow<PrivacyDialog, IDataSharingConsentVM>(this, e.ViewModel);
        dlg.ShowDialog();
    }

    private void TelnoRenMainGuiLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        if (_viewModel is not null)
        {
            // The new-version handler is attached here rather than in Bind, so only on load and
            // only if a view model is already bound.
            _viewModel.Dialogs.OpenNewVersionAvailableDialog += HandleOpenNewVersionAvailableDialog;

            // important: do this late so root window is up
            if (_viewModel.Dialogs.HasPendingDialogs)
                _viewModel.Dialogs.ShowPendingDialogs();
        }

        // Fire-and-forget: the scale-down check runs after load without holding up the Loaded
        // handler.
        OfferScaleDownIfWindowDoesNotFitAsync().ForgetAsync();
    }

    private void SavePlacement(WINDOWPLACEMENT placement)
    {
        // UpdateAndSaveIfNeeded receives a selector for the MainWindowPlacement setting and the
        // converted placement; nothing happens before Init sets _windowSettings.
        _windowSettings?.UpdateAndSaveIfNeeded(v => v.MainWindowPlacement, placement.ToWINDOWPLACEMENT());
    }

    private WINDOWPLACEMENT? GetSavedPlacement()
    {
        // Returns null, meaning no saved placement, when Init has not run or nothing has been
        // stored yet.
        if (_windowSettings is not null && _windowSettings.MainWindowPlacement is not null)
        {
            return _windowSettings.MainWindowPlacement.Value.ToWINDOWPLACEMENT();
        }

        return null;
    }
}
