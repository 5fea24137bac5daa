/*
 * Hosts the swing explorer control and turns three view-model events into modal child dialogs
 * owned by this window. Bind subscribes the handlers and Unbind removes them, with at most one
 * model held at a time. The upload dialog runs through Dispatcher.Invoke, so the raising thread
 * waits until it closes. The preview handler re-queues itself onto the UI thread without waiting,
 * and the login dialog opens on whichever thread raised the event. Dispose disposes the embedded
 * control once.
 */
using System;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.Model;
using TelnoRen.ViewModel.Interfaces;
using MotionCatalyst.Logging;

namespace MotionCatalyst.Present.Dialogs;

/// <summary>
/// Interaction logic for SwingExplorerDialog.xaml
/// </summary>
public sealed partial class SwingExplorerDialog : CustomWindow, IBindWindow<ISwingExplorerVM>, IDisposable
{
    private bool _isDisposed;
    private ISwingExplorerVM? _vm;

    public SwingExplorerDialog()
    {
        this.InitializeComponent();
    }

    public void Dispose()
    {
        // Repeated calls do nothing.
        if (_isDisposed) return;

        try
        {
            SwingExplorerUserControl.Dispose();
        }
        finally
        {
            // Set in finally, so a throwing Dispose of the inner control is not retried on a later
            // call.
            _isDisposed = true;
        }
    }

    public void Bind(ISwingExplorerVM newValue)
    {
        if (_vm != null) throw new ArgumentException("_vm is not null");

        _vm = newValue;

        // A null argument leaves nothing bound and nothing subscribed.
        if (_vm != null)
        {
            _vm.ShowLessonPreviewDialog += HandleShowLessonPreviewDialog;
            _vm.ShowOnlineLoginDialog += ShowOnlineLoginDialog;
            _vm.ShowOnlineUploadDialog += ShowOnlineUploadDialog;
        }
    }

    private void ShowOnlineUploadDialog(IUploadToObvaNexDialogVM dialogVM)
    {
        // Invoke blocks the caller until the modal dialog is closed.
        Dispatcher.Invoke(() =>
        {

            // The using declaration disposes the child window as soon as ShowDialog returns.
            using var dialog = WindowManager.Instance.CreateChildWindow<UploadToOnlineDialog, IUploadToObvaNexDialogVM>(this, dialogVM);
            dialog.ShowDialog();
        });
    }

    private void ShowOnlineLoginDialog(IObvaNexLoginDialogVM dialogVM)
    {
        using var dialog = WindowManager.Instance.CreateChildWindow<ObvaNexLoginDialog, IObvaNexLoginDialogVM>(this, dialogVM);
        dialog.ShowDialog();
    }

    private void HandleShowLessonPreviewDialog(ILessonPreviewDialogVM vm)
    {
        // Called off the UI thread, the handler posts itself back with the same argument and
        // returns at once, so the raiser does not wait.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(HandleShowLessonPreviewDialog, vm);
            return;
        }

        Log.Present.Info("");
        // Unlike the other two dialogs, this one is sized relative to the parent window.
        using var dialog = WindowManager.Instance.CreateChildWindow<LessonPreviewDialog, ILessonPreviewDialogVM>(this, vm, WindowProperties.SizeRelativeToParentLarge);
        dialog.ShowDialog();
    }

    public void Unbind(ISwingExplorerVM vm)
    {
        // Same rule as in Bind's counterpart: a model other than the held one throws.
        if (_vm != null && _vm != vm) throw new ArgumentException("vm argument is not same as already bound vm");

        if (_vm != null)
        {
            _vm.ShowOnlineLoginDialog -= ShowOnlineLoginDialog;
            _vm.ShowOnlineUploadDialog -= ShowOnlineUploadDialog;
            _vm.ShowLessonPreviewDialog -= HandleShowLessonPreviewDialog;
        }

        _vm = null;
    }
}
