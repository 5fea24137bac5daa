using System.Windows.Controls;

namespace MotionCatalyst.Present.DebugView;

/// <summary>
/// Interaction logic for DirectXDebugView.xaml
/// </summary>
public sealed partial class DirectXDebugView : UserControl
{
    /// <summary>
    /// Loads the XAML layout for the DirectX panel.
    /// </summary>
    public DirectXDebugView()
    {
        InitializeComponent();
    }
}
