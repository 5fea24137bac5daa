/*
 * WPF user control whose content is built from its XAML markup.
 */
namespace TelnoRen.Present.SetupWizard
{
	using System.Windows.Controls;

	public partial class SetupControl : UserControl
	{
		public SetupControl()
		{
			this.InitializeComponent();
		}
	}
}
