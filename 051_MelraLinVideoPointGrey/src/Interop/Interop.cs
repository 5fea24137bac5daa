/*
 * Declares managed copies of a native camera library's C types, so that unsafe code can pass them
 * by pointer. The structs use the default sequential layout, so their field order, field widths
 * and inline fixed buffers set the size and offset of each field. The enums are int-backed and fix
 * the numeric values for error codes, modes, formats and options. Nothing here runs; these types
 * only fix memory shape and numbers. The reserved fixed arrays take up space inside each struct,
 * so resizing or removing one changes the struct's size and the offsets of later fields.
 */
using System;
using System.Runtime.InteropServices;

namespace MelraLin.Video.PointGrey.Interop;

	/// <summary>
	/// Ten property slots in a fixed order, each two ints, make 80 bytes; reordering the fields
	/// moves every later slot.
	/// </summary>
	public unsafe struct fc2EmbeddedImageInfo
	{
		public fc2EmbeddedImageInfoProperty timestamp;

		public fc2EmbeddedImageInfoProperty gain;

		public fc2EmbeddedImageInfoProperty shutter;

		public fc2EmbeddedImageInfoProperty brightness;

		public fc2EmbeddedImageInfoProperty exposure;

		public fc2EmbeddedImageInfoProperty whiteBalance;

		public fc2EmbeddedImageInfoProperty frameCounter;

		public fc2EmbeddedImageInfoProperty strobePattern;

		public fc2EmbeddedImageInfoProperty GPIOPinState;

		public fc2EmbeddedImageInfoProperty ROIPosition;
	}

	public unsafe struct fc2EmbeddedImageInfoProperty
	{
		/// <summary>
		/// Both flags are int, which gives each slot a fixed eight-byte width.
		/// </summary>
		public int available;

		public int onOff;
	}

	/// <summary>
	/// FC2_ERROR_UNDEFINED is pinned at -1, so FC2_ERROR_OK falls to 0 and the rest count up by
	/// one: FC2_ERROR_FAILED is 1, FC2_ERROR_NOT_IMPLEMENTED is 2, and so on. The values are
	/// positional, so inserting a member renumbers every later code.
	/// </summary>
	public enum fc2Error
	{
		FC2_ERROR_UNDEFINED = -1,
		FC2_ERROR_OK,
		FC2_ERROR_FAILED,
		FC2_ERROR_NOT_IMPLEMENTED,
		FC2_ERROR_FAILED_BUS_MASTER_CONNECTION,
		FC2_ERROR_NOT_CONNECTED,
		FC2_ERROR_INIT_FAILED,
		FC2_ERROR_NOT_INTITIALIZED,
		FC2_ERROR_INVALID_PARAMETER,
		FC2_ERROR_INVALID_SETTINGS,
		FC2_ERROR_INVALID_BUS_MANAGER,
		FC2_ERROR_MEMORY_ALLOCATION_FAILED,
		FC2_ERROR_LOW_LEVEL_FAILURE,
		FC2_ERROR_NOT_FOUND,
		FC2_ERROR_FAILED_GUID,
		FC2_ERROR_INVALID_PACKET_SIZE,
		FC2_ERROR_INVALID_MODE,
		FC2_ERROR_NOT_IN_FORMAT7,
		FC2_ERROR_NOT_SUPPORTED,
		FC2_ERROR_TIMEOUT,
		FC2_ERROR_BUS_MASTER_FAILED,
		FC2_ERROR_INVALID_GENERATION,
		FC2_ERROR_LUT_FAILED,
		FC2_ERROR_IIDC_FAILED,
		FC2_ERROR_STROBE_FAILED,
		FC2_ERROR_TRIGGER_FAILED,
		FC2_ERROR_PROPERTY_FAILED,
		FC2_ERROR_PROPERTY_NOT_PRESENT,
		FC2_ERROR_REGISTER_FAILED,
		FC2_ERROR_READ_REGISTER_FAILED,
		FC2_ERROR_WRITE_REGISTER_FAILED,
		FC2_ERROR_ISOCH_FAILED,
		FC2_ERROR_ISOCH_ALREADY_STARTED,
		FC2_ERROR_ISOCH_NOT_STARTED,
		FC2_ERROR_ISOCH_START_FAILED,
		FC2_ERROR_ISOCH_RETRIEVE_BUFFER_FAILED,
		FC2_ERROR_ISOCH_STOP_FAILED,
		FC2_ERROR_ISOCH_SYNC_FAILED,
		FC2_ERROR_ISOCH_BANDWIDTH_EXCEEDED,
		FC2_ERROR_IMAGE_CONVERSION_FAILED,
		FC2_ERROR_IMAGE_LIBRARY_FAILURE,
		FC2_ERROR_BUFFER_TOO_SMALL,
		FC2_ERROR_IMAGE_CONSISTENCY_ERROR,
		FC2_ERROR_INCOMPATIBLE_DRIVER,
		/// <summary>
		/// The int.MaxValue entry sits at the top of the int range, and the enum stays the default
		/// int, four bytes wide.
		/// </summary>
		FC2_ERROR_FORCE_32BITS = int.MaxValue
	}

	/// <summary>
	/// Every pointer here refers to memory outside the managed heap. If EventName is converted with
	/// new string(sbyte*), reading stops at the first zero byte.
	/// </summary>
	public unsafe struct fc2EventCallbackData
	{
		public void* EventUserData;

		public uint EventUserDataSize;

		public sbyte* EventName;

		public ulong EventID;

		public ulong EventTimestamp;

		public void* EventData;

		public uint EventDataSize;
	}

	public unsafe struct fc2EventOptions
	{
		/// <summary>
		/// Holds a raw function pointer. If it comes from Marshal.GetFunctionPointerForDelegate,
		/// the delegate must stay referenced while native code can call it, or the collector may
		/// reclaim it.
		/// </summary>
		public nint EventCallbackFcn;

		public sbyte* EventName;

		public void* EventUserData;

		public uint EventUserDataSize;
	}

	public unsafe struct fc2Format7ImageSettings
	{
		public fc2Mode mode;

		public uint offsetX;

		public uint offsetY;

		public uint width;

		public uint height;

		/// <summary>
		/// fc2PixelFormat is an int enum, so this field is four bytes wide like the uint fields
		/// around it.
		/// </summary>
		public fc2PixelFormat pixelFormat;

		/// <summary>
		/// Eight reserved uints add 32 bytes after pixelFormat.
		/// </summary>
		public fixed uint reserved[8];
	}

	public unsafe struct fc2Format7Info
	{
		public fc2Mode mode;

		public uint maxWidth;

		public uint maxHeight;

		public uint offsetHStepSize;

		public uint offsetVStepSize;

		public uint imageHStepSize;

		public uint imageVStepSize;

		/// <summary>
		/// pixelFormatBitField is uint while fc2PixelFormat is int. FC2_PIXEL_FORMAT_MONO8 is
		/// -2147483648, which cast to uint is 0x80000000, so a format must be cast before it is
		/// tested against this field.
		/// </summary>
		public uint pixelFormatBitField;

		public uint vendorPixelFormatBitField;

		public uint packetSize;

		public uint minPacketSize;

		public uint maxPacketSize;

		public float percentage;

		/// <summary>
		/// Sixteen reserved uints add 64 bytes at the end of the struct.
		/// </summary>
		public fixed uint reserved[16];
	}

	public unsafe struct fc2Format7PacketInfo
	{
		public uint recommendedBytesPerPacket;

		public uint maxBytesPerPacket;

		public uint unitBytesPerPacket;

		public fixed uint reserved[8];
	}

	public enum fc2FrameRate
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
		/// <summary>
		/// FC2_FRAMERATE_FORMAT7 is 8, and FC2_NUM_FRAMERATES is 9, the count of the members before
		/// it, not a rate.
		/// </summary>
		FC2_NUM_FRAMERATES,
		FC2_FRAMERATE_FORCE_32BITS = int.MaxValue
	}

	public unsafe struct fc2GigEConfig
	{
		public int enablePacketResend;

		public uint registerTimeoutRetries;

		public uint registerTimeout;

		public fixed uint reserved[8];
	}

	public unsafe struct fc2GigEImageSettings
	{
		public uint offsetX;

		public uint offsetY;

		public uint width;

		public uint height;

		public fc2PixelFormat pixelFormat;

		public fixed uint reserved[8];
	}

	public unsafe struct fc2GigEImageSettingsInfo
	{
		public uint maxWidth;

		public uint maxHeight;

		public uint offsetHStepSize;

		public uint offsetVStepSize;

		public uint imageHStepSize;

		public uint imageVStepSize;

		public uint pixelFormatBitField;

		public uint vendorPixelFormatBitField;

		public fixed uint reserved[16];
	}

	public unsafe struct fc2GigEProperty
	{
		public fc2GigEPropertyType propType;

		public int isReadable;

		public int isWritable;

		public uint min;

		public uint max;

		public uint value;

		public fixed uint reserved[8];
	}

	/// <summary>
	/// Has no FORCE_32BITS entry; its four members run from 0 to 3.
	/// </summary>
	public enum fc2GigEPropertyType
	{
		FC2_HEARTBEAT,
		FC2_HEARTBEAT_TIMEOUT,
		PACKET_SIZE,
		PACKET_DELAY
	}

	public unsafe struct fc2GigEStreamChannel
	{
		public uint networkInterfaceIndex;

		public uint hostPort;

		public int doNotFragment;

		public uint packetSize;

		public uint interPacketDelay;

		/// <summary>
		/// The address is embedded by value as four inline bytes, not held as a pointer.
		/// </summary>
		public fc2IPAddress destinationIpAddress;

		public uint sourcePort;

		public fixed uint reserved[8];
	}

	/// <summary>
	/// FC2_DROP_FRAMES is 0, FC2_BUFFER_FRAMES is 1 and FC2_UNSPECIFIED_GRAB_MODE is 2, so a zeroed
	/// value reads as dropping frames.
	/// </summary>
	public enum fc2GrabMode
	{
		FC2_DROP_FRAMES,
		FC2_BUFFER_FRAMES,
		FC2_UNSPECIFIED_GRAB_MODE,
		FC2_GRAB_MODE_FORCE_32BITS = int.MaxValue
	}

	/// <summary>
	/// FC2_TIMEOUT_NONE is 0, FC2_TIMEOUT_INFINITE is -1 and FC2_TIMEOUT_UNSPECIFIED is -2; no
	/// other value is named.
	/// </summary>
	public enum fc2GrabTimeout
	{
		FC2_TIMEOUT_NONE = 0,
		FC2_TIMEOUT_INFINITE = -1,
		FC2_TIMEOUT_UNSPECIFIED = -2,
		FC2_GRAB_TIMEOUT_FORCE_32BITS = int.MaxValue
	}

	public unsafe struct fc2H264Option
	{
		public float frameRate;

		public uint width;

		public uint height;

		public uint bitrate;

		/// <summary>
		/// 256 reserved uints make 1024 bytes, far more than the four option fields before them.
		/// </summary>
		public fixed uint reserved[256];
	}

	public unsafe struct fc2IPAddress
	{
		public fixed byte octets[4];
	}

	/// <summary>
	/// The struct carries only the pixel address, so copying an fc2Image copies the pData pointer,
	/// not the pixels it points to; imageImpl is an opaque pointer that nothing here reads.
	/// </summary>
	public unsafe struct fc2Image
	{
		public uint rows;

		public uint cols;

		public uint stride;

		public byte* pData;

		public uint dataSize;

		public uint receivedDataSize;

		public fc2PixelFormat format;

		public fc2BayerTileFormat bayerFormat;

		public void* imageImpl;
	}

	/// <summary>
	/// The attribute makes a marshalled delegate use the cdecl convention; a delegate handed to
	/// native code must stay referenced for as long as it can be invoked.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void fc2ImageEventCallback(fc2Image* image, void* pCallbackData);

	/// <summary>
	/// FC2_FROM_FILE_EXT is -1, then FC2_PGM is 0 and the rest count up to FC2_RAW at 7.
	/// </summary>
	public enum fc2ImageFileFormat
	{
		FC2_FROM_FILE_EXT = -1,
		FC2_PGM,
		FC2_PPM,
		FC2_BMP,
		FC2_JPEG,
		FC2_JPEG2000,
		FC2_TIFF,
		FC2_PNG,
		FC2_RAW,
		FC2_IMAGE_FILE_FORMAT_FORCE_32BITS = int.MaxValue
	}

	public unsafe struct fc2ImageMetadata
	{
		public uint embeddedTimeStamp;

		public uint embeddedGain;

		public uint embeddedShutter;

		public uint embeddedBrightness;

		public uint embeddedExposure;

		public uint embeddedWhiteBalance;

		public uint embeddedFrameCounter;

		public uint embeddedStrobePattern;

		public uint embeddedGPIOPinState;

		public uint embeddedROIPosition;

		/// <summary>
		/// Ten embedded values plus 31 reserved uints make 41 uints, 164 bytes.
		/// </summary>
		public fixed uint reserved[31];
	}

	/// <summary>
	/// Members run from FC2_INTERFACE_IEEE1394 at 0 to FC2_INTERFACE_UNKNOWN at 4, so a zeroed
	/// value reads as IEEE1394, not unknown.
	/// </summary>
	public enum fc2InterfaceType
	{
		FC2_INTERFACE_IEEE1394,
		FC2_INTERFACE_USB_2,
		FC2_INTERFACE_USB_3,
		FC2_INTERFACE_GIGE,
		FC2_INTERFACE_UNKNOWN,
		FC2_INTERFACE_TYPE_FORCE_32BITS = int.MaxValue
	}

	public unsafe struct fc2JPEGOption
	{
		public int progressive;

		public uint quality;

		public fixed uint reserved[16];
	}

	public unsafe struct fc2JPG2Option
	{
		public uint quality;

		public fixed uint reserved[16];
	}

	public unsafe struct fc2LUTData
	{
		public int supported;

		public int enabled;

		public uint numBanks;

		public uint numChannels;

		public uint inputBitDepth;

		public uint outputBitDepth;

		public uint numEntries;

		public fixed uint reserved[8];
	}

	public unsafe struct fc2MACAddress
	{
		/// <summary>
		/// Six octets stored inline as a fixed buffer.
		/// </summary>
		public fixed byte octets[6];
	}

	public unsafe struct fc2MJPGOption
	{
		public float frameRate;

		public uint quality;

		public fixed uint reserved[256];
	}

	public enum fc2Mode
	{
		FC2_MODE_0,
		FC2_MODE_1,
		FC2_MODE_2,
		FC2_MODE_3,
		FC2_MODE_4,
		FC2_MODE_5,
		FC2_MODE_6,
		FC2_MODE_7,
		FC2_MODE_8,
		FC2_MODE_9,
		FC2_MODE_10,
		FC2_MODE_11,
		FC2_MODE_12,
		FC2_MODE_13,
		FC2_MODE_14,
		FC2_MODE_15,
		FC2_MODE_16,
		FC2_MODE_17,
		FC2_MODE_18,
		FC2_MODE_19,
		FC2_MODE_20,
		FC2_MODE_21,
		FC2_MODE_22,
		FC2_MODE_23,
		FC2_MODE_24,
		FC2_MODE_25,
		FC2_MODE_26,
		FC2_MODE_27,
		FC2_MODE_28,
		FC2_MODE_29,
		FC2_MODE_30,
		FC2_MODE_31,
		/// <summary>
		/// FC2_NUM_MODES is 32, one past FC2_MODE_31, and is a count rather than a mode.
		/// </summary>
		FC2_NUM_MODES,
		FC2_MODE_FORCE_32BITS = int.MaxValue
	}

	public enum fc2NodeType
	{
		COMPUTER,
		BUS,
		CAMERA,
		NODE
	}

	public enum fc2OSType
	{
		FC2_WINDOWS_X86,
		FC2_WINDOWS_X64,
		FC2_LINUX_X86,
		FC2_LINUX_X64,
		FC2_MAC,
		FC2_UNKNOWN_OS,
		FC2_OSTYPE_FORCE_32BITS = int.MaxValue
	}

	/// <summary>
	/// FC2_PCIE_BUSSPEED_2_5 is 0, FC2_PCIE_BUSSPEED_5_0 is 1 and FC2_PCIE_BUSSPEED_UNKNOWN is -1,
	/// so a zeroed value reads as 2_5, not unknown.
	/// </summary>
	public enum fc2PCIeBusSpeed
	{
		FC2_PCIE_BUSSPEED_2_5,
		FC2_PCIE_BUSSPEED_5_0,
		FC2_PCIE_BUSSPEED_UNKNOWN = -1,
		FC2_PCIE_BUSSPEED_FORCE_32BITS = int.MaxValue
	}

	public unsafe struct fc2PGMOption
	{
		public int binaryFile;

		public fixed uint reserved[16];
	}

	public unsafe struct fc2PGRGuid
	{
		/// <summary>
		/// Sixteen bytes held inline as four uints.
		/// </summary>
		public fixed uint value[4];
	}

	public unsafe struct fc2PNGOption
	{
		public int interlaced;

		public uint compressionLevel;

		public fixed uint reserved[16];
	}

	public unsafe struct fc2PPMOption
	{
		public int binaryFile;

		public fixed uint reserved[16];
	}

	[Flags]
	public enum fc2PixelFormat
	{
		/// <summary>
		/// MONO8 is int.MinValue, bit 31. Each following member steps down one bit, down to RAW12
		/// at 524288, bit 19.
		/// </summary>
		FC2_PIXEL_FORMAT_MONO8 = -2147483648,
		FC2_PIXEL_FORMAT_411YUV8 = 1073741824,
		FC2_PIXEL_FORMAT_422YUV8 = 536870912,
		FC2_PIXEL_FORMAT_444YUV8 = 268435456,
		FC2_PIXEL_FORMAT_RGB8 = 134217728,
		FC2_PIXEL_FORMAT_MONO16 = 67108864,
		FC2_PIXEL_FORMAT_RGB16 = 33554432,
		FC2_PIXEL_FORMAT_S_MONO16 = 16777216,
		FC2_PIXEL_FORMAT_S_RGB16 = 8388608,
		FC2_PIXEL_FORMAT_RAW8 = 4194304,
		FC2_PIXEL_FORMAT_RAW16 = 2097152,
		FC2_PIXEL_FORMAT_MONO12 = 1048576,
		FC2_PIXEL_FORMAT_RAW12 = 524288,
		/// <summary>
		/// BGR is MONO8 plus 8 (0x80000008), and BGRU is 411YUV8 plus 8. So
		/// HasFlag(FC2_PIXEL_FORMAT_MONO8) is also true for BGR; only an exact comparison tells the
		/// two apart.
		/// </summary>
		FC2_PIXEL_FORMAT_BGR = -2147483640,
		FC2_PIXEL_FORMAT_BGRU = 1073741832,
		/// <summary>
		/// RGB has the same value as RGB8, 134217728, so Enum.ToString cannot tell which of the two
		/// names was used.
		/// </summary>
		FC2_PIXEL_FORMAT_RGB = 134217728,
		FC2_PIXEL_FORMAT_RGBU = 1073741826,
		/// <summary>
		/// BGR16 is RGB16 plus 1 and BGRU16 is RGB16 plus 2; 422YUV8_JPEG is 411YUV8 plus 1.
		/// </summary>
		FC2_PIXEL_FORMAT_BGR16 = 33554433,
		FC2_PIXEL_FORMAT_BGRU16 = 33554434,
		FC2_PIXEL_FORMAT_422YUV8_JPEG = 1073741825,
		/// <summary>
		/// FC2_NUM_PIXEL_FORMATS is a plain count, 20, not a single bit.
		/// FC2_UNSPECIFIED_PIXEL_FORMAT is 0, which is also what any zeroed field of this type
		/// holds.
		/// </summary>
		FC2_NUM_PIXEL_FORMATS = 20,
		FC2_UNSPECIFIED_PIXEL_FORMAT = 0
	}

	public enum fc2PortType
	{
		/// <summary>
		/// Numbering starts at 1, so a zeroed fc2PortType is 0 and matches no member.
		/// </summary>
		NOT_CONNECTED = 1,
		CONNECTED_TO_PARENT,
		CONNECTED_TO_CHILD
	}

	public unsafe struct fc2PropertyInfo
	{
		public fc2PropertyType type;

		public int present;

		public int autoSupported;

		public int manualSupported;

		public int onOffSupported;

		public int onePushSupported;

		public int absValSupported;

		public int readOutSupported;

		public uint min;

		public uint max;

		public float absMin;

		public float absMax;

		/// <summary>
		/// The two unit strings are inline 512-byte buffers, 1024 bytes of text in all; new
		/// string(sbyte*) on either one stops at the first zero byte.
		/// </summary>
		public fixed sbyte pUnits[512];

		public fixed sbyte pUnitAbbr[512];

		public fixed uint reserved[8];
	}

	public enum fc2PropertyType
	{
		FC2_BRIGHTNESS,
		FC2_AUTO_EXPOSURE,
		FC2_SHARPNESS,
		FC2_WHITE_BALANCE,
		FC2_HUE,
		FC2_SATURATION,
		FC2_GAMMA,
		FC2_IRIS,
		FC2_FOCUS,
		FC2_ZOOM,
		FC2_PAN,
		FC2_TILT,
		FC2_SHUTTER,
		FC2_GAIN,
		FC2_TRIGGER_MODE,
		FC2_TRIGGER_DELAY,
		FC2_FRAME_RATE,
		FC2_TEMPERATURE,
		FC2_UNSPECIFIED_PROPERTY_TYPE,
		FC2_PROPERTY_TYPE_FORCE_32BITS = int.MaxValue
	}

	public enum fc2StatisticsChannel
	{
		FC2_STATISTICS_GREY,
		FC2_STATISTICS_RED,
		FC2_STATISTICS_GREEN,
		FC2_STATISTICS_BLUE,
		FC2_STATISTICS_HUE,
		FC2_STATISTICS_SATURATION,
		FC2_STATISTICS_LIGHTNESS,
		FC2_STATISTICS_FORCE_32BITS = int.MaxValue
	}

	public unsafe struct fc2StrobeControl
	{
		public uint source;

		public int onOff;

		public uint polarity;

		public float delay;

		public float duration;

		public fixed uint reserved[8];
	}

	public unsafe struct fc2StrobeInfo
	{
		public uint source;

		public int present;

		public int readOutSupported;

		public int onOffSupported;

		public int polaritySupported;

		public float minValue;

		public float maxValue;

		public fixed uint reserved[8];
	}

	/// <summary>
	/// Five 512-byte inline text buffers make up most of this struct's size.
	/// </summary>
	public unsafe struct fc2SystemInfo
	{
		public fc2OSType osType;

		public fixed sbyte osDescription[512];

		public fc2ByteOrder byteOrder;

		public uint sysMemSize;

		public fixed sbyte cpuDescription[512];

		public uint numCpuCores;

		public fixed sbyte driverList[512];

		public fixed sbyte libraryList[512];

		public fixed sbyte gpuDescription[512];

		public uint screenWidth;

		public uint screenHeight;

		public fixed uint reserved[16];
	}

	public enum fc2TIFFCompressionMethod
	{
		/// <summary>
		/// Values run from 1 up to FC2_TIFF_JPEG at 8, so a zeroed fc2TIFFOption has compression 0,
		/// which names no method.
		/// </summary>
		FC2_TIFF_NONE = 1,
		FC2_TIFF_PACKBITS,
		FC2_TIFF_DEFLATE,
		FC2_TIFF_ADOBE_DEFLATE,
		FC2_TIFF_CCITTFAX3,
		FC2_TIFF_CCITTFAX4,
		FC2_TIFF_LZW,
		FC2_TIFF_JPEG
	}

	public unsafe struct fc2TIFFOption
	{
		public fc2TIFFCompressionMethod compression;

		public fixed uint reserved[16];
	}

	public unsafe struct fc2TimeStamp
	{
		/// <summary>
		/// seconds is eight bytes wide and the remaining counters four bytes each, which affects
		/// the offsets of all later fields.
		/// </summary>
		public long seconds;

		public uint microSeconds;

		public uint cycleSeconds;

		public uint cycleCount;

		public uint cycleOffset;

		public fixed uint reserved[8];
	}

	public unsafe struct fc2TriggerMode
	{
		public int onOff;

		public uint polarity;

		public uint source;

		public uint mode;

		public uint parameter;

		public fixed uint reserved[8];
	}

	public unsafe struct fc2TriggerModeInfo
	{
		public int present;

		public int readOutSupported;

		public int onOffSupported;

		public int polaritySupported;

		public int valueReadable;

		/// <summary>
		/// sourceMask and modeMask are uint, unlike the int flag fields around them.
		/// </summary>
		public uint sourceMask;

		public int softwareTriggerSupported;

		public uint modeMask;

		public fixed uint reserved[8];
	}

	/// <summary>
	/// Four uints, 16 bytes, with no reserved space.
	/// </summary>
	public unsafe struct fc2Version
	{
		public uint major;

		public uint minor;

		public uint type;

		public uint build;
	}
