/*
 * Wraps one monitor as a clickable list entry with a display label and a command that hands this
 * entry to the owner's callback.
 */
using MelraLin.Win32.Windowing;
using MelraLin.WpfFramework.VM;
using System;
using TelnoRen.ViewModel.Interfaces;


namespace TelnoRen.ViewModel.Menu.ScreenViewModels
{
	public class FeedbackScreenListItemVM : IFeedbackScreenListItemVM
	{
		public FeedbackScreenListItemVM(Monitor monitor, Action<IFeedbackScreenListItemVM> onClick)
		{
			Monitor = monitor;

			// Shows the number one higher, so monitor number 0 reads "Display 1".
			Name = $"Display {monitor.Number + 1}";

			ClickCommand = new DelegateCommand(() => { onClick.Invoke(this); });
		}

		public string Name { get; }

		public Monitor Monitor { get; }

		public System.Windows.Input.ICommand ClickCommand { get; }
	}
}
