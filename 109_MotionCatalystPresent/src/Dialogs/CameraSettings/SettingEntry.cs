using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

/// <summary>
/// Interaction logic for SettingEntry.xaml
/// </summary>
public sealed partial class SettingEntry : UserControl
{
    /// <summary>
    /// Builds the XAML-defined layout for a single setting row.
    /// </summary>
    public SettingEntry()
    {
        InitializeComponent();
    }
}
