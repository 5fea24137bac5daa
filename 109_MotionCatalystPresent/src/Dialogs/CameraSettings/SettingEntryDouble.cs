using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

/// <summary>
/// Interaction logic for SettingEntryDouble.xaml
/// </summary>
public sealed partial class SettingEntryDouble : UserControl
{
    /// <summary>
    /// Builds the XAML-defined layout for a double-valued setting row.
    /// </summary>
    public SettingEntryDouble()
    {
        InitializeComponent();
    }
}
