/*
 * Report wizard step whose shared Checked handler flags on an IReportWizardStep2VM which of its
 * two radio buttons was checked.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.Views.Wizards.Report
{
    public partial class ReportWizardStep2 : UserControl
    {
        private IReportWizardStep2VM vm;

        public ReportWizardStep2()
        {
            InitializeComponent();
        }

        private void RadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // Fetched on each event, so a DataContext assigned after construction is used; a
            // sender that is not a RadioButton is ignored.
            vm = DataContext as IReportWizardStep2VM;
            var radioButton = sender as RadioButton;
            if (radioButton != null && vm != null)
            {
                // Matching is by identity; only true is ever written, so clearing the flags is
                // left to the view model.
                if (radioButton.Equals(RadioButton1))
                {
                    vm.RadioButton1Checked = true;
                }
                else if (radioButton.Equals(RadioButton2))
                {
                    vm.RadioButton2Checked = true;
                }
            }
        }
    }
}
