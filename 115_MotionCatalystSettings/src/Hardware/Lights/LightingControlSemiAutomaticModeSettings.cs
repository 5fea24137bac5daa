/*
 * Holds the semi-automatic lighting mode's two trigger flags and whether triggers are disabled on
 * exit. Each trigger setter raises SettingsChanged on every assignment, even when the value is
 * unchanged, while DisableTriggersOnExit raises nothing. The event starts with an empty handler,
 * so raising it needs no null check.
 */
using System;

namespace MotionCatalyst.Settings.Hardware.Lights;

public sealed class LightingControlSemiAutomaticModeSettings
{
    private bool _trigger1Enabled;
    private bool _trigger2Enabled;

    internal event Action SettingsChanged = () =>
    {
    };

    public LightingControlSemiAutomaticModeSettings()
    {
        Trigger1Enabled = false;
        Trigger2Enabled = false;
        DisableTriggersOnExit = true;
    }

    internal void HookOnChildrenSettingsChangedEvents()
    {
    }

    public bool Trigger1Enabled
    {
        get => _trigger1Enabled;
        set
        {
            _trigger1Enabled = value;
            SettingsChanged();
        }
    }

    public bool Trigger2Enabled
    {
        get => _trigger2Enabled;
        set
        {
            _trigger2Enabled = value;
            SettingsChanged();
        }
    }

    public bool DisableTriggersOnExit { get; set; }
}
