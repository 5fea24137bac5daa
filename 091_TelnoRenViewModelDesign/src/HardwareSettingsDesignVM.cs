/*
 * Design-time hardware settings view model that creates a design-time sub view model for each
 * hardware area. It turns on the jump-off trigger flags. Dispose does nothing.
 */
using System;
using ReactiveUI;
using TelnoRen.ViewModel.Design.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Design-time hardware settings.
    /// </summary>
    public class HardwareSettingsDesignVM : ReactiveObject, IHardwareSettingsVM
    {
        /// <summary>
        /// The property initializer runs before the constructor body, so this object exists before
        /// the other sub view models are created.
        /// </summary>
        public ISensorPlateLayoutSettingsVM SensorPlateLayoutSettingsVM { get; } = new SensorPlateLayoutSettingsDesignVM();

        public HardwareSettingsDesignVM()
        {
            // Each sub view model builds its own sample data when it is constructed.
            LaunchMonitorSettings = new LaunchMonitorSettingsDesignVM();
            AudioTriggerDeviceSettings = new AudioTriggerDeviceSettingsDesignVM();
            LightingControlSettings = new LightingControlSettingsDesignVM();
            QualisysTrackManagerSettings = new QualisysTrackManagerSettingsDesignVM();
            SensorPlateSettings = new SensorPlateSettingsDesignVM();
            // Both flags are set to true so the jump-off trigger option appears checked and
            // visible.
            UseJumpOffTrigger = true;
            ShowJumpOffTrigger = true;
        }

        /// <summary>
        /// The getter-only sub view models can only be assigned in the constructor. The ones with
        /// setters can be replaced later.
        /// </summary>
        public ISensorPlateSettingsVM SensorPlateSettings { get; }

        public ILaunchMonitorSettingsVM LaunchMonitorSettings { get; set; }

        public IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; set; }

        public ILightingControlSettingsVM LightingControlSettings { get; set; }

        public IQualisysTrackManagerSettingsVM QualisysTrackManagerSettings { get; }

        public bool UseJumpOffTrigger { get; set; }

        /// <summary>
        /// True if the jump off trigger command should be shown.
        /// </summary>
        public bool ShowJumpOffTrigger { get; }

        #region Methods

        /// <summary>
        /// No resources are held, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
	        // Stub to shut up IDisposable
        }

        #endregion
    }
}
