/*
 * Code-behind for the pressure-and-stance help view; all it does is load the content defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure;

/// <summary>
///     Interaction logic for DataBoxPressureAndStanceControlHelp.xaml
/// </summary>
public sealed partial class DataBoxPressureAndStanceControlHelp : UserControl
{
	public DataBoxPressureAndStanceControlHelp()
	{
		InitializeComponent();
	}
}
