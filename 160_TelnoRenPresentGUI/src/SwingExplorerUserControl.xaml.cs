/*
 * Attaches this control to an ILibraryVM taken from its DataContext. At construction and on each
 * DataContext change, it detaches from the old view model and attaches to the new one. Attaching
 * subscribes to the view model's events, routes the menu's CloseLibrary to a close request and
 * opens the view model. Only one view model is bound at a time: Bind throws if one is already set,
 * and Unbind throws unless it is given the bound one. Dispose unbinds, which closes the view
 * model, and then disposes the media control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI
{
    public partial class SwingExplorerUserControl : IDisposable
    {
        /// <summary>
        /// The bound view model; it is null when the DataContext is not an ILibraryVM, and after
        /// Unbind.
        /// </summary>
        private ILibraryVM _vm;

        public SwingExplorerUserControl()
        {
            InitializeComponent();
            SearchTextBox.Focus();
            DataContextChanged += HandleDataContextChanged;

            // Binds the DataContext present now; later changes arrive through
            // HandleDataContextChanged.
            Bind(DataContext);
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unbind must run first, because Bind throws while _vm is still set.
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object newValue)
        {
            // A second Bind without an Unbind in between is rejected, so handlers are never
            // attached twice.
            if (_vm != null)
            {
                throw new ArgumentException("_vm is not null");
            }

            _vm = newValue as ILibraryVM;
            if (_vm != null)
            {
                if (_vm.SelectedItem != null)
                {
                    StudentListBox.ScrollIntoView(_vm.SelectedItem);
                }

                _vm.ScrollIntoView += LibraryVMScrollIntoView;
                _vm.SelectedTakeChanged += LibraryVMSelectedTakeChanged;
                _vm.UpdatingLibrary += LibraryVMUpdatingLibrary;
                LibraryMenuControl.CloseLibrary += Close;

                // Applies the current take once, so the view reflects it before any change event
                // arrives.
                LibraryVMSelectedTakeChanged(_vm.SelectedTake);

                _vm.Open();
            }
        }

        public void Unbind(object oldValue)
        {
            // The check compares references, so a null or non-ILibraryVM argument passes only when
            // nothing is bound; in that case only _vm is reset.
            if (_vm != oldValue as ILibraryVM)
            {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }

            if (_vm != null)
            {
                LibraryMenuControl.CloseLibrary -= Close;
                _vm.ScrollIntoView -= LibraryVMScrollIntoView;
                _vm.SelectedTakeChanged -= LibraryVMSelectedTakeChanged;
                _vm.UpdatingLibrary -= LibraryVMUpdatingLibrary;

                _vm.Close();
            }

            _vm = null;
        }

        private void LibraryVMScrollIntoView(IStudentGroupVM studentGroupVM)
        {
            // The work is deferred to the UI thread, and by then the view model may have been
            // unbound, hence the null check; the argument is ignored and SelectedItem is scrolled
            // to instead.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => { if (_vm != null) StudentListBox.ScrollIntoView(_vm.SelectedItem); }));
        }

        private void LibraryVMUpdatingLibrary(bool obj)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<bool>(LibraryVMUpdatingLibrary), obj);
            }
        }

        private void LibraryVMSelectedTakeChanged(ITakeVM selectedTake)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                try
                {
                    if (selectedTake != null)
                    {
                        string mediaUri = selectedTake.MediaURI;

                        if (!string.IsNullOrEmpty(mediaUri))
                        {
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Present.Error("SwingExplorerDialog.LibraryVMSelectedTakeChanged(): Unable to play video\n" + exception);
                }
            }));
        }

        private void TakeListBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The casts throw if sender is not a ListBox or if its DataContext is not an
            // ISessionVM.
            var takeListBox = (ListBox)sender;
            if (takeListBox.DataContext != null)
            {
                _vm.SelectedSession = (ISessionVM)takeListBox.DataContext;
            }
        }

        private void VideoGridQueryCursor(object sender, QueryCursorEventArgs e)
        {
            e.Cursor = Cursors.Hand;
        }

        public void Close()
        {
            if (_vm != null)
            {
                // Does nothing when no view model is bound.
                _vm.RequestCloseDialog();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Passing _vm itself always satisfies Unbind's check, so this detaches the
                // handlers and closes the view model if one is bound.
                Unbind(_vm);
                StudentMediaControl.Dispose();
            }
        }
    }
}
