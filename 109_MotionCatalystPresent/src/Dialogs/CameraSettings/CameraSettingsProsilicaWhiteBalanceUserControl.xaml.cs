/*
 * WPF user control; its single member, the constructor, loads the content defined in XAML.
 */
namespace MotionCatalyst.Present.Dialogs.CameraSettings
{
	public sealed partial class CameraSettingsProsilicaWhiteBalanceUserControl : System.Windows.Controls.UserControl
	{
		#region Methods

		public CameraSettingsProsilicaWhiteBalanceUserControl()
		{
			InitializeComponent();
		}

		#endregion
	}
}
