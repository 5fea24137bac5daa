/*
 * Code-behind for a dialog window that loads its XAML. Bind and Unbind keep no reference to the
 * view model and subscribe to nothing.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;

using TelnoRen.ViewModel.Interfaces.Dialogs.DataBoxes;

namespace MotionCatalyst.Present.Dialogs.DataBoxes.KeyMetrics
{
	/// <summary>
	/// Interaction logic for KeyMetricsMissingDialog.xaml
	/// </summary>
	public sealed partial class KeyMetricsMissingDialog : CustomWindow, IBindWindow<IKeyMetricsMissingVM>
	{
		public KeyMetricsMissingDialog()
		{
			InitializeComponent();
		}

		public void Bind(IKeyMetricsMissingVM viewModel)
		{
		}

		public void Unbind(IKeyMetricsMissingVM viewModel)
		{
		}
	}
}
