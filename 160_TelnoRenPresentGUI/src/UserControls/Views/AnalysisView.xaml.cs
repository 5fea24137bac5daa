/*
 * Connects this view to an IAnalysisVM held in _vm and turns its events into modal dialogs, cursor
 * changes, sounds and visual-state switches. Binding runs once in the constructor and again on
 * each DataContext change, where Unbind of the old value must come before Bind of the new one,
 * because Bind throws while _vm is still set. Dialog handlers re-post themselves to the UI thread
 * and then show their dialog inside a token from _vm.Dialogs.OpenNewDialog that is disposed when
 * the dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelnoRen.Common;
using TelnoRen.Present.Common.Audio;
using TelnoRen.Present.GUI.Dialogs;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.UserControls.Views
{
    // ReSharper disable once UnusedMember.Global
    public partial class AnalysisView
    {
        /// <summary>
        /// The view model whose events are currently subscribed; null when DataContext is not an
        /// IAnalysisVM.
        /// </summary>
        private IAnalysisVM _vm;
        /// <summary>
        /// True while the upload progress dialog is open, so repeated upload requests do not stack
        /// more dialogs.
        /// </summary>
        private bool _uploadInProgressDialogVisible;

        public AnalysisView()
        {
            InitializeComponent();
            // Covers a DataContext that is already set at construction; later changes arrive
            // through the handler subscribed next.
            Bind(DataContext);
            DataContextChanged += HandleDataContextChanged;
            IsVisibleChanged += AnalysisViewIsVisibleChanged;
        }

        private void AnalysisViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible matters; focusing then lets keyboard input reach this
            // view.
            if ((bool) e.NewValue)
            {
                Focus();
            }
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old value is released first so that _vm is null again when Bind checks it.
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object newVM)
        {
            // Stops a second view model from being subscribed before the first is released.
            if (_vm != null)
            {
                throw new ArgumentException("_vm is not null");
            }

            try
            {
                _vm = newVM as IAnalysisVM;
                if (_vm != null)
                {
                    _vm.ShowEndSessionDialog += HandleShowEndSessionDialog;
                    _vm.ShowSwingExplorerDialog += HandleShowSwingExplorerDialog;
                    _vm.MultiView.QuickStart.ShowSwingExplorerDialog += HandleShowSwingExplorerDialog;
                    _vm.ShowCaptureDialog += HandleShowCaptureDialog;
                    _vm.ShowWarningDialog += HandleShowWarningDialog;
                    _vm.MouseCursorNotification.CursorChanged += MouseCursorNotificationCursorChanged;
                    _vm.RequestUploadInProgressDialog += VMRequestUploadInProgressDialog;

                    // recording
                    _vm.AnalysisLessonRecording.RecordingStarted += AnalysisLessonRecordingRecordingStarted;
                    _vm.AnalysisLessonRecording.RecordingEnded += AnalysisLessonRecordingRecordingEnded;
                    // A pause is shown with the same not-recording visual state as the end of a
                    // recording.
                    _vm.AnalysisLessonRecording.RecordingPaused += AnalysisLessonRecordingRecordingEnded;
                }
            }
            catch (Exception e)
            {
                // Exceptions during subscription are written to the console and not rethrown; _vm
                // keeps what was assigned, so a later Unbind with the same object still matches.
                Console.WriteLine(e);
            }
        }

        private void AnalysisLessonRecordingRecordingEnded()
        {
            // The third argument asks for animated transitions between the two recording states.
            VisualStateManager.GoToState(this, "NotRecordingLesson", true);
        }

        private void AnalysisLessonRecordingRecordingStarted()
        {
            VisualStateManager.GoToState(this, "RecordingLesson", true);
        }

        private void Unbind(object oldMV)
        {
            var vm = oldMV as IAnalysisVM;
            // Also holds when both are null, so switching from or to a context that is not an
            // IAnalysisVM passes.
            if (_vm != vm)
            {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }

            if (vm != null)
            {
                vm.ShowEndSessionDialog -= HandleShowEndSessionDialog;
                vm.ShowSwingExplorerDialog -= HandleShowSwingExplorerDialog;
                vm.MultiView.QuickStart.ShowSwingExplorerDialog -= HandleShowSwingExplorerDialog;
                vm.ShowWarningDialog -= HandleShowWarningDialog;
                vm.ShowCaptureDialog -= HandleShowCaptureDialog;
                vm.MouseCursorNotification.CursorChanged -= MouseCursorNotificationCursorChanged;

                // ReSharper disable once DelegateSubtraction
                vm.RequestUploadInProgressDialog -= VMRequestUploadInProgressDialog;

                // recording
                vm.AnalysisLessonRecording.RecordingStarted -= AnalysisLessonRecordingRecordingStarted;
                vm.AnalysisLessonRecording.RecordingEnded -= AnalysisLessonRecordingRecordingEnded;
                vm.AnalysisLessonRecording.RecordingPaused -= AnalysisLessonRecordingRecordingEnded;
            }
            _vm = null;
        }

        private void VMRequestUploadInProgressDialog()
        {
            // Called from a worker thread, the method posts itself to the UI thread and returns;
            // the posted call then passes this check.
            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(VMRequestUploadInProgressDialog));
                return;
            }

            // The sound plays on every request, including ones that find the dialog already open.
            SoundPlayerService.PlaySound(SoundType.Upload);

            // ShowDialog pumps messages, so another posted request can reach this point while the
            // first dialog is still open; it returns instead of opening a second one.
            if (_uploadInProgressDialogVisible)
            {
                return;
            }

            _uploadInProgressDialogVisible = true;
            using (var uploadInProgress = new TasksProgressDialog
            {
                // Data context does not seem to be automatically "inherited" as expected
                DataContext = _vm.Tasks,
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            })
            {
                uploadInProgress.ShowDialog();
            }

            // Cleared only after the modal dialog closes, so the next request opens a new one.
            _uploadInProgressDialogVisible = false;
        }

        private void MouseCursorNotificationCursorChanged(Cursor cursor)
        {
            Mouse.SetCursor(cursor);
        }

        private void HandleShowCaptureDialog()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(HandleShowCaptureDialog));
                return;
            }
            // The token from OpenNewDialog is held for the whole modal session; the capture view
            // model is created per dialog and disposed before the token when the dialog closes.
            using (_vm.Dialogs.OpenNewDialog(TelnoRenDialogsEnum.Capture))
            {
                using (var CaptureDialogVM = _vm.Dialogs.CreateNewCaptureDialogVM())
                {
                    // A failure while building or showing the dialog is logged at debug level and
                    // swallowed; the enclosing usings still dispose the view model and the token.
                    try
                {
                    using (var captureDialog = new CaptureDialog
                    {
                        Owner = Window.GetWindow(this),
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        DataContext = CaptureDialogVM, ShowInTaskbar = false
                    })
                    {
                        captureDialog.ShowDialog();
                    }
                    }
                    catch (Exception)
                    {
                        Log.Present.Debug("Show capture dialog failed in AnalysisView");
                    }
                }
            }
        }

        private void HandleShowSwingExplorerDialog()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(HandleShowSwingExplorerDialog));
                return;
            }
            // The wait cursor covers the time spent constructing the explorer; the Loaded handler
            // clears it once the dialog is up.
            Mouse.SetCursor(Cursors.Wait);
            // The explorer copies the main window's state; when not maximized it takes 95% of its
            // size, so a 1000 by 800 main window gives 950 by 760.
            var mainMaximized = Application.Current.MainWindow.WindowState == WindowState.Maximized;
            // Unlike the other dialogs, this one is owned by the application's main window and
            // takes the library view model from ViewModelLocator rather than from _vm.
            using (_vm.Dialogs.OpenNewDialog(TelnoRenDialogsEnum.Library))
                using (var swingExplorerDialog = new SwingExplorerDialog
                                                     {
                                                         WindowState = Application.Current.MainWindow.WindowState,
                                                         Owner = Application.Current.MainWindow,
                                                         Width =
                                                             mainMaximized
                                                                 ? Application.Current.MainWindow.Width
                                                                 : Application.Current.MainWindow.Width*.95,
                                                         Height =
                                                             mainMaximized
                                                                 ? Application.Current.MainWindow.Height
                                                                 : Application.Current.MainWindow.Height*.95,
                                                         WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                                         DataContext = ViewModelLocator.ViewModel.Library
                                                     })
                {
                    swingExplorerDialog.Loaded += (a, b) => Mouse.SetCursor(null);
                    swingExplorerDialog.ShowDialog();
                }
            // Clears the cursor override again after the dialog closes, in case Loaded never ran.
            Mouse.SetCursor(null);
        }

        private void HandleShowWarningDialog(string header, string message)
        {
            // Shows a modal warning with only an OK button, owned by the window that contains this
            // view.
            MyDialogs.MessageDialog.ShowWarningDialog(Window.GetWindow(this), header, message, MessageBoxButton.OK);
        }

        private void HandleShowEndSessionDialog()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(HandleShowEndSessionDialog));
                return;
            }
            using (_vm.Dialogs.OpenNewDialog(TelnoRenDialogsEnum.EndSession))
            {
                // The end-session sound plays after the dialog is registered and before the dialog
                // appears.
                SoundPlayerService.PlaySound(SoundType.EndSession);
                using (var mainSettingsDialog = new EndSessionDialog
                                                    {
                                                        Owner = Window.GetWindow(this),
                                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                                        DataContext = _vm.Dialogs.EndSession
                                                    })
                {
                    mainSettingsDialog.ShowDialog();
                }
            }
        }
    }
}
