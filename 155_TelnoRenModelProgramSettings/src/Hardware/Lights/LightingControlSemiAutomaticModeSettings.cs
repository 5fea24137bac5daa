/*
 * Holds the two semi-automatic trigger flags and whether triggers are disabled on exit. Each
 * trigger setter raises SettingsChanged on every assignment, even when the value is unchanged.
 * DisableTriggersOnExit raises nothing.
 */
using System;

namespace TelnoRen.Model.ProgramSettings.Hardware.Lights
{
    public class LightingControlSemiAutomaticModeSettings
    {
        private bool _trigger1Enabled;
        private bool _trigger2Enabled;

        public LightingControlSemiAutomaticModeSettings()
        {
            Trigger1Enabled = false;
            Trigger2Enabled = false;
            DisableTriggersOnExit = true;
        }

        public bool Trigger1Enabled
        {
            get => _trigger1Enabled;
            set
            {
                _trigger1Enabled = value;
                SettingsChanged.Invoke();
            }
        }

        public bool Trigger2Enabled
        {
            get => _trigger2Enabled;
            set
            {
                _trigger2Enabled = value;
                SettingsChanged.Invoke();
            }
        }

        public bool DisableTriggersOnExit { get; set; }

        /// <summary>
        /// Starts with an empty handler, so the setters can call Invoke without a null check.
        /// </summary>
        internal event Action SettingsChanged = () => { };

        internal void HookOnChildrenSettingsChangedEvents()
        {
        }
    }
}
