/*
 * Code-behind for a camera-settings user control whose constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

/// <summary>
/// Interaction logic for HalconSettingsOpenUserControl.xaml
/// </summary>
public sealed partial class HalconSettingsOpenUserControl : UserControl
{
    public HalconSettingsOpenUserControl()
    {
        InitializeComponent();
    }
}
