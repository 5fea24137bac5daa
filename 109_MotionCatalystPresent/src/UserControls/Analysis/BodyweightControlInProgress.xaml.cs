/*
 * Code-behind for a sealed user control that does nothing beyond loading its XAML-defined content
 * through InitializeComponent in the constructor; it keeps no state.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Analysis
{
    /// <summary>
    /// Interaction logic for BodyweightControlInProgress.xaml
    /// </summary>
    public sealed partial class BodyweightControlInProgress : System.Windows.Controls.UserControl
    {
        public BodyweightControlInProgress()
        {
            InitializeComponent();
        }
    }
}
