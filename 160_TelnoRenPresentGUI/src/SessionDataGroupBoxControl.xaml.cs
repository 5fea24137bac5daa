/*
 * Constructs the group box control by loading its XAML-defined content.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.GUI
{
	public partial class SessionDataGroupBoxControl
	{
		public SessionDataGroupBoxControl()
		{
			this.InitializeComponent();
		}
	}
}
