/*
 * Dialog window that closes itself when its view model raises CloseDialog. It reads the view model
 * from DataContext both on load and whenever DataContext changes, and the window can be dragged
 * with the mouse.
 */
using System.Windows;
using TelnoRen.ViewModel.Dialogs;

namespace TelnoRen.Present.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for EmailFailedDialog.xaml
    /// </summary>
    public partial class EmailFailedDialog : Window
    {
        /// <summary>
        /// Last DataContext cast to EmailFailedDialogVM; null when the context is unset or of
        /// another type.
        /// </summary>
        private EmailFailedDialogVM _vm;

        public EmailFailedDialog()
        {
            InitializeComponent();
            // Insert code required on object creation below this point.
            Loaded += EmailFailedDialogLoaded;
            DataContextChanged += EmailFailedDialogDataContextChanged;
            // A left-button press anywhere on the window starts a drag that moves it.
            MouseLeftButtonDown += (s, e) => DragMove();
        }

        private void EmailFailedDialogDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _vm = DataContext as EmailFailedDialogVM;
            if (_vm != null)
            {
                _vm.CloseDialog += VMCloseDialog;
            }
        }

        private void VMCloseDialog()
        {
            // Runs from the view model's event, so the view model decides when the dialog ends.
            Close();
        }

        private void EmailFailedDialogLoaded(object sender, RoutedEventArgs e)
        {
            _vm = DataContext as EmailFailedDialogVM;
            if (_vm != null)
            {
                _vm.CloseDialog += VMCloseDialog;
            }
        }
    }
}
