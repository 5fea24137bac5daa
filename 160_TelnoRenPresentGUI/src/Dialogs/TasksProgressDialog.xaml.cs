/*
 * Modal window for a tasks-progress view model. Binding sets the view model's IsDialogOpen to true
 * and subscribes to its requests for mail and YouTube settings, which open here as modal child
 * dialogs. Closing the window sets IsDialogOpen back to false, and Dispose unsubscribes and drops
 * the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Present.Common;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.Dialogs
{
    public partial class TasksProgressDialog : DialogWindow, IDisposable
    {
        private ITasksProgressVM _vm;

        public TasksProgressDialog()
        {
            InitializeComponent();
            // Closed fires however the window is closed, including through CloseClick.
            Closed += UploadInProgressDialogClosed;

            DataContextChanged += HandleDataContextChanged;
            Bind(DataContext);
        }

        private void UploadInProgressDialogClosed(object sender, EventArgs e)
        {
            if (_vm != null)
            {
                _vm.IsDialogOpen = false;
            }
        }

        public void Dispose()
        {
            // Passing _vm itself satisfies Unbind's matching check; afterwards the Closed handler
            // finds no view model to update.
            Unbind(_vm);
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object newValue)
        {
            if (_vm != null)
            {
                throw new ArgumentException("_vm is not null");
            }

            _vm = newValue as ITasksProgressVM;

            // A DataContext of another type leaves _vm null, so no handlers are attached and
            // IsDialogOpen is not touched.
            if (_vm != null)
            {
                _vm.RequestMailSettingsDialog += VMRequestMailSettingsDialog;
                _vm.RequestYouTubeSettingsDialog += VMRequestYouTubeSettingsDialog;

                _vm.IsDialogOpen = true;
            }
        }

        private void Unbind(object oldValue)
        {
            var vm = oldValue as ITasksProgressVM;
            // Throws unless the old value is the bound view model; two nulls pass.
            if (_vm != vm)
            {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }
            if (_vm != null)
            {
                _vm.RequestMailSettingsDialog -= VMRequestMailSettingsDialog;
                _vm.RequestYouTubeSettingsDialog -= VMRequestYouTubeSettingsDialog;
            }
            _vm = null;
        }

        private void VMRequestYouTubeSettingsDialog()
        {
            // Only reachable while bound, since Unbind removes this handler. The settings dialog
            // is owned by this window and centered on it.
            using (var dialog = new YouTubeSettingsDialog()
            {
                Owner = this,
                DataContext = _vm.YouTubeSettings,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            })
            {
                dialog.ShowDialog();
            }
        }

        private void VMRequestMailSettingsDialog()
        {
            var dialog = new MailSettingsDialog()
            {
                Owner = this,
                DataContext = _vm.MailSettings,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            dialog.ShowDialog();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
