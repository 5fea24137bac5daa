/*
 * Shows a dialog bound to a connectivity view model and closes it when that view model raises
 * CloseDialog. If the event arrives on another thread, the close is re-queued onto the window's
 * dispatcher.
 */
using System.Windows;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.MyDialogs
{
    
    public partial class DeviceDisconnectedDialog : DialogWindow
    {
        private readonly IConnectivityDialogVM _vm;

        public DeviceDisconnectedDialog()
        {
            InitializeComponent();
        }

        public DeviceDisconnectedDialog(IConnectivityDialogVM vm):this()
        {
            _vm = vm;
            _vm.CloseDialog += OnVMCloseDialog;
            DataContext = _vm;
        }

        private void OnVMCloseDialog()
        {
            if (! Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.Action(OnVMCloseDialog));
                return;
            }
            
            // Unsubscribing before the close stops the view model's event from keeping a reference
            // to this closed window.
            _vm.CloseDialog -= OnVMCloseDialog;
            Close();
        }
    }
}
