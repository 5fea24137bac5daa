using System.Windows;
using System.Windows.Controls;
using TelnoRen.Present.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.MyModel;
using TelnoRen.Present.GUI.Dialogs;

namespace TelnoRen.Present.GUI.Dialogs
{
    public partial class ConfigureLightingControlDialog : DialogWindow
    {
        public ConfigureLightingControlDialog()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Wired to the OK button in markup; closes without setting DialogResult.
        /// </summary>
        void HandleOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
