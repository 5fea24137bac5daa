/*
 * Design-time lighting control settings that report "Connected" and provide manual control and
 * device design models. The dimming controls and the configuration dialog command are never
 * assigned and stay null.
 */
using System.Windows;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings;

namespace TelnoRen.ViewModel.Design.LightingControlSettings;

public class LightingControlSettingsDesignVM : ILightingControlSettingsVM
{
    public LightingControlSettingsDesignVM()
    {
        ConnectionStatusText = "Connected";
        LightingManualControls = new LightingManualControlsDesignVM();
        LightingControlDevice = new LightingControlDeviceDesignVM();
    }

#region ILightingControlSettingsVM implementation

    public string ConnectionStatusText { get; set; }

    public ILightingDimmingVM LightingDimmingControls { get; private set; }

    public ILightingManualControlsVM LightingManualControls { get; }

    public ILightingControlDeviceVM LightingControlDevice { get; }

    public string LightsErrorText { get; set; }

    /// <summary>
    /// HasError keeps the default false and LightsErrorText stays null.
    /// </summary>
    public bool HasError { get; set; }

    /// <summary>
    /// Never assigned, so it holds the enum default, which for WPF Visibility is Visible.
    /// </summary>
    public Visibility ErrorVisibility { get; set; }

    public ICommand OpenConfigurationDialogCommand { get; private set; }


    public bool ShowLightingOptions { get; set; }

    public void Dispose() { }

#endregion
}
