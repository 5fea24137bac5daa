// ReSharper disable InconsistentNaming
// These are named using snake case. In order to reduce confusion between the PointGrey API and our API, we use Snake Case for these.
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable CA1707

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelraLin.Video.PointGrey.Interop;

/// <summary>
/// Values must match the native numbering exactly, since codes cross the interop boundary as raw
/// integers; entries rely on implicit sequential numbering from 0, so inserting or reordering
/// breaks the mapping.
/// </summary>
public enum _fc2Error
{
    // These should not be displayed in public documentation but still precise comments to make code easier to
    //  read later.

    /// <summary>
    /// Undefined error.
    /// </summary>
    FC2_ERROR_UNDEFINED = -1,
    /// <summary>
    /// Function returned with no errors (Normal).
    /// </summary>
    FC2_ERROR_OK = 0,
    /// <summary>
    /// General failure.
    /// </summary>
    FC2_ERROR_FAILED,
    /// <summary>
    /// Function has not been implemented.
    /// </summary>
    FC2_ERROR_NOT_IMPLEMENTED,
    /// <summary>
    /// A bus master could not be established with the attached device.
    /// </summary>
    FC2_ERROR_FAILED_BUS_MASTER_CONNECTION,
    /// <summary>
    /// There is no connection established with a camera.
    /// </summary>
    FC2_ERROR_NOT_CONNECTED,
    /// <summary>
    /// Initialization process failed.
    /// </summary>
    FC2_ERROR_INIT_FAILED,
    /// <summary>
    /// Camera has not been initialized.
    /// </summary>
    FC2_ERROR_NOT_INTITIALIZED,
    /// <summary>
    /// Invalid parameter passed to function.
    /// </summary>
    FC2_ERROR_INVALID_PARAMETER,
    /// <summary>
    /// Setting set to camera is invalid.
    /// </summary>
    FC2_ERROR_INVALID_SETTINGS,
    /// <summary>
    /// Bus Manager instance is not valid, maybe has not been initialized.
    /// </summary>
    FC2_ERROR_INVALID_BUS_MANAGER,
    /// <summary>
    /// Could not allocate memory.
    /// </summary>
    FC2_ERROR_MEMORY_ALLOCATION_FAILED,
    /// <summary>
    /// Low level error.
    /// </summary>
    FC2_ERROR_LOW_LEVEL_FAILURE,
    /// <summary>
    /// There is no device detected at the current location.
    /// </summary>
    FC2_ERROR_NOT_FOUND,
    /// <summary>
    /// GUID failure.
    /// </summary>
    FC2_ERROR_FAILED_GUID,
    /// <summary>
    /// Packet size set to camera is invalid.
    /// </summary>
    FC2_ERROR_INVALID_PACKET_SIZE,
    /// <summary>
    /// Invalid mode has been passed to the function.
    /// </summary>
    FC2_ERROR_INVALID_MODE,
    /// <summary>
    /// Error due to not being in Format7.
    /// </summary>
    FC2_ERROR_NOT_IN_FORMAT7,
    /// <summary>
    /// This feature is unsupported.
    /// </summary>
    FC2_ERROR_NOT_SUPPORTED,
    /// <summary>
    /// Timeout error.
    /// </summary>
    FC2_ERROR_TIMEOUT,
    /// <summary>
    /// Bus master failure.
    /// </summary>
    FC2_ERROR_BUS_MASTER_FAILED,
    /// <summary>
    /// Generation count mismatch.
    /// </summary>
    FC2_ERROR_INVALID_GENERATION,
    /// <summary>
    /// Look-up Table failure.
    /// </summary>
    FC2_ERROR_LUT_FAILED,
    /// <summary>
    /// IIDC failure.
    /// </summary>
    FC2_ERROR_IIDC_FAILED,
    /// <summary>
    /// Strobe failure.
    /// </summary>
    FC2_ERROR_STROBE_FAILED,
    /// <summary>
    /// Trigger failure.
    /// </summary>
    FC2_ERROR_TRIGGER_FAILED,
    /// <summary>
    /// Property failure.
    /// </summary>
    FC2_ERROR_PROPERTY_FAILED,
    /// <summary>
    /// Property is not present.
    /// </summary>
    FC2_ERROR_PROPERTY_NOT_PRESENT,
    /// <summary>
    /// Register access failed.
    /// </summary>
    FC2_ERROR_REGISTER_FAILED,
    /// <summary>
    /// Register read failed.
    /// </summary>
    FC2_ERROR_READ_REGISTER_FAILED,
    /// <summary>
    /// Register write failed.
    /// </summary>
    FC2_ERROR_WRITE_REGISTER_FAILED,
    /// <summary>
    /// Isochronous Failure.
    /// </summary>
    FC2_ERROR_ISOCH_FAILED,
    /// <summary>
    /// Isochronous transfer has already been started.
    /// </summary>
    FC2_ERROR_ISOCH_ALREADY_STARTED,
    /// <summary>
    /// Isochronous transfer has not been started.
    /// </summary>
    FC2_ERROR_ISOCH_NOT_STARTED,
    /// <summary>
    /// Isochronous start failed.
    /// </summary>
    FC2_ERROR_ISOCH_START_FAILED,
    /// <summary>
    /// Isochronous retrieve buffer failed.
    /// </summary>
    FC2_ERROR_ISOCH_RETRIEVE_BUFFER_FAILED,
    /// <summary>
    /// Isochronous stop failed.
    /// </summary>
    FC2_ERROR_ISOCH_STOP_FAILED,
    /// <summary>
    /// Isochronous sync failed.
    /// </summary>
    FC2_ERROR_ISOCH_SYNC_FAILED,
    /// <summary>
    /// Isochronous bandwidth exceeded.
    /// </summary>
    FC2_ERROR_ISOCH_BANDWIDTH_EXCEEDED,
    /// <summary>
    /// Image conversion failed.
    /// </summary>
    FC2_ERROR_IMAGE_CONVERSION_FAILED,
    /// <summary>
    /// Image library failure.
    /// </summary>
    FC2_ERROR_IMAGE_LIBRARY_FAILURE,
    /// <summary>
    /// Buffer is too small.
    /// </summary>
    FC2_ERROR_BUFFER_TOO_SMALL,
    /// <summary>
    /// There is an image consistency error.
    /// </summary>
    FC2_ERROR_IMAGE_CONSISTENCY_ERROR,
    /// <summary>
    /// The installed driver could be incompatible.
    /// </summary>
    FC2_ERROR_INCOMPATIBLE_DRIVER,

