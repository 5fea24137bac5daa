/*
 * Dialog window that builds its controls from its generated layout and only closes when OK is
 * clicked, with no other effect.
 */
using System.Windows;

namespace TelnoRen.Present.GUI.Dialogs {
    /// <summary>
    /// SensorPlateConfigurationDialog
    /// </summary>
    public partial class SensorPlateConfigurationDialog : TelnoRen.Present.Common.DialogWindow {
        
        public SensorPlateConfigurationDialog()
        {
            InitializeComponent();
        }

        private void HandleOkClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
