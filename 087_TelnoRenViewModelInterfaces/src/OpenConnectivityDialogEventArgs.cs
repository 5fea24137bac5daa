/*
 * Event arguments that carry the connectivity dialog view model to open; the field is set once in
 * the constructor.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces
{
	public class OpenConnectivityDialogEventArgs : EventArgs
	{
		public readonly IConnectivityDialogVM ViewModel;

		public OpenConnectivityDialogEventArgs(IConnectivityDialogVM viewModel)
			=> ViewModel = viewModel;
	}
}
