namespace MotionCatalyst.Present.UserControls.DataBoxes.ForceX
{
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// DataBoxControlForceX
    /// </summary>
    public sealed partial class DataBoxControlForceX : System.Windows.Controls.UserControl {
        /// <summary>
        /// Default constructor for the databox control.
        /// </summary>
        public DataBoxControlForceX() {
            // InitializeComponent creates the graph and the warnings stack. The warnings stack
            // comes later in the XAML, so it draws over the graph.
            this.InitializeComponent();
        }
    }
}
