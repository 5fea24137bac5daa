using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Settings;

/// <summary>
/// In-panel station selector for multi-station layouts. Displays the station
/// segments and a switch-mode picker.
/// </summary>
public sealed partial class StationSegmentSelectorControl : UserControl
{
    public StationSegmentSelectorControl()
    {
        // Loads the segment and switch-mode picker layout from markup.
        InitializeComponent();
    }
}
