/*
 * Help view for the ForceY databox, defined in XAML.
 */
namespace MotionCatalyst.Present.UserControls.DataBoxes.ForceY
{
    using System.Windows;
    using System.Windows.Controls;
    
    /// <summary>
    /// Interaction logic for DataBoxForceYControlHelp.xaml
    /// </summary>
    public sealed partial class DataBoxForceYControlHelp : UserControl
    {
        /// <summary>
        /// Public and parameterless, so XAML elsewhere can create this control by its type name.
        /// </summary>
        public DataBoxForceYControlHelp()
        {
            this.InitializeComponent();
        }
    }
}
