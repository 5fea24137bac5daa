/*
 * WPF user control; the constructor only loads its XAML markup, nothing else.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public sealed partial class CameraSettingsCropUserControl : UserControl
{
    public CameraSettingsCropUserControl()
    {
        InitializeComponent();
    }
}
