/*
 * Report wizard window whose CloseDialog method has the routed event handler signature, so it can
 * close the window from a routed event.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.Wizards.ImportDV;

namespace TelnoRen.Present.Views.Wizards.Report
{
    public partial class ReportWizard : Window
    {
        public ReportWizard()
        {
            InitializeComponent();
        }

        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
