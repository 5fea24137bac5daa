/*
 * WPF window built from its XAML markup, which closes through CloseWizard.
 */
namespace TelnoRen.Present.SetupWizard
{
	using System.Windows;

	public partial class WelcomeWizard : Window
	{
		public WelcomeWizard()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Has the routed-event handler signature, so XAML markup can attach it to a control.
		/// </summary>
		private void CloseWizard(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
