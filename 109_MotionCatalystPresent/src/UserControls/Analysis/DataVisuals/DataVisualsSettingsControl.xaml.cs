/*
 * Code-behind for the data-visuals settings panel: it loads its XAML layout and closes its info
 * popups on any left click inside the control.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals
{
    public sealed partial class DataVisualsSettingsControl : UserControl
    {
        public DataVisualsSettingsControl ()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// Preview events reach this control before its children handle the click, so each press
        /// closes both popups and unchecks their toggle buttons.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown ( object sender, MouseButtonEventArgs e )
        {
            ForceVectorsInfoPopup.IsOpen = false;
            ForceVectorsInfoButton.IsChecked = false;
            PressureDistributionInfoPopup.IsOpen = false;
            PressureDistributionInfoButton.IsChecked = false;
        }
    }
}
