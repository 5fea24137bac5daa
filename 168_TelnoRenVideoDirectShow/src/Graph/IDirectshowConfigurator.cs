/*
 * Defines the setting keys and the interface for reading and changing DirectShow video source
 * options. Numeric settings are read and written as ints, with a range that gives their limits.
 * Mode settings are strings chosen from a listed set. Commands run one-off actions.
 */
using System.Collections.ObjectModel;
using TelnoRen.Common;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.Graph
{
    public enum DirectshowSettingCommand
    {
        Procamp_RestoreDefaults
    }
    /// <summary>
    /// The ten Procamp entries here have the same ordinal positions as in DirectshowSettingMode, 0
    /// through 9, but the value 10 means a different setting in each enum.
    /// </summary>
    public enum DirectshowSettingInt
    {
        //Procamp
        Procamp_Brightness,
        Procamp_Contrast,
        Procamp_Hue,
        Procamp_Saturation,
        Procamp_Sharpness,
        Procamp_Gamma,
        Procamp_ColorEnable,
        Procamp_WhiteBalance,
        Procamp_BacklightCompensation,
        Procamp_Gain,
        VideoDecoder_OutputEnable,
        VideoDecoder_VCRInput,
        VideoDecoder_SignalDetected,
        VideoDecoder_LinesDetected
    }
    public enum DirectshowSettingMode
    {
        Procamp_Brightness,
        Procamp_Contrast,
        Procamp_Hue,
        Procamp_Saturation,
        Procamp_Sharpness,
        Procamp_Gamma,
        Procamp_ColorEnable,
        Procamp_WhiteBalance,
        Procamp_BacklightCompensation,
        Procamp_Gain,
        VideoDecoder_TVFormat
    }
    /// <summary>
    /// The three Configure methods take a window handle, used as the owner for any dialog they
    /// show.
    /// </summary>
    public interface IDirectshowConfigurator : IVideoSourceConfigurator
    {
        void ConfigureVideoSource(System.IntPtr hWnd);
        void ConfigureVideoSourceCrossbar(System.IntPtr hWnd);
        void ConfigureVideoSourcePin(System.IntPtr hWnd);

        void ChangeVideoOptions(VideoSourceSettingsCommon sourceSettingsCommon, VideoSourceSettingsDirectShow sourceSettingsDirectShow);

        /// <summary>
        /// A value set through SetIntSettingValue should fall within the MinMaxIncValue returned by
        /// GetIntSettingRange for the same setting.
        /// </summary>
        int GetIntSettingValue(DirectshowSettingInt setting);
        void SetIntSettingValue(DirectshowSettingInt setting, int value);
        MinMaxIncValue<int> GetIntSettingRange(DirectshowSettingInt setting);

        /// <summary>
        /// A value set through SetModeSettingValue is expected to be one of the strings from
        /// GetModeSettingRange.
        /// </summary>
        string GetModeSettingValue(DirectshowSettingMode setting);
        void SetModeSettingValue(DirectshowSettingMode setting, string value);
        ReadOnlyCollection<string> GetModeSettingRange(DirectshowSettingMode setting);

        void RunSettingCommand(DirectshowSettingCommand command);
    }
}
