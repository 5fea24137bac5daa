/*
 * Code-behind for a XAML-defined user control: its constructor calls InitializeComponent to build
 * the markup, and it keeps no state or behavior of its own.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls;

/// <summary>
/// Interaction logic for SensorPlateConfigurationDialogSensorPlateCalibrationUserControl.xaml
/// </summary>
public sealed partial class SensorPlateConfigurationDialogSensorPlateCalibrationUserControl : UserControl
{
    public SensorPlateConfigurationDialogSensorPlateCalibrationUserControl()
    {
        InitializeComponent();
    }
}
