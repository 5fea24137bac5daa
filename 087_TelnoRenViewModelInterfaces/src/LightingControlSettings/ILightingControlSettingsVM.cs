/*
 * Declares the lighting control settings view model. It has settable connection and error text, an
 * error flag alongside a WPF Visibility, and child view models for dimming, manual control and the
 * device. It also has a command to open a configuration dialog.
 */
using System.Windows;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings;

public interface ILightingControlSettingsVM : IDisposable
{
    string ConnectionStatusText { get; set; }
    ILightingDimmingVM LightingDimmingControls { get; }
    ILightingManualControlsVM LightingManualControls { get; }
    ILightingControlDeviceVM LightingControlDevice { get; }
    string LightsErrorText { get; set; }
    bool HasError { get; set; }
    Visibility ErrorVisibility { get; set; }
    ICommand OpenConfigurationDialogCommand { get; }

    /// <summary>
    /// Indicates whether the lighting control options should be shown.
    /// </summary>
    bool ShowLightingOptions { get; }
}
