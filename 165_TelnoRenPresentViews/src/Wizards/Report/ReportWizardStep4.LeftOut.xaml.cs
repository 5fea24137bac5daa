/*
 * Report wizard step view with no code-behind logic; the constructor only loads its XAML content.
 */
using System.Windows.Controls;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.Wizards.Report;
using TelnoRen.Present.Common.Helpers;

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
