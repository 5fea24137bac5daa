/*
 * Code-behind for a list of takes that listens to its IStackVM view model. The view model is bound
 * in the constructor and rebound on each DataContext change. Its StartExport event asks for a
 * folder and runs a modal export session, and its ScrollToSwing event scrolls the list to a take.
 * Double-clicks in the layout or the popup open the selected take through the view model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Ookii.Dialogs.Wpf;
using TelnoRen.Model.Interfaces;
using TelnoRen.Present.MyDialogs;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.UserControls.Views
{
    /// <summary>
    /// Interaction logic for StackUserControl.xaml
    /// </summary>    
    public partial class StackUserControl : UserControl
    {
        private IStackVM _vm;

        public StackUserControl()
        {
            InitializeComponent();
            // Handles a DataContext that is already present at construction; later changes arrive
            // through the handler registered next.
            Bind(DataContext);
            DataContextChanged += StackUserControlV2DataContextChanged;
        }


        private void Bind(object dataContext)
        {
            _vm = dataContext as IStackVM;
            if (_vm != null)
            {
                _vm.StartExport += VMStartExport;
                _vm.ScrollToSwing += VMScrollToSwing;
            }            
        }

        private void VMScrollToSwing(ITakeVM take)
        {
            // The event may be raised on any thread, so the call is re-posted to the UI dispatcher
            // with the same take before the list box is touched.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action<ITakeVM>)VMScrollToSwing, take);
            }
            else
            {
                StackListBox.ScrollIntoView(take);
            }

        }

        private void Unbind(object oldValue)
        {
            var viewModelOld = oldValue as IStackVM;
            if (viewModelOld != null)
            {
                viewModelOld.StartExport -= VMStartExport;
                viewModelOld.ScrollToSwing -= VMScrollToSwing;
            }
            _vm = null;
        }
        private void VMStartExport(ITakeVM take)
        {
            VistaFolderBrowserDialog folderBrowser = new VistaFolderBrowserDialog();
            bool? result = folderBrowser.ShowDialog(Application.Current.MainWindow);
            // ShowDialog returns a nullable bool, and export goes ahead only on an explicit true
            // with a non-empty folder.
            if (result != null && result.Value && !string.IsNullOrEmpty(folderBrowser.SelectedPath))
            {
                // The ShowDialog call below blocks until the wait dialog closes, so the export
                // session, which is the dialog's DataContext, is disposed only afterwards.
                using (var rfvm = _vm.StartNewExportSession(take.Take, folderBrowser.SelectedPath))
                {                    
                    using (var pleaseWait = new ExportImportPleaseWaitDialog { Owner = Window.GetWindow(this), WindowStartupLocation = WindowStartupLocation.CenterOwner, DataContext = rfvm })
                    {
                        pleaseWait.ShowDialog();
                    }
                }             
            }            
        }

        void StackUserControlV2DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
           // Unsubscribing the old view model first stops its events from reaching this control
           // after the switch.
           Unbind(e.OldValue);
           Bind(e.NewValue);
        }

        private void LayoutRootPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount above one means a double-click; the take opened is the list's selected
            // item, which need not be the one under the pointer.
            if (e.ClickCount > 1 && StackListBox.SelectedItem != null)
            {
                var stackVM = (ITakeVM)StackListBox.SelectedItem;
                var take = stackVM.Take;
                if (take != null)
                {
                    _vm.OpenTake(take);   
                }
            }
        }

        private void LayoutRootQueryCursor(object sender, QueryCursorEventArgs e)
        {
            e.Cursor = Cursors.Hand;
        }

        private void PopupGridPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1 && StackListBox.SelectedItem != null)
            {
                var stackVM = (ITakeVM)StackListBox.SelectedItem;
                var take = stackVM.Take;
                if (take != null)
                {
                    _vm.OpenTake(take);
                    var popup = sender as Popup;
                    if (popup != null)
                    {
                        popup.IsOpen = false;
                    }
                }
            }
            // The event is marked handled even for single clicks, so no mouse-down in the popup
            // grid routes any further.
            e.Handled = true;           
        }
    }
}
