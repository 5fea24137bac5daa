/*
 * Wizard step control with no code-behind logic; its constructor only builds the elements declared
 * in the XAML.
 */
using System.Windows.Controls;
using Microsoft.Win32;
using TelnoRen.Present.Common;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using Ookii.Dialogs.Wpf;
using TelnoRen.Services.Logging;

namespace TelnoRen.Present.GUI.Wizards.Report
{
	public partial class ReportWizardStep3 : UserControl
	{
		public ReportWizardStep3()
		{
			InitializeComponent();
		}
	}
}
