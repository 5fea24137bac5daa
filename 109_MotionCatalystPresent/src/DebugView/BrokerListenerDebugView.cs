using System.Windows.Controls;

namespace MotionCatalyst.Present.DebugView;

/// <summary>
/// Interaction logic for BrokerListenerDebugView.xaml
/// </summary>
public sealed partial class BrokerListenerDebugView : UserControl
{
    /// <summary>
    /// Loads the XAML layout for the broker listener panel.
    /// </summary>
    public BrokerListenerDebugView()
    {
        InitializeComponent();
    }
}
