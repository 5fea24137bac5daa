namespace MotionCatalyst.Present.UserControls.DataBoxes.ForceY
{
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// DataBoxControlForceY
    /// </summary>
    public sealed partial class DataBoxControlForceY : System.Windows.Controls.UserControl {
        /// <summary>
        /// Default constructor for the databox control.
        /// </summary>
        public DataBoxControlForceY() {
            // Graph and Warnings stay null until InitializeComponent has run.
            this.InitializeComponent();
        }
    }
}
