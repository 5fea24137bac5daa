using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Settings;

/// <summary>
/// Sensor Plate settings section. All data binds to
/// <c>ISensorPlateSettingsVM</c>; the code-behind is intentionally
/// empty — everything is declarative.
/// </summary>
public sealed partial class SensorPlateSettingsControl : UserControl
{
    public SensorPlateSettingsControl()
    {
        // Loads the layout that binds to the settings view-model.
        InitializeComponent();
    }
}
