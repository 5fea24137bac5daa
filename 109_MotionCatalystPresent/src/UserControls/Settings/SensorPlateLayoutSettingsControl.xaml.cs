using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Settings;

/// <summary>
/// Detect box for the Sensor Plate settings screen. Hosts the detect and
/// re-detect buttons, the success/failure indicators, and status text.
/// </summary>
public sealed partial class SensorPlateLayoutSettingsControl : UserControl
{
    public SensorPlateLayoutSettingsControl()
    {
        // Loads the detect box layout; button actions and status text come from bindings.
        InitializeComponent();
    }
}
