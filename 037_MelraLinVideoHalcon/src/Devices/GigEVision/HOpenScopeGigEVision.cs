/*
 * Opens a GigEVision camera through the Halcon frame-grabber interface and exposes its parameters
 * as typed settings. The constructor builds the generic tuple, passes it to OpenFramegrabber and
 * gives the resulting handle to WhenOpened. Later, WhenSettingsLoaded picks three specific
 * settings out of the loaded list, matching each by its static definition. RegisterCallbackType
 * connects native Halcon callbacks to a managed delegate under SyncRoot and the caller's mutex,
 * and returns a disposable that removes the callback again. The large static block declares one
 * HSettingDef per frame-grabber parameter and gathers them into the read-only list returned by
 * SettingsPredefined.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using System.Threading;
using HalconDotNet;
using MelraLin.Video.Halcon.Extensions;
using MelraLin.Video.Halcon.Settings;
using MelraLin.Video.Halcon.Standards;
using ArgumentOutOfRangeException = System.ArgumentOutOfRangeException;

namespace MelraLin.Video.Halcon.Devices.GigEVision;

/// <summary>
/// Besides the base behaviour, it implements the buffer-incomplete, frame-timestamp and volatile
/// interfaces by exposing the matching settings as properties, which stay null until settings are
/// loaded.
/// </summary>
public sealed class HOpenScopeGigEVision : HOpenScopeBase, IHalconBufferIncomplete, IHalconFrameTimestamping, IHalconVolatile
{
    /// <summary>
    /// Every nullable resolution and region-of-interest argument that is null is sent to Halcon as
    /// 0. The interface decides what 0 means.
    /// </summary>
    public HOpenScopeGigEVision( HalconFrameGrabberGigEVision frameGrabber, HalconDeviceIdentifier device,
        HImageFormat imageFormat, long? horizontalResolution, long? verticalResolution, long? imageHeight, long? imageWidth, long? startRow, long? startCol, //region of interest 
        IEnumerable<HSettingOpenBase> genericSettings = null, IReadOnlyList<SerializedDeviceSetting> serializedDeviceSettings = null ) : base( frameGrabber, imageFormat, serializedDeviceSettings )
    {
        // The generic settings are converted before the device is opened, because Halcon only
        // accepts them as an argument to OpenFramegrabber.
        HTuple genericTuple = ConstructGeneric( genericSettings );

        // Arguments follow Halcon's positional order: interface name, horizontal and vertical
        // resolution, width, height, start row, start column, field, bits per channel, colour
        // space, generic, external trigger, camera type, device, port and line in. Width is passed
        // before height here, even though the constructor lists height first. The interface name
        // is the enum member's name, and the colour space is also passed as an enum name. The
        // trailing -1 values fill the port and line-in positions.
        HOperatorSet.OpenFramegrabber(
            frameGrabber.InterfaceType.ToString(), horizontalResolution ?? 0, verticalResolution ?? 0, 
            imageWidth ?? 0, imageHeight ?? 0, 
            startRow ?? 0, startCol ?? 0, "default", imageFormat.ColorBits, imageFormat.ColorSpace.ToString(), 
            genericTuple, "default", "default", device.Identifier, -1,-1, out HTuple framegrabberHandle);

        // The handle is given to the base class only after a successful open. If OpenFramegrabber
        // throws, WhenOpened is never reached.
        WhenOpened( framegrabberHandle );
    }
    
    /// <summary>
    /// Runs the base loading first and then looks up three settings by their static definitions.
    /// FirstOrDefault returns null when no loaded setting matches, so the property becomes null
    /// rather than throwing. A match of a different setting type would fail the cast with
    /// InvalidCastException.
    /// </summary>
    protected override void WhenSettingsLoaded( List<HSetting> settings)
    {
        base.WhenSettingsLoaded( settings );

        // Matched through GtlBufferTimestamp and exposed through the frame-timestamping interface.
        FrameTimeStamp = (HSettingNumeric<long>)settings.FirstOrDefault( v => v.Def.Equals( GtlBufferTimestamp ) );
        // Matched through GtlBufferIncomplete, whose value range is declared as zero or one.
        IsBufferIncomplete = (HSettingNumeric<long>)settings.FirstOrDefault( v => v.Def.Equals( GtlBufferIncomplete ) );
        // The field is written as @volatile because volatile is a C# keyword. Its setting name is
        // "volatile".
        Volatile = (HSetting<string>)settings.FirstOrDefault( v => v.Def.Equals( @volatile ) );
    }
    /// <summary>
    /// Null until WhenSettingsLoaded has run, or if no loaded setting matches GtlBufferTimestamp.
    /// </summary>
    public HSettingNumeric<long> FrameTimeStamp { get; private set; }
    /// <summary>
    /// Null until WhenSettingsLoaded has run, or if no loaded setting matches GtlBufferIncomplete.
    /// </summary>
    public HSettingNumeric<long> IsBufferIncomplete { get; private set; }
    public HSetting<string> Volatile { get; private set; }
    /// <summary>
    /// Returns the one static collection, so every instance reports the same definitions.
    /// </summary>
    public override ReadOnlyCollection<HSettingDef> SettingsPredefined => _settingsPredefined;

    /// <summary>
    /// Reads the vendor and model names from the open handle and joins them with a single space.
    /// With a vendor "A" and a model "B", the result is "A B".
    /// </summary>
    public override string GetVideoSourceName() => AcqHandle.GetParam(nameof(GenApiSFNC.DeviceVendorName)) + " " + AcqHandle.GetParam(nameof(GenApiSFNC.DeviceModelName));
    /// <summary>
    /// The whole registration runs while holding SyncRoot. The scoped lock is also released if
    /// IsDeviceSpecificCallback throws for an unhandled callback type.
    /// </summary>
    public override IDisposable RegisterCallbackType( HTuple acqHandle, HCallbackTypes callback, HalconAPI.HFramegrabberCallback callbackDelegate, HMutex mutex )
    {
        // The lock comes from EnterScope and is released when the method returns, including on an
        // exception.
        using var syncLock = SyncRoot.EnterScope();

        // Only ExposureEnd takes this branch. The other supported types go straight to installing
        // the callback.
        if( IsDeviceSpecificCallback( callback ) )
        {
            //| Es, gibt device-spezifische Events, zu denen die Framegrabber-Instanz
            //| zunächst eingestellt werden muss.
            HOperatorSet.SetFramegrabberParam( acqHandle, "EventSelector", callback.ToString() );
            // The second entry of the device's EventNotification value list is chosen as the value
            // to set. If reading the list or setting it raises a HalconException, the plain "On"
            // value is set instead.
            try
            {
                //| Ins Event von der Kamera registrieren
                HOperatorSet.GetFramegrabberParam( acqHandle, "EventNotification_values", out HTuple eventNotificationValues );
                // TupleSelect(1) uses a zero-based index. A list with a single entry makes this
                // call fail, which leads into the catch.
                HOperatorSet.SetFramegrabberParam( acqHandle, "EventNotification",
                    eventNotificationValues.TupleSelect( 1 ).ToString() );
            }
            catch( HalconException )
            {
                // An exception here is not caught, and it leaves EventSelector already switched to
                // this callback.
                HOperatorSet.SetFramegrabberParam( acqHandle, "EventNotification", "On" );
            }
        }

        //| Der Framegrabber-Operator erhält die Adresse des übergebenen Delegates.
        //| Ist das Callback-Event eingetroffen, wird dieser von Halcon aufgerufen.
        nint functionPtrPart = Marshal.GetFunctionPointerForDelegate( callbackDelegate );
        // The caller's mutex guards the Halcon callback table, both here and in the disposal
        // below.
        using( mutex.CreateDisposableLock()  )
        {
            // The callback's numeric enum value is passed as the user context, so a shared native
            // handler can tell which event fired.
            HOperatorSet.SetFramegrabberCallback( acqHandle, callback.ToString(), functionPtrPart, ( int )callback );
        }
        // Disposing the result removes the callback. It does not take SyncRoot and does not change
        // EventSelector or EventNotification.
        return Disposable.Create( () =>
        {
            using( mutex.CreateDisposableLock() )
            {

                // A zero pointer and a zero context unregister this callback type on the handle.
                HOperatorSet.SetFramegrabberCallback( acqHandle, callback.ToString(), 0, 0 );
            }
        } );
    }

    /// <summary>
    /// Every enum value needs an explicit arm here. A value without one throws
    /// ArgumentOutOfRangeException before any Halcon call is made, so adding a new callback type
    /// means adding it to this mapping.
    /// </summary>
    private bool IsDeviceSpecificCallback( HCallbackTypes callback ) => callback switch
    {
        HCallbackTypes.ExposureStart => false,
        HCallbackTypes.FrameBurstStart => false,
        HCallbackTypes.EventOverrun => false,
        HCallbackTypes.ExposureEnd => true,
        _ => throw new ArgumentOutOfRangeException( nameof( callback ) )
    };

    /// <summary>
    /// Each definition takes its parameter name from nameof of its own field. Renaming a field
    /// therefore changes the name used for that parameter. The second argument sorts each parameter
    /// into Dynamic, PreDefined or No.
    /// </summary>
    public static readonly HSettingDef<string> DeviceID = HSettingDef<string>.Create(nameof(DeviceID), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string> DeviceModelName = HSettingDef<string>.Create(nameof(DeviceModelName), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string> DeviceVendorName = HSettingDef<string>.Create(nameof(DeviceVendorName), GetKindEnum.Dynamic);
    public static readonly HSettingDef<long> GenApiCNodeMapRefPtr = HSettingDef<long>.Create(nameof(GenApiCNodeMapRefPtr), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string> GevCurrentIPAddress = HSettingDef<string>.Create(nameof(GevCurrentIPAddress), GetKindEnum.Dynamic);
    /// <summary>
    /// The optional third and fourth arguments set a boolean flag and, where given, the list of
    /// values the setting allows.
    /// </summary>
    public static readonly HSettingDef<long> GevCurrentIPConfigurationPersistent = HSettingDef<long>.Create(nameof(GevCurrentIPConfigurationPersistent), GetKindEnum.Dynamic, true);
    /// <summary>
    /// Limited to HSettingDef.ZeroOne, the same value set used by the other on/off numeric settings
    /// in this class.
    /// </summary>
    public static readonly HSettingDef<long> GevCurrentIPConfigurationDHCP = HSettingDef<long>.Create(nameof(GevCurrentIPConfigurationDHCP), GetKindEnum.Dynamic, true, HSettingDef.ZeroOne);
    public static readonly HSettingDef<long> GevCurrentIPConfigurationPersistentIP = HSettingDef<long>.Create(nameof(GevCurrentIPConfigurationPersistentIP), GetKindEnum.Dynamic, true, HSettingDef.ZeroOne);
    public static readonly HSettingDef<long> GevSupportedIPConfigurationDHCP = HSettingDef<long>.Create(nameof(GevSupportedIPConfigurationDHCP), GetKindEnum.Dynamic, true);
    public static readonly HSettingDef<long> GevSupportedIPConfigurationPersistentIP = HSettingDef<long>.Create(nameof(GevSupportedIPConfigurationPersistentIP), GetKindEnum.Dynamic, true);
    public static readonly HSettingDef<long> GevPersistentGateway = HSettingDef<long>.Create(nameof(GevPersistentGateway), GetKindEnum.Dynamic, true);
    public static readonly HSettingDef<long> GevPersistentDefaultGateway = HSettingDef<long>.Create(nameof(GevPersistentDefaultGateway), GetKindEnum.Dynamic, true);
    public static readonly HSettingDef<long> GevPersistentIPAddress = HSettingDef<long>.Create(nameof(GevPersistentIPAddress), GetKindEnum.Dynamic, true);
    public static readonly HSettingDef<long> GevPersistentSubnetMask = HSettingDef<long>.Create(nameof(GevPersistentSubnetMask), GetKindEnum.Dynamic, true);
    public static readonly HSettingDef<long> GevSCPSPacketSize = HSettingDef<long>.Create(nameof(GevSCPSPacketSize), GetKindEnum.Dynamic, true);
    public static readonly HSettingDef<string> GtlAcquisitionEngine = HSettingDef<string>.Create(nameof(GtlAcquisitionEngine), GetKindEnum.Dynamic);
    public static readonly HSettingDef<long> GtlBlockID = HSettingDef<long>.Create(nameof(GtlBlockID), GetKindEnum.Dynamic);
    /// <summary>
    /// The first PreDefined definition with the flag set to true. The following network and buffer
    /// tuning parameters mostly share that combination.
    /// </summary>
    public static readonly HSettingDef<long> GtlBlockTimeout = HSettingDef<long>.Create(nameof(GtlBlockTimeout), GetKindEnum.PreDefined, true);
    /// <summary>
    /// This numeric-looking parameter is declared as a string, so its allowed values are the
    /// strings "1" and "2".
    /// </summary>
    public static readonly HSettingDef<string> GtlBufferHandlingMode = HSettingDef<string>.Create(nameof(GtlBufferHandlingMode), GetKindEnum.PreDefined, true, new[] { "1", "2" });
    /// <summary>
    /// Used by WhenSettingsLoaded to find the setting behind IsBufferIncomplete.
    /// </summary>
    public static readonly HSettingDef<long> GtlBufferIncomplete = HSettingDef<long>.Create(nameof(GtlBufferIncomplete), GetKindEnum.Dynamic, false, HSettingDef.ZeroOne);
    /// <summary>
    /// Used by WhenSettingsLoaded to find the setting behind FrameTimeStamp.
    /// </summary>
    public static readonly HSettingDef<long> GtlBufferTimestamp = HSettingDef<long>.Create(nameof(GtlBufferTimestamp), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string> GtlCurrentIPAddress = HSettingDef<string>.Create(nameof(GtlCurrentIPAddress), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string> GtlDeviceMACAddress = HSettingDef<string>.Create(nameof(GtlDeviceMACAddress), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string> GtlDeviceUniqueName = HSettingDef<string>.Create(nameof(GtlDeviceUniqueName), GetKindEnum.Dynamic);
    public static readonly HSettingDef<long> GtlDisableAutomaticTestPackets = HSettingDef<long>.Create(nameof(GtlDisableAutomaticTestPackets), GetKindEnum.Dynamic, false, HSettingDef.ZeroOne);
    public static readonly HSettingDef<string> GtlDisplayName = HSettingDef<string>.Create(nameof(GtlDisplayName), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string> GtlFileName = HSettingDef<string>.Create(nameof(GtlFileName), GetKindEnum.Dynamic);
    public static readonly HSettingDef<long> GtlForceSocketDriver = HSettingDef<long>.Create(nameof(GtlForceSocketDriver), GetKindEnum.Dynamic, false, HSettingDef.ZeroOne);
    public static readonly HSettingDef<long> GtlGVCPRetries = HSettingDef<long>.Create(nameof(GtlGVCPRetries), GetKindEnum.PreDefined, true);
    public static readonly HSettingDef<long> GtlGVCPTimeout = HSettingDef<long>.Create(nameof(GtlGVCPTimeout), GetKindEnum.PreDefined, true);
    /// <summary>
    /// Declared as a string with the DisableEnable value set, unlike the ZeroOne on/off settings
    /// declared as long.
    /// </summary>
    public static readonly HSettingDef<string> GtlGVSPDiscardIncompleteBuffers = HSettingDef<string>.Create(nameof(GtlGVSPDiscardIncompleteBuffers), GetKindEnum.PreDefined, true, HSettingDef.DisableEnable);
    public static readonly HSettingDef<string> GtlGVSPDynamicPacketTrailer = HSettingDef<string>.Create(nameof(GtlGVSPDynamicPacketTrailer), GetKindEnum.PreDefined,true, HSettingDef.DisableEnable);
    public static readonly HSettingDef<long> GtlGVSPInterpacketDelay = HSettingDef<long>.Create(nameof(GtlGVSPInterpacketDelay), GetKindEnum.PreDefined, true);
    public static readonly HSettingDef<long> GtlGVSPPacketTimeout = HSettingDef<long>.Create(nameof(GtlGVSPPacketTimeout), GetKindEnum.PreDefined, true);
    public static readonly HSettingDef<long> GtlGVSPReceivedPackets = HSettingDef<long>.Create(nameof(GtlGVSPReceivedPackets), GetKindEnum.Dynamic);
    public static readonly HSettingDef<long> GtlGVSPResendWait = HSettingDef<long>.Create(nameof(GtlGVSPResendWait), GetKindEnum.PreDefined, true);
    public static readonly HSettingDef<long> GtlGVSPResends = HSettingDef<long>.Create(nameof(GtlGVSPResends), GetKindEnum.PreDefined, true);
    public static readonly HSettingDef<long> GtlGVSPResendsRequested = HSettingDef<long>.Create(nameof(GtlGVSPResendsRequested), GetKindEnum.Dynamic);
    public static readonly HSettingDef<long> GtlIncompleteBuffers = HSettingDef<long>.Create(nameof(GtlIncompleteBuffers), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string> GtlInterfaceID = HSettingDef<string>.Create(nameof(GtlInterfaceID), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string> GtlModelName = HSettingDef<string>.Create(nameof(GtlModelName), GetKindEnum.Dynamic);
    public static readonly HSettingDef<long> GtlNumBuffers = HSettingDef<long>.Create(nameof(GtlNumBuffers), GetKindEnum.PreDefined);
    public static readonly HSettingDef<string> GtlPathName = HSettingDef<string>.Create(nameof(GtlPathName), GetKindEnum.Dynamic);
    public static readonly HSettingDef<long> GtlPortPtr = HSettingDef<long>.Create(nameof(GtlPortPtr), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string> GtlSerialNumber = HSettingDef<string>.Create(nameof(GtlSerialNumber), GetKindEnum.Dynamic);
    public static readonly HSettingDef<long> GtlSupportedIPConfigurationDHCP = HSettingDef<long>.Create(nameof(GtlSupportedIPConfigurationDHCP), GetKindEnum.PreDefined, false, HSettingDef.ZeroOne);
    public static readonly HSettingDef<long> GtlSupportedIPConfigurationPersistent = HSettingDef<long>.Create(nameof(GtlSupportedIPConfigurationPersistent), GetKindEnum.PreDefined, false, HSettingDef.ZeroOne);
    public static readonly HSettingDef<string> GtlTLType = HSettingDef<string>.Create(nameof(GtlTLType), GetKindEnum.Dynamic);
    public static readonly HSettingDef<long> GtlUseCameraPacketSize = HSettingDef<long>.Create(nameof(GtlUseCameraPacketSize), GetKindEnum.PreDefined,false, HSettingDef.ZeroOne);
    public static readonly HSettingDef<string> GtlVendorName = HSettingDef<string>.Create(nameof(GtlVendorName), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string> GtlVersion = HSettingDef<string>.Create(nameof(GtlVersion), GetKindEnum.Dynamic);
    /// <summary>
    /// These list-valued parameters are typed as string arrays.
    /// </summary>
    public static readonly HSettingDef<string[]> available_callback_types = HSettingDef<string[]>.Create(nameof(available_callback_types), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string[]> available_param_descriptions = HSettingDef<string[]>.Create(nameof(available_param_descriptions), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string[]> available_param_names = HSettingDef<string[]>.Create(nameof(available_param_names), GetKindEnum.Dynamic);
    /// <summary>
    /// Allowed values are -1, 8, 10, 12, 14 and 16. The constructor already sends
    /// imageFormat.ColorBits in this parameter's position when opening the device.
    /// </summary>
    public static readonly HSettingDef<long> bits_per_channel = HSettingDef<long>.Create(nameof(bits_per_channel), GetKindEnum.PreDefined,true,new long[] { -1L, 8L, 10L, 12, 14, 16 });
    public static readonly HSettingDef<long> callback_timeout = HSettingDef<long>.Create(nameof(callback_timeout), GetKindEnum.PreDefined, true);
    public static readonly HSettingDef<string> camera_type = HSettingDef<string>.Create(nameof(camera_type), GetKindEnum.PreDefined);
    public static readonly HSettingDef<string> clear_buffer = HSettingDef<string>.Create(nameof(clear_buffer), GetKindEnum.PreDefined,true, HSettingDef.DisableEnable );
    /// <summary>
    /// Allowed values are the four strings gray, raw, rgb and yuv. At open time, the constructor
    /// sends the name of imageFormat.ColorSpace in this position.
    /// </summary>
    public static readonly HSettingDef<string> color_space = HSettingDef<string>.Create(nameof(color_space), GetKindEnum.PreDefined,true, new[] { "gray", "raw", "rgb", "yuv" });
    public static readonly HSettingDef<long> delay_after_stop = HSettingDef<long>.Create(nameof(delay_after_stop), GetKindEnum.PreDefined,true);
    public static readonly HSettingDef<string> device = HSettingDef<string>.Create(nameof(device),GetKindEnum.Dynamic);
    /// <summary>
    /// Corresponds to the generic tuple that the constructor builds from genericSettings.
    /// </summary>
    public static readonly HSettingDef<string[]> generic = HSettingDef<string[]>.Create(nameof(generic), GetKindEnum.PreDefined);
    public static readonly HSettingDef<long> grab_timeout = HSettingDef<long>.Create(nameof(grab_timeout), GetKindEnum.PreDefined,true);
    public static readonly HSettingDef<long> horizontal_resolution = HSettingDef<long>.Create(nameof(horizontal_resolution), GetKindEnum.PreDefined);
    public static readonly HSettingDef<long> image_available = HSettingDef<long>.Create(nameof(image_available), GetKindEnum.Dynamic, false, HSettingDef.ZeroOne);
    public static readonly HSettingDef<long> image_height = HSettingDef<long>.Create(nameof(image_height), GetKindEnum.PreDefined,true);
    public static readonly HSettingDef<long> image_width = HSettingDef<long>.Create(nameof(image_width), GetKindEnum.PreDefined,true);
    public static readonly HSettingDef<long> line_in = HSettingDef<long>.Create(nameof(line_in), GetKindEnum.PreDefined);
    public static readonly HSettingDef<long> max_num_queued_callbacks = HSettingDef<long>.Create(nameof(max_num_queued_callbacks), GetKindEnum.Dynamic, true);
    public static readonly HSettingDef<string> name = HSettingDef<string>.Create(nameof(name), GetKindEnum.PreDefined);
    public static readonly HSettingDef<long> num_queued_callbacks = HSettingDef<long>.Create(nameof(num_queued_callbacks), GetKindEnum.Dynamic);
    public static readonly HSettingDef<string[]> parameters_hidden = HSettingDef<string[]>.Create(nameof(parameters_hidden), GetKindEnum.Dynamic,true);
    public static readonly HSettingDef<long> port = HSettingDef<long>.Create(nameof(port) , GetKindEnum.PreDefined);
    public static readonly HSettingDef<string> revision = HSettingDef<string>.Create(nameof(revision), GetKindEnum.PreDefined);
    public static readonly HSettingDef<string> start_async_after_grab_async = HSettingDef<string>.Create(nameof(start_async_after_grab_async), GetKindEnum.PreDefined,true, HSettingDef.DisableEnable );
    public static readonly HSettingDef<long> start_column = HSettingDef<long>.Create(nameof(start_column), GetKindEnum.PreDefined,true);
    public static readonly HSettingDef<long> start_row = HSettingDef<long>.Create( nameof(start_row), GetKindEnum.PreDefined,true);
    public static readonly HSettingDef<long> vertical_resolution = HSettingDef<long>.Create(nameof(vertical_resolution), GetKindEnum.PreDefined);
    public static readonly HSettingDef<string> @volatile = HSettingDef<string>.Create(nameof(@volatile), GetKindEnum.PreDefined,true, HSettingDef.DisableEnable);
    /// <summary>
    /// The four do_ parameters use GetKindEnum.No, setting them apart from the Dynamic and
    /// PreDefined ones above.
    /// </summary>
    public static readonly HSettingDef<long> do_abort_grab = HSettingDef<long>.Create(nameof(do_abort_grab), GetKindEnum.No,true);
    public static readonly HSettingDef<string> do_flush_buffers = HSettingDef<string>.Create(nameof(do_flush_buffers), GetKindEnum.No, true);
    public static readonly HSettingDef<long> do_flush_callback_queue = HSettingDef<long>.Create(nameof(do_flush_callback_queue), GetKindEnum.No, true);
    public static readonly HSettingDef<string> do_write_xml_file = HSettingDef<string>.Create(nameof(do_write_xml_file), GetKindEnum.No, true);

    /// <summary>
    /// Static initializers run in textual order, so this list must stay below every definition it
    /// names. Moved above them, it would capture null entries. It holds every definition declared
    /// in this class, including the GetKindEnum.No ones, so any new definition must also be added
    /// here to show up in SettingsPredefined.
    /// </summary>
    private static readonly ReadOnlyCollection<HSettingDef> _settingsPredefined = new( new HSettingDef[]
    {
        DeviceID,
        DeviceModelName,
        DeviceVendorName,
        GenApiCNodeMapRefPtr,
        GevCurrentIPAddress,
        GevCurrentIPConfigurationDHCP,
        GevCurrentIPConfigurationPersistent,
        GevCurrentIPConfigurationPersistentIP,
        GevSupportedIPConfigurationDHCP,
        GevSupportedIPConfigurationPersistentIP,
        GevPersistentGateway,
        GevPersistentDefaultGateway,
        GevPersistentIPAddress,
        GevPersistentSubnetMask,
        GevSCPSPacketSize,
        GtlAcquisitionEngine,
        GtlBlockID,
        GtlBlockTimeout,
        GtlBufferHandlingMode,
        GtlBufferIncomplete,
        GtlBufferTimestamp,
        GtlCurrentIPAddress,
        GtlDeviceMACAddress,
        GtlDeviceUniqueName,
        GtlDisableAutomaticTestPackets,
        GtlDisplayName,
        GtlFileName,
        GtlForceSocketDriver,
        GtlGVCPRetries,
        GtlGVCPTimeout,
        GtlGVSPDiscardIncompleteBuffers,
        GtlGVSPDynamicPacketTrailer,
        GtlGVSPInterpacketDelay,
        GtlGVSPPacketTimeout,
        GtlGVSPReceivedPackets,
        GtlGVSPResendWait,
        GtlGVSPResends,
        GtlGVSPResendsRequested,
        GtlIncompleteBuffers,
        GtlInterfaceID,
        GtlModelName,
        GtlNumBuffers,
        GtlPathName,
        GtlPortPtr,
        GtlSerialNumber,
        GtlSupportedIPConfigurationDHCP,
        GtlSupportedIPConfigurationPersistent,
        GtlTLType,
        GtlUseCameraPacketSize,
        GtlVendorName,
        GtlVersion,
        available_callback_types,
        available_param_descriptions,
        available_param_names,
        bits_per_channel,
        callback_timeout,
        camera_type,
        clear_buffer,
        color_space,
        delay_after_stop,
        device,
        generic,
        grab_timeout,
        horizontal_resolution,
        image_available,
        image_height,
        image_width,
        line_in,
        max_num_queued_callbacks,
        name,
        num_queued_callbacks,
        parameters_hidden,
        port,
        revision,
        start_async_after_grab_async,
        start_column,
        start_row,
        vertical_resolution,
        @volatile,
        do_abort_grab,
        do_flush_buffers,
        do_flush_callback_queue,
        do_write_xml_file
    } );
}
