/*
 * Design-time feedback screen list item whose only filled value is its display name; Monitor and
 * ClickCommand stay null until set.
 */
using System.Windows.Input;
using MelraLin.Win32.Windowing;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
	public class FeedbackScreenListItemDesignVM : IFeedbackScreenListItemVM
	{
		/// <summary>
		/// The parameterless form chains to index 1, so it shows "Display 1".
		/// </summary>
		public FeedbackScreenListItemDesignVM() : this(1)
		{
		}

		public FeedbackScreenListItemDesignVM(int monitorIndex)
		{
			Name = $"Display {monitorIndex}";
		}

		public string Name { get; }
		public Monitor Monitor { get; set; }
		public ICommand ClickCommand { get; set; }
	}
}
