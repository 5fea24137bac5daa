/*
 * Connects a capture dialog view model to this window. While the model is bound, its CloseDialog
 * event closes the window and its Error event shows an error message. Binding follows the data
 * context with the same pairing: the old model is unsubscribed before a new one is subscribed, and
 * Closed and Dispose unsubscribe the current one.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using TelnoRen.Present.Common;
using TelnoRen.Present.MyDialogs;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for CaptureDialog.xaml
    /// </summary>
    public partial class CaptureDialog : DialogWindow, IDisposable
    {
        ICaptureDialogVM _vm;

        public CaptureDialog()
        {
            InitializeComponent();

            DataContextChanged += HandleDataContextChanged;
            Closed += (o, args) => Unbind(_vm);
            Bind(DataContext);
        }

       
        void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        void Bind(object newValue)
        {
            if (_vm != null)
                throw new ArgumentException("_vm is not null");

            _vm = newValue as ICaptureDialogVM;

            if (_vm != null)
            {
                _vm.CloseDialog += VMCloseDialog;
                _vm.Error += VMError;
            }
            
        }

       

        void Unbind(object oldValue)
        {
            var oldVM = (oldValue as ICaptureDialogVM);
            if (_vm != oldVM)
                throw new ArgumentException("vm argument is not same as already bound vm");

            if (_vm != null)
            {
                // Unsubscribing means a model that outlives the window no longer calls into it.
                _vm.CloseDialog -= VMCloseDialog;
                _vm.Error -= VMError;
            }

            _vm = null;
        }

        

        public void Dispose()
        {
            Unbind(_vm);
        }

        void VMError()
        {
            // Error may be raised off the UI thread, so the handler re-runs itself synchronously
            // on the dispatcher before showing the message.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(VMError));
                return;
            }

            MessageDialog.ShowErrorDialog(this,
                                          "An error occured",
                                          "Unable to save the swing.");
        }

        void VMCloseDialog(ICaptureDialogVM captureDialogVM)
        {
            // BeginInvoke queues Close, so the model's event returns before the window closes,
            // from any thread.
            Dispatcher.BeginInvoke(new Action(Close));
        }

    }
}
