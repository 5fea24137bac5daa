using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Present.Common;
using TelnoRen.Services.Logging;


namespace TelnoRen.Present.GUI.Dialogs
{
	public partial class SwingExplorerDialog : DialogWindow, IDisposable
	{
		/// <summary>
		/// Null when the DataContext is not an ILibraryVM; Bind requires it to be null.
		/// </summary>
		private ILibraryVM _vm;

		public SwingExplorerDialog()
		{
			InitializeComponent();

			DataContextChanged += HandleDataContextChanged;
			// Unbinding on close resets IsDialogOpen and detaches CloseDialog from this window.
			Closed += (o, args) => Unbind(_vm);

			Bind(DataContext);
		}



		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Unbind(_vm);
				SwingExplorerUserControl.Dispose();	// must be called from the thread that the control was created
			}
		}

		#endregion

		#region DataContext Binding
		// Because we are passing in our (previously created) ViewModel,
		// we need to handle binding to DataContext changes - because the
		// Window will trigger a change from null to the bindingValue during
		// initialization, and we would miss the event
		private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Unbind(e.OldValue);
			Bind(e.NewValue);
		}

		private void Bind(object newValue)
		{
			// Refuses to replace a bound view model; Unbind must run first.
			if (_vm != null) throw new ArgumentException("_vm is not null");

			_vm = newValue as ILibraryVM;
			if (_vm != null)
			{
				_vm.CloseDialog += Close;
				_vm.IsDialogOpen = true;
			}
		}

		private void Unbind(object oldValue)
		{
			var tempVm = oldValue as ILibraryVM;
			// Old value must be the bound view model, or a non-ILibraryVM when none is bound.
			if (_vm != tempVm) throw new ArgumentException("vm argument is not same as already bound vm");

			if (_vm != null)
			{
				_vm.CloseDialog -= Close;
				_vm.IsDialogOpen = false;
			}

			// Runs even when nothing was bound.
			SwingExplorerUserControl.Unbind(oldValue);
			_vm = null;
		}
		#endregion DataContext Binding
	}
}
