/*
 * Wizard step view that sets ViewActive to true on its view model, if the DataContext is already a
 * CameraSettingsVM when the constructor runs.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Present.MyDialogs;
using TelnoRen.ViewModel.Menu.CameraSettingsViewModels;


namespace TelnoRen.Present.Views.Wizards.ImportDV
{
    public partial class ImportDVStep2 : UserControl
    {
        private CameraSettingsVM _vm;

        public ImportDVStep2()
        {
            InitializeComponent();
            _vm = DataContext as CameraSettingsVM;
            if (_vm != null)
            {
                _vm.ViewActive = true;
            }
        }
    }
}
