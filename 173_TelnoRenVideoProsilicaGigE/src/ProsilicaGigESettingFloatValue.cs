/*
 * Wraps one floating-point camera attribute, named by the setting name, as a clamped read/write
 * value. The constructor registers the instance with the camera for its setting. Range and value
 * are then read from the camera on every access, and optional overrides replace the camera's
 * bounds.
 */
using System;
using TelnoRen.Common;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Video.Prosilica.GigE
{
    public class ProsilicaGigESettingFloatValue
    {
        private readonly string _settingName;
        private readonly ProsilicaGigECamera _camera;

        public ProsilicaGigESettingFloatValue(string settingName, ProsilicaFloatValueSetting setting, ProsilicaGigECamera camera)
        {
            _settingName = settingName;
            _camera = camera;
            camera.AddSettingsHandler(setting, this);
            Increment = 1;
        }

        public MinMaxIncValue<float> MinMaxIncRange
        {
            get
            {
                // A set override replaces the camera's bound, so a camera range of 0..100 with
                // OverrideMax 50 gives 0..50. Increment is carried into the result but is not used
                // when clamping.
                var importRange = _camera.GetFloatAttributeRange(SettingName);
                var miv = new MinMaxIncValue<float>(OverrideMin ?? importRange.Min, OverrideMax ?? importRange.Max, Increment);
                return miv;
            }
        }

        public float Value
        {
            get { return _camera.GetFloatAttribute(SettingName); }
            set
            {
                // On a closed camera the assignment does nothing, and ValuePostChangeCheck does
                // not run.
                if (!_camera.IsOpen)
                    return;

                var miv = MinMaxIncRange;
                try
                {  
                    // Out-of-range values are clamped rather than rejected, so 80 against a range
                    // of 0..50 writes 50.
                    _camera.SetFloatAttribute(SettingName, MathUtils.Clamp(miv.Min, value, miv.Max));
                }
                catch(Exception e)
                {
                    Log.Video.Error("ProsilicaGigESettingFloatValue.Value(): failed\n " + e.ToString());
                }
                // This runs even when the write failed and the failure was only logged.
                if (ValuePostChangeCheck != null)
                    ValuePostChangeCheck();
            }
        }

        public float? OverrideMax { get; set; }

        public float? OverrideMin { get; set; }

        public float Increment { get; set; }

        public Action ValuePostChangeCheck { get; set; }

        public string SettingName
        {
            get { return _settingName; }
        }
    }
}
