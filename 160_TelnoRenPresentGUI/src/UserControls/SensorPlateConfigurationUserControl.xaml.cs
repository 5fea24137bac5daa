using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;
using System.Windows.Ink;

namespace TelnoRen.Present.GUI.UserControls
{
    public partial class SensorPlateConfigurationUserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SensorPlateConfigurationUserControl"/> class.
        /// </summary>
        public SensorPlateConfigurationUserControl()
        {
            // All behaviour of this view comes from the XAML loaded here.
            InitializeComponent();
        }
    }
}
