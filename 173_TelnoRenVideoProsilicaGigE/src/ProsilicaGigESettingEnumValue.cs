/*
 * Reads and writes one named enumeration attribute of a camera, passing each get and set straight
 * to the camera, and registers itself with the camera under its mode-setting key when built.
 * Writes go through only while the camera is open, and a failed write is logged, not thrown.
 */
using System;
using System.Collections.ObjectModel;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.Prosilica.GigE
{
    /// <summary>
    /// Wraps one enumeration camera attribute by name: its current value and the values the camera
    /// offers for it.
    /// </summary>
    public class ProsilicaGigESettingEnumValue
    {
        private readonly string _settingName;
        private readonly ProsilicaGigECamera _camera;
        public ProsilicaGigESettingEnumValue(String settingName, ProsilicaModeValueSetting setting, ProsilicaGigECamera camera)
        {
            _settingName = settingName;
            _camera = camera;
            _camera.AddSettingsHandler(setting, this);
        }

        public ReadOnlyCollection<string> AvailableValues
        {
            // Asked of the camera on every read; nothing is cached here.
            get { return _camera.GetEnumAttributeRange(SettingName); }
        }

        public string Value
        {
            get
            {
                // Unlike the setter, there is no IsOpen check and no catch, so camera errors reach
                // the caller.
                return _camera.GetEnumAttribute(SettingName);
            }
            set
            {
                // Writes are silently ignored while the camera is closed.
                if (!_camera.IsOpen)
                {
                    return;
                }
                try
                {
                    _camera.SetEnumAttribute(SettingName, value);
                }
                catch (Exception e)
                {
                    // Swallowed after logging, so the caller cannot tell the write failed.
                    Log.Video.Error("ProsilicaGigESettingEnumValue.Value(): failed\n " + e);
                }
            }
        }

        public String SettingName
        {
            get { return _settingName; }
        }
    }
}
