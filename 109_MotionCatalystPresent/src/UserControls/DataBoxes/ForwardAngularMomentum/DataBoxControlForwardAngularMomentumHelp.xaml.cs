/*
 * Help view for the ForwardAngularMomentum databox; everything it shows comes from its XAML, and
 * the code-behind only loads that markup when the control is constructed.
 */
namespace MotionCatalyst.Present.UserControls.DataBoxes.ForwardAngularMomentum
{
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// DataBoxControlForwardAngularMomentumHelp
    /// </summary>
    public sealed partial class DataBoxControlForwardAngularMomentumHelp : System.Windows.Controls.UserControl {
        /// <summary>
        /// Default constructor for the DataBoxControlForwardAngularMomentumHelp.
        /// </summary>
        public DataBoxControlForwardAngularMomentumHelp() {
            // Named elements in the markup can be used only after this call.
            this.InitializeComponent();
        }
    }
}
