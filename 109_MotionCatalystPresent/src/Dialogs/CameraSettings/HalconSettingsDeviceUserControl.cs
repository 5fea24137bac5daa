/*
 * Code-behind for a camera-settings user control that only loads its markup when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

/// <summary>
/// Interaction logic for HalconSettingsDeviceUserControl.xaml
/// </summary>
public sealed partial class HalconSettingsDeviceUserControl : UserControl
{
    public HalconSettingsDeviceUserControl()
    {
        InitializeComponent();
    }
}
