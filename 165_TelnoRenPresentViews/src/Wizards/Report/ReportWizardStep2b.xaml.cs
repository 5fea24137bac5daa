/*
 * Code-behind for the report wizard's step 2b view; it only loads the XAML layout.
 */
using System.Windows.Controls;
using TelnoRen.ViewModel;

namespace TelnoRen.Present.Views.Wizards.Report
{
    public partial class ReportWizardStep2b : UserControl
    {
        public ReportWizardStep2b()
        {
            InitializeComponent();        
        }
    }

}
