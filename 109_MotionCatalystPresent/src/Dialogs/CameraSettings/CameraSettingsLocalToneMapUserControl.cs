/*
 * Code-behind for a camera-settings user control whose constructor body is empty and adds no
 * behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

/// <summary>
/// Interaction logic for CameraSettingsLocalToneMapUserControl.xaml
/// </summary>
public partial class CameraSettingsLocalToneMapUserControl : UserControl
{
    public CameraSettingsLocalToneMapUserControl()
    {
    }
}
