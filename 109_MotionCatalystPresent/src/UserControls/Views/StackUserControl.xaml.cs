/*
 * Hosts the take list and answers its IStackVM's export request with a folder picker and a modal
 * wait dialog. It also opens the selected take on a double-click, through mouse handlers attached
 * by the generated style connector. Bind subscribes StartExport on a new context. Unbind removes
 * that handler from the old one, and DataContextChanged runs the two in that order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Logging;
using MotionCatalyst.Present.Dialogs;
using Ookii.Dialogs.Wpf;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.UserControls.Views
{
    public partial class StackUserControl
    {
        /// <summary>
        /// This holds the current data context as an IStackVM, or null when the context is of
        /// another type.
        /// </summary>
        private IStackVM _vm;

        public StackUserControl()
        {
            InitializeComponent();
            // This wires a context that is already set during construction; later changes arrive
            // through DataContextChanged.
            Bind(DataContext);
            DataContextChanged += StackUserControlV2DataContextChanged;
        }

        private void Bind(object dataContext)
        {
            _vm = dataContext as IStackVM;
            if (_vm != null)
            {
                _vm.StartExport += VMStartExport;
            }
        }

        private void Unbind(object oldValue)
        {
            if (oldValue is IStackVM oldVm)
            {
                oldVm.StartExport -= VMStartExport;
            }

            _vm = null;
        }

        private void VMStartExport(IReadOnlyList<int> takeIds)
        {
            // InvokeAsync queues the dialog work on the UI thread, so the handler returns before
            // any dialog is shown.
            Dispatcher.InvokeAsync(() =>
            {
                var folderDialog = new VistaFolderBrowserDialog();
                bool? result = folderDialog.ShowDialog(Window.GetWindow(this));
                // If the dialog is cancelled or the path is empty, no export session is created.
                if (result == true && !string.IsNullOrEmpty(folderDialog.SelectedPath))
                {
                    // The session is disposed only after the modal wait window has closed.
                    using (IProcessingPleaseWaitVM session = _vm.StartNewExportSession(takeIds, folderDialog.SelectedPath))
                    {
                        session.RunAsync().GetAwaiter().OnCompleted(() => { });
                        using (var window = WindowManager.Instance.CreateChildWindow<ProcessingPleaseWaitDialog, IProcessingPleaseWaitVM>(this, session, default(WindowProperties)))
                        {
                            window.ShowDialog();
                        }
                    }
                }
            });
        }

        private void StackUserControlV2DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private async void LayoutRootPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A single click is left to normal selection; only a ClickCount of 2 or more opens a
            // take.
            if (e.ClickCount <= 1)
            {
                return;
            }

            try
            {
                // If the selected item is not an ITakeVM, this cast throws, and the catch below
                // logs the error.
                var take = (ITakeVM)StackListBox.SelectedItem;
                if (take != null)
                {
                    await _vm.OpenTakeAsync(take.TakeID);
                }
            }
            catch (Exception ex)
            {
                Log.Present.Error(ex, "Failed to open take");
            }
        }

        private void LayoutRootQueryCursor(object sender, QueryCursorEventArgs e)
        {
            e.Cursor = Cursors.Hand;
        }

        private async void PopupGridPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount <= 1 || !(StackListBox.SelectedItem is ITakeVM take))
            {
                return;
            }

            try
            {
                await _vm.OpenTakeAsync(take.TakeID);
            }
            catch (Exception ex)
            {
                Log.Present.Error(ex, "Failed to open take");
            }

            // The popup is closed even when opening the take failed, because the catch does not
            // return.
            if (sender is Popup popup)
            {
                popup.IsOpen = false;
            }

            // Marking the event handled stops this double-click from reaching other handlers.
            e.Handled = true;
        }
    }
}
