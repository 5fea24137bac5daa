using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls;

/// <summary>
/// Shows a view port's status strip (IViewPortStatusPanelVM); the visuals are declared in the XAML.
/// </summary>
public sealed partial class ViewPortStatusPanelControl : UserControl
{
    public ViewPortStatusPanelControl()
    {
        InitializeComponent();
    }
}
