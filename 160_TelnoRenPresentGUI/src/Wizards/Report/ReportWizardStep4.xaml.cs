/*
 * Code-behind for the fourth report wizard step; it only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.Wizards.Report
{
    /// <summary>
    /// Interaction logic for ReportWizardStep4.xaml
    /// </summary>
    public partial class ReportWizardStep4 : UserControl
    {
        public ReportWizardStep4()
        {
            InitializeComponent();
        }
    }
}
