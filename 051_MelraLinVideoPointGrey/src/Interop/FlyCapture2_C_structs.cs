/*
 * Declares the value types, enums and callback delegates that mirror a native camera library's C
 * API, so that camera information, configuration, statistics, property data and image-save options
 * can be passed across the managed/native boundary. Structs keep their fields in declaration
 * order, so each struct's size and field offsets follow from the order and types listed here.
 * Inline character and reserved arrays are held by nested buffer structs whose StructLayout Size
 * sets their byte count. Enums use the default int base, so each marshals as 4 bytes, and the
 * delegates use the Cdecl convention for calls coming from native code.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using MelraLin.Video.PointGrey;

namespace MelraLin.Video.PointGrey.Interop;


/// <summary>
/// Two int and five uint fields give 7 × 4 = 28 bytes ahead of the 32-byte reserved block, 60 bytes
/// in all; inserting or reordering a field shifts every later offset away from the native layout.
/// </summary>
public struct _fc2LUTData
{
	public int supported;
	public int enabled;
	public uint numBanks;
	public uint numChannels;
	public uint inputBitDepth;
	public uint outputBitDepth;
	public uint numEntries;
	public ReservedBuffer reserved;

	/// <summary>
	/// Size = 32 makes this struct span 32 bytes although it declares one uint, giving 8 uint
	/// slots; slots past the first can only be reached by pointer from the address of
	/// FixedElementField.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

public struct _fc2MACAddress
{
	/// <summary>
	/// The octets block is 6 bytes wide, but only the first byte is a named field; the other five
	/// are read by pointer from FixedElementField's address.
	/// </summary>
	public OctetsBuffer octets;

	[StructLayout(LayoutKind.Sequential, Size = 6)]
	[UnsafeValueType]
	public struct OctetsBuffer
	{
		public byte FixedElementField;
	}
}

public struct _fc2MJPGOption
{
	public float frameRate;
	public uint quality;
	public ReservedBuffer reserved;

	/// <summary>
	/// 1024 bytes give 256 uint slots, so this block is far larger than the two leading fields.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 1024)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

/// <summary>
/// FC2_MODE_0 through FC2_MODE_31 take the values 0 through 31, and FC2_NUM_MODES follows at 32,
/// equal to the number of modes before it.
/// </summary>
public enum _fc2Mode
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
	FC2_NUM_MODES,
	FC2_MODE_FORCE_32BITS = int.MaxValue
}

public enum _fc2NodeType
{
	COMPUTER,
	BUS,
	CAMERA,
	NODE
}

public enum _fc2OSType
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
/// The two named speeds take 0 and 1, and UNKNOWN sits at -1, below both.
/// </summary>
public enum _fc2PCIeBusSpeed
{
	FC2_PCIE_BUSSPEED_2_5,
	FC2_PCIE_BUSSPEED_5_0,
	FC2_PCIE_BUSSPEED_UNKNOWN = -1,
	FC2_PCIE_BUSSPEED_FORCE_32BITS = int.MaxValue
}

public struct _fc2PGMOption
{
	public int binaryFile;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 64)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

/// <summary>
/// The 16-byte value holds four uint slots; code that reads only FixedElementField sees the first 4
/// bytes, not the whole value.
/// </summary>
public struct _fc2PGRGuid
{
	public ValueBuffer value;

	[StructLayout(LayoutKind.Sequential, Size = 16)]
	[UnsafeValueType]
	public struct ValueBuffer
	{
		public uint FixedElementField;
	}
}

public struct _fc2PNGOption
{
	public int interlaced;
	public uint compressionLevel;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 64)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

public struct _fc2PPMOption
{
	public int binaryFile;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 64)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

/// <summary>
/// The first thirteen members each set a single bit, from MONO8 at int.MinValue (0x80000000) down
/// to RAW12 at 0x80000. The decimal members later in the list reuse one of those high bits plus a
/// low bit, so a bitwise test against a single-bit member also matches them.
/// </summary>
public enum _fc2PixelFormat
{
	FC2_PIXEL_FORMAT_MONO8 = int.MinValue,
	FC2_PIXEL_FORMAT_411YUV8 = 0x40000000,
	FC2_PIXEL_FORMAT_422YUV8 = 0x20000000,
	FC2_PIXEL_FORMAT_444YUV8 = 0x10000000,
	FC2_PIXEL_FORMAT_RGB8 = 0x8000000,
	FC2_PIXEL_FORMAT_MONO16 = 0x4000000,
	FC2_PIXEL_FORMAT_RGB16 = 0x2000000,
	FC2_PIXEL_FORMAT_S_MONO16 = 0x1000000,
	FC2_PIXEL_FORMAT_S_RGB16 = 0x800000,
	FC2_PIXEL_FORMAT_RAW8 = 0x400000,
	FC2_PIXEL_FORMAT_RAW16 = 0x200000,
	FC2_PIXEL_FORMAT_MONO12 = 0x100000,
	FC2_PIXEL_FORMAT_RAW12 = 0x80000,
	/// <summary>
	/// In hex these are BGR 0x80000008, BGRU 0x40000008, RGBU 0x40000002, BGR16 0x02000001, BGRU16
	/// 0x02000002 and 422YUV8_JPEG 0x40000001. For example, BGR &amp; MONO8 is nonzero.
	/// </summary>
	FC2_PIXEL_FORMAT_BGR = -2147483640,
	FC2_PIXEL_FORMAT_BGRU = 1073741832,
	/// <summary>
	/// RGB has the same value as RGB8, 0x8000000, so Enum.ToString or GetName on that value may
	/// return either name; compare values, not names.
	/// </summary>
	FC2_PIXEL_FORMAT_RGB = 0x8000000,
	FC2_PIXEL_FORMAT_RGBU = 1073741826,
	FC2_PIXEL_FORMAT_BGR16 = 33554433,
	FC2_PIXEL_FORMAT_BGRU16 = 33554434,
	FC2_PIXEL_FORMAT_422YUV8_JPEG = 1073741825,
	/// <summary>
	/// NUM_PIXEL_FORMATS is a plain 20, not a bit, and UNSPECIFIED is 0, the value a
	/// zero-initialized field holds.
	/// </summary>
	FC2_NUM_PIXEL_FORMATS = 20,
	FC2_UNSPECIFIED_PIXEL_FORMAT = 0
}

/// <summary>
/// Numbering starts at 1 (NOT_CONNECTED 1, CONNECTED_TO_PARENT 2, CONNECTED_TO_CHILD 3), so
/// default(_fc2PortType), which is 0, matches no named member.
/// </summary>
public enum _fc2PortType
{
	NOT_CONNECTED = 1,
	CONNECTED_TO_PARENT,
	CONNECTED_TO_CHILD
}

/// <summary>
/// pUnits and pUnitAbbr are 512-byte inline character blocks, not pointers, so the struct carries
/// 1024 bytes of text plus a 32-byte reserved block after its flag and range fields.
/// </summary>
public struct _fc2PropertyInfo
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
	public UnitsBuffer pUnits;
	public UnitAbbrBuffer pUnitAbbr;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct UnitAbbrBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct UnitsBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

/// <summary>
/// BRIGHTNESS is 0, and the members run in order to TEMPERATURE at 17, with
/// UNSPECIFIED_PROPERTY_TYPE at 18.
/// </summary>
public enum _fc2PropertyType
{
	FC2_BRIGHTNESS = 0,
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

public enum _fc2StatisticsChannel
{
	FC2_STATISTICS_GREY = 0,
	FC2_STATISTICS_RED,
	FC2_STATISTICS_GREEN,
	FC2_STATISTICS_BLUE,
	FC2_STATISTICS_HUE,
	FC2_STATISTICS_SATURATION,
	FC2_STATISTICS_LIGHTNESS,
	FC2_STATISTICS_FORCE_32BITS = int.MaxValue
}

/// <summary>
/// onOff is an int between uint fields, and delay and duration are 4-byte floats, so all five
/// leading fields are 4 bytes wide ahead of the 32-byte reserved block.
/// </summary>
public struct _fc2StrobeControl
{
	public uint source;
	public int onOff;
	public uint polarity;
	public float delay;
	public float duration;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

public struct _fc2StrobeInfo
{
	public uint source;
	public int present;
	public int readOutSupported;
	public int onOffSupported;
	public int polaritySupported;
	public float minValue;
	public float maxValue;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

/// <summary>
/// The five 512-byte text blocks add 2560 bytes, and the reserved block adds 64, so most of this
/// struct is inline text interleaved with the numeric fields.
/// </summary>
public struct _fc2SystemInfo
{
	public fc2OSType osType;
	public OsDescriptionBuffer osDescription;
	public fc2ByteOrder byteOrder;
	public uint sysMemSize;
	public CpuDescriptionBuffer cpuDescription;
	public uint numCpuCores;
	public DriverListBuffer driverList;
	public LibraryListBuffer libraryList;
	public GpuDescriptionBuffer gpuDescription;
	public uint screenWidth;
	public uint screenHeight;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct CpuDescriptionBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct DriverListBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct GpuDescriptionBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct LibraryListBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct OsDescriptionBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 64)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

/// <summary>
/// Numbering starts at 1, with NONE 1 and JPEG 8, so a zeroed value of this enum matches no named
/// member.
/// </summary>
public enum _fc2TIFFCompressionMethod
{
	FC2_TIFF_NONE = 1,
	FC2_TIFF_PACKBITS,
	FC2_TIFF_DEFLATE,
	FC2_TIFF_ADOBE_DEFLATE,
	FC2_TIFF_CCITTFAX3,
	FC2_TIFF_CCITTFAX4,
	FC2_TIFF_LZW,
	FC2_TIFF_JPEG
}

public struct _fc2TIFFOption
{
	public fc2TIFFCompressionMethod compression;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 64)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

/// <summary>
/// seconds is an 8-byte long at the start, followed by four uints (16 bytes), so 24 bytes precede
/// the 32-byte reserved block.
/// </summary>
public struct _fc2TimeStamp
{
	public long seconds;
	public uint microSeconds;
	public uint cycleSeconds;
	public uint cycleCount;
	public uint cycleOffset;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

/// <summary>
/// onOff is an int while polarity, source, mode and parameter are uints; all five are 4 bytes wide,
/// so only their order sets the layout.
/// </summary>
public struct _fc2TriggerMode
{
	public int onOff;
	public uint polarity;
	public uint source;
	public uint mode;
	public uint parameter;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

public struct _fc2TriggerModeInfo
{
	public int present;
	public int readOutSupported;
	public int onOffSupported;
	public int polaritySupported;
	public int valueReadable;
	/// <summary>
	/// sourceMask and modeMask are uints kept between the int fields, so their position must stay
	/// as declared for the offsets of softwareTriggerSupported and the reserved block to hold.
	/// </summary>
	public uint sourceMask;
	public int softwareTriggerSupported;
	public uint modeMask;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

/// <summary>
/// Four uints make 16 bytes with no reserved block, so the struct has no spare room for extra
/// fields.
/// </summary>
public struct _fc2Version
{
	public uint major;
	public uint minor;
	public uint type;
	public uint build;
}

/// <summary>
/// The fixed modes run from 0 (160x120YUV444) to 22 (1600x1200Y16), FORMAT7 is 23, and
/// NUM_VIDEOMODES is 24.
/// </summary>
public enum _fc2VideoMode
{
	FC2_VIDEOMODE_160x120YUV444 = 0,
	FC2_VIDEOMODE_320x240YUV422,
	FC2_VIDEOMODE_640x480YUV411,
	FC2_VIDEOMODE_640x480YUV422,
	FC2_VIDEOMODE_640x480RGB,
	FC2_VIDEOMODE_640x480Y8,
	FC2_VIDEOMODE_640x480Y16,
	FC2_VIDEOMODE_800x600YUV422,
	FC2_VIDEOMODE_800x600RGB,
	FC2_VIDEOMODE_800x600Y8,
	FC2_VIDEOMODE_800x600Y16,
	FC2_VIDEOMODE_1024x768YUV422,
	FC2_VIDEOMODE_1024x768RGB,
	FC2_VIDEOMODE_1024x768Y8,
	FC2_VIDEOMODE_1024x768Y16,
	FC2_VIDEOMODE_1280x960YUV422,
	FC2_VIDEOMODE_1280x960RGB,
	FC2_VIDEOMODE_1280x960Y8,
	FC2_VIDEOMODE_1280x960Y16,
	FC2_VIDEOMODE_1600x1200YUV422,
	FC2_VIDEOMODE_1600x1200RGB,
	FC2_VIDEOMODE_1600x1200Y8,
	FC2_VIDEOMODE_1600x1200Y16,
	FC2_VIDEOMODE_FORMAT7,
	FC2_NUM_VIDEOMODES,
	FC2_VIDEOMODE_FORCE_32BITS = int.MaxValue
}

public struct fc2AVIOption
{
	public float frameRate;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 1024)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

/// <summary>
/// Native code calls this delegate through a function pointer; the managed delegate must stay
/// referenced for as long as the native side may call it, or the garbage collector can reclaim it.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public unsafe delegate void fc2AsyncCommandCallback(fc2Error retError, void* pUserData);

public struct fc2BMPOption
{
	public int indexedColor_8bit;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 64)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

public enum fc2BandwidthAllocation
{
	FC2_BANDWIDTH_ALLOCATION_OFF,
	FC2_BANDWIDTH_ALLOCATION_ON,
	FC2_BANDWIDTH_ALLOCATION_UNSUPPORTED,
	FC2_BANDWIDTH_ALLOCATION_UNSPECIFIED,
	FC2_BANDWIDTH_ALLOCATION_FORCE_32BITS = int.MaxValue
}

public enum fc2BayerTileFormat
{
	FC2_BT_NONE,
	FC2_BT_RGGB,
	FC2_BT_GRBG,
	FC2_BT_GBRG,
	FC2_BT_BGGR,
	FC2_BT_FORCE_32BITS = int.MaxValue
}

public enum fc2BusCallbackType
{
	FC2_BUS_RESET,
	FC2_ARRIVAL,
	FC2_REMOVAL,
	FC2_CALLBACK_TYPE_FORCE_32BITS = int.MaxValue
}

/// <summary>
/// The same lifetime rule applies: keep the delegate instance referenced while it is registered for
/// bus events.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public unsafe delegate void fc2BusEventCallback(void* pParameter, uint serialNumber);

/// <summary>
/// S100 is 0, and the members run in order to S_FASTEST at 12 and ANY at 13, with SPEED_UNKNOWN at
/// -1.
/// </summary>
public enum fc2BusSpeed
{
	FC2_BUSSPEED_S100 = 0,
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
	FC2_BUSSPEED_FORCE_32BITS = int.MaxValue
}

public enum fc2ByteOrder
{
	FC2_BYTE_ORDER_LITTLE_ENDIAN = 0,
	FC2_BYTE_ORDER_BIG_ENDIAN,
	FC2_BYTE_ORDER_FORCE_32BITS = int.MaxValue
}

/// <summary>
/// The same lifetime rule applies; pCallbackData is an untyped pointer that the handler must
/// interpret itself.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public unsafe delegate void fc2CameraEventCallback(void* pCallbackData);

/// <summary>
/// The struct holds ten 512-byte text blocks, 5120 bytes in all. Four are C# fixed arrays that need
/// an unsafe context and a pointer to read, and six are buffer structs of the same width. The
/// embedded configROM carries its own 512-byte keyword block.
/// </summary>
public struct fc2CameraInfo
{
	public uint serialNumber;
	public fc2InterfaceType interfaceType;
	public fc2DriverType driverType;
	public int isColorCamera;
	public unsafe fixed sbyte modelName[512];
	public unsafe fixed sbyte vendorName[512];
	public unsafe fixed sbyte sensorInfo[512];
	public unsafe fixed sbyte sensorResolution[512];
	public DriverNameBuffer driverName;
	public FirmwareVersionBuffer firmwareVersion;
	public FirmwareBuildTimeBuffer firmwareBuildTime;
	public fc2BusSpeed maximumBusSpeed;
	public fc2BayerTileFormat bayerTileFormat;
	public fc2PCIeBusSpeed pcieBusSpeed;
	public ushort nodeNumber;
	public ushort busNumber;
	public uint iidcVer;
	public fc2ConfigROM configROM;
	public uint gigEMajorVersion;
	public uint gigEMinorVersion;
	public UserDefinedNameBuffer userDefinedName;
	public XmlUrl1Buffer xmlURL1;
	public XmlUrl2Buffer xmlURL2;
	public fc2MACAddress macAddress;
	public fc2IPAddress ipAddress;
	public fc2IPAddress subnetMask;
	public fc2IPAddress defaultGateway;
	public uint ccpStatus;
	public uint applicationIPAddress;
	public uint applicationPort;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct DriverNameBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct FirmwareBuildTimeBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct FirmwareVersionBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct ModelNameBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 64)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct SensorInfoBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct SensorResolutionBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct UserDefinedNameBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct VendorNameBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct XmlUrl1Buffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct XmlUrl2Buffer
	{
		public sbyte FixedElementField;
	}
}

/// <summary>
/// Each of cameraVoltages and cameraCurrents is 32 bytes, eight float slots, and is followed by a
/// uint count field.
/// </summary>
public struct fc2CameraStats
{
	public uint imageDropped;
	public uint imageCorrupt;
	public uint imageXmitFailed;
	public uint imageDriverDropped;
	public uint regReadFailed;
	public uint regWriteFailed;
	public uint portErrors;
	public int cameraPowerUp;
	/// <summary>
	/// Only the first float of this block is a named field; reading the rest requires indexing from
	/// the address of FixedElementField.
	/// </summary>
	public CameraVoltagesBuffer cameraVoltages;
	public uint numVoltages;
	public CameraCurrentsBuffer cameraCurrents;
	public uint numCurrents;
	public uint temperature;
	public uint timeSinceInitialization;
	public uint timeSinceBusReset;
	public fc2TimeStamp timeStamp;
	public uint numResendPacketsRequested;
	public uint numResendPacketsReceived;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[UnsafeValueType]
	public struct CameraCurrentsBuffer
	{
		public float FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[UnsafeValueType]
	public struct CameraVoltagesBuffer
	{
		public float FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 64)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

/// <summary>
/// FC2_DEFAULT is 0, so a zero-initialized field selects it, and the named algorithms run from 1 to
/// 8.
/// </summary>
public enum fc2ColorProcessingAlgorithm
{
	FC2_DEFAULT = 0,
	FC2_NO_COLOR_PROCESSING,
	FC2_NEAREST_NEIGHBOR_FAST,
	FC2_EDGE_SENSING,
	FC2_HQ_LINEAR,
	FC2_RIGOROUS,
	FC2_IPP,
	FC2_DIRECTIONAL,
	FC2_WEIGHTED_DIRECTIONAL,
	FC2_COLOR_PROCESSING_ALGORITHM_FORCE_32BITS = int.MaxValue
}

/// <summary>
/// grabTimeout is a signed int while the buffer and notification counts are uints, so negative
/// values fit only in the timeout field.
/// </summary>
public struct fc2Config
{
	public uint numBuffers;
	public uint numImageNotifications;
	public uint minNumImageNotifications;
	public int grabTimeout;
	public fc2GrabMode grabMode;
	public int highPerformanceRetrieveBuffer;
	public fc2BusSpeed isochBusSpeed;
	public fc2BusSpeed asyncBusSpeed;
	public fc2BandwidthAllocation bandwidthAllocation;
	public uint registerTimeoutRetries;
	public uint registerTimeout;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 64)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

/// <summary>
/// The four vendorUniqueInfo fields are separate uints, and the 512-byte keyword block follows them
/// ahead of the 64-byte reserved block.
/// </summary>
public struct fc2ConfigROM
{
	public uint nodeVendorId;
	public uint chipIdHi;
	public uint chipIdLo;
	public uint unitSpecId;
	public uint unitSWVer;
	public uint unitSubSWVer;
	public uint vendorUniqueInfo_0;
	public uint vendorUniqueInfo_1;
	public uint vendorUniqueInfo_2;
	public uint vendorUniqueInfo_3;
	public KeywordBuffer pszKeyword;
	public ReservedBuffer reserved;

	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[UnsafeValueType]
	public struct KeywordBuffer
	{
		public sbyte FixedElementField;
	}

	[StructLayout(LayoutKind.Sequential, Size = 64)]
	[UnsafeValueType]
	public struct ReservedBuffer
	{
		public uint FixedElementField;
	}
}

/// <summary>
/// The named drivers run from 0 (1394_CAM) to 11 (GIGE_LWF), with UNKNOWN at -1.
/// </summary>
public enum fc2DriverType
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
