/*
 * Wizard step view that sets ViewActive on a CameraSettingsVM DataContext; the check happens once,
 * at construction only.
 */
using System.Windows.Controls;
using TelnoRen.ViewModel.Menu.CameraSettingsViewModels;
using TelnoRen.ViewModel;

namespace TelnoRen.Present.Views.Wizards.ImportDV
{
    public partial class ImportDVStep2 : UserControl
    {

        CameraSettingsVM _vm;
        public ImportDVStep2() 
        {
            InitializeComponent();
            _vm = this.DataContext as CameraSettingsVM;
            if (_vm != null) _vm.ViewActive = true;
        }
    }
}
