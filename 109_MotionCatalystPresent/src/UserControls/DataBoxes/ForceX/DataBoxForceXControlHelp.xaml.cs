/*
 * Help view whose content lives entirely in XAML, which the constructor loads.
 */
namespace MotionCatalyst.Present.UserControls.DataBoxes.ForceX
{
    using System.Windows;
    using System.Windows.Controls;
    
    /// <summary>
    /// Interaction logic for DataBoxForceXControlHelp.xaml
    /// </summary>
    public sealed partial class DataBoxForceXControlHelp : UserControl
    {
        public DataBoxForceXControlHelp()
        {
            // Fields for named elements in the markup stay null until this call returns.
            this.InitializeComponent();
        }
    }
}
