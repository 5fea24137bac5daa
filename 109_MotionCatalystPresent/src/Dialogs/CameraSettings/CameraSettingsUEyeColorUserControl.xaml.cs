/*
 * WPF user control; the constructor loads the XAML content and no other logic is present.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public sealed partial class CameraSettingsUEyeColorUserControl : UserControl
{
    #region Methods

    public CameraSettingsUEyeColorUserControl()
    {
        InitializeComponent();
    }

    #endregion
}
