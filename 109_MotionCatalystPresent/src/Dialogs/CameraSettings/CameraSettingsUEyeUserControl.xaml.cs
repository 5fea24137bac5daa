/*
 * WPF user control with no code-behind behavior beyond loading its XAML at construction.
 */
using System.Windows;
using System.Windows.Controls;
using UnitsNet.Units;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public sealed partial class CameraSettingsUEyeUserControl : UserControl
{
    #region Methods

    public CameraSettingsUEyeUserControl()
    {
        InitializeComponent();
    }

    #endregion
}
