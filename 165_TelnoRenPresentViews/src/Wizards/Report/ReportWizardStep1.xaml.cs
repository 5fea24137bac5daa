/*
 * Passes the user's choice among three radio buttons to the step's view model by setting the flag
 * that matches the checked button.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.Views.Wizards.Report
{
    public partial class ReportWizardStep1 : UserControl
    {
        
        private IReportWizardStep1VM vm = null;

        public ReportWizardStep1()
        {
            InitializeComponent();
            
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The view model is read again on every check, so a data context that is set or
            // replaced after construction is still used; a context of another type makes the
            // handler do nothing.
            vm = this.DataContext as IReportWizardStep1VM;

            RadioButton rb = sender as RadioButton;

            if (rb != null && vm != null)
            {
                // Only the checked button's flag is set to true; the other flags are not cleared
                // here.
                if (rb.Equals(RadioButton1))
                {
                    vm.RadioButton1Checked = true;
                }
                else if (rb.Equals(RadioButton2))
                {
                    vm.RadioButton2Checked = true;
                }
                else if (rb.Equals(RadioButton3))
                {
                    vm.RadioButton3Checked = true;
                }
            }
        }
    }
   
}
