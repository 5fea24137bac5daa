/*
 * Closes the dialog when its view model raises CloseDialog, keeping at most one subscription to
 * the current data context. It rebinds whenever the data context changes and unbinds when the
 * dialog closes or is disposed.
 */
using System;
using System.Windows;
using TelnoRen.Present.Common;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.Dialogs
{
	/// <summary>
	/// Lets the user choose whether to save the session or not
	/// </summary>
	public partial class EndSessionDialog : IDisposable
    {
	    private IEndSessionDialogVM _vm;

		private MessageBoxResult _result = MessageBoxResult.OK;

		/// <summary>
		/// Initialize the dialog
		/// </summary>
		public EndSessionDialog()
		{
			InitializeComponent();
            this.DataContextChanged += HandleDataContextChanged;
		    // After closing, _vm is null, so a later Dispose calls Unbind(null), which passes the
		    // check and does nothing.
		    Closed += (o, args) => Unbind(_vm);
            Bind(DataContext);
		}

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object newValue)
        {
            // Bind must follow an Unbind, so the dialog never subscribes twice.
            if (_vm != null) throw new ArgumentException("_vm is not null");

            // A data context that does not implement the interface leaves _vm null and subscribes
            // nothing.
            _vm = newValue as IEndSessionDialogVM;

            if (_vm != null)
            {
                _vm.CloseDialog += VMCloseDialog;
            }
        }

        private void Unbind(object oldValue)
        {
            IEndSessionDialogVM whatTheVMWasWhenIBoundIt = oldValue as IEndSessionDialogVM;

            // The argument must be the bound view model; a null argument matches only when nothing
            // is bound.
            if (_vm != whatTheVMWasWhenIBoundIt) throw new ArgumentException("vm argument is not same as already bound vm");

            if (_vm != null)
            {
                _vm.CloseDialog -= VMCloseDialog;
            }

            _vm = null;
        }

        public void Dispose()
        {
            Unbind(_vm);
        }

        private void VMCloseDialog()
        {
            this.Close();
        }
	}
}
