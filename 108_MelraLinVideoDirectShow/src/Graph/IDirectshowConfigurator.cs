/*
 * Asynchronous operations for configuring a DirectShow video source. They open property dialogs
 * for the source, its crossbar or its pin under a parent window handle, and read or write single
 * settings.
 */
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using Vanara.PInvoke;

namespace MelraLin.Video.DirectShow.Graph;

public interface IDirectshowConfigurator : IVideoSourceConfigurator
{
    public Task ConfigureVideoSourceAsync(HWND hWnd);
    public Task ConfigureVideoSourceCrossbarAsync(HWND hWnd);
    public Task ConfigureVideoSourcePinAsync(HWND hWnd);

    public Task ChangeVideoOptionsAsync();

  






    /// <summary>
    /// Integer settings return a value and a min/max/increment range. Mode settings use strings,
    /// with their allowed choices returned as a read-only list.
    /// </summary>
    public Task<Int32> GetIntSettingValueAsync(DirectshowSettingInt setting);
    public Task SetIntSettingValueAsync(DirectshowSettingInt setting, Int32 value);
    public Task<MinMaxIncValue<Int32>> GetIntSettingRangeAsync(DirectshowSettingInt setting);

    public Task<string> GetModeSettingValueAsync(DirectshowSettingMode setting);
    public Task SetModeSettingValueAsync(DirectshowSettingMode setting, string value);
    public Task<ReadOnlyCollection<string>> GetModeSettingRangeAsync(DirectshowSettingMode setting);
    
    public Task RunSettingCommandAsync(DirectshowSettingCommand command);
}



/// <summary>
/// Numeric settings named by group: Procamp for image properties, VideoDecoder for decoder state,
/// and CameraControl for lens and camera motion.
/// </summary>
public enum DirectshowSettingInt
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

    VideoDecoder_OutputEnable,
    VideoDecoder_VCRInput,
    VideoDecoder_SignalDetected,
    VideoDecoder_LinesDetected,


    CameraControl_Pan,
    CameraControl_Tilt,
    CameraControl_Roll,
    CameraControl_Zoom,


    CameraControl_Exposure,
    CameraControl_Iris,
    CameraControl_Focus,
}


/// <summary>
/// A separate enum with different underlying values, so casting between the two does not match by
/// name. CameraControl_Pan is 14 in DirectshowSettingInt but 11 here.
/// </summary>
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

    VideoDecoder_TVFormat,

    CameraControl_Pan,
    CameraControl_Tilt,
    CameraControl_Roll,
    CameraControl_Zoom,


    CameraControl_Exposure,
    CameraControl_Iris,
    CameraControl_Focus,
}

/// <summary>
/// Actions that take no value, run through RunSettingCommandAsync.
/// </summary>
public enum DirectshowSettingCommand
{
    Procamp_RestoreDefaults,
    CameraControl_RestoreDefaults,
}
