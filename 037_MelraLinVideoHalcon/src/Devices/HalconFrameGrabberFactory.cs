/*
 * Picks the grabber class for an interface type, falling back to a generic grabber for any type
 * without its own class. The generic grabber defines no open settings. It lazily queries image
 * widths and heights, and horizontal and vertical resolutions, pairing each two lists into sizes.
 * Its Open builds an HOpenScopeGeneric. HImageFormat is the bits-per-channel and colour-space pair
 * that GetImageFormats yields and Open receives.
 */
#region Using

using System.Collections.Frozen;
using System.Collections.Immutable;
using DynamicData;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Halcon.Devices.GeniCamTL;
using MelraLin.Video.Halcon.Devices.GigEVision;
using MelraLin.Video.Halcon.Devices.USB3Vision;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;

#endregion

namespace MelraLin.Video.Halcon.Devices;

public static class HalconFrameGrabberFactory
{
    public static HalconFrameGrabberBase Create(HFrameGrabberInterfaceType
        interfaceTypeType)
    {
        // Any enum value not listed, including an undefined one, gets the generic grabber.
        return interfaceTypeType switch
        {
            HFrameGrabberInterfaceType.GeniCamTL =>
                new HalconFrameGrabberGeniCamTL(interfaceTypeType),
            HFrameGrabberInterfaceType.GigEVision =>
                new HalconFrameGrabberGigEVision(interfaceTypeType),
            HFrameGrabberInterfaceType.USB3Vision =>
                new HalconFrameGrabberUSB3Vision(interfaceTypeType),
            _ => new HalconFrameGrabberGeneric(interfaceTypeType)
        };
    }
}

public sealed class HalconFrameGrabberGeneric : HalconFrameGrabberBase
{
    #region Fields

    private readonly Lazy<IReadOnlyCollection<Size>> _availableResolutions;
    private readonly Lazy<IReadOnlyCollection<Size>> _availableSizes;

    #endregion

    #region Properties

    /// <summary>
    /// Both definition collections are empty, so callers of the generic grabber have no open
    /// settings to present.
    /// </summary>
    public override IReadOnlyCollection<HSettingDef> DefinedOpenSettings { get; } = new List<HSettingDef>();

    public override IReadOnlyCollection<HSettingDef> DefinedOpenSettingsGeneric { get; } =
        new List<HSettingDef>().AsReadOnly();

    #endregion

    #region Constructors

    public HalconFrameGrabberGeneric(HFrameGrabberInterfaceType interfaceType) : base(interfaceType)
    {
        // The four int queries are assigned before the size lazies, whose lambdas read them when
        // first evaluated.
        AvailableImageWidth = new Lazy<IReadOnlyCollection<int>>(()
            => GetAvailableValuesInt("image_width"));
        AvailableImageHeight = new Lazy<IReadOnlyCollection<int>>(()
            => GetAvailableValuesInt("image_height"));
        // Zip pairs by position and stops at the shorter list: widths {640, 1280, 1920} and
        // heights {480, 720} give 640x480 and 1280x720.
        _availableSizes = new Lazy<IReadOnlyCollection<Size>>(()
            => AvailableImageWidth.Value.Zip(AvailableImageHeight.Value, (w, h) => new Size(w, h)).ToList());

        AvailableResolutionHorizontal = new Lazy<IReadOnlyCollection<int>>(()
            => GetAvailableValuesInt("horizontal_resolution"));
        AvailableResolutionVertical = new Lazy<IReadOnlyCollection<int>>(()
            => GetAvailableValuesInt("vertical_resolution"));
        // Built like the sizes above, pairing horizontal and vertical resolutions by position.
        _availableResolutions = new Lazy<IReadOnlyCollection<Size>>(()
            => AvailableResolutionHorizontal.Value.Zip(AvailableResolutionVertical.Value,
                (w, h) => new Size(w, h)).ToList());
    }

    #endregion

    #region Methods

    public override HOpenScopeBase Open(HalconDeviceIdentifier device, HImageFormat imageFormat,
        IReadOnlyList<HSettingOpenBase>? openSettings = null,
        IReadOnlyList<HSettingOpenBase>? openSettingsGeneric = null,
        IReadOnlyList<SerializedDeviceSetting>? serializedDeviceSettings = null)
    {
        return new HOpenScopeGeneric(this, device, imageFormat, openSettingsGeneric, serializedDeviceSettings);
    }

    #endregion

    public IReadOnlyCollection<Size> AvailableResolutions => _availableResolutions.Value;
    public IReadOnlyCollection<Size> AvailableSizes => _availableSizes.Value;
    /// <summary>
    /// These expose the Lazy itself, so a caller's first read of Value runs the HALCON query.
    /// </summary>
    public Lazy<IReadOnlyCollection<int>> AvailableImageHeight { get; }
    public Lazy<IReadOnlyCollection<int>> AvailableImageWidth { get; }
    public Lazy<IReadOnlyCollection<int>> AvailableResolutionHorizontal { get; }
    public Lazy<IReadOnlyCollection<int>> AvailableResolutionVertical { get; }
}

/// <summary>
/// ColorBits is opened as the bits per channel: raw and rgb both use 8.
/// </summary>
public struct HImageFormat
{
    /// <summary>
    /// default(HImageFormat) has ColorBits 0, which no format from GetImageFormats uses.
    /// </summary>
    public readonly int ColorBits;
    public readonly HColorSpace ColorSpace;

    public HImageFormat(int colorBits, HColorSpace colorSpace)
    {
        ColorBits = colorBits;
        ColorSpace = colorSpace;
    }
}
