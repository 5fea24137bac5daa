/*
 * Describes the USB3 Vision frame grabber: it has no plain open settings, and lists four generic
 * open settings that are marked as not settable and disabled. Open supplies a num_buffers value of
 * 20 when the caller passes no generic settings, then creates the USB3 Vision open scope for the
 * chosen device.
 */
using HalconDotNet;
using MelraLin.Video.Halcon.Settings;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MelraLin.Video.Halcon.Devices.USB3Vision;

public sealed class HalconFrameGrabberUSB3Vision : HalconFrameGrabberBase
{
    #region Constructor

    public HalconFrameGrabberUSB3Vision(HFrameGrabberInterfaceType interfaceType) : base(interfaceType)
    {
    }

    #endregion
    #region Properties

    #region Overrides

    /// <summary>
    /// An empty list, since this interface takes all its open options as generic settings.
    /// </summary>
    public override IReadOnlyCollection<HSettingDef> DefinedOpenSettings { get; } = new List<HSettingDef>();
    public override IReadOnlyCollection<HSettingDef> DefinedOpenSettingsGeneric => _definedOpenSettingsGeneric;

    #endregion
    #region Settings

    /// <summary>
    /// Each definition below has no get kind or possible values, is marked not settable, and is
    /// marked disabled.
    /// </summary>
    public static readonly HSettingDef<long> num_buffers = HSettingDef<long>.Create(
        paramName: "num_buffers",
        getKind: null,
        canSet: false,
        possibleValues: null,
        isEnabled: false);

    public static readonly HSettingDef<string> install_driver = HSettingDef<string>.Create(
        paramName: "install_driver",
        getKind: null,
        canSet: false,
        possibleValues: null,
        isEnabled: false);

    public static readonly HSettingDef<string> add_permissions = HSettingDef<string>.Create(
        paramName: "add_permissions",
        getKind: null,
        canSet: false,
        possibleValues: null,
        isEnabled: false);

    public static readonly HSettingDef<bool> streaming_mode = HSettingDef<bool>.Create(
        paramName: "streaming_mode",
        getKind: null,
        canSet: false,
        possibleValues: null,
        isEnabled: false);

    private static readonly ReadOnlyCollection<HSettingDef> _definedOpenSettingsGeneric = new([num_buffers, install_driver, add_permissions, streaming_mode]);

    #endregion

    #endregion

    #region Methods

    public override HOpenScopeBase Open(HalconDeviceIdentifier device, HImageFormat imageFormat, IReadOnlyList<HSettingOpenBase> openSettings = null, IReadOnlyList<HSettingOpenBase> openSettingsGeneric = null, IReadOnlyList<SerializedDeviceSetting> serializedDeviceSettings = null)
    {
        // Only a null list gets the default; an empty list passed by the caller is used as it is,
        // so no buffer count is sent.
        openSettingsGeneric ??=
        [
            new HSettingOpen<long>(num_buffers,  20)
        ];

        return new HOpenScopeUSB3Vision(this, device, imageFormat, openSettingsGeneric, serializedDeviceSettings);
    }

    #endregion
}
