using System.Windows.Controls;
using MotionCatalyst.Present.UserControls.Settings;

namespace MotionCatalyst.Present.UserControls.Settings;

/// <summary>
/// Station-level action banners shown above the Sensor Plate settings sections.
/// </summary>
public sealed partial class SensorPlateBannersControl : UserControl
{
    public SensorPlateBannersControl()
    {
        InitializeComponent();
    }
}
