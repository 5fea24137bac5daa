using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Settings;

/// <summary>
/// Shared header for each station's Sensor Plate section: the participation
/// toggle, the instance-count suffix, and the connected-devices badge.
/// </summary>
public sealed partial class SensorPlateHeaderControl : UserControl
{
    public SensorPlateHeaderControl()
    {
        // Loads the header layout; the toggle, suffix and badge all come from bindings.
        InitializeComponent();
    }
}
