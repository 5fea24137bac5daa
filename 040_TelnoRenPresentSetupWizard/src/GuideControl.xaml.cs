/*
 * WPF user control; its code only builds the layout declared in XAML.
 */
namespace TelnoRen.Present.SetupWizard
{
	using System.Windows.Controls;

	public partial class GuideControl : UserControl
	{
		public GuideControl()
		{
			this.InitializeComponent();
		}
	}
}
