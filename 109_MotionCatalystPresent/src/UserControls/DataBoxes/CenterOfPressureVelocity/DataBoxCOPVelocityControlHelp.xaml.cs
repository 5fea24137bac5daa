/*
 * Code-behind for the help panel of the centre of pressure velocity data box; it only loads its
 * XAML.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressureVelocity;

/// <summary>
/// Interaction logic for DataBoxCOPVelocityControlHelp.xaml
/// </summary>
public sealed partial class DataBoxCOPVelocityControlHelp : UserControl
{
	public DataBoxCOPVelocityControlHelp()
	{
		InitializeComponent();
	}
}
