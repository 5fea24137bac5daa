/*
 * Defines a uEye camera configuration contract on top of the general video source configurator.
 * Every setting is addressed by an enum key and is read, ranged or written through the accessor
 * family for its value type: string modes, doubles or ints, plus actions that carry no value.
 */
namespace TelnoRen.Video.IDS
{
  using System.Collections.ObjectModel;
  using TelnoRen.Common;
  using TelnoRen.Video.Interfaces;

  public interface IUEyeConfigurator : IVideoSourceConfigurator
  {
    string GetModeValue(UEyeModeValueSetting setting);

    /// <summary>
    /// Mode ranges are lists of strings, the same form that GetModeValue returns and SetModeValue
    /// takes.
    /// </summary>
    ReadOnlyCollection<string> GetModeValueRange(UEyeModeValueSetting setting);

    void SetModeValue(UEyeModeValueSetting setting, string value);

    /// <summary>
    /// Gets a camera's range for a double config setting
    /// </summary>
    MinMaxIncValue<double> GetDoubleSettingRange(UEyeDoubleSettingValue setting);

    void SetDoubleSettingValue(UEyeDoubleSettingValue setting, double value);

    double GetDoubleSettingValue(UEyeDoubleSettingValue setting);

    MinMaxIncValue<int> GetIntSettingRange(UEyeIntValueSetting setting);

    void SetIntSettingValue(UEyeIntValueSetting setting, int value);

    int GetIntSettingValue(UEyeIntValueSetting setting);

    /// <summary>
    /// An action key takes no value and returns nothing.
    /// </summary>
    void StartAction(UEyeActionSetting action);
  }

  public enum UEyeActionSetting
  {
    StartPixelClockAutoCalculation
  }

  public enum UEyeDoubleSettingValue
  {
    FrameRateValue,
    ExposureValue,
    ExposureAutoMax
  }

  /// <summary>
  /// These keys go only through the int accessors; double and mode keys have their own enums and
  /// methods.
  /// </summary>
  public enum UEyeIntValueSetting
  {
    PixelClockValue,
    MasterGainValue,
    AutoReference,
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
    EdgeEnhancement
  }

  public enum UEyeModeValueSetting
  {
    ExposureMode,
    FrameRateMode,
    MasterGainMode,
    WhiteBalanceMode
  }
}
