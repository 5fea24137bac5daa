namespace MotionCatalyst.Present.UserControls.DataBoxes.ForwardAngularMomentum
{
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// DataBoxControlForwardAngularMomentum
    /// </summary>
    public sealed partial class DataBoxControlForwardAngularMomentum : System.Windows.Controls.UserControl {
        /// <summary>
        /// Default constructor for the databox control.
        /// </summary>
        public DataBoxControlForwardAngularMomentum() {
            // Until InitializeComponent runs, the named Graph and Warnings fields are null, so
            // code that fills them must come after this call.
            this.InitializeComponent();
        }
    }
}
