using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Settings;

/// <summary>
/// Per-station configuration header for the Sensor Plates + Video Capture
/// settings sections. Both sections host this same control.
/// </summary>
public sealed partial class StationConfigurationControl : UserControl
{
    public StationConfigurationControl()
    {
        // Loads the shared header layout used by both settings sections.
        InitializeComponent();
    }
}
