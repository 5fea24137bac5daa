using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Menu;

/// <summary>
/// Interaction logic for HelpControl.xaml
/// </summary>
public sealed partial class HelpControl : UserControl
{
    /// <summary>
    /// Only loads the XAML.
    /// </summary>
    public HelpControl()
    {
        InitializeComponent();
    }
}
