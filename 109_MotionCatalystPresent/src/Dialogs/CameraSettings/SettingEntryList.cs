using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

/// <summary>
/// Interaction logic for SettingEntryList.xaml
/// </summary>
public sealed partial class SettingEntryList : UserControl
{
    /// <summary>
    /// Builds the XAML-defined layout for a list setting row.
    /// </summary>
    public SettingEntryList()
    {
        InitializeComponent();
    }
}
