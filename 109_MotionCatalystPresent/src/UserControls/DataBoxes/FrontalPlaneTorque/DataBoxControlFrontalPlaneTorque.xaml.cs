namespace MotionCatalyst.Present.UserControls.DataBoxes.FrontalPlaneTorque
{
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// DataBoxControlFrontalPlaneTorque
    /// </summary>
    public sealed partial class DataBoxControlFrontalPlaneTorque : System.Windows.Controls.UserControl {
        /// <summary>
        /// Default constructor for the databox control.
        /// </summary>
        public DataBoxControlFrontalPlaneTorque() {
            // InitializeComponent loads the XAML and sets the Graph and Warnings fields. Both
            // share one grid cell, and the warnings stack is declared second, so it draws over the
            // graph.
            this.InitializeComponent();
        }
    }
}
