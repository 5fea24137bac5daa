using System.Windows.Controls;

namespace MotionCatalyst.Present.DebugView;

/// <summary>
/// Interaction logic for DataDumpView.xaml
/// </summary>
public sealed partial class DataDumpView : UserControl
{
    /// <summary>
    /// Loads the XAML layout for this panel.
    /// </summary>
    public DataDumpView()
    {
        InitializeComponent();
    }
}
