/*
 * Groups four sample lighting settings models into one configure-dialog model: automation,
 * dimming, control device and manual controls. Each is created once in the constructor and kept
 * behind a private setter, so a view bound to this model always sees the same child instances.
 */
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using System.Windows.Input;


namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings.DesignTime
{
    public class LightingConfigureDialogDesignVM : ILightingConfigureDialogVM
    {
        public LightingConfigureDialogDesignVM()
        {
            AutomationSettings = new LightingAutomationDesignVM();
            DimmingSettings = new LightingDimmingDesignVM();
            // Starts connected, with three COM ports listed and the first one selected.
            Device = new LightingControlDeviceDesignVM();
            ManualControls = new LightingManualControlsDesignVM();
        }

        #region ILightingConfigureDialogVM Members

        public ILightingAutomationVM AutomationSettings
        {
            get;
            private set;
        }

        public ILightingDimmingVM DimmingSettings
        {
            get;
            private set;
        }

        public ILightingControlDeviceVM Device
        {
            get;
            private set;
        }

        public ILightingManualControlsVM ManualControls
        {
            get;
            private set;
        }

        public ICommand ResetConfigurationDialogToDefaultsCommand
        {
            get;
            private set;
        }

        #endregion
    }
}