    /// <summary>
    /// Forces the size of the enum to 32 bits.
    /// </summary>
    FC2_ERROR_FORCE_32BITS = int.MaxValue
}
/// <summary>
/// Mirrors the native enum by position: OFF is 0, ON 1, UNSUPPORTED 2, UNSPECIFIED 3.
/// </summary>
public enum _fc2BandwidthAllocation
{
    FC2_BANDWIDTH_ALLOCATION_OFF,
    FC2_BANDWIDTH_ALLOCATION_ON,
    FC2_BANDWIDTH_ALLOCATION_UNSUPPORTED,
    FC2_BANDWIDTH_ALLOCATION_UNSPECIFIED,
    /// <summary>
    /// Every FORCE_32BITS member pins the enum to a 32-bit int so its size matches the native enum
    /// field in structures.
    /// </summary>
    FC2_BANDWIDTH_ALLOCATION_FORCE_32BITS = int.MaxValue
}

public enum _fc2BayerTileFormat
{
    FC2_BT_NONE = 0,
    FC2_BT_RGGB = 1,
    FC2_BT_GRBG = 2,
    FC2_BT_GBRG = 3,
    FC2_BT_BGGR = 4,
    FC2_BT_FORCE_32BITS = int.MaxValue
}

public enum _fc2BusCallbackType
{
    FC2_BUS_RESET,
    FC2_ARRIVAL,
    FC2_REMOVAL,
    FC2_CALLBACK_TYPE_FORCE_32BITS = int.MaxValue
}

/// <summary>
/// Members are numbered implicitly from 0 up to ANY at 13, while SPEED_UNKNOWN is explicitly -1;
/// keep this order to match native values.
/// </summary>
public enum _fc2BusSpeed
{
    FC2_BUSSPEED_S100,
    FC2_BUSSPEED_S200,
    FC2_BUSSPEED_S400,
    FC2_BUSSPEED_S480,
    FC2_BUSSPEED_S800,
    FC2_BUSSPEED_S1600,
    FC2_BUSSPEED_S3200,
    FC2_BUSSPEED_S5000,
    FC2_BUSSPEED_10BASE_T,
    FC2_BUSSPEED_100BASE_T,
    FC2_BUSSPEED_1000BASE_T,
    FC2_BUSSPEED_10000BASE_T,
    FC2_BUSSPEED_S_FASTEST,
    FC2_BUSSPEED_ANY,
    FC2_BUSSPEED_SPEED_UNKNOWN = -1,
    FC2_BUSSPEED_FORCE_32BITS = int.MaxValue,
}

