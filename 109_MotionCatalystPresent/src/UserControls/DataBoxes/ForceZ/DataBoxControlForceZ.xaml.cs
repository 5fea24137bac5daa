namespace MotionCatalyst.Present.UserControls.DataBoxes.ForceZ
{
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// DataBoxControlForceZ
    /// </summary>
    public sealed partial class DataBoxControlForceZ : System.Windows.Controls.UserControl {
        /// <summary>
        /// Default constructor for the databox control.
        /// </summary>
        public DataBoxControlForceZ() {
            // InitializeComponent sets Graph and Warnings. The warnings stack is the later child,
            // so it sits above the graph.
            this.InitializeComponent();
        }
    }
}
