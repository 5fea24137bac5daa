/*
 * Report wizard step view whose code-behind only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.Videos;
using TelnoRen.ViewModel.Wizards.Report;

namespace TelnoRen.Present.Views.Wizards.Report
{
    public partial class ReportWizardStep2c : UserControl
    {
        public ReportWizardStep2c()
        {
            InitializeComponent();
        }
    }

}
