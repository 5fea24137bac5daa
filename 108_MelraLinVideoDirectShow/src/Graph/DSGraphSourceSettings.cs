/*
 * Lookup tables that turn the application's setting enums into DirectShowLib property identifiers,
 * and connector types into display text. Each setting enum has two tables, one for VideoProcAmp
 * properties and one for CameraControl properties, whose keys differ by prefix, so a setting can
 * be routed by checking which table holds it. Reading a missing key with the indexer throws
 * KeyNotFoundException; TryGetValue returns false instead.
 */
using System.Collections.Generic;
using DirectShowLib;

namespace MelraLin.Video.DirectShow.Graph;

public static class DSGraphSourceSettings
{
    /// <summary>
    /// Ten Procamp_ modes, each mapped to the VideoProcAmpProperty of the same name; for example
    /// Procamp_Gain gives VideoProcAmpProperty.Gain. Built once when the class is first used; the
    /// field cannot be reassigned, though entries can still be added or removed through it.
    /// </summary>
    public static readonly Dictionary<DirectshowSettingMode, VideoProcAmpProperty> ModeSettingToProcampSetting
        = new()
        {
            { DirectshowSettingMode.Procamp_Brightness, VideoProcAmpProperty.Brightness },
            { DirectshowSettingMode.Procamp_Contrast, VideoProcAmpProperty.Contrast },
            { DirectshowSettingMode.Procamp_Hue, VideoProcAmpProperty.Hue },
            { DirectshowSettingMode.Procamp_Saturation, VideoProcAmpProperty.Saturation },
            { DirectshowSettingMode.Procamp_Sharpness, VideoProcAmpProperty.Sharpness },
            { DirectshowSettingMode.Procamp_Gamma, VideoProcAmpProperty.Gamma },
            { DirectshowSettingMode.Procamp_ColorEnable, VideoProcAmpProperty.ColorEnable },
            { DirectshowSettingMode.Procamp_WhiteBalance, VideoProcAmpProperty.WhiteBalance },
            { DirectshowSettingMode.Procamp_BacklightCompensation, VideoProcAmpProperty.BacklightCompensation },
            { DirectshowSettingMode.Procamp_Gain, VideoProcAmpProperty.Gain }
        };

    /// <summary>
    /// Seven CameraControl_ modes mapped to the same-named CameraControlProperty; a Procamp_ mode
    /// has no key here and is found only in the table above.
    /// </summary>
    public static readonly Dictionary<DirectshowSettingMode, CameraControlProperty> ModeSettingToCameraControlSetting
        = new()
        {
            { DirectshowSettingMode.CameraControl_Pan, CameraControlProperty.Pan },
            { DirectshowSettingMode.CameraControl_Tilt, CameraControlProperty.Tilt },
            { DirectshowSettingMode.CameraControl_Roll, CameraControlProperty.Roll },
            { DirectshowSettingMode.CameraControl_Zoom, CameraControlProperty.Zoom },
            { DirectshowSettingMode.CameraControl_Exposure, CameraControlProperty.Exposure },
            { DirectshowSettingMode.CameraControl_Iris, CameraControlProperty.Iris },
            { DirectshowSettingMode.CameraControl_Focus, CameraControlProperty.Focus },
        };

    /// <summary>
    /// Same ten pairs as the mode table, keyed by DirectshowSettingInt instead, so integer settings
    /// resolve to the same VideoProcAmpProperty values.
    /// </summary>
    public static readonly Dictionary<DirectshowSettingInt, VideoProcAmpProperty> IntSettingToProcampSetting
        = new()
        {
            { DirectshowSettingInt.Procamp_Brightness, VideoProcAmpProperty.Brightness },
            { DirectshowSettingInt.Procamp_Contrast, VideoProcAmpProperty.Contrast },
            { DirectshowSettingInt.Procamp_Hue, VideoProcAmpProperty.Hue },
            { DirectshowSettingInt.Procamp_Saturation, VideoProcAmpProperty.Saturation },
            { DirectshowSettingInt.Procamp_Sharpness, VideoProcAmpProperty.Sharpness },
            { DirectshowSettingInt.Procamp_Gamma, VideoProcAmpProperty.Gamma },
            { DirectshowSettingInt.Procamp_ColorEnable, VideoProcAmpProperty.ColorEnable },
            { DirectshowSettingInt.Procamp_WhiteBalance, VideoProcAmpProperty.WhiteBalance },
            { DirectshowSettingInt.Procamp_BacklightCompensation, VideoProcAmpProperty.BacklightCompensation },
            { DirectshowSettingInt.Procamp_Gain, VideoProcAmpProperty.Gain }
        };

