/*
 * Report wizard step view whose constructor only loads its XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel;

namespace TelnoRen.Present.Views.Wizards.Report
{
    public partial class ReportWizardStep3 : UserControl
    {
        public ReportWizardStep3()
        {
            InitializeComponent();
        }
    }
}
