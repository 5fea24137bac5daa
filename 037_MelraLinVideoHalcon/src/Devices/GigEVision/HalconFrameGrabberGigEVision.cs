/*
 * Describes a HALCON GigE Vision frame grabber. It declares named setting definitions and groups
 * them into two lists: open settings for image geometry and resolution, and generic open settings
 * for the transport-layer parameters. It reports which image formats it supports. Open looks up
 * six long values by their definitions, each as a nullable. It passes them, the generic settings
 * and the serialized device settings to HOpenScopeGigEVision, which receives this grabber as its
 * owner.
 */
using System.Collections.ObjectModel;

using HalconDotNet;

using MelraLin.Video.Halcon.Settings;

namespace MelraLin.Video.Halcon.Devices.GigEVision;

public sealed class HalconFrameGrabberGigEVision(HFrameGrabberInterfaceType interfaceType) : HalconFrameGrabberBase(interfaceType)
{
    #region HPar

    /// <summary>
    /// Each definition pairs a value type with a parameter name string. The long geometry and
    /// resolution definitions below form DefinedOpenSettings, and the Gtl ones form the generic
    /// list.
    /// </summary>
    public static readonly HSettingDef<long> StartRow = HSettingDef<long>.Create("StartRow");
    public static readonly HSettingDef<long> StartColumn = HSettingDef<long>.Create("StartColumn");
    public static readonly HSettingDef<long> ImageWidth = HSettingDef<long>.Create("ImageWidth");
    public static readonly HSettingDef<long> ImageHeight = HSettingDef<long>.Create("ImageHeight");

    public static readonly HSettingDef<long> HorizontalResolution = HSettingDef<long>.Create("HorizontalResolution");
    public static readonly HSettingDef<long> VerticalResolution = HSettingDef<long>.Create("VerticalResolution");


    public static readonly HSettingDef<string> GtlForceIP = HSettingDef<string>.Create("GtlForceIP");
    public static readonly HSettingDef<bool> GtlUseCameraPacketSize = HSettingDef<bool>.Create("GtlUseCameraPacketSize");
    public static readonly HSettingDef<bool> GtlDisableAutomaticTestPackets = HSettingDef<bool>.Create("GtlDisableAutomaticTestPackets");
    public static readonly HSettingDef<long> GtlNumBuffers = HSettingDef<long>.Create("GtlNumBuffers");
    public static readonly HSettingDef<long> GtlGVCPRetries = HSettingDef<long>.Create("GtlGVCPRetries");
    public static readonly HSettingDef<long> GtlGVCPTimeout = HSettingDef<long>.Create("GtlGVCPTimeout");
    public static readonly HSettingDef<bool> GtlForceSocketDriver = HSettingDef<bool>.Create("GtlForceSocketDriver");

    /// <summary>
    /// The property initializer builds this list once per instance. Open looks up its six
    /// definitions in openSettings.
    /// </summary>
    public override IReadOnlyCollection<HSettingDef> DefinedOpenSettings { get; } =
        new ReadOnlyCollection<HSettingDef>([
            ImageWidth, ImageHeight, StartRow, StartColumn,
            HorizontalResolution, VerticalResolution,
        ]);

    #endregion

    /// <summary>
    /// This list is static and shared by every instance, while DefinedOpenSettings is built per
    /// instance.
    /// </summary>
    private static readonly ReadOnlyCollection<HSettingDef> _definedOpenSettingsGeneric = new(
        [
            GtlForceIP, GtlUseCameraPacketSize, GtlDisableAutomaticTestPackets,
            GtlNumBuffers, GtlGVCPTimeout, GtlGVCPRetries,
            GtlForceSocketDriver
        ]
    );

    public override IReadOnlyCollection<HSettingDef> DefinedOpenSettingsGeneric => _definedOpenSettingsGeneric;

    /// <summary>
    /// The iterator yields at most one format: 8-bit raw, and only when the base class lists both 8
    /// bits and the "raw" color space. Otherwise the sequence is empty. The checks run lazily when
    /// the caller enumerates.
    /// </summary>
    public override IEnumerable<HImageFormat> GetImageFormats()
    {
        if (AvailableColorBits.Contains(8) && AvailableColorSpace.Contains("raw"))
        {
            yield return new HImageFormat(8, HColorSpace.raw);
        }
    }

    public override HOpenScopeBase Open(HalconDeviceIdentifier device, HImageFormat imageFormat,
        IReadOnlyList<HSettingOpenBase>? openSettings = null,
        IReadOnlyList<HSettingOpenBase>? openSettingsGeneric = null,
        IReadOnlyList<SerializedDeviceSetting>? serializedDeviceSettings = null)
    {
        // Each lookup is turned into a nullable long, so a value can reach the scope as null.
        var hResolution = openSettings.GetSettingForDef<long>(HorizontalResolution).ValueOrNull<long>();
        var vResolution = openSettings.GetSettingForDef<long>(VerticalResolution).ValueOrNull<long>();
        var width = openSettings.GetSettingForDef<long>(ImageHeight).ValueOrNull<long>();
        var height = openSettings.GetSettingForDef<long>(ImageWidth).ValueOrNull<long>();
        var rowStart = openSettings.GetSettingForDef<long>(StartRow).ValueOrNull<long>();
        var columnStart = openSettings.GetSettingForDef<long>(StartColumn).ValueOrNull<long>();

        // This method does not read the generic settings or the serialized device settings. It
        // forwards them directly to the scope.
        return new HOpenScopeGigEVision(this, device, imageFormat, hResolution, vResolution, width, height, rowStart, columnStart, openSettingsGeneric, serializedDeviceSettings);
    }
}
