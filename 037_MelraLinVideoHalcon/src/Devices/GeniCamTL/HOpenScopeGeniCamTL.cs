/*
 * Describes the parameters of the HALCON GeniCamTL interface as typed setting definitions, then
 * opens a frame grabber on one device and hands the handle to the base class. The open call
 * receives generic parameters built from settings. After the base class has loaded settings, four
 * of them are picked from the list and exposed through the underrun, timestamp, incomplete-buffer
 * and volatile interfaces. Callback registration runs under SyncRoot. For device event kinds,
 * EventSelector and EventNotification are set first; the native pointer is then registered under
 * the given mutex, and the returned disposable clears it again under the same mutex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using System.Threading;
using HalconDotNet;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Extensions;
using MelraLin.Video.Halcon.Settings;
using MelraLin.Video.Halcon.Standards;

namespace MelraLin.Video.Halcon.Devices.GeniCamTL;

public sealed class HOpenScopeGeniCamTL : HOpenScopeBase, IHalconReportBufferUnderrun, IHalconBufferIncomplete, IHalconFrameTimestamping, IHalconVolatile
{
    /// <summary>
    /// Each definition pairs the parameter name HALCON uses with a GetKindEnum and, where given, a
    /// flag and the allowed values.
    /// </summary>
    public static readonly HSettingDef<string[]> available_callback_types =
        HSettingDef<string[]>.Create("available_callback_types", GetKindEnum.Dynamic);

    public static readonly HSettingDef<string[]> available_param_names =
        HSettingDef<string[]>.Create("available_param_names", GetKindEnum.Dynamic);

    public static readonly HSettingDef<long> bits_per_channel =
        HSettingDef<long>.Create("bits_per_channel", GetKindEnum.PreDefined, true, new long[] { -1, 8, 10, 12, 14, 16 });

    /// <summary>
    /// WhenSettingsLoaded exposes the loaded setting for this definition as IsBufferIncomplete.
    /// </summary>
    public static readonly HSettingDef<long> buffer_is_incomplete =
        HSettingDef<long>.Create("buffer_is_incomplete", GetKindEnum.Dynamic, false, HSettingDef.ZeroOne);
    /// <summary>
    /// WhenSettingsLoaded exposes the loaded setting for this definition as FrameTimeStamp.
    /// </summary>
    public static readonly HSettingDef<long> buffer_timestamp =
        HSettingDef<long>.Create("buffer_timestamp", GetKindEnum.Dynamic);

    public static readonly HSettingDef<string> camera_type =
        HSettingDef<string>.Create("camera_type", GetKindEnum.PreDefined);

    public static readonly HSettingDef<string> clear_buffer =
        HSettingDef<string>.Create("clear_buffer", GetKindEnum.PreDefined, true, HSettingDef.DisableEnable);

    public static readonly HSettingDef<string> color_space =
        HSettingDef<string>.Create("color_space", GetKindEnum.PreDefined, true, new[] { "gray", "raw", "rgb", "yuv" });

    public static readonly HSettingDef<string> device =
        HSettingDef<string>.Create("device", GetKindEnum.Dynamic);

    public static readonly HSettingDef<string> device_access =
        HSettingDef<string>.Create("device_access", GetKindEnum.Dynamic, false, new[] { "exclusive", "control", "read-only" });

    public static readonly HSettingDef<string> direct_connection =
        HSettingDef<string>.Create("direct_connection", GetKindEnum.PreDefined, false, HSettingDef.DisableEnable);

    public static readonly HSettingDef<string> field =
        HSettingDef<string>.Create("field", GetKindEnum.PreDefined);

    public static readonly HSettingDef<string[]> generic =
        HSettingDef<string[]>.Create("generic", GetKindEnum.PreDefined);

    public static readonly HSettingDef<long> grab_timeout =
        HSettingDef<long>.Create("grab_timeout", GetKindEnum.PreDefined, true);

    public static readonly HSettingDef<long> horizontal_resolution =
        HSettingDef<long>.Create("horizontal_resolution", GetKindEnum.PreDefined);

    public static readonly HSettingDef<long> image_available =
        HSettingDef<long>.Create("image_available", GetKindEnum.Dynamic, false, HSettingDef.ZeroOne);

    public static readonly HSettingDef<long> image_height =
        HSettingDef<long>.Create("image_height", GetKindEnum.PreDefined);

    public static readonly HSettingDef<long> image_width =
        HSettingDef<long>.Create("image_width", GetKindEnum.PreDefined);

    public static readonly HSettingDef<long> line_in =
        HSettingDef<long>.Create("line_in", GetKindEnum.PreDefined);

    public static readonly HSettingDef<string> name =
        HSettingDef<string>.Create("name", GetKindEnum.PreDefined);

    public static readonly HSettingDef<long> num_buffers =
        HSettingDef<long>.Create("num_buffers", GetKindEnum.PreDefined);

    public static readonly HSettingDef<long> num_buffers_await_delivery =
        HSettingDef<long>.Create("num_buffers_await_delivery", GetKindEnum.Dynamic);

    /// <summary>
    /// WhenSettingsLoaded exposes the loaded setting for this definition as TotalBufferUnderrun.
    /// </summary>
    public static readonly HSettingDef<long> num_buffers_underrun =
        HSettingDef<long>.Create("num_buffers_underrun", GetKindEnum.Dynamic);

    public static readonly HSettingDef<long> port =
        HSettingDef<long>.Create("port", GetKindEnum.PreDefined);

    public static readonly HSettingDef<long> raw_buffer_padding_bytes =
        HSettingDef<long>.Create("raw_buffer_padding_bytes", GetKindEnum.PreDefined);

    public static readonly HSettingDef<string> external_trigger =
        HSettingDef<string>.Create("external_trigger", GetKindEnum.PreDefined);

    public static readonly HSettingDef<string> raw_buffer_type =
        HSettingDef<string>.Create("raw_buffer_type", GetKindEnum.PreDefined, false, new[] { "image", "blob" });

    public static readonly HSettingDef<string> revision =
        HSettingDef<string>.Create("revision", GetKindEnum.PreDefined);

    public static readonly HSettingDef<string> split_param_values_into_dwords =
        HSettingDef<string>.Create("split_param_values_into_dwords", GetKindEnum.PreDefined, true, HSettingDef.DisableEnable);

    public static readonly HSettingDef<string> start_async_after_grab_async =
        HSettingDef<string>.Create("start_async_after_grab_async", GetKindEnum.PreDefined, true, HSettingDef.DisableEnable);

    public static readonly HSettingDef<long> start_column =
        HSettingDef<long>.Create("start_column", GetKindEnum.PreDefined);

    public static readonly HSettingDef<long> start_row =
        HSettingDef<long>.Create("start_row", GetKindEnum.PreDefined);

    public static readonly HSettingDef<long> streaming_mode =
        HSettingDef<long>.Create("streaming_mode", GetKindEnum.PreDefined, false, HSettingDef.ZeroOne);

    public static readonly HSettingDef<string> tl_displayname =
        HSettingDef<string>.Create("tl_displayname", GetKindEnum.Dynamic);

    public static readonly HSettingDef<string> tl_filename =
        HSettingDef<string>.Create("tl_filename", GetKindEnum.PreDefined);

    public static readonly HSettingDef<string> tl_id =
        HSettingDef<string>.Create("tl_id", GetKindEnum.Dynamic);

    public static readonly HSettingDef<string> tl_model =
        HSettingDef<string>.Create("tl_model", GetKindEnum.Dynamic);

    public static readonly HSettingDef<string> tl_pathname =
        HSettingDef<string>.Create("tl_pathname", GetKindEnum.PreDefined);

    public static readonly HSettingDef<long> vertical_resolution =
        HSettingDef<long>.Create("vertical_resolution", GetKindEnum.PreDefined);

    public static readonly HSettingDef<long> delay_after_stop =
        HSettingDef<long>.Create("delay_after_stop", GetKindEnum.PreDefined, true);

    /// <summary>
    /// do_abort_grab and do_write_configuration are the only definitions created with
    /// GetKindEnum.No.
    /// </summary>
    public static readonly HSettingDef<long> do_abort_grab =
        HSettingDef<long>.Create("do_abort_grab", GetKindEnum.No, true);

    public static readonly HSettingDef<string> do_write_configuration =
        HSettingDef<string>.Create("do_write_configuration", GetKindEnum.No, true);

    public static readonly HSettingDef<string[]> workarounds =
        HSettingDef<string[]>.Create("workarounds", GetKindEnum.PreDefined);

    /// <summary>
    /// The @ prefix only escapes the C# keyword; the name passed to Create is plain "volatile", and
    /// WhenSettingsLoaded exposes this setting as Volatile.
    /// </summary>
    public static readonly HSettingDef<string> @volatile =
        HSettingDef<string>.Create("volatile", GetKindEnum.PreDefined, true, HSettingDef.DisableEnable);

    /// <summary>
    /// Lists every static definition declared above, in the same order, whatever its GetKindEnum.
    /// Each instance builds its own list. Derived-class initializers run before the base
    /// constructor, so the list is already filled while the base constructor runs.
    /// </summary>
    public override System.Collections.ObjectModel.ReadOnlyCollection<HSettingDef> SettingsPredefined { get; } = new System.Collections.ObjectModel.ReadOnlyCollection<HSettingDef>(new List<HSettingDef>
    {
        available_callback_types,
        available_param_names,
        bits_per_channel,
        buffer_is_incomplete,
        buffer_timestamp,
        camera_type,
        clear_buffer,
        color_space,
        device,
        device_access,
        direct_connection,
        field,
        generic,
        grab_timeout,
        horizontal_resolution,
        image_available,
        image_height,
        image_width,
        line_in,
        name,
        num_buffers,
        num_buffers_await_delivery,
        num_buffers_underrun,
        port,
        raw_buffer_padding_bytes,
        external_trigger,
        raw_buffer_type,
        revision,
        split_param_values_into_dwords,
        start_async_after_grab_async,
        start_column,
        start_row,
        streaming_mode,
        tl_displayname,
        tl_filename,
        tl_id,
        tl_model,
        tl_pathname,
        vertical_resolution,
        delay_after_stop,
        do_abort_grab,
        do_write_configuration,
        workarounds,
        @volatile
    });

    /// <summary>
    /// The base constructor runs before any handle exists, and the device is opened inside this
    /// constructor. If OpenFramegrabber throws, no scope object is returned.
    /// </summary>
    public HOpenScopeGeniCamTL(HalconFrameGrabberGeniCamTL frameGrabber, HalconDeviceIdentifier device, HImageFormat imageFormat, IEnumerable<HSettingOpenBase>? genericSettings = null, IReadOnlyList<SerializedDeviceSetting>? serializedDeviceSettings = null) : base(frameGrabber, imageFormat, serializedDeviceSettings)
    {
        // The generic tuple has to exist before opening, because it is an argument of
        // OpenFramegrabber itself.
        HTuple generic = ConstructGeneric(genericSettings);

        // Arguments follow HALCON's open_framegrabber order: the interface name; horizontal and
        // vertical resolution, image width and height, start row and start column, all 0; field
        // "default"; bits per channel and color space from imageFormat; generic; external trigger
        // and camera type "default"; the device identifier; then port and line in as -1.
        HOperatorSet.OpenFramegrabber(
            frameGrabber.InterfaceType.ToString(),
            0, 0, 0, 0, 0, 0,
            "default",
            imageFormat.ColorBits,
            imageFormat.ColorSpace.ToString(),
            generic,
            "default", "default",
            device.Identifier,
            -1, -1, out HTuple acqHandle
        );

        // Hands the newly opened handle to the base class.
        WhenOpened(acqHandle);
    }

    protected override void WhenSettingsLoaded(List<HSetting> settings)
    {
        base.WhenSettingsLoaded(settings);
        // Each lookup takes the first loaded setting whose Def equals the static definition. If
        // none matches, the property is left null. If the match is a different setting type, the
        // cast throws InvalidCastException.
        TotalBufferUnderrun = (HSettingNumeric<long>)settings.FirstOrDefault(v => v.Def.Equals(num_buffers_underrun))!;
        FrameTimeStamp = (HSettingNumeric<long>)settings.FirstOrDefault(v => v.Def.Equals(buffer_timestamp))!;
        IsBufferIncomplete = (HSettingNumeric<long>)settings.FirstOrDefault(v => v.Def.Equals(buffer_is_incomplete))!;
        Volatile = (HSetting<string>)settings.FirstOrDefault(v => v.Def.Equals(@volatile))!;
    }

    /// <summary>
    /// These four properties stay null until WhenSettingsLoaded has run; they are what the
    /// implemented interfaces expose.
    /// </summary>
    public HSettingNumeric<long> TotalBufferUnderrun { get; private set; }

    public HSettingNumeric<long> FrameTimeStamp { get; private set; }

    public HSettingNumeric<long> IsBufferIncomplete { get; private set; }

    public HSetting<string> Volatile { get; private set; }

    public override string GetVideoSourceName()
    {
        // Reads DeviceVendorName and DeviceModelName from the open device and joins them with one
        // space: vendor "V" and model "M" give "V M".
        return (string)(AcqHandle.GetParam(GenApiSFNC.DeviceVendorName.ToString()) + " " + AcqHandle.GetParam(GenApiSFNC.DeviceModelName.ToString()));
    }

    public override IDisposable RegisterCallbackType(HTuple acqHandle, HCallbackTypes callback, HalconAPI.HFramegrabberCallback callbackDelegate, HMutex mutex)
    {
        using Lock.Scope _ = SyncRoot.EnterScope();

        // Kinds outside the four cases handled by IsDeviceSpecificCallback, such as ExposureStart,
        // throw ArgumentOutOfRangeException here, before any parameter or callback is set.
        if (IsDeviceSpecificCallback(callback))
        {
            // EventSelector must name the event, for example "ExposureEnd", before
            // EventNotification is written, because that parameter applies to the selected event.
            HOperatorSet.SetFramegrabberParam(acqHandle, "EventSelector", callback.ToString());
            try
            {
                // Sets EventNotification to index 1 of its allowed values. If reading the list or
                // applying that entry throws a HalconException, the literal "On" is set instead. A
                // failure while setting EventSelector is not caught.
                HOperatorSet.GetFramegrabberParam(acqHandle, "EventNotification_values", out HTuple eventNotification_values);
                HOperatorSet.SetFramegrabberParam(acqHandle, "EventNotification", eventNotification_values.TupleSelect(1).ToString());
            }
            catch (HalconException)
            {
                HOperatorSet.SetFramegrabberParam(acqHandle, "EventNotification", "On");
            }
        }

        // The function pointer does not keep callbackDelegate alive. The caller must keep the
        // delegate referenced for as long as the callback stays registered, or the garbage
        // collector may reclaim it.
        var @delegate = Marshal.GetFunctionPointerForDelegate(callbackDelegate);
        var @type = callback;

        // The mutex is held only around the native registration call, and finally releases it even
        // if that call throws.
        IDisposable @lock = mutex.CreateDisposableLock();
        try
        {
            // The enum value is passed as the user context, so transfer_end arrives as 2 and
            // ExposureEnd as 4.
            HOperatorSet.SetFramegrabberCallback(acqHandle, callback.ToString(), @delegate, (int)type);
        }
        finally
        {
            @lock?.Dispose();
        }

        // Disposing unregisters the callback by setting pointer and context to 0 under the same
        // mutex. EventSelector and EventNotification keep the values set above.
        return Disposable.Create(() =>
        {
            using (mutex.CreateDisposableLock())
            {
                HOperatorSet.SetFramegrabberCallback(acqHandle, callback.ToString(), 0, 0);
            }
        });
    }

    /// <summary>
    /// Returns false for HALCON's own callback kinds and true for ExposureEnd, which needs event
    /// notification switched on first. OTHER, ExposureStart, FrameBurstStart and EventOverrun
    /// throw.
    /// </summary>
    private bool IsDeviceSpecificCallback(HCallbackTypes callback)
    {
        return callback switch
        {
            HCallbackTypes.callback_queue_overflow
                or HCallbackTypes.transfer_end
                or HCallbackTypes.device_lost => false,
            HCallbackTypes.ExposureEnd => true,
            _ => throw new ArgumentOutOfRangeException(nameof(callback))
        };
    }
}
