#region

using System.Diagnostics.CodeAnalysis;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Every enum here mirrors a native enum; values are passed as raw integers, so none may be
    /// renumbered.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2BandwidthAllocation {
        FC2_BANDWIDTH_ALLOCATION_OFF = 0, // Bandwith Allocation Off.
        FC2_BANDWIDTH_ALLOCATION_ON = 1, // Barnwidth Allocation On.
        FC2_BANDWIDTH_ALLOCATION_UNSUPPORTED = 2, // Bandwidth Allocation Unsupported.
        FC2_BANDWIDTH_ALLOCATION_UNSPECIFIED = 3, // Bandwidth Allocation Unspecified.
        /// <summary>
        /// Sentinel that forces the native enum to 32 bits; not a usable setting.
        /// </summary>
        FC2_BANDWIDTH_ALLOCATION_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    // /**
    //  * Bayer tile format.
    //  **/
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2BayerTileFormat {
        FC2_BT_NONE = 0, // No bayer tile information available.
        FC2_BT_RGGB = 1, // RGGB bayer tile format.
        FC2_BT_GRBG = 2, // GRBG bayer tile format.
        FC2_BT_GBRG = 3, // GBRG bayer tile format.
        FC2_BT_BGGR = 4, // BGGR bayer tile format.
        /// <summary>
        /// Not a tile layout; only pins the native enum width.
        /// </summary>
        FC2_BT_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    /// <summary>
    /// Tells a bus event callback whether the bus reset, or a device arrived or left.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2BusCallbackType {
        FC2_BUS_RESET = 0, // Bus reset occurred.
        FC2_ARRIVAL = 1, // Bus arrival occurred.
        FC2_REMOVAL = 2, // Bus removal occurred.
        FC2_CALLBACK_TYPE_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    // /**
    //  * Bus speeds.
    //  **/
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    [SuppressMessage("ReSharper", "IdentifierTypo")]
    public enum fc2BusSpeed {
        /// <summary>
        /// Values are ordinal codes, not speeds; 100 Mbit/s is 0, not 100.
        /// </summary>
        FC2_BUSSPEED_S100 = 0, // 100Mbits/sec.
        FC2_BUSSPEED_S200 = 1, // 200Mbits/sec.
        FC2_BUSSPEED_S400 = 2, // 400Mbits/sec.
        FC2_BUSSPEED_S480 = 3, // 480Mbits/sec.
        FC2_BUSSPEED_S800 = 4, // 800Mbits/sec.
        FC2_BUSSPEED_S1600 = 5, // 1600Mbits/sec.
        FC2_BUSSPEED_S3200 = 6, // 3200Mbits/sec.
        FC2_BUSSPEED_S5000 = 7, // 5000Mbits/sec.
        FC2_BUSSPEED_10BASE_T = 8, // 10BaseT.
        FC2_BUSSPEED_100BASE_T = 9, // 100BaseT.
        FC2_BUSSPEED_1000BASE_T = 10, // 1000BaseT.
        FC2_BUSSPEED_10000BASE_T = 11, // 10000BaseT.
        FC2_BUSSPEED_S_FASTEST = 12, // Fastest available.
        FC2_BUSSPEED_ANY = 13, // Any.
        /// <summary>
        /// Negative sentinel defined after larger values; ordering code must not assume it sorts
        /// last.
        /// </summary>
        FC2_BUSSPEED_SPEED_UNKNOWN = -1, // Undefined
        FC2_BUSSPEED_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    // /**
    //  * Color processing algorithms.
    //  **/
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    [SuppressMessage("ReSharper", "IdentifierTypo")]
    public enum fc2ColorProcessingAlgorithm {
        FC2_DEFAULT = 0, // Default processing.
        FC2_NO_COLOR_PROCESSING = 1, // No color processing.
        FC2_NEAREST_NEIGHBOR_FAST = 2, // Fast nearest neighbor (also called "pixel binning").
        FC2_EDGE_SENSING = 3, // Edge sensing.
        FC2_HQ_LINEAR = 4, // High quality linear.
        FC2_RIGOROUS = 5, // Rigorous.
        FC2_IPP = 6, // IPP.
        FC2_DIRECTIONAL = 7, // Directional.
        FC2_COLOR_PROCESSING_ALGORITHM_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    // /**
    //  * Driver types.
    //  **/
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2DriverType {
        /// <summary>
        /// Drivers are grouped by interface: 0–4 1394, 5–7 USB, 8–10 GigE.
        /// </summary>
        FC2_DRIVER_1394_CAM = 0, // Cam type driver (1394).
        FC2_DRIVER_1394_PRO = 1, // PRO type driver (1394).
        FC2_DRIVER_1394_JUJU = 2, // Juju type driver (1394).
        FC2_DRIVER_1394_VIDEO1394 = 3, // VIDEO1394 type driver (1394).
        FC2_DRIVER_1394_RAW1394 = 4, // RAW1394 type driver (1394).
        FC2_DRIVER_USB_NONE = 5, // None (USB).
        FC2_DRIVER_USB_CAM = 6, // CAM type driver (USB).
        FC2_DRIVER_USB3_PRO = 7, // USB type driver.
        FC2_DRIVER_GIGE_NONE = 8, // None (GigE).
        FC2_DRIVER_GIGE_FILTER = 9, // FILTER type driver (GigE).
        FC2_DRIVER_GIGE_PRO = 10, // PRO type driver (GigE).
        /// <summary>
        /// Negative value for an unrecognised driver.
        /// </summary>
        FC2_DRIVER_UNKNOWN = -1, // Undefined driver type.
        FC2_DRIVER_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    /**
 * Byte order.
 **/
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2ByteOrder {
        FC2_BYTE_ORDER_LITTLE_ENDIAN = 0, // Little Endian.
        FC2_BYTE_ORDER_BIG_ENDIAN = 1, // Big Endian.
        FC2_BYTE_ORDER_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    // /**
    //  * Frame rates.
    //  **/
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2FrameRate {
        /// <summary>
        /// Codes are indices, not rates: 3 means 15 fps, not 3 fps.
        /// </summary>
        FC2_FRAMERATE_1_875 = 0, // FR 1.875fps.
        FC2_FRAMERATE_3_75 = 1, // FR 3.75fps.
        FC2_FRAMERATE_7_5 = 2, // FR 7.5fps
        FC2_FRAMERATE_15 = 3, // FR 15fps.
        FC2_FRAMERATE_30 = 4, // FR 30fps.
        FC2_FRAMERATE_60 = 5, // FR 60fps.
        FC2_FRAMERATE_120 = 6, // FR 120fps.
        FC2_FRAMERATE_240 = 7, // FR 240fps.
        FC2_FRAMERATE_FORMAT7 = 8, // Custom frame rate for format 7 functionality.
        /// <summary>
        /// Count of real rates 0–8, not a selectable rate.
        /// </summary>
        FC2_NUM_FRAMERATES = 9, // Number of possible camera frame rates.
        FC2_FRAMERATE_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2GigEPropertyType {
        /// <summary>
        /// Unlike the other enums, this one has no 32-bit sentinel.
        /// </summary>
        FC2_HEARTBEAT = 0, // Camera heartbeat, turn on and off heartbeat signal between the PC and camera.
        FC2_HEARTBEAT_TIMEOUT = 1 // If the Host does not post a heartbeat signal for n msec, the device will timeout.
    }

    // Image grab constants
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2GrabMode {
        FC2_DROP_FRAMES = 0, // Images can be dropped.
        FC2_BUFFER_FRAMES = 1, // No images should be dropped (not supported on all cameras).
        FC2_UNSPECIFIED_GRAB_MODE = 2, // Unspecified grab mode.
        FC2_GRAB_MODE_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2GrabTimeout {
        /// <summary>
        /// Values are milliseconds; zero means do not wait.
        /// </summary>
        FC2_TIMEOUT_NONE = 0,
        /// <summary>
        /// Written as unsigned bit patterns that wrap to -1 and -2 in the int-backed enum.
        /// </summary>
        FC2_TIMEOUT_INFINITE = unchecked((int) 0xFFFFFFFF), // -1ms Wait indefinitely for an image to be grabbed.
        FC2_TIMEOUT_UNSPECIFIED = unchecked((int) 0xFFFFFFFE), // -2ms Unspecified timeout.
        FC2_GRAB_TIMEOUT_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2ImageFileFormat {
        /// <summary>
        /// The only negative value; it asks the library to infer the format from the file name.
        /// </summary>
        FC2_FROM_FILE_EXT = -1, // Determine file format from file extension.
        FC2_PGM = 0, // Portable gray map.
        FC2_PPM = 1, // Portable pixmap (8 bits per channel).
        FC2_BMP = 2, // Microsoft Windows bitmap.
        FC2_JPEG = 3, // JPEG.
        FC2_JPEG2000 = 4, // JPEG 2000.
        FC2_TIFF = 5, // Tagged image file format.
        FC2_PNG = 6, // Portable network graphics.
        FC2_RAW = 7, // Raw image data.
        FC2_IMAGE_FILE_FORMAT_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2InterfaceType {
        /// <summary>
        /// Order must match the native interface codes, with unknown at 4, not -1.
        /// </summary>
        FC2_INTERFACE_IEEE1394 = 0, // IEEE1394 interface.
        FC2_INTERFACE_USB_2 = 1, // USB2 interface
        FC2_INTERFACE_USB_3 = 2, // USB3 interface.
        FC2_INTERFACE_GIGE = 3, // GigE interface.
        FC2_INTERFACE_UNKNOWN = 4, // Unknown interface.
        FC2_INTERFACE_TYPE_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    // Camera modes
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2Mode {
        FC2_MODE_0 = 0, // Format 0.
        FC2_MODE_1 = 1, // Format 1.
        FC2_MODE_2 = 2, // Format 2.
        FC2_MODE_3 = 3, // Format 3.
        FC2_MODE_4 = 4, // Format 4.
        FC2_MODE_5 = 5, // Format 5.
        FC2_MODE_6 = 6, // Format 6.
        FC2_MODE_7 = 7, // Format 7.
        FC2_MODE_8 = 8, // Format 8.
        FC2_MODE_9 = 9, // Format 9.
        FC2_MODE_10 = 10, // Format 10.
        FC2_MODE_11 = 11, // Format 11.
        FC2_MODE_12 = 12, // Format 12.
        FC2_MODE_13 = 13, // Format 13.
        FC2_MODE_14 = 14, // Format 14.
        FC2_MODE_15 = 15, // Format 15.
        FC2_MODE_16 = 16, // Format 16.
        FC2_MODE_17 = 17, // Format 17.
        FC2_MODE_18 = 18, // Format 18.
        FC2_MODE_19 = 19, // Format 19.
        FC2_MODE_20 = 20, // Format 20.
        FC2_MODE_21 = 21, // Format 21.
        FC2_MODE_22 = 22, // Format 22.
        FC2_MODE_23 = 23, // Format 23.
        FC2_MODE_24 = 24, // Format 24.
        FC2_MODE_25 = 25, // Format 25.
        FC2_MODE_26 = 26, // Format 26.
        FC2_MODE_27 = 27, // Format 27.
        FC2_MODE_28 = 28, // Format 28.
        FC2_MODE_29 = 29, // Format 29.
        FC2_MODE_30 = 30, // Format 30.
        FC2_MODE_31 = 31, // Format 31.
        /// <summary>
        /// Count of modes 0–31; not itself a mode.
        /// </summary>
        FC2_NUM_MODES = 32, // Total number of resolutions.
        FC2_MODE_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    // /**
    //  * Operating system types.
    //  **/
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2OSType {
        /// <summary>
        /// Codes 0–5 are the native OS identifiers; 5 is the fallback.
        /// </summary>
        FC2_WINDOWS_X86 = 0, // Windows x86 OS.
        FC2_WINDOWS_X64 = 1, // Windows x64 OS.
        FC2_LINUX_X86 = 2, // Linux x86 OS.
        FC2_LINUX_X64 = 3, // Linux x64 OS.
        FC2_MAC = 4, // Macintosh.
        FC2_UNKNOWN_OS = 5, // Undefined OS.
        FC2_OSTYPE_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2PCIeBusSpeed {
        /// <summary>
        /// 0 means 2.5 GT/s and 1 means 5.0 GT/s; -1 marks an unknown speed.
        /// </summary>
        FC2_PCIE_BUSSPEED_2_5 = 0, // 2.5 GT/s bus speed.
        FC2_PCIE_BUSSPEED_5_0 = 1, // 5.0 GT/s bus speed.
        FC2_PCIE_BUSSPEED_UNKNOWN = -1, // Undefined.
        FC2_PCIE_BUSSPEED_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }

    /**
 * Pixel formats.
 **/
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedEnumValue.Global")]
    public enum fc2PixelFormat : uint {
        /// <summary>
        /// Backed by uint because these bit flags reach 0x80000000, which does not fit an int enum.
        /// </summary>
        FC2_PIXEL_FORMAT_MONO8 = 0x80000000, // 8 bits of mono information.
        FC2_PIXEL_FORMAT_411YUV8 = 0x40000000, // YUV 4:1:1.
        FC2_PIXEL_FORMAT_422YUV8 = 0x20000000, // YUV 4:2:2.
        FC2_PIXEL_FORMAT_444YUV8 = 0x10000000, // YUV 4:4:4.
        FC2_PIXEL_FORMAT_RGB8 = 0x08000000, // R = G = B = 8 bits.
        FC2_PIXEL_FORMAT_MONO16 = 0x04000000, // 16 bits of mono information.
        FC2_PIXEL_FORMAT_RGB16 = 0x02000000, // R = G = B = 16 bits.
        FC2_PIXEL_FORMAT_S_MONO16 = 0x01000000, // 16 bits of signed mono information.
        FC2_PIXEL_FORMAT_S_RGB16 = 0x00800000, // R = G = B = 16 bits signed.
        FC2_PIXEL_FORMAT_RAW8 = 0x00400000, // 8 bit raw data output of sensor.
        FC2_PIXEL_FORMAT_RAW16 = 0x00200000, // 16 bit raw data output of sensor.
        FC2_PIXEL_FORMAT_MONO12 = 0x00100000, // 12 bits of mono information.
        FC2_PIXEL_FORMAT_RAW12 = 0x00080000, // 12 bit raw data output of sensor.
        /// <summary>
        /// Shares the high bit with MONO8 and differs only in the low bits, so testing a single bit
        /// cannot tell these formats apart.
        /// </summary>
        FC2_PIXEL_FORMAT_BGR = 0x80000008, // 24 bit BGR.
        FC2_PIXEL_FORMAT_BGRU = 0x40000008, // 32 bit BGRU.
        /// <summary>
        /// Alias of RGB8: the two names are one value, so a switch cannot have cases for both.
        /// </summary>
        FC2_PIXEL_FORMAT_RGB = FC2_PIXEL_FORMAT_RGB8, // 24 bit RGB.
        FC2_PIXEL_FORMAT_RGBU = 0x40000002, // 32 bit RGBU.
        FC2_PIXEL_FORMAT_BGR16 = 0x02000001, // R = G = B = 16 bits.
        FC2_PIXEL_FORMAT_422YUV8_JPEG = 0x40000001, // JPEG 422YUV8.
        /// <summary>
        /// A count, not a format; its value 0x13 (19) collides with no flag.
        /// </summary>
        FC2_NUM_PIXEL_FORMATS = 0x13, // Number of pixel formats.
        /// <summary>
        /// Zero leaves the format to the camera or library.
        /// </summary>
        FC2_UNSPECIFIED_PIXEL_FORMAT = 0 // Unspecified...
    }

    // Camera properties.
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum fc2PropertyType {
        /// <summary>
        /// Order is the native property index; FC2_UNSPECIFIED_PROPERTY_TYPE (18) follows the last
        /// real property.
        /// </summary>
        FC2_BRIGHTNESS = 0, // Brightness.
        FC2_AUTO_EXPOSURE = 1, // Auto exposure.
        FC2_SHARPNESS = 2, // Sharpness.
        FC2_WHITE_BALANCE = 3, // White balance.
        FC2_HUE = 4, // Hue.
        FC2_SATURATION = 5, // Saturation.
        FC2_GAMMA = 6, // Gamma.
        FC2_IRIS = 7, // Iris.
        FC2_FOCUS = 8, // Focus.
        FC2_ZOOM = 9, // Zoom.
        FC2_PAN = 10, // Pan.
        FC2_TILT = 11, // Tilt.
        FC2_SHUTTER = 12, // Shutter.
        FC2_GAIN = 13, // Gain.
        FC2_TRIGGER_MODE = 14, // Trigger mode.
        FC2_TRIGGER_DELAY = 15, // Trigger delay.
        FC2_FRAME_RATE = 16, // Frame rate.
        FC2_TEMPERATURE = 17, // Temperature.
        FC2_UNSPECIFIED_PROPERTY_TYPE = 18, // Unspecified property type.
        FC2_PROPERTY_TYPE_FORCE_32BITS = 0x7FFFFFFF // Ensure enum type is 32 bits.
    }
}
