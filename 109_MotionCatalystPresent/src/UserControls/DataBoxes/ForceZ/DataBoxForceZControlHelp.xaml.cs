/*
 * Help view for the ForceZ databox; the constructor only loads its XAML content.
 */
namespace MotionCatalyst.Present.UserControls.DataBoxes.ForceZ
{
    using System.Windows;
    using System.Windows.Controls;
    
    /// <summary>
    /// Interaction logic for DataBoxForceZControlHelp.xaml
    /// </summary>
    public sealed partial class DataBoxForceZControlHelp : UserControl
    {
        public DataBoxForceZControlHelp()
        {
            // Loads the markup and connects any named elements and handlers declared in it.
            this.InitializeComponent();
        }
    }
}