    /// <summary>
    /// Integer counterpart of the camera control table, with the same seven properties; for example
    /// CameraControl_Focus gives CameraControlProperty.Focus.
    /// </summary>
    public static readonly Dictionary<DirectshowSettingInt, CameraControlProperty>
        IntSettingToCameraControlSetting = new()
        {
            { DirectshowSettingInt.CameraControl_Pan, CameraControlProperty.Pan },
            { DirectshowSettingInt.CameraControl_Tilt, CameraControlProperty.Tilt },
            { DirectshowSettingInt.CameraControl_Roll, CameraControlProperty.Roll },
            { DirectshowSettingInt.CameraControl_Zoom, CameraControlProperty.Zoom },
            { DirectshowSettingInt.CameraControl_Exposure, CameraControlProperty.Exposure },
            { DirectshowSettingInt.CameraControl_Iris, CameraControlProperty.Iris },
            { DirectshowSettingInt.CameraControl_Focus, CameraControlProperty.Focus },
        };

    /// <summary>
    /// Readable names for 25 connector types, 15 video and 10 audio; both 1394 entries read as
    /// Firewire and Audio_Line reads as Line In. A connector type without an entry throws on
    /// indexer lookup, while TryGetValue returns false for it.
    /// </summary>
    public static readonly Dictionary<PhysicalConnectorType, string> PhysicalConnectorToString = new()
    {
        { PhysicalConnectorType.Video_Tuner, "Video Tuner" },
        { PhysicalConnectorType.Video_Composite, "Video Composite" },
        { PhysicalConnectorType.Video_SVideo, "Video S-Video" },
        { PhysicalConnectorType.Video_RGB, "Video RGB" },
        { PhysicalConnectorType.Video_YRYBY, "Video YRYBY" },
        { PhysicalConnectorType.Video_SerialDigital, "Video Serial Digital" },
        { PhysicalConnectorType.Video_ParallelDigital, "Video Parallel Digital" },
        { PhysicalConnectorType.Video_SCSI, "Video SCSI" },
        { PhysicalConnectorType.Video_AUX, "Video AUX" },
        { PhysicalConnectorType.Video_1394, "Video Firewire" },
        { PhysicalConnectorType.Video_USB, "Video USB" },
        { PhysicalConnectorType.Video_VideoDecoder, "Video Decoder" },
        { PhysicalConnectorType.Video_VideoEncoder, "Video Encoder" },
        { PhysicalConnectorType.Video_SCART, "Video SCART" },
        { PhysicalConnectorType.Video_Black, "Video Black" },
        { PhysicalConnectorType.Audio_Tuner, "Audio Tuner" },
        { PhysicalConnectorType.Audio_Line, "Audio Line In" },
        { PhysicalConnectorType.Audio_Mic, "Audio Mic" },
        { PhysicalConnectorType.Audio_AESDigital, "Audio AES Digital" },
        { PhysicalConnectorType.Audio_SPDIFDigital, "Audio SPDIF Digital" },
        { PhysicalConnectorType.Audio_SCSI, "Audio SCSI" },
        { PhysicalConnectorType.Audio_AUX, "Audio AUX" },
        { PhysicalConnectorType.Audio_1394, "Audio Firewire" },
        { PhysicalConnectorType.Audio_USB, "Audio USB" },
        { PhysicalConnectorType.Audio_AudioDecoder, "Audio Decoder" }
    };
}
