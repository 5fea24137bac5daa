/*
 * DV import wizard window that uses the ImportDV view model from ViewModelLocator as its
 * DataContext and subscribes Close to that view model's CloseWizard event.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Wizards.ImportDV;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.Present.Dialogs;
using TelnoRen.ViewModel.Wizards.Report;

namespace TelnoRen.Present.Views.Wizards.ImportDV
{
    public partial class ImportDVWizard : Window
    {
        public ImportDVWizard()
        {
            InitializeComponent();

            var importDvWizardVM = ViewModelLocator.ViewModel.Analysis.ImportDV;
            DataContext = importDvWizardVM;

            // A null view model leaves DataContext null and nothing subscribed, so the window can
            // then only be closed by other means.
            if (importDvWizardVM != null)
            {
                importDvWizardVM.CloseWizard +=  Close;                
            }
        }    
        
    }

}
