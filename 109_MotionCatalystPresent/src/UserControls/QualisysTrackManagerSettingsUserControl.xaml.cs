/*
 * Code-behind for a XAML-defined user control; the constructor only builds the markup through
 * InitializeComponent and adds no logic of its own.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls;

/// <summary>
/// Interaction logic for QualisysTrackManagerSettingsUserControl.xaml
/// </summary>
public sealed partial class QualisysTrackManagerSettingsUserControl : UserControl
{
    public QualisysTrackManagerSettingsUserControl()
    {
        InitializeComponent();
    }
}
