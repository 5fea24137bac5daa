/*
 * Code-behind for a WPF menu control that turns events raised by its analysis view model into
 * modal dialogs and popup toggles. A view model is attached through Bind, either at construction
 * or when the DataContext changes, and detached through Unbind, which removes exactly the handlers
 * Bind added. The lesson preview and lesson saving handlers first move to the UI thread, skip the
 * dialog if the host window is already closed, and set DialogActive while their dialog is open.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Logging;
using MotionCatalyst.Present.Dialogs;
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace MotionCatalyst.Present.UserControls;

/// <summary>
/// Interaction logic for AnalysisMenu.xaml
/// </summary>
public sealed partial class AnalysisMenu : IBindUserControl<IAnalysisVM>
{
    /// <summary>
    /// The one view model currently bound. Null means unbound; Bind requires it to be null and
    /// Unbind sets it back to null.
    /// </summary>
    IAnalysisVM? _vm;

    public AnalysisMenu() {
        InitializeComponent();

        // DataContextChanged is only subscribed on the next line, so a view model already present
        // after InitializeComponent has to be bound here.
        if (DataContext is IAnalysisVM vm) Bind(vm);
        DataContextChanged += AnalysisMenuDataContextChanged;
    }

    void AnalysisMenuDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
        // Unbinding the old view model first matters, because Bind throws while _vm still holds a
        // value.
        if (e.OldValue is IAnalysisVM oldVm) Unbind(oldVm);
        if (e.NewValue is IAnalysisVM newVm) Bind(newVm);
    }

    public void Bind(IAnalysisVM newValue) {
        // Calling Bind twice without an Unbind in between throws rather than replacing the bound
        // view model.
        if (_vm is not null) throw new ArgumentException("_vm is not null");
        _vm = newValue;
        if (_vm is null) return;

        _vm.AnalysisLessonRecording.ShowLessonPreviewDialog += HandleShowLessonPreviewDialog;
        _vm.AnalysisLessonRecording.ShowLessonSavingDialog += HandleShowLessonSavingDialog;
        // The same handler is attached to two sources, so either view model can open the ObvaNex
        // dialog.
        _vm.ShowObvaNexDialog += HandleShowObvaNexDialog;
        _vm.ObvaNexLoginVM.ShowObvaNexDialog += HandleShowObvaNexDialog;
        _vm.ObvaNexLoginVM.ShowLoginDialogAsync += HandleShowLoginDialogAsync;
        _vm.Tasks.ShowTasksProgressDialog += HandleShowTasksProgressDialog;
        _vm.HomeMenuVM.ShowSettings += HandleShowSettings;
        _vm.HomeMenuVM.ShowHelp += HandleShowHelp;
        _vm.HomeMenuVM.ShowAbout += HandleShowAbout;
        // Three separate sources (capture, quick start and hotkey) all open the same switch
        // dropdown.
        _vm.AnalysisCapture.ShowSwitchStudentOrGroupDropdownEvent += OnShowSwitchStudentOrGroupDropdown;
        _vm.MultiView.QuickStart.ShowSwitchStudentOrGroupDropdownEvent += OnShowSwitchStudentOrGroupDropdown;
        _vm.Hotkey.ShowSwitchStudentOrGroupDropdownEvent += OnShowSwitchStudentOrGroupDropdown;
    }

    void OnShowSwitchStudentOrGroupDropdown() {
        SwitchStudentOrGroupButton.IsOpen = true;
    }

    void HandleShowAbout(IHelpVM vm) {
        // ShowDialog blocks until the dialog closes, so the using block disposes the dialog only
        // after the user dismisses it.
        using var dialog = WindowManager.Instance.CreateChildWindow<AboutScreen, IHelpVM>(this, vm);
        dialog.ShowDialog();
    }

    void HandleShowHelp(IHelpVM vm) {
        using var dialog = WindowManager.Instance.CreateChildWindow<HelpDialog, IHelpVM>(this, vm);
        dialog.ShowDialog();
    }

    void HandleShowSettings(ISettingsVM vm) {
        using var dialog = WindowManager.Instance.CreateChildWindow<SettingsDialog, ISettingsVM>(this, vm);
        dialog.ShowDialog();
    }

    Task HandleShowLoginDialogAsync(IObvaNexLoginDialogVM vm) => ObvaNexLoginDialog.ShowAsync(this, vm);

    void StudentChecked(object sender, RoutedEventArgs e) {
        StudentListPopup.IsOpen = true;
        // The search box gets focus as soon as the student list opens, so typing goes straight
        // into it.
        SearchTextBox.Focus();
    }

    void StudentUnchecked(object sender, RoutedEventArgs e) {
        StudentListPopup.IsOpen = false;
    }

    void HandleShowLessonPreviewDialog(ILessonPreviewDialogVM vm) {
        if (!Dispatcher.CheckAccess()) {
            // BeginInvoke queues the call on the UI thread and does not wait, so a caller on
            // another thread returns before the dialog appears.
            Dispatcher.BeginInvoke(HandleShowLessonPreviewDialog, vm);
            return;
        }

        if (IsWindowClosed()) {
            Log.Present.Info($"The window is closed, so the lesson preview is not shown");
            return;
        }

        Log.Present.Info();

        // DialogActive stays true while the modal dialog is open and is cleared once ShowDialog
        // returns.
        _vm!.AnalysisLessonRecording.DialogActive = true;

        using (var dialog = WindowManager.Instance.CreateChildWindow<LessonPreviewDialog, ILessonPreviewDialogVM>(this, vm, WindowProperties.SizeRelativeToParentLarge)) {
            dialog.ShowDialog();
        }

        _vm!.AnalysisLessonRecording.DialogActive = false;
    }

    // A dialog opened for a window that has already been closed would never be dismissed, so such dialogs are not shown.
    bool IsWindowClosed() {
        var window = Window.GetWindow(this) as CustomWindow;
        return window?.IsClosed is true;
    }

    void HandleShowLessonSavingDialog(IProcessingPleaseWaitVM processingPleaseWaitVM) {
        if (!Dispatcher.CheckAccess()) {
            Dispatcher.BeginInvoke(HandleShowLessonSavingDialog, processingPleaseWaitVM);
            return;
        }

        if (IsWindowClosed()) {
            Log.Present.Info($"The window is closed, so the lesson saving dialog is not shown");
            // The handler disposes the view model even when no dialog is shown, matching the path
            // below where the using block disposes it.
            processingPleaseWaitVM.Dispose();
            return;
        }

        Log.Present.Info();

        _vm!.AnalysisLessonRecording.DialogActive = true;

        // The inner using disposes the dialog first, then this outer using disposes the view model
        // once the dialog has closed.
        using (processingPleaseWaitVM) {
            using var dialog = WindowManager.Instance.CreateChildWindow<ProcessingPleaseWaitDialog, IProcessingPleaseWaitVM>(this, processingPleaseWaitVM);
            dialog.ShowDialog();
        }

        _vm!.AnalysisLessonRecording.DialogActive = false;
    }

    void HandleShowObvaNexDialog(IObvaNexDialogVM vm) => ObvaNexDialog.Show(this, vm);

    void HandleShowTasksProgressDialog(ITasksProgressVM vm) {
        using var dialog = WindowManager.Instance.CreateChildWindow<TasksProgressDialog, ITasksProgressVM>(this, vm);
        dialog.ShowDialog();
    }

    void StudentListPopupClosed(object? sender, EventArgs e) {
        // Closing the popup by any route unchecks the toggle button and clears the search, so the
        // list reopens in its default state.
        SwitchGolferInsideGroupButton.IsChecked = false;
        SearchTextBox.Text = string.Empty;
    }

    public void Unbind(IAnalysisVM vm) {
        // Unbind throws only if a different view model is bound. Calling it when nothing is bound
        // just leaves _vm null.
        if (_vm is not null && _vm != vm) throw new ArgumentException("vm argument is not same as already bound vm");

        if (_vm is not null) {
            _vm.AnalysisLessonRecording.ShowLessonPreviewDialog -= HandleShowLessonPreviewDialog;
            _vm.AnalysisLessonRecording.ShowLessonSavingDialog -= HandleShowLessonSavingDialog;
            _vm.ShowObvaNexDialog -= HandleShowObvaNexDialog;
            _vm.ObvaNexLoginVM.ShowObvaNexDialog -= HandleShowObvaNexDialog;
            _vm.ObvaNexLoginVM.ShowLoginDialogAsync -= HandleShowLoginDialogAsync;
            _vm.Tasks.ShowTasksProgressDialog -= HandleShowTasksProgressDialog;
            _vm.HomeMenuVM.ShowSettings -= HandleShowSettings;
            _vm.HomeMenuVM.ShowHelp -= HandleShowHelp;
            _vm.HomeMenuVM.ShowAbout -= HandleShowAbout;
            _vm.AnalysisCapture.ShowSwitchStudentOrGroupDropdownEvent -= OnShowSwitchStudentOrGroupDropdown;
            _vm.MultiView.QuickStart.ShowSwitchStudentOrGroupDropdownEvent -= OnShowSwitchStudentOrGroupDropdown;
            _vm.Hotkey.ShowSwitchStudentOrGroupDropdownEvent -= OnShowSwitchStudentOrGroupDropdown;
        }

        // Clearing the field lets the next Bind succeed.
        _vm = null;
    }
}
