using System.Collections.ObjectModel;
using TelnoRen.Common;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Prosilica.GigE
{
    /// <summary>
    /// Settings access of an opened Prosilica GigE camera: each mode, float and unsigned integer setting
    /// is read, ranged, written and checked for existence by its enum key.
    /// </summary>
    public interface IProsilicaGigEConfigurator : IVideoSourceConfigurator
    {
        string GetModeValue(ProsilicaModeValueSetting setting);
        ReadOnlyCollection<string> GetModeValueRange(ProsilicaModeValueSetting setting);
        void SetModeValue(ProsilicaModeValueSetting setting, string value);
        bool GetModeSettingExists(ProsilicaModeValueSetting setting);

        MinMaxIncValue<float> GetFloatSettingRange(ProsilicaFloatValueSetting setting);
        void SetFloatSettingValue(ProsilicaFloatValueSetting setting, float value);
        float GetFloatSettingValue(ProsilicaFloatValueSetting setting);
        bool GetFloatSettingExists(ProsilicaFloatValueSetting setting);

        MinMaxIncValue<uint> GetIntSettingRange(ProsilicaUIntValueSetting setting);
        void SetUIntSettingValue(ProsilicaUIntValueSetting setting, uint value);
        uint GetIntSettingValue(ProsilicaUIntValueSetting setting);
        bool GetUIntSettingExists(ProsilicaUIntValueSetting setting);
    }
}
