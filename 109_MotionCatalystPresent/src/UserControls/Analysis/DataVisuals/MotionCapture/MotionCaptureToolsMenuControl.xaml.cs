using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals.MotionCapture;

public sealed partial class MotionCaptureToolsMenuControl : UserControl
{
    public MotionCaptureToolsMenuControl()
    {
        InitializeComponent();
    }
}
