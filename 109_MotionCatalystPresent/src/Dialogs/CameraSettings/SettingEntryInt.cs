using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

/// <summary>
/// Interaction logic for SettingEntryInt.xaml
/// </summary>
public sealed partial class SettingEntryInt : UserControl
{
    /// <summary>
    /// Builds the XAML-defined layout for an integer setting row.
    /// </summary>
    public SettingEntryInt()
    {
        InitializeComponent();
    }
}
