/*
 * Wizard page that, if a camera-settings view model is its data context at construction, marks
 * that view model's view as active.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.Wizards.ImportDV
{
    /// <summary>
    /// Interaction logic for ImportDVStep2.xaml
    /// </summary>
    public partial class ImportDVStep2 : UserControl
    {
        private ICameraSettingsVM _vm;
        
        public ImportDVStep2()
        {
            InitializeComponent();
            // The DataContext is read only once, here.
            _vm = this.DataContext as ICameraSettingsVM;
            if (_vm != null)
            {
                _vm.ViewActive = true;
            }
        }
    }
}
