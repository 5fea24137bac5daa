/*
 * Configurator contract for Prosilica GigE cameras, with one group of four operations for each
 * setting kind in ProsilicaGigETypes: string modes, float values and uint values. Each group reads
 * a value, writes it, reports its range and tells whether the camera has the setting, so callers
 * can test for a setting before reading or writing it.
 */
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Video.PvApi.Error;
using MelraLin.Video.PvApi.Interop;

namespace MelraLin.Video.PvApi;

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
