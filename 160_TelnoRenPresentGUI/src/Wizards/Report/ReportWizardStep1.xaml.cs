/*
 * Sends the checked radio button's choice to the step-one report wizard view model by setting the
 * matching flag.
 */
namespace TelnoRen.Present.GUI.Wizards.Report
{
    using System.Windows;
    using System.Windows.Controls;
    using TelnoRen.ViewModel.Interfaces;

    public partial class ReportWizardStep1
    {
        private IReportWizardStep1VM vm;

        public ReportWizardStep1()
        {
            this.InitializeComponent();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The DataContext is read again on every event, so a newly assigned view model is
            // used. A context of another type means nothing is set.
            this.vm = this.DataContext as IReportWizardStep1VM;
            var radioButton = sender as RadioButton;
            if (radioButton != null && this.vm != null)
            {
                // The sender is matched against the three named buttons. Any other sender is
                // ignored.
                if (radioButton.Equals(this.RadioButton1))
                {
                    this.vm.RadioButton1Checked = true;
                }
                else if (radioButton.Equals(this.RadioButton2))
                {
                    this.vm.RadioButton2Checked = true;
                }
                else if (radioButton.Equals(this.RadioButton3))
                {
                    this.vm.RadioButton3Checked = true;
                }
            }
        }
    }
}
