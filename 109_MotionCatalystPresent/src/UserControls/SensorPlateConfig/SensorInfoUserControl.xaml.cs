/*
 * Code-behind for a sealed sensor information user control; its constructor only loads the
 * XAML-defined content through InitializeComponent and declares nothing else.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.SensorPlateConfig
{
    /// <summary>
    /// Interaction logic for SensorInfoUserControl.xaml
    /// </summary>
    public sealed partial class SensorInfoUserControl : System.Windows.Controls.UserControl
    {
        public SensorInfoUserControl()
        {
            InitializeComponent();
        }
    }
}
