using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

/// <summary>
/// Interaction logic for SettingEntryBool.xaml
/// </summary>
public sealed partial class SettingEntryBool : UserControl
{
    /// <summary>
    /// Builds the XAML-defined layout for a boolean setting row.
    /// </summary>
    public SettingEntryBool()
    {
        InitializeComponent();
    }
}
