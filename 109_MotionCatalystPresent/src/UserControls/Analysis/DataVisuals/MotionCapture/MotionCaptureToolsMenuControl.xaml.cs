using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals.MotionCapture;

/// <summary>
/// The motion-capture tools over both view ports (IMotionCaptureToolsMenuVM); the visuals are declared in the XAML.
/// </summary>
public sealed partial class MotionCaptureToolsMenuControl : UserControl
{
    public MotionCaptureToolsMenuControl()
    {
        InitializeComponent();
    }
}
