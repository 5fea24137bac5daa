/*
 * Code-behind for a panel that only loads its XAML-defined content.
 */
using Xceed.Wpf.Toolkit;

namespace MotionCatalyst.Present.UserControls.Settings;

public sealed partial class SensorPlateAdvancedPanel
{
    public SensorPlateAdvancedPanel()
    {
        InitializeComponent();
    }
}
