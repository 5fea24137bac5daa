/*
 * Holds lighting-control options and forwards changes from its automatic and semi-automatic child
 * settings through one SettingsChanged event. DimPercentage, ComPort, ControlMode and CanDimLights
 * raise it only when the value actually changes. DeviceType does not raise it.
 */
using System;

namespace TelnoRen.Model.ProgramSettings.Hardware.Lights
{
    public class LightingControlSettings
    {
        private uint _dimPercentage;
        private string _comPort;
        private LightingControlMode _controlMode;
        private bool _canDimLights;

        public LightingControlSemiAutomaticModeSettings SemiAutomaticMode { get; set; }
        public LightingControlAutomaticModeSettings AutomaticMode { get; set; }

        /// <summary>
        /// The empty initial handler lets the property setters call SettingsChanged() directly
        /// without a null check.
        /// </summary>
        public event Action SettingsChanged = () => { };

        public LightingControlSettings()
        {
            // The children are created here but not subscribed.
            // HookOnChildrenSettingsChangedEvents must run afterwards for their changes to reach
            // SettingsChanged.
            AutomaticMode = new LightingControlAutomaticModeSettings();
            SemiAutomaticMode = new LightingControlSemiAutomaticModeSettings();
            ControlMode = LightingControlMode.Manual;
            // _comPort starts as null, so assigning an empty string counts as a change and raises
            // the event, which reaches only the empty handler at this point.
            ComPort = "";
            DimPercentage = 10;
            DeviceType = LightingControlDeviceType.Flare;
        }

        /// <summary>
        /// Each call adds another subscription, so calling it twice makes one child change raise
        /// SettingsChanged twice. Children assigned later through the setters are not hooked until
        /// this is called again. Null children are skipped.
        /// </summary>
        internal void HookOnChildrenSettingsChangedEvents()
        {
            if (null != AutomaticMode)
            {
                AutomaticMode.HookOnChildrenSettingsChangedEvents();
                AutomaticMode.SettingsChanged += RaiseSettingsChanged;
            }
            if (null != SemiAutomaticMode)
            { 
                SemiAutomaticMode.HookOnChildrenSettingsChangedEvents();
                SemiAutomaticMode.SettingsChanged += RaiseSettingsChanged;
            }
        }

        private void RaiseSettingsChanged()
        {
            SettingsChanged?.Invoke();
        }

        public uint DimPercentage
        {
            get => _dimPercentage;
            set
            {
                if (_dimPercentage != value)
                {
                    _dimPercentage = value;
                    SettingsChanged();
                }
            }
        }

        public string ComPort
        {
            get => _comPort;
            set
            {
                if (_comPort != value)
                {
                    _comPort = value;
                    SettingsChanged();
                }
            }
        }

        public LightingControlMode ControlMode
        {
            get => _controlMode;
            set{
                if (_controlMode != value)
                {
                    _controlMode = value;
                    SettingsChanged();
                }
            }
        }

        public bool CanDimLights
        {
            get => _canDimLights;
            set
            {
                if (_canDimLights != value)
                {
                    _canDimLights = value;
                    SettingsChanged();
                }
            }
        }

        public LightingControlDeviceType DeviceType { get; set; }
    }
}
