using ReactiveUI;
using System;
using System.Windows;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings;

public interface ILightingControlSettingsVM : IDisposable
{
    /// <summary>
    /// Settable so the device connection handler can write its status here.
    /// </summary>
    string ConnectionStatusText { get; set; }

    /// <summary>
    /// Gets the light dimming vm.
    /// </summary>
    ILightingDimmingVM LightingDimmingControls { get; }

    /// <summary>
    /// Gets the light manual settings.
    /// </summary>
    ILightingManualControlsVM LightingManualControls { get; }

    /// <summary>
    /// Controls the lighting device
    /// </summary>
    ILightingControlDeviceVM LightingControlDevice { get; }

    /// <summary>
    /// Error text - Show/Hide error
    /// </summary>
    string LightsErrorText { get; set; }

    /// <summary>
    /// Is there an error?
    /// </summary>
    bool HasError { get; set; }

    /// <summary>
    /// Shows or hides the error visibility
    /// </summary>
    Visibility ErrorVisibility { get; set; }

    /// <summary>
    /// Opens the lighting device configuration dialog.
    /// </summary>
    ICommand OpenConfigurationDialogCommand { get; }

    bool ShowLightingOptions { get; }
}
