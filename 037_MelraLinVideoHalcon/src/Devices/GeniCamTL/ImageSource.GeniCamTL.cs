using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using MelraLin.Video.Halcon.Settings;
using Microsoft.Win32.SafeHandles;

namespace MelraLin.Video.Halcon.Devices.GeniCamTL;

/// <summary>
/// GenICamTL frameGrabber
/// </summary>
public sealed class HalconFrameGrabberGeniCamTL : HalconFrameGrabberBase
{
    /// <summary>
    /// Always empty: this grabber defines no interface-specific open settings, so every option it
    /// accepts is listed in DefinedOpenSettingsGeneric.
    /// </summary>
    public override IReadOnlyCollection<HSettingDef> DefinedOpenSettings
    {
        get;
    } = new List<HSettingDef>();

    /// <summary>
    /// The interface type is handed to the base class unchanged and no settings are validated here.
    /// </summary>
    public HalconFrameGrabberGeniCamTL(HFrameGrabberInterfaceType interfaceType) : base(interfaceType)
    {
    }

    /// <summary>
    /// Returns one static collection shared by every instance. Static field initializers run in
    /// textual order, so _definedOpenSettingsGeneric must stay declared below the five setting
    /// fields it lists. If it moved above them, it would capture null entries. The //0 to //4
    /// markers give each setting's position, so keep them in step when adding or reordering
    /// entries.
    /// </summary>
    public override IReadOnlyCollection<HSettingDef> DefinedOpenSettingsGeneric => _definedOpenSettingsGeneric;

    /// <summary>
    /// Each call creates a new scope for the given device and image format, using the generic and
    /// serialized settings.
    /// </summary>
    public override HOpenScopeBase Open(HalconDeviceIdentifier device,
                                        HImageFormat imageFormat,
                                        IReadOnlyList<HSettingOpenBase>? openSettings = null,
                                        IReadOnlyList<HSettingOpenBase>? openSettingsGeneric = null,
                                        IReadOnlyList<SerializedDeviceSetting>? serializedDeviceSettings = null)
    {
        // The scope receives this grabber as its owner, plus openSettingsGeneric and
        // serializedDeviceSettings exactly as passed, including null. Only the generic list is
        // forwarded, which matches the empty DefinedOpenSettings above.
        return new HOpenScopeGeniCamTL(this, device, imageFormat, openSettingsGeneric, serializedDeviceSettings);
    }

    /// <summary>
    /// The amount of buffers used internally by the framegrabber. A high value increases memory consumption while a
    /// low value increases the chance of losing frames.
    /// </summary>
    /// <remarks>
    /// HALCON does not support enumerating value range.Supported range depends on the used camera and operating system.
    /// </remarks>
    /// <Default>10</Default>
    public static readonly HSettingDef<long> num_buffers = HSettingDef<long>.Create("num_buffers");

    /// <summary>
    /// Access parameter as defined by GenCP.
    /// </summary>
    /// <remarks>
    /// "Exclusive" - Open in exclusive read/write mode. If the device is already opened an error will be returned.
    /// "ExclusiveWithSwitch" - Open in exclusive read/write mode. If the device is already opened and was opened using
    /// the default access, it will be closed and reopened.
    /// "ExclusiveWithInterfaceSwitch" - Open in exclusive read/write mode. If the device is already opened and was
    /// opened using the default access, it will be closed and reopened. Furthermore, all other open devices from the
    /// same interface will be closed, too.
    /// "ControlWithSwitch" - Open in control mode. If the device is already opened and was opened using the default
    /// access, it will be closed and reopened.
    /// "ControlWithInterfaceSwitch" - Open in control mode. If the device is already opened and was opened using the
    /// default access, it will be closed and reopened. Furthermore, all other open devices from the same interface
    /// will be closed, too.
    /// </remarks>
    /// <Default>"Exclusive"</Default>
    public static readonly HSettingDef<string> device_access = HSettingDef<string>.Create("device_access");

    /// <summary>
    /// Skip the device identification via IDs and open the device with the corresponding IP address.
    /// </summary>
    /// <remarks>
    /// Only useful in combination with GigE Vision devices.
    /// </remarks>
    /// <Default>"true"</Default>
    public static readonly HSettingDef<string> direct_connection = HSettingDef<string>.Create("direct_connection");

    /// <summary>
    /// Use the streaming mode of the StreamGrabber if available.
    /// </summary>
    /// <Default>false</Default>
    public static readonly HSettingDef<bool> streaming_mode = HSettingDef<bool>.Create("streaming_mode");

    /// <summary>
    /// Activate camera-specific workarounds.
    /// </summary>
    /// <remarks>
    /// Possible values are "maximum_bandwidth" for bandwidth specific workarounds and "buffer_handling" for buffer
    /// handling specific workarounds. The default value of the workaround is camera specific and can be activated or
    /// deactivated using this generic parameter. Known workarounds can be found in the chapter GenICamTL.
    /// </remarks>
    /// <Default>[]</Default>
    public static readonly HSettingDef<string[]> workarounds = HSettingDef<string[]>.Create("workarounds");

    // ReSharper disable once HeapView.BoxingAllocation
    private static readonly ReadOnlyCollection<HSettingDef> _definedOpenSettingsGeneric =
        new(
            [
                num_buffers, //0
                device_access, //1
                direct_connection, //2
                streaming_mode, //3
                workarounds //4
            ]
        );
}
