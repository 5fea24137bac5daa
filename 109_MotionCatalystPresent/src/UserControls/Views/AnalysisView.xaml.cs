/*
 * Connects the analysis screen to its IAnalysisVM. Bind subscribes to view-model events and a
 * messenger message, Unbind detaches the same set, and HandleDataContextChanged calls both as the
 * DataContext changes. The handlers turn view-model requests into UI work: modal end-session and
 * task-progress dialogs, a modeless swing explorer window, warning dialogs, cursor changes,
 * recording visual states and closing the host window. Most handlers move their work onto the UI
 * thread through the Dispatcher before touching windows or visual state.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.WpfFramework.Audio;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.Extensions;
using MelraLin.WpfFramework.Helpers;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Logging;
using MotionCatalyst.Present.Dialogs;
using MotionCatalyst.Present.Utilities;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.UserControls.Views;

public sealed partial class AnalysisView : IBindUserControl<IAnalysisVM>, IDisposable
{
    /// <summary>
    /// Held while HandleShowSwingExplorerDialog checks for an existing explorer dialog and creates
    /// one inside its dispatched callback.
    /// </summary>
    private readonly Lock _syncRoot = new();

    private readonly DisposableGroup _compositeDisposable;

    /// <summary>
    /// Stays null until the first successful CreateChildWindow call; after that, show requests
    /// reuse it by activating its window instead of creating another.
    /// </summary>
    private WindowManagerWindow<SwingExplorerDialog, ISwingExplorerVM> _swingExplorerDialog;

    // Prevent re-entrancy while the tasks dialog is open
    private bool _uploadInProgressDialogVisible;

    private IAnalysisVM _vm; // ViewModel

    public AnalysisView()
    {
        // Attached before InitializeComponent so that a DataContext assigned while the XAML loads
        // also reaches Bind through HandleDataContextChanged.
        DataContextChanged += HandleDataContextChanged;
        InitializeComponent();
        _compositeDisposable = new DisposableGroup();

        // Normal binding to DataContext
        if (DataContext is IAnalysisVM typedVm)
        {
            Bind(typedVm);
        }

        IsVisibleChanged += AnalysisViewIsVisibleChanged;
    }

    private bool IsDisposing { get; set; }

    private bool IsDisposed { get; set; }

    private IAnalysisVM ViewModel => DataContext as IAnalysisVM;

    /// <summary>
    /// Binds this view to the given View Model. The view should only be bound once at construction.
    /// </summary>
    public void Bind(IAnalysisVM newVM)
    {
        // Only one view model may be bound at a time; HandleDataContextChanged calls Unbind first
        // so that a replacement does not hit this throw.
        if (_vm is not null)
        {
            throw new ArgumentException("_vm is not null");
        }

        // An exception while subscribing is logged and not rethrown, so subscriptions made before
        // the failure stay attached and _vm keeps the new value.
        try
        {
            _vm = newVM;
            if (_vm is null)
            {
                // Nothing to do.
                return;
            }

            // ShowState change & signaling
            _vm.StudentsAndGroups.ShowEndSessionDialog += HandleShowEndSessionDialog;
            _vm.ShowWarningDialog += HandleShowWarningDialog;
            _vm.MouseCursorNotification.CursorChanged += MouseCursorNotificationCursorChanged;
            _vm.RequestUploadInProgressDialog += VMRequestUploadInProgressDialog;
            _vm.RequestExitApplication += VMOnRequestExitApplication;
            _vm.AnalysisLessonRecording.RecordingStarted += AnalysisLessonRecordingRecordingStarted;
            _vm.AnalysisLessonRecording.RecordingEnded += AnalysisLessonRecordingRecordingEnded;
            // A pause uses the same handler as an end, so the view shows the NotRecordingLesson
            // state while paused.
            _vm.AnalysisLessonRecording.RecordingPaused += AnalysisLessonRecordingRecordingEnded;
            _vm.HomeMenuVM.ShowEndSessionDialog += AnalysisShowEndSessionDialog;
            // Registered against this instance so that Unbind can remove exactly this handler.
            Messenger.Default.Register<OpenSwingExplorerWindowMessage>(this, HandleShowSwingExplorerDialog);
        }
        catch (Exception ex)
        {
            Log.Present.Error(ex, "Failed to handle view event");
        }
    }

    private void VMOnRequestExitApplication()
    {
        var window = this.GetVisualAncestor<CustomWindow>();
        window.Close();
    }

    public void Unbind(IAnalysisVM vm)
    {
        // Only the instance currently bound is accepted; a different or stale view model throws
        // before anything is detached.
        if (_vm != vm)
        {
            throw new ArgumentException("vm argument is not same as already bound vm", nameof(vm));
        }
        // _vm is cleared first, and detaching goes through the vm parameter, mirroring each
        // subscription made in Bind.
        _vm = null;

        // Do not dispose View because the View is never the owner
        // ViewModel is not disposable because it is not the owner

        vm.StudentsAndGroups.ShowEndSessionDialog -= HandleShowEndSessionDialog;
        vm.ShowWarningDialog -= HandleShowWarningDialog;
        vm.MouseCursorNotification.CursorChanged -= MouseCursorNotificationCursorChanged;
        vm.RequestUploadInProgressDialog -= VMRequestUploadInProgressDialog;
        vm.RequestExitApplication -= VMOnRequestExitApplication;
        vm.AnalysisLessonRecording.RecordingStarted -= AnalysisLessonRecordingRecordingStarted;
        vm.AnalysisLessonRecording.RecordingEnded -= AnalysisLessonRecordingRecordingEnded;
        vm.AnalysisLessonRecording.RecordingPaused -= AnalysisLessonRecordingRecordingEnded;
        vm.HomeMenuVM.ShowEndSessionDialog -= AnalysisShowEndSessionDialog;
        Messenger.Default.Unregister<OpenSwingExplorerWindowMessage>(this, HandleShowSwingExplorerDialog);
    }

    public void Dispose()
    {
        // Second and later calls only log a warning and return, so calling Dispose more than once
        // does nothing more.
        if (IsDisposing || IsDisposed)
        {
            Log.Model.Warn("Already disposed.");
            return;
        }

        // IsDisposing is set before the group is disposed, so a Dispose call made during that
        // disposal returns early.
        IsDisposing = true;
        Log.Present.Info("Disposing..");

        _compositeDisposable.Dispose();

        IsDisposed = true;
    }

    private async void AnalysisView_OnLoaded(object sender, RoutedEventArgs e) { }

    private void AnalysisViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Takes focus when the view becomes visible so that keyboard input goes to it.
        if ((bool)e.NewValue)
        {
            Focus();
        }
    }

    private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // The old view model must be unbound before the new one is bound, because Bind throws
        // while _vm is still set.
        if (e.OldValue is IAnalysisVM vmOld)
        {
            Unbind(vmOld);
        }

        if (e.NewValue is IAnalysisVM vmNew)
        {
            Bind(vmNew);
        }
    }

    private void AnalysisShowEndSessionDialog(IEndSessionDialogVM vm, Action<EndSessionResultEnum> callback)
    {
        // Off the UI thread, the request is reposted to HandleShowEndSessionDialog, whose body
        // matches this one, and this call returns at once; the callback then runs later on the UI
        // thread.
        if (!Dispatcher.CheckAccess())
        {
            _ = Dispatcher.BeginInvoke(() => HandleShowEndSessionDialog(vm, callback));
            return;
        }

        // The handle from OpenNewDialog and the dialog window are disposed when the method exits,
        // after the callback has the result: the dialog first, then the handle, in reverse
        // declaration order.
        using var openDialog = _vm.Dialogs.OpenNewDialog(TelnoRen.ViewModel.Interfaces.TelnoRenDialogsEnum.EndSession);
        // Sound user interaction request
        SoundPlayerService.PlaySound(MotionCatalyst.Settings.Program.SoundType.UserInteractionRequest);
        using var dialog = WindowManager.Instance.CreateChildWindow<EndSessionDialog, IEndSessionDialogVM>(this, vm,
            default);
        // ShowDialog blocks until the dialog closes, so vm.Result is read only after the user has
        // chosen.
        dialog.ShowDialog();
        callback(vm.Result);
    }

    private void AnalysisLessonRecordingRecordingEnded()
    {
        // The Dispatcher is null-checked; when called off the UI thread, the method reposts itself
        // and returns.
        if (Dispatcher is not null && !Dispatcher.CheckAccess())
        {
            _ = Dispatcher.BeginInvoke(AnalysisLessonRecordingRecordingEnded);
            return;
        }

        _ = VisualStateManager.GoToState(this, "NotRecordingLesson", useTransitions: true);
    }

    private void AnalysisLessonRecordingRecordingStarted()
    {
        if (Dispatcher is not null && !Dispatcher.CheckAccess())
        {
            _ = Dispatcher.BeginInvoke(AnalysisLessonRecordingRecordingStarted);
            return;
        }

        _ = VisualStateManager.GoToState(this, "RecordingLesson", useTransitions: true);
    }

    private void VMRequestUploadInProgressDialog()
    {
        // Ensure this updates on the UI thread
        if (Dispatcher is not null && !Dispatcher.CheckAccess())
        {
            _ = Dispatcher.BeginInvoke(VMRequestUploadInProgressDialog);
            return;
        }

        // When the view is not hosted in a window, the request is only logged.
        if (Window.GetWindow(this) is null)
        {
            Log.Present.Info("Analysis view is not in a window; not opening the tasks dialog.");
            return;
        }

        // The completion sound plays before the re-entrancy check, so a repeated request while the
        // dialog is open still plays it.
        SoundPlayerService.PlaySound(MotionCatalyst.Settings.Program.SoundType.Completion);

        // Prevent stacking multiple dialogs if the state flips repeatedly.
        if (_uploadInProgressDialogVisible)
        {
            return;
        }

        // ShowDialog runs a nested message loop, so this handler can be re-entered on the UI
        // thread while the dialog is open. The flag makes those calls return, and finally clears
        // it even if showing throws.
        _uploadInProgressDialogVisible = true;
        try
        {
            // The dialog is bound to _vm.Tasks and disposed as soon as ShowDialog returns.
            using var dialog = WindowManager.Instance
                .CreateChildWindow<TasksProgressDialog, ITasksProgressVM>(this, _vm.Tasks);
            dialog.ShowDialog();
        }
        finally
        {
            _uploadInProgressDialogVisible = false;
        }
    }

    private void MouseCursorNotificationCursorChanged(Cursor cursor)
    {
        // InvokeAsync posts the cursor change to the UI thread without waiting, which also covers
        // calls made from other threads.
        _ = Dispatcher.InvokeAsync(() => Mouse.SetCursor(cursor));
    }

    private void HandleShowSwingExplorerDialog(OpenSwingExplorerWindowMessage show)
    {
        // Hiding only sets IsVisible on the explorer view model, on the calling thread; showing is
        // posted to the UI thread.
        var explorerVm = _vm.AnalysisSession.ExplorerWindow;

        // Show or hide
        if (!show.Show)
        {
            explorerVm.IsVisible = false;
            return;
        }
        // Ensure this updates on the UI thread
        _ = Dispatcher.InvokeAsync(() =>
        {
            // The existing-dialog check and creation happen together under _syncRoot, so the first
            // request creates the window and later ones reuse it once it exists.
            using (_syncRoot.EnterScope())
            {
                // Already created?
                if (_swingExplorerDialog is not null)
                {
                    explorerVm.IsVisible = true;
                    _swingExplorerDialog.Window.Activate();
                    return;
                }

                if (Window.GetWindow(this) is null)
                {
                    Log.Present.Info("Analysis view is not in a window; not opening the explorer dialog.");
                    return;
                }

                try
                {
                    // If CreateChildWindow throws, the field stays null, so a later show message
                    // tries again.
                    _swingExplorerDialog = WindowManager.Instance
                        .CreateChildWindow<SwingExplorerDialog, ISwingExplorerVM>(this, explorerVm,
                            WindowProperties.SizeRelativeToParentLarge);
                    _swingExplorerDialog.Show();
                }
                catch (Exception ex)
                {
                    Log.Present.Error(ex, "Failed to show explorer dialog.");
                    // The error dialog's task is discarded, so this callback does not wait for the
                    // user to close it.
                    _ = MessageDialog.Current.ShowErrorDialog(ProductInformation.ProductName,
                        $"Unable to open explorer window. Restart {ProductInformation.ProductName} and try again.");
                }
            }
        });
    }

    private void HandleShowWarningDialog(string header, string message)
    {
        // The owner is the window hosting this view, and the returned task is not awaited.
        _ = MessageDialog.Current.ShowWarningDialog(Window.GetWindow(this), header, message);
    }

    private void HandleShowEndSessionDialog(IEndSessionDialogVM vm, Action<EndSessionResultEnum> callback)
    {
        // Reposts itself through BeginInvoke when off the UI thread, so the callback runs later,
        // not before this call returns.
        if (!Dispatcher.CheckAccess())
        {
            _ = Dispatcher.BeginInvoke(() => HandleShowEndSessionDialog(vm, callback));
            return;
        }

        // The handle from OpenNewDialog is held for the dialog's lifetime and disposed after the
        // callback has run.
        using var openDialog = _vm.Dialogs.OpenNewDialog(TelnoRen.ViewModel.Interfaces.TelnoRenDialogsEnum.EndSession);
        // Sound user interaction request
        SoundPlayerService.PlaySound(MotionCatalyst.Settings.Program.SoundType.UserInteractionRequest);
        using var dialog = WindowManager.Instance.CreateChildWindow<EndSessionDialog, IEndSessionDialogVM>(this, vm,
            default);
        dialog.ShowDialog();
        callback(vm.Result);
    }
}
