/*
 * Declares uEye-specific camera configuration on top of IVideoSourceConfigurator, addressing each
 * setting by an enum key whose type picks the matching method group: string modes, double values,
 * int values, uint values and one-shot actions. Numeric groups report their limits as
 * MinMaxIncValue.
 */
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;

namespace MelraLin.Video.IDS;

public interface IUEyeConfigurator : IVideoSourceConfigurator {
	string GetModeValue(UEyeModeValueSetting setting);
	ReadOnlyCollection<string> GetModeValueRange(UEyeModeValueSetting setting);
	void SetModeValue(UEyeModeValueSetting setting, string value);

	MinMaxIncValue<double> GetDoubleSettingRange(UEyeDoubleSettingValue setting);

	void SetDoubleSettingValue(UEyeDoubleSettingValue setting, double value);

	double GetDoubleSettingValue(UEyeDoubleSettingValue setting);

	MinMaxIncValue<int> GetIntSettingRange(UEyeIntValueSetting setting);
	MinMaxIncValue<uint> GetUIntSettingRange(UEyeUIntValueSetting setting);

	void SetIntSettingValue(UEyeIntValueSetting setting, int value);

	int GetIntSettingValue(UEyeIntValueSetting setting);
	uint GetUIntSettingValue(UEyeUIntValueSetting setting);

	void StartAction(UEyeActionSetting action);
}

/// <summary>
/// Keys for GetModeValue, GetModeValueRange and SetModeValue; values travel as strings.
/// </summary>
public enum UEyeModeValueSetting {
	ExposureMode,
	FrameRateMode,
	MasterGainMode,
	WhiteBalanceMode,
}

/// <summary>
/// Keys for the double getter, setter and range.
/// </summary>
public enum UEyeDoubleSettingValue {
	FrameRateValue,
	ExposureValue,
	ExposureAutoMax,
}

public enum UEyeActionSetting {
	StartPixelClockAutoCalculation,
}

/// <summary>
/// Keys for the int getter, setter and range.
/// </summary>
public enum UEyeIntValueSetting {
	PixelClockValue,
	MasterGainValue,
	BrightnessAutoReference,
	AutoWhiteBalanceRedOffset,
	AutoWhiteBalanceBlueOffset,
	AutoWhiteBalanceGainMin,
	AutoWhiteBalanceGainMax,
	AutoWhiteBalanceSpeed,
	AutoWhiteBalanceHysteresis,
	AutoWhiteBalanceSkipFrames,
	WhiteBalanceColorGainRedValue,
	WhiteBalanceColorGainGreenValue,
	WhiteBalanceColorGainBlueValue,
	EdgeEnhancement,
}

/// <summary>
/// Keys for the uint getter and range; the interface offers no uint setter, so these are read-only
/// here.
/// </summary>
public enum UEyeUIntValueSetting {
	RegionX,
	RegionY,
	RegionWidth,
	RegionHeight,
}
