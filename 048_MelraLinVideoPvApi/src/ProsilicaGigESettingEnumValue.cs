/*
 * Exposes one enum-valued camera setting by name. It registers itself with the camera open scope
 * when constructed, and it reads the current value and the allowed choices through that scope each
 * time they are requested.
 */
using System;
using System.Collections.ObjectModel;
using MelraLin.Video.PvApi.Interop;
using MotionCatalyst.Logging;

namespace MelraLin.Video.PvApi;

public sealed class ProsilicaGigESettingEnumValue
{
    private readonly ProsilicaGigECameraOpenScope _cameraOpenScope;

    public ProsilicaGigESettingEnumValue(string settingName, ProsilicaModeValueSetting setting,
        ProsilicaGigECameraOpenScope cameraOpenScope)
    {
        SettingName = settingName;
        _cameraOpenScope = cameraOpenScope;
        _cameraOpenScope.AddSettingsHandler(setting, this);
    }

    public string SettingName { get; }

    public ReadOnlyCollection<string> AvailableValues => _cameraOpenScope.GetEnumAttributeRange(SettingName);

    /// <summary>
    /// Writes are skipped without notice while the handle is invalid, and a rejected write is
    /// logged and swallowed, so callers see no exception from the API call.
    /// </summary>
    public string Value
    {
        get => _cameraOpenScope.GetEnumAttribute(SettingName);
        set
        {
            if (_cameraOpenScope.Handle.IsInvalid)
                return;
            try
            {
                _cameraOpenScope.Handle.SetEnumAttribute(SettingName, value);
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, "Failed");
            }
        }
    }
}
