/*
 * Selectors for camera settings, split by value type so each enum matches one typed group of
 * IProsilicaGigEConfigurator: string modes, uint values such as exposure, gain, white balance and
 * region, and the float frame rate and gamma.
 */
namespace MelraLin.Video.PvApi;

public enum ProsilicaModeValueSetting
{
	ExposureMode,
	ExposureAutoAlgorithmMode,
	GainMode,
	WhiteBalance,
	PixelFormat,
	EdgeFilter
}

public enum ProsilicaUIntValueSetting
{
	ExposureValue,
	ExposureAutoMin,
	ExposureAutoMax,
	ExposureAutoTolerance,
	ExposureAutoOutliers,
	ExposureAutoRate,
	ExposureAutoTarget,
	GainValue,
	GainAutoMin,
	GainAutoMax,
	GainAutoTolerance,
	GainAutoOutliers,
	GainAutoRate,
	GainAutoTarget,
	WhiteBalanceRedValue,
	WhiteBalanceBlueValue,
	WhiteBalanceAutoRate,
	WhiteBalanceAutoTolerance,
	RegionX,
	RegionY,
	RegionWidth,
	RegionHeight
}

public enum ProsilicaFloatValueSetting
{
	FrameRate,
	Gamma
}
