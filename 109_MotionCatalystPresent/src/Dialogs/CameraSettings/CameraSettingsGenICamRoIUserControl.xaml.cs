/*
 * WPF user control; construction loads its XAML and the class holds no other members.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public sealed partial class CameraSettingsGenICamRoIUserControl : UserControl
{
    public CameraSettingsGenICamRoIUserControl()
    {
        InitializeComponent();
    }
}
