/*
 * Report wizard step whose shared Checked handler records on a ReportWizardStep2VM which of two
 * radio buttons was checked.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.Wizards.Report;
using System;

namespace TelnoRen.Present.Views.Wizards.Report
{
    public partial class ReportWizardStep2 : UserControl
    {
        ReportWizardStep2VM vm;
        public ReportWizardStep2()
        {
            InitializeComponent();
        }

        private void RadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // The DataContext is read on each check, not in the constructor, so later changes are
            // seen; any other type makes the handler do nothing.
            vm = this.DataContext as ReportWizardStep2VM;

            if (vm != null)
            {
                var radioButton = sender as RadioButton;

                if (radioButton != null)
                {
                    // The two tests are independent; a sender that is neither button sets nothing,
                    // and the flags are only ever set to true here.
                    if (radioButton.Equals(RadioButton1))
                    {
                        vm.RadioButton1Checked = true;
                    }

                    if (radioButton.Equals(RadioButton2))
                    {
                        vm.RadioButton2Checked = true;
                    }
                }
            }
        }

    }
}
