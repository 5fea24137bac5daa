using System.Windows.Controls;

namespace MotionCatalyst.Present.DebugView;

/// <summary>
/// Interaction logic for AxioForceDebugView.xaml
/// </summary>
public partial class AxioForceDebugView : UserControl
{
    /// <summary>
    /// Loads the XAML layout for this panel.
    /// </summary>
    public AxioForceDebugView()
    {
        InitializeComponent();
    }
}
