/*
 * Report wizard window; CloseDialog matches the routed event handler signature and closes the
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen;


namespace TelnoRen.Present.Views.Wizards.Report
{
    public partial class ReportWizard: Window 
    {
        public ReportWizard() {
            InitializeComponent();
            
        }
        void CloseDialog(object sender, RoutedEventArgs e) 
        {
            this.Close();
        }
    }

}
