/*
 * Plain settings holders, one class per video source kind, shaped for XML serialization through
 * the System.Xml.Serialization attributes. Each has a public parameterless constructor. Where that
 * constructor or an initializer sets defaults, a deserialized object starts from them and keeps
 * them for any element missing from the XML. Nullable members marked XmlElement(IsNullable = true)
 * let a setting be stored as explicitly empty. The Halcon holder keeps two lists of key/value
 * entries, and a device entry stores its .NET type as an assembly-qualified name string so the
 * type survives serialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelraLin.Video.Core;

public class VideoSourceSettingsHalcon
{
    /// <summary>
    /// Both lists start empty rather than null, so code can enumerate or add to them on a fresh
    /// instance.
    /// </summary>
    public VideoSourceSettingsHalcon()
    {
        DeviceSettings = new List<DeviceSetting>();
        OpenSettings = new List<OpenSetting>();
    }

    public List<DeviceSetting> DeviceSettings
    { get; set; }

    public List<OpenSetting> OpenSettings
    { get; set; }

    public bool ShowOnlyEnabledSettings
    { get; set; }

    /// <summary>
    /// Debugger windows show the entry's key and value instead of just the type name.
    /// </summary>
    [DebuggerDisplay("Key={Key}, Value={Value}")]
    public class DeviceSetting
    {
        public DeviceSetting()
        { }

        /// <summary>
        /// Chains to the parameterless constructor, then sets only the key, leaving every other
        /// member at its default.
        /// </summary>
        public DeviceSetting(string key)
             : this()
        {
            Key = key;
        }

        public object Value
        { get; set; }

        public string Key
        { get; set; }

        public string HalconType
        { get; set; }

        /// <summary>
        /// The serialized form of the type. The getter yields the assembly-qualified name of
        /// _netType. The setter resolves a name back with Type.GetType, which gives null for a name
        /// it cannot find. Null in either direction clears the type.
        /// </summary>
        public string NetTypeName
        {
            get { return _netType?.AssemblyQualifiedName; }
            set
            {
                _netType = value == null ? null : Type.GetType(value);
            }
        }

        /// <summary>
        /// Single backing store shared by NetTypeName and NetType; the two properties are two views
        /// of this one field.
        /// </summary>
        [XmlIgnore]
        Type _netType;

        /// <summary>
        /// XmlIgnore keeps the Type object itself out of the XML, because only the NetTypeName
        /// string is written.
        /// </summary>
        [XmlIgnore]
        public Type NetType
        {
            get { return _netType; }
            set
            {
                _netType = value;
                // Assigning the name also runs the NetTypeName setter, which resolves it again
                // with Type.GetType and stores that result in _netType, so both properties
                // describe the same field.
                NetTypeName = value?.AssemblyQualifiedName;
            }
        }

        public string DisplayName
        { get; set; }

        public string Category
        { get; set; }

        public string Visibility
        { get; set; }

        public string Description
        { get; set; }

        public string LongDescription
        { get; set; }

        public bool IsEnabled
        { get; set; }
    }

    [DebuggerDisplay("Key={Key}, Value={Value}")]
    public class OpenSetting
    {
        public bool DoOverride
        { get; set; }

        public bool IsGeneric
        { get; set; }

        public string Key
        { get; set; }

        public object Value
        { get; set; }
    }
}

public sealed class VideoSourceSettingsMVS
{
    /// <summary>
    /// Defaults for a new or deserialized instance: the buffering grab strategy is on and zero-copy
    /// is off. A queue size of 5 is stored while its enable flag stays false.
    /// </summary>
    public VideoSourceSettingsMVS()
    {
        UseBufferingGrabStrategy = true;
        UseZeroCopyBuffering2 = false;
        OverrideOutputQueueSize = 5;
        OverrideOutputQueueSizeEnable = false;
    }

    public bool UseZeroCopyBuffering2
    { get; set; }

    public bool UseBufferingGrabStrategy
    { get; set; }

    public bool OverrideOutputQueueSizeEnable
    { get; set; }

    public uint OverrideOutputQueueSize
    { get; set; }

    public uint DeepUpdateVersion
    { get; set; }
}

public sealed class VideoSourceSettingsMobileCamera
{
    /// <summary>
    /// Defaults for a new or deserialized instance: port 8765, auto-connect on, stream quality 80
    /// and recording at 60.
    /// </summary>
    public VideoSourceSettingsMobileCamera()
    {
        Port = 8765;
        AutoConnect = true;
        StreamQuality = 80;
        RecordingFps = 60;
    }

    public int Port
    { get; set; }

    public bool AutoConnect
    { get; set; }

    public int StreamQuality
    { get; set; }

    public int RecordingFps
    { get; set; }
}

/// <summary>
/// Serializable marks this class for runtime serialization as well as XML; the other classes here
/// do not carry it.
/// </summary>
[Serializable]
public sealed class VideoSourceDebugCamSettings
{
    public VideoSourceDebugCamSettings()
    {
        // Defaults give a 640 by 480 size at a frame rate of 10.
        FrameRate = 10;
        Width = 640;
        Height = 480;
    }
    public int FrameRate
    { get; set; }
    public int Width
    { get; set; }

    public int Height
    { get; set; }
}

public class VideoSourceSettingsFile
{
    public VideoSourceSettingsFile()
    { }

    public uint DeepUpdateVersion
    { get; set; }
}

public class VideoSourceSettingsSpinnaker
{
    /// <summary>
    /// The initializer runs before the empty constructor body, so new and deserialized instances
    /// both start with zero-copy buffering on.
    /// </summary>
    public bool UseZeroCopyBuffering { get; set; } = true;
    public VideoSourceSettingsSpinnaker()
    {
    }

    public uint DeepUpdateVersion
    { get; set; }
}

public class VideoSourceSettingsUEye
{
    public VideoSourceSettingsUEye()
    {
        // Both custom flags start off, while CustomColorMode and CustomFlip keep their default of
        // 0.
        UseCustomColorMode = false;
        UseCustomFlip = false;
    }

    /// <summary>
    /// IsNullable = true writes a null value as an element marked xsi:nil instead of leaving it
    /// out; the same holds for each nullable member below that carries this attribute.
    /// </summary>
    [XmlElement(IsNullable = true)]
    public double? FrameRate
    { get; set; }

    public string FrameRateMode
    { get; set; }

    public string ExposureMode
    { get; set; }

    [XmlElement(IsNullable = true)]
    public double? ExposureValue
    { get; set; }

    public string MasterGainMode
    { get; set; }

    public string WhiteBalanceMode
    { get; set; }

    [XmlElement(IsNullable = true)]
    public int? MasterGainValue
    { get; set; }

    [XmlElement(IsNullable = true)]
    public int? PixelClock
    { get; set; }

    [XmlElement(IsNullable = true)]
    public int? AutoWhiteBalanceRedOffset
    { get; set; }

    [XmlElement(IsNullable = true)]
    public int? AutoWhiteBalanceBlueOffset
    { get; set; }

    [XmlElement(IsNullable = true)]
    public int? WhiteBalanceColorGainRedValue
    { get; set; }

    [XmlElement(IsNullable = true)]
    public int? WhiteBalanceColorGainGreenValue
    { get; set; }

    [XmlElement(IsNullable = true)]
    public int? WhiteBalanceColorGainBlueValue
    { get; set; }

    [XmlElement(IsNullable = true)]
    public double? ExposureAutoMax
    { get; set; }

    [XmlElement(IsNullable = true)]
    public int? EdgeEnhancement
    { get; set; }

    public bool LogProperties
    { get; set; }

    [XmlElement(IsNullable = true)]
    public int? BrightnessAutoReference
    { get; set; }

    public bool UseCustomColorMode
    { get; set; }

    public int CustomColorMode
    { get; set; }

    public bool UseCustomFlip
    { get; set; }

    public int CustomFlip
    { get; set; }

    /// <summary>
    /// The region values are plain uint, so when they are unset they read as 0 rather than null.
    /// </summary>
    public uint RegionX
    { get; set; }

    public uint RegionY
    { get; set; }

    public uint RegionWidth
    { get; set; }

    public uint RegionHeight
    { get; set; }

    public uint DeepUpdateVersion
    { get; set; }
}

/// <summary>
/// No constructor is declared, so the implicit parameterless one leaves every nullable member and
/// string null and every flag false.
/// </summary>
public class VideoSourceSettingsProsilicaGigE
{
    public string PixelFormat
    { get; set; }

    [XmlElement(IsNullable = true)]
    public float? FrameRate
    { get; set; }

    public string ExposureMode
    { get; set; }

    public string ExposureAutoAlgorithmMode
    { get; set; }

    public string EdgeFilter
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? ExposureValue
    { get; set; }


    [XmlElement(IsNullable = true)]
    public uint? ExposureAutoMin
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? ExposureAutoMax
    { get; set; }

    public string ExposureAutoAlgorithm
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? ExposureAutoTolerance
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? ExposureAutoOutliers
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? ExposureAutoRate
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? ExposureAutoTarget
    { get; set; }

    public string GainMode
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? GainValue
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? GainAutoMin
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? GainAutoMax
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? GainAutoTolerance
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? GainAutoOutliers
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? GainAutoRate
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? GainAutoTarget
    { get; set; }

    public string WhiteBalanceMode
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? WhiteBalanceRedValue
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? WhiteBalanceBlueValue
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? WhiteBalanceAutoRate
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? WhiteBalanceAutoTolerance
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? RegionX
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? RegionY
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? RegionWidth
    { get; set; }

    [XmlElement(IsNullable = true)]
    public uint? RegionHeight
    { get; set; }

    public string LoadSettingsFromCameraProfile
    { get; set; }

    public string SaveSettingsToCameraProfile
    { get; set; }

    public bool LogProperties
    { get; set; }

    public bool SkipAutoAdjustPacketSize
    { get; set; }

    public bool UseCustomGigePacketSize
    { get; set; }

    public uint CustomGigePacketSize
    { get; set; }

    /// <summary>
    /// Unlike the other nullable members, Gamma has no XmlElement attribute, so a null value is
    /// left out of the XML rather than written as nil.
    /// </summary>
    public float? Gamma
    { get; set; }

    public uint DeepUpdateVersion
    { get; set; }
}

public class VideoSourceSettingsPointGrey
{
    public VideoSourceSettingsPointGrey()
    {
        // The callback acquisition flag starts on for new and deserialized instances.
        UseCallbackAcquisition2 = true;
    }

    public bool UseCallbackAcquisition2
    { get; set; }

    public uint DeepUpdateVersion
    { get; set; }
}

/// <summary>
/// Holds no settings; its only member is an empty parameterless constructor.
/// </summary>
public class VideoSourceSettingsXimea
{
    public VideoSourceSettingsXimea()
    { }
}
