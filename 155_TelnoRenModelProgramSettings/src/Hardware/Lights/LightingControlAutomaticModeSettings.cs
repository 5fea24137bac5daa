/*
 * Holds automatic-mode dimming timings, defaulting to a 5-second duration with no delay. No code
 * here raises SettingsChanged, and the hook-up method has no body.
 */
using System;

namespace TelnoRen.Model.ProgramSettings.Hardware.Lights
{
    public class LightingControlAutomaticModeSettings 
    {
        public LightingControlAutomaticModeSettings()
        {
            DimDurationAfterImpactSeconds = 5;
            DimDelayAfterImpactSeconds = 0.0;
        }

        public double DimDurationAfterImpactSeconds { get; set; }
        public double DimDelayAfterImpactSeconds { get; set; }

        public event Action SettingsChanged = () => { };

        internal void HookOnChildrenSettingsChangedEvents()
        {
        }
    }
}
