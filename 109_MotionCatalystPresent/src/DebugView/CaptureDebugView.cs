using System.Windows.Controls;

namespace MotionCatalyst.Present.DebugView;

/// <summary>
/// Interaction logic for CaptureDebugView.xaml
/// </summary>
public sealed partial class CaptureDebugView : UserControl
{
    /// <summary>
    /// Loads the XAML layout for this panel.
    /// </summary>
    public CaptureDebugView()
    {
        InitializeComponent();
    }
}
