/*
 * WPF user control holding only a constructor that builds its XAML-declared content.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public sealed partial class CameraSettingsUnsharpV2UserControl : UserControl
{
    #region Methods

    public CameraSettingsUnsharpV2UserControl()
    {
        InitializeComponent();
    }

    #endregion
}
