/*
 * Menu control for a swing library that holds an ILibraryMenuVM taken from its DataContext and
 * handles two menu items. The exit item raises CloseLibrary. The import item lets the user pick
 * files, asks once for a student if any picked file isn't a .take file, and then runs an import
 * session on the view model behind a modal wait dialog. The _cancelled flag carries the student
 * dialog's Cancel event back to the import handler.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Ookii.Dialogs.Wpf;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Present.MyDialogs;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.Dialogs
{
    public partial class SwingLibraryMenuControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Backing store for NeedFocus, defaulting to false. Bindings and styles write here
        /// directly, bypassing the CLR setter, so those writes raise no routed event.
        /// </summary>
        public static readonly DependencyProperty NeedFocusProperty =
            DependencyProperty.Register("NeedFocus", typeof(bool), typeof(SwingLibraryMenuControl), new PropertyMetadata(false));

        #endregion

        #region Routed Events

        public static readonly RoutedEvent FocusDialog = EventManager.RegisterRoutedEvent(
    "FocusDialog", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SwingLibraryMenuControl));

        public static readonly RoutedEvent UnFocusDialog = EventManager.RegisterRoutedEvent(
    "UnFocusDialog", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SwingLibraryMenuControl));

        #endregion

        public event Action CloseLibrary;

        /// <summary>
        /// Set by the student dialog's Cancel event while that dialog is modal, then read and reset
        /// once ShowDialog returns.
        /// </summary>
        private bool _cancelled;
        private ILibraryMenuVM _vm;

        public SwingLibraryMenuControl()
        {
            InitializeComponent();

            Loaded += SwingLibraryMenuControlLoaded;
            DataContextChanged += HandleDataContextChanged;
            // Picks up any DataContext present at construction; later changes arrive through
            // HandleDataContextChanged.
            Bind(DataContext);
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unbind must run first, since Bind throws while a view model is still held.
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object newValue)
        {
            if (_vm != null)
            {
                throw new ArgumentException("_vm is not null");
            }

            // A DataContext of another type leaves _vm null, and then the import item does
            // nothing.
            _vm = newValue as ILibraryMenuVM;
        }

        private void Unbind(object oldValue)
        {
            var vm = oldValue as ILibraryMenuVM;
            // Both sides are null when the old DataContext wasn't an ILibraryMenuVM, so that case
            // passes.
            if (_vm != vm)
            {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }
            _vm = null;
        }

        #region Public properties

        public bool NeedFocus
        {
            get { return (bool)GetValue(NeedFocusProperty); }
            set
            {
                // An unchanged value returns early and raises no event. Otherwise, setting true
                // raises UnFocusDialog and setting false raises FocusDialog, and both bubble to
                // ancestors.
                if (NeedFocus == value)
                {
                    return;
                }

                SetValue(NeedFocusProperty, value);

                if (value)
                {
                    RaiseEvent(new RoutedEventArgs { RoutedEvent = UnFocusDialog });
                }
                else
                {
                    RaiseEvent(new RoutedEventArgs { RoutedEvent = FocusDialog });
                }
            }
        }

        #endregion

        #region Event handler

        private void SwingLibraryMenuControlLoaded(object sender, RoutedEventArgs e)
        {
            ExitMenuItem.Click += ExitMenuItemClick;
            ImportSwingMenuItem.Click += ImportSwingMenuItemClick;
        }

        private void ImportSwingMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (_vm == null)
            {
                return;
            }

            _vm.LibraryVM.SearchText = "";

            var dialog = new VistaOpenFileDialog
            {
                Filter = ProductGlobals.ImportDialogFilter,
                FilterIndex = 1,
                RestoreDirectory = true,
                Title = "Import swings",
                Multiselect = true,
            };
            if (dialog.ShowDialog(null) != true)
                return;
            IStudent student = null;

            // Only the first file whose extension isn't exactly ".take" opens the student dialog,
            // and then the loop breaks. Picking a.take and b.mp4 shows it once, for b.mp4. If
            // every file is .take, the student stays null. The comparison is case-sensitive, so
            // ".TAKE" counts as non-take.
            foreach (var fileName in dialog.FileNames)
            {
                var fileInfo = new FileInfo(fileName);
                if (fileInfo.Extension != ".take")
                {
                    using (var w = new ImportVideoDialog
                    {
                        Owner = Window.GetWindow(this),
                        DataContext = ViewModelLocator.ViewModel.Library.ImportVideo
                    })
                    {
                        w.Cancel += SelectStudentDialogCancel;
                        w.ShowDialog();
                        // Cancel aborts the whole import, including any .take files, and clears
                        // the flag for the next run.
                        if (_cancelled)
                        {
                            _cancelled = false;
                            return;
                        }
                        student = w.SelectedStudent;
                    }
                    break;
                }
            }
            // All picked files go into one session. The session and the wait dialog are both
            // disposed once the modal dialog closes.
            using (var instance = _vm.StartNewImportSession(dialog.FileNames, student))
            using (var window = new ExportImportPleaseWaitDialog
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = instance
            })
            {
                window.ShowDialog();
            }
        }

        private void SelectStudentDialogCancel()
        {
            _cancelled = true;
        }

        private void ExitMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // can't cause a null invocation.
            Action closeLibrary = CloseLibrary;
            if (closeLibrary != null) closeLibrary();
        }

        #endregion
    }
}
