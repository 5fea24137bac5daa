/*
 * DV import wizard window that takes its view model from ViewModelLocator, uses it as DataContext
 * and closes itself when CloseWizard is raised.
 */
using System.Windows;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.Videos;
using TelnoRen.ViewModel.Wizards.ImportDV;

namespace TelnoRen.Present.Views.Wizards.ImportDV
{
    public partial class ImportDVWizard : Window
    {
        public ImportDVWizard()
        {
            InitializeComponent();
            ImportDVWizardVM wiz = ViewModelLocator.ViewModel.Analysis.ImportDV;
            DataContext = wiz;
            // With a null view model, DataContext stays null and no close handler is attached.
            if(wiz != null)
                wiz.CloseWizard += new System.Action(Close);
        }
    }
}
