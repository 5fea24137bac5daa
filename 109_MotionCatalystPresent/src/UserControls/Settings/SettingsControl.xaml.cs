/*
 * Code-behind for the settings view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Settings;

public sealed partial class SettingsControl : UserControl
{
    public SettingsControl()
    {
        InitializeComponent();
    }
}