public enum _fc2ByteOrder
{
    FC2_BYTE_ORDER_LITTLE_ENDIAN = 0,
    FC2_BYTE_ORDER_BIG_ENDIAN = 1,
    FC2_BYTE_ORDER_FORCE_32BITS = int.MaxValue
}

public enum _fc2ColorProcessingAlgorithm
{
    FC2_DEFAULT = 0,
    FC2_NO_COLOR_PROCESSING = 1,
    FC2_NEAREST_NEIGHBOR_FAST = 2,
    FC2_EDGE_SENSING = 3,
    FC2_HQ_LINEAR = 4,
    FC2_RIGOROUS = 5,
    FC2_IPP = 6,
    FC2_DIRECTIONAL = 7,
    FC2_WEIGHTED_DIRECTIONAL = 8,
    FC2_COLOR_PROCESSING_ALGORITHM_FORCE_32BITS = int.MaxValue
}

/// <summary>
/// Implicit numbering runs from 0 for 1394_CAM to 11 for GIGE_LWF; UNKNOWN is -1.
/// </summary>
public enum _fc2DriverType
{
    FC2_DRIVER_1394_CAM = 0,
    FC2_DRIVER_1394_PRO,
    FC2_DRIVER_1394_JUJU,
    FC2_DRIVER_1394_VIDEO1394,
    FC2_DRIVER_1394_RAW1394,
    FC2_DRIVER_USB_NONE,
    FC2_DRIVER_USB_CAM,
    FC2_DRIVER_USB3_PRO,
    FC2_DRIVER_GIGE_NONE,
    FC2_DRIVER_GIGE_FILTER,
    FC2_DRIVER_GIGE_PRO,
    FC2_DRIVER_GIGE_LWF,
    FC2_DRIVER_UNKNOWN = -1,
    FC2_DRIVER_FORCE_32BITS = int.MaxValue
}

/// <summary>
/// NUM_FRAMERATES equals the count of preceding members, 9, and is not a real rate.
/// </summary>
public enum _fc2FrameRate
{
    FC2_FRAMERATE_1_875,
    FC2_FRAMERATE_3_75,
    FC2_FRAMERATE_7_5,
    FC2_FRAMERATE_15,
    FC2_FRAMERATE_30,
    FC2_FRAMERATE_60,
    FC2_FRAMERATE_120,
    FC2_FRAMERATE_240,
    FC2_FRAMERATE_FORMAT7,
    FC2_NUM_FRAMERATES,
    FC2_FRAMERATE_FORCE_32BITS = int.MaxValue
}

/// <summary>
/// Unlike the other enums there is no FORCE_32BITS member, but the default int backing type already
/// makes it 32 bits.
/// </summary>
public enum _fc2GigEPropertyType
{
    FC2_HEARTBEAT = 0,
    FC2_HEARTBEAT_TIMEOUT = 1,
    PACKET_SIZE = 2,
    PACKET_DELAY = 3
}

public enum _fc2GrabMode
{
    FC2_DROP_FRAMES,
    FC2_BUFFER_FRAMES,
    FC2_UNSPECIFIED_GRAB_MODE,
    FC2_GRAB_MODE_FORCE_32BITS = int.MaxValue
}

/// <summary>
/// Sentinel values for grabTimeout in the config: 0 means return at once, -1 waits forever, -2
/// leaves it unspecified.
/// </summary>
public enum _fc2GrabTimeout
{
    FC2_TIMEOUT_NONE = 0,
    FC2_TIMEOUT_INFINITE = -1,
    FC2_TIMEOUT_UNSPECIFIED = -2,
    FC2_GRAB_TIMEOUT_FORCE_32BITS = int.MaxValue
}

/// <summary>
/// FROM_FILE_EXT, -1, picks the format from the file name extension instead of a fixed format.
/// </summary>
public enum _fc2ImageFileFormat
{
    FC2_FROM_FILE_EXT = -1,
    FC2_PGM = 0,
    FC2_PPM = 1,
    FC2_BMP = 2,
    FC2_JPEG = 3,
    FC2_JPEG2000 = 4,
    FC2_TIFF = 5,
    FC2_PNG = 6,
    FC2_RAW = 7,
    FC2_IMAGE_FILE_FORMAT_FORCE_32BITS = int.MaxValue
}

public enum _fc2InterfaceType
{
    FC2_INTERFACE_IEEE1394 = 0,
    FC2_INTERFACE_USB_2 = 1,
    FC2_INTERFACE_USB_3 = 2,
    FC2_INTERFACE_GIGE = 3,
    FC2_INTERFACE_UNKNOWN = 4,
    FC2_INTERFACE_TYPE_FORCE_32BITS = int.MaxValue
}
