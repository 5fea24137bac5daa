/*
 * WPF user control whose content is defined entirely in its XAML markup; the code-behind adds no
 * behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Present.Common;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Common;
using TelnoRen.ViewModel.Messages;
using TelnoRen.Services.Logging;

namespace TelnoRen.Present.GUI.UserControls
{
	public partial class ConfigureLightingControlUserControl : UserControl
	{
		public ConfigureLightingControlUserControl()
		{
			// Loads the visual tree declared in the XAML.
			InitializeComponent();
		}
	}
}
