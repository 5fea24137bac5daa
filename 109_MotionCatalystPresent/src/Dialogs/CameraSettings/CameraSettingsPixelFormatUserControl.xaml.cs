/*
 * WPF user control; the only code is a constructor that loads its XAML.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public sealed partial class CameraSettingsPixelFormatUserControl : UserControl
{
    public CameraSettingsPixelFormatUserControl()
    {
        InitializeComponent();
    }
}
