/*
 * Code-behind for a sealed user control; its constructor only loads the XAML-defined content
 * through InitializeComponent, adding no fields or logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Analysis
{
    /// <summary>
    /// Interaction logic for BodyweightControl.xaml
    /// </summary>
    public sealed partial class BodyweightControl : System.Windows.Controls.UserControl
    {
        public BodyweightControl()
        {
            InitializeComponent();
        }
    }
}
