/*
 * Gives ILightingControlSettingsVM a fixed "Connected" status and fresh manual-control and device
 * child models. Every other member keeps its default unless a caller sets it, and Dispose does
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Design.Settings.Hardware.LightingControl;
public sealed class LightingControlSettingsDesignVM : ILightingControlSettingsVM, IDisposable
{
    public LightingControlSettingsDesignVM()
    {
        ConnectionStatusText = "Connected";
        LightingManualControls = new LightingManualControlsDesignVM();
        LightingControlDevice = new LightingControlDeviceDesignVM();
    }
    public string ConnectionStatusText { get; set; }
    /// <summary>
    /// Interface-typed and never assigned here, so it is null; only the manual controls and the
    /// device are created.
    /// </summary>
    public ILightingDimmingVM LightingDimmingControls { get; private set; }
    public ILightingManualControlsVM LightingManualControls { get; }
    public ILightingControlDeviceVM LightingControlDevice { get; }
    public string LightsErrorText { get; set; }
    public bool HasError { get; set; }
    public Visibility ErrorVisibility { get; set; }

    public ICommand? OpenConfigurationDialogCommand { get; private set; }

    public bool ShowLightingOptions { get; set; }

    public void Dispose()
    {
    }
}
