/*
 * Wraps one unsigned-integer camera attribute, read and written through the camera by its setting
 * name, and registers itself with the camera as the handler for the given setting. Its range is
 * the camera's current range narrowed by optional overrides, with a step of 1 unless changed.
 * Writes are skipped while the camera is closed. Otherwise an optional hook may rewrite the value
 * before it is set, and another hook runs afterwards.
 */
using System;
using TelnoRen.Common;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.Prosilica.GigE
{
    public class ProsilicaGigESettingUIntValue
    {
        private readonly string _settingName;
        private readonly ProsilicaGigECamera _camera;
        public ProsilicaGigESettingUIntValue(String settingName, ProsilicaUIntValueSetting setting, ProsilicaGigECamera camera)
        {
            _settingName = settingName;
            _camera = camera;
            // Registration happens before Increment is given its default of 1.
            _camera.AddSettingsHandler(setting, this);
            Increment = 1;
        }

        public MinMaxIncValue<uint> MinMaxRange
        {
            get
            {
                // The range is asked of the camera on every read and never cached, so overrides
                // apply to the live limits. Example: camera 0..1000 with OverrideMin 50 and
                // OverrideMax 2000 gives 50..1000.
                var range = _camera.GetUIntAttributeRange(SettingName);
                return new MinMaxIncValue<uint>(
                    OverrideMin != null ? Math.Max(OverrideMin.Value, range.Min) : range.Min, 
                    OverrideMax != null ? Math.Min(OverrideMax.Value, range.Max) : range.Max,
                    Increment
                    );
            }
        }

        public uint Value
        {
            get 
            {
                return _camera.GetUIntAttribute(SettingName);
            }
            set
            {
                // A closed camera returns silently, and neither hook runs.
                if (!_camera.IsOpen)
                {
                    return;
                }
                if (ValuePreChangeCheck != null)
                {
                    value = ValuePreChangeCheck(value);
                }
                try
                {
                    _camera.SetUIntAttribute(SettingName, value);
                }
                catch (Exception e)
                {
                    Log.Video.Error("ProsilicaGigESettingUIntValue.Value(): failed\n " + e);
                }

                // Runs even when the set above failed and was only logged.
                if (ValuePostChangeCheck != null)
                {
                    ValuePostChangeCheck();
                }
            }
        }

        public uint? OverrideMax { get; set; }
        public uint? OverrideMin { get; set; }
        public uint Increment { get; set; }

        public Func<uint, uint> ValuePreChangeCheck { get; set; }
        public Action ValuePostChangeCheck { get; set; }

        public String SettingName
        {
            get { return _settingName; }
        }
    }
}
