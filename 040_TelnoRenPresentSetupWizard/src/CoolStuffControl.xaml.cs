/*
 * WPF user control whose constructor only loads its XAML-defined content.
 */
namespace TelnoRen.Present.SetupWizard
{
	using System.Windows.Controls;

	public partial class CoolStuffControl : UserControl
	{
		public CoolStuffControl()
		{
			this.InitializeComponent();
		}
	}
}
