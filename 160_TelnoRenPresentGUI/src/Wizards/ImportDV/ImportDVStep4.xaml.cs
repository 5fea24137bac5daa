/*
 * Wizard step control whose content comes solely from its XAML markup.
 */
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.Wizards.ImportDV
{
	public partial class ImportDVStep4 : UserControl
	{
		public ImportDVStep4()
		{
			InitializeComponent();
		}
	}
}
