/*
 * Wraps one float camera setting: it registers with the open scope when constructed and queries
 * the device's range on every access. A write passes through an optional pre-change transform, is
 * clamped to the effective range and sent to the camera, and then triggers an optional post-change
 * callback.
 */
using System;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Video.PvApi.Interop;
using MotionCatalyst.Logging;

namespace MelraLin.Video.PvApi;

public sealed class ProsilicaGigESettingFloatValue
{
    private readonly ProsilicaGigECameraOpenScope _cameraOpenScope;

    public ProsilicaGigESettingFloatValue(string settingName, ProsilicaFloatValueSetting setting,
        ProsilicaGigECameraOpenScope cameraOpenScope)
    {
        SettingName = settingName;
        _cameraOpenScope = cameraOpenScope;
        cameraOpenScope.AddSettingsHandler(setting, this);
        Increment = 1f;
    }

    public string SettingName { get; }

    /// <summary>
    /// An override replaces the device bound outright, even when it lies outside that bound: a
    /// device range of 10 to 1000 with OverrideMax 500 gives 10 to 500.
    /// </summary>
    public MinMaxIncValue<float> MinMaxIncRange
    {
        get
        {
            var minMaxValue = _cameraOpenScope.GetFloatAttributeRange(SettingName);
            return new MinMaxIncValue<float>(OverrideMin ?? minMaxValue.Min, OverrideMax ?? minMaxValue.Max,
                Increment);
        }
    }

    public float Value
    {
        get => tPvHandleExtensions.GetFloatAttribute(_cameraOpenScope.Handle, SettingName);
        set
        {
            if (_cameraOpenScope.Handle.IsInvalid)
                return;
            // The range is read before the pre-change transform, and the transformed value is what
            // gets clamped: a transform that returns 600 against a 10 to 500 range writes 500.
            var minMaxIncValue = MinMaxIncRange;
            if (ValuePreChangeCheck != null)
                value = ValuePreChangeCheck(value);
            try
            {
                _cameraOpenScope.Handle.SetFloatAttribute(SettingName,
                    value.Clamp(minMaxIncValue.Min, minMaxIncValue.Max));
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, "Failed");
            }

            // Runs even when the write failed and was logged, but not when the handle was invalid.
            if (ValuePostChangeCheck != null)
                ValuePostChangeCheck();
        }
    }

    public float? OverrideMax { get; set; }

    public float? OverrideMin { get; set; }

    public float Increment { get; set; }

    public Func<float, float> ValuePreChangeCheck { get; set; }

    public Action ValuePostChangeCheck { get; set; }
}
