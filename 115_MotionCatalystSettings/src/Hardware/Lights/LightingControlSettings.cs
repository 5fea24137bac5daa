/*
 * Holds lighting control settings (COM port, dim percentage, control mode, dimming capability,
 * device type) and owns the automatic and semi-automatic mode settings. Each tracked setter raises
 * SettingsChanged only when the value actually changes, and DeviceType raises nothing.
 * HookOnChildrenSettingsChangedEvents must be called once the child objects are in place, so that
 * their change events are forwarded through this class's event.
 */
using System;

namespace MotionCatalyst.Settings.Hardware.Lights
{
    public sealed class LightingControlSettings
    {
        private uint _dimPercentage;
        private string _comPort;
        private LightingControlMode _controlMode;
        private bool _canDimLights;

        public LightingControlSemiAutomaticModeSettings SemiAutomaticMode { get; set; }

        public LightingControlAutomaticModeSettings AutomaticMode { get; set; }

        /// <summary>
        /// Starts with an empty handler, so the setters can invoke it directly even before anyone
        /// subscribes.
        /// </summary>
        public event Action SettingsChanged = () =>
        {
        };

        /// <summary>
        /// The defaults below go through the setters and may raise SettingsChanged during
        /// construction, reaching only the empty initial handler because nothing can have
        /// subscribed yet.
        /// </summary>
        public LightingControlSettings()
        {
            AutomaticMode = new LightingControlAutomaticModeSettings();
            SemiAutomaticMode = new LightingControlSemiAutomaticModeSettings();
            ControlMode = LightingControlMode.Manual;
            ComPort = "";
            DimPercentage = 10;

            DeviceType = LightingControlDeviceType.Flare;
        }

        internal void HookOnChildrenSettingsChangedEvents()
        {
            // Raise the SettingsChanged event when any of child classes' settings are modified
            if (AutomaticMode != null)
            {
                AutomaticMode.HookOnChildrenSettingsChangedEvents();
                // Each call adds another subscription, so hooking twice makes one child change
                // raise this event twice. A child assigned later through the property is not
                // hooked.
                AutomaticMode.SettingsChanged += RaiseSettingsChanged;
            }

            if (SemiAutomaticMode != null)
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
                // This is an ordinal string comparison, so changing only letter case still counts
                // as a change.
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
            set
            {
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
