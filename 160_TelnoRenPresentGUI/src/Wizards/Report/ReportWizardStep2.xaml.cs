/*
 * Code-behind for the second report wizard step, passing which of two radio buttons was checked to
 * the view model in DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.Wizards.Report
{
    public partial class ReportWizardStep2 : UserControl
    {       
        /// <summary>
        /// Reassigned on every check event, and null until the first one.
        /// </summary>
        private IReportWizardStep2VM vm;

        public ReportWizardStep2()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        private void RadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // Read on each event, so a DataContext set later still counts; any other type yields
            // null and nothing happens.
            vm = this.DataContext as IReportWizardStep2VM;

            var radioButton = sender as RadioButton;
            if (radioButton != null && vm != null)
            {
                // Only the matching flag is set to true; the other flag is not cleared here.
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
