using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.SensorPlates;

/// <summary>
/// Interaction logic for SensorInfoUserControl.xaml
/// </summary>
public sealed partial class SensorInfoUserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; the content is declared there.
    /// </summary>
    public SensorInfoUserControl()
    {
        InitializeComponent();
    }
}
