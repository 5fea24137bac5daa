using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

/// <summary>
/// Interaction logic for SettingEntryLong.xaml
/// </summary>
public sealed partial class SettingEntryLong : UserControl
{
    /// <summary>
    /// Builds the XAML-defined layout for a long-valued setting row.
    /// </summary>
    public SettingEntryLong()
    {
        InitializeComponent();
    }
}
