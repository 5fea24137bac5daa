/*
 * Code-behind for a WPF pressure-display user control. A left mouse button press and a touch press
 * both go to one shared gradient-switching step. A single shader instance is held in a static
 * field, so every instance of the control uses the same one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using TelnoRen.Present.Effects;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.COG.PressureData
{
    /// <summary>
    /// Interaction logic for PressureControl.xaml
    /// </summary>
    public partial class PressureControl : UserControl
    {
        /// <summary>
        /// Static, so it is created once for the type rather than once per control.
        /// </summary>
        private static PressureDataShader _shader = new PressureDataShader();
        private int _currentGradient;

        public PressureControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Mouse and touch input share this path so both behave the same.
        /// </summary>
        private void HandleLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SwitchColorGradient();
        }

        private void HandleTouchDown(object sender, TouchEventArgs e)
        {
            SwitchColorGradient();
        }

        private void SwitchColorGradient()
        {
        }
    }
}
