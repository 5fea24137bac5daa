/*
 * Code-behind for the centre of pressure velocity data box; it only loads its XAML.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressureVelocity;

/// <summary>
/// Interaction logic for DataBoxCOPVelocity.xaml
/// </summary>
public sealed partial class DataBoxCOPVelocity : UserControl
{
    public DataBoxCOPVelocity()
    {
        InitializeComponent();
    }
}
