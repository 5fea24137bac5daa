using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls;

/// <summary>
/// Shows the take being captured (ITakeCaptureVM, the capture view model's ActiveCaptureVM); the visuals are declared in
/// the XAML.
/// </summary>
public sealed partial class TakeCaptureControl : UserControl
{
    public TakeCaptureControl()
    {
        InitializeComponent();
    }
}
