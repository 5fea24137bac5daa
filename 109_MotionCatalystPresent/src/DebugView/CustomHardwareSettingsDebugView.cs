/*
 * Code-behind for a debug user control; it only loads its markup and adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Model;

namespace MotionCatalyst.Present.DebugView;

/// <summary>
/// Interaction logic for CustomHardwareSettingsDebugView.xaml
/// </summary>
public sealed partial class CustomHardwareSettingsDebugView : UserControl
{
    public CustomHardwareSettingsDebugView()
    {
        InitializeComponent();
    }
}
