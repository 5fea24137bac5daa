/*
 * Holds the automatic lighting mode's dim timing, defaulting to a 5-second dim starting right
 * after an impact; its SettingsChanged event starts with an empty handler so it can be invoked
 * without subscribers.
 */
using System;

namespace MotionCatalyst.Settings.Hardware.Lights;

public sealed class LightingControlAutomaticModeSettings
{
    public event Action SettingsChanged = () =>
    {
    };

    public LightingControlAutomaticModeSettings()
    {
        DimDurationAfterImpactSeconds = 5;
        DimDelayAfterImpactSeconds = 0;
    }

    internal void HookOnChildrenSettingsChangedEvents()
    {
    }

    public double DimDurationAfterImpactSeconds { get; set; }

    public double DimDelayAfterImpactSeconds { get; set; }
}
