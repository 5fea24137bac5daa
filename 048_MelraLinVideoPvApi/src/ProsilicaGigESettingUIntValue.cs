/*
 * Wraps one unsigned integer camera setting and registers with the open scope when constructed.
 * Lock suppresses writes until Unlock is called. Otherwise a write passes through an optional
 * pre-change transform, goes to the camera and then triggers an optional post-change callback. The
 * range property narrows the device range by any overrides.
 */
using System;
using MelraLin.Utils;
using MelraLin.Video.PvApi.Interop;
using MotionCatalyst.Logging;

namespace MelraLin.Video.PvApi;

public sealed class ProsilicaGigESettingUIntValue
{
    /// <summary>
    /// Volatile so that a Lock on one thread is seen by a setter on another thread. While it is
    /// true, the setter returns before any check or callback runs.
    /// </summary>
    private volatile bool _locked;
    private readonly ProsilicaGigECameraOpenScope _cameraOpenScope;

    public ProsilicaGigESettingUIntValue(string settingName, ProsilicaUIntValueSetting setting,
        ProsilicaGigECameraOpenScope cameraOpenScope)
    {
        SettingName = settingName;
        _cameraOpenScope = cameraOpenScope;
        _cameraOpenScope.AddSettingsHandler(setting, this);
        Increment = 1U;
    }

    public string SettingName { get; }

    public MinMaxIncValue<uint> MinMaxRange
    {
        get
        {
            var minMaxValue = _cameraOpenScope.Handle.GetUIntAttributeRange(SettingName);
            // Overrides can only narrow the device range: a device range of 0 to 100 with
            // OverrideMin 20 and OverrideMax 200 gives 20 to 100.
            return new MinMaxIncValue<uint>(OverrideMin.HasValue ? Math.Max(OverrideMin.Value, minMaxValue.Min) : minMaxValue.Min,
                OverrideMax.HasValue ? Math.Min(OverrideMax.Value, minMaxValue.Max) : minMaxValue.Max, Increment);
        }
    }

    public uint Value
    {
        get => _cameraOpenScope.Handle.GetUIntAttribute(SettingName);
        set
        {
            if (_locked)
                return;
            if (_cameraOpenScope.Handle.IsInvalid)
                return;
            if (ValuePreChangeCheck != null)
                value = ValuePreChangeCheck(value);
            try
            {
                // The value is sent as given, or as the transform returned it, without being
                // clamped to MinMaxRange.
                _cameraOpenScope.Handle.SetUIntAttribute(SettingName, value);
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, "Failed to set value");
            }

            if (ValuePostChangeCheck != null)
                ValuePostChangeCheck();
        }
    }

    public uint? OverrideMax { get; set; }

    public uint? OverrideMin { get; set; }

    public uint Increment { get; set; }

    public Func<uint, uint> ValuePreChangeCheck { get; set; }

    public Action ValuePostChangeCheck { get; set; }

    public void Lock()
    {
        _locked = true;
    }

    public void Unlock()
    {
        _locked = false;
    }
}
