/*
 * Report wizard step view; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.Views.Wizards.Report
{

    public partial class ReportWizardStep4 : UserControl
    {
        public ReportWizardStep4()
        {
            InitializeComponent();
        }
    }
}
