// ReSharper disable InconsistentNaming
// These are named using snake case. In order to reduce confusion between the PointGrey API and our API, we use Snake Case for these.
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable CA1707

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelraLin.Video.PointGrey.Interop;

/// <summary>
/// Managed mirror of a FlyCapture2 C struct. A C# struct is laid out sequentially by default, so
/// the fields must keep the C order. Reordering, adding or removing one shifts every later offset
/// the native side reads or writes. A 4-byte int plus 16 uints makes this 4 + 64 = 68 bytes.
/// </summary>
public struct _fc2BMPOption
{
    public int indexedColor_8bit;

    /// <summary>
    /// The fixed buffer keeps all 16 values inline inside the struct rather than behind a
    /// reference. Reading or writing it needs an unsafe context.
    /// </summary>
    [NativeTypeName("unsigned int [16]")]
    public unsafe fixed uint reserved[16];
}

public struct _fc2AVIOption
{
    public float frameRate;

    /// <summary>
    /// The 256 reserved uints make this struct 4 + 1024 = 1028 bytes and must stay to keep that
    /// layout.
    /// </summary>
    [NativeTypeName("unsigned int [256]")]
    public unsafe fixed uint reserved[256];
}

/// <summary>
/// Large by-value struct: the ten 512-byte char buffers alone take 5120 bytes. Every assignment or
/// by-value argument copies all of it, so pass it by ref or by pointer where copies matter.
/// </summary>
public struct _fc2CameraInfo
{
    [NativeTypeName("unsigned int")]
    public uint serialNumber;

    [NativeTypeName("fc2InterfaceType")]
    public fc2InterfaceType interfaceType;

    [NativeTypeName("fc2DriverType")]
    public fc2DriverType driverType;

    /// <summary>
    /// C BOOL is carried as a 32-bit int. Test it against zero rather than comparing it with 1,
    /// because C treats every nonzero value as true.
    /// </summary>
    [NativeTypeName("BOOL")]
    public int isColorCamera;

    /// <summary>
    /// Native char text stored inline as sbyte. To get a string, take the buffer's address and
    /// convert it with Marshal.PtrToStringAnsi, as GetErrorText does with its description pointer.
    /// </summary>
    [NativeTypeName("char [512]")]
    public unsafe fixed sbyte modelName[512];

    [NativeTypeName("char [512]")]
    public unsafe fixed sbyte vendorName[512];

    [NativeTypeName("char [512]")]
    public unsafe fixed sbyte sensorInfo[512];

    [NativeTypeName("char [512]")]
    public unsafe fixed sbyte sensorResolution[512];

    [NativeTypeName("char [512]")]
    public unsafe fixed sbyte driverName[512];

    [NativeTypeName("char [512]")]
    public unsafe fixed sbyte firmwareVersion[512];

    [NativeTypeName("char [512]")]
    public unsafe fixed sbyte firmwareBuildTime[512];

    [NativeTypeName("fc2BusSpeed")]
    public fc2BusSpeed maximumBusSpeed;

    [NativeTypeName("fc2BayerTileFormat")]
    public fc2BayerTileFormat bayerTileFormat;

    public fc2PCIeBusSpeed pcieBusSpeed;

    [NativeTypeName("unsigned short")]
    public ushort nodeNumber;

    [NativeTypeName("unsigned short")]
    public ushort busNumber;

    [NativeTypeName("unsigned int")]
    public uint iidcVer;

    /// <summary>
    /// Nested struct embedded by value, so its whole size sits inside this one. Any layout change
    /// in it moves every field after configROM.
    /// </summary>
    [NativeTypeName("fc2ConfigROM")]
    public fc2ConfigROM configROM;

    [NativeTypeName("unsigned int")]
    public uint gigEMajorVersion;

    [NativeTypeName("unsigned int")]
    public uint gigEMinorVersion;

    [NativeTypeName("char [512]")]
    public unsafe fixed sbyte userDefinedName[512];

    [NativeTypeName("char [512]")]
    public unsafe fixed sbyte xmlURL1[512];

    [NativeTypeName("char [512]")]
    public unsafe fixed sbyte xmlURL2[512];

    [NativeTypeName("fc2MACAddress")]
    public fc2MACAddress macAddress;

    [NativeTypeName("fc2IPAddress")]
    public fc2IPAddress ipAddress;

    [NativeTypeName("fc2IPAddress")]
    public fc2IPAddress subnetMask;

    [NativeTypeName("fc2IPAddress")]
    public fc2IPAddress defaultGateway;

    [NativeTypeName("unsigned int")]
    public uint ccpStatus;

    [NativeTypeName("unsigned int")]
    public uint applicationIPAddress;

    [NativeTypeName("unsigned int")]
    public uint applicationPort;

    [NativeTypeName("unsigned int [16]")]
    public unsafe fixed uint reserved[16];
}

/// <summary>
/// Each C unsigned int maps to a 32-bit uint, so the offsets line up field by field with the native
/// declaration.
/// </summary>
public struct _fc2CameraStats
{
    [NativeTypeName("unsigned int")]
    public uint imageDropped;

    [NativeTypeName("unsigned int")]
    public uint imageCorrupt;

    [NativeTypeName("unsigned int")]
    public uint imageXmitFailed;

    [NativeTypeName("unsigned int")]
    public uint imageDriverDropped;

    [NativeTypeName("unsigned int")]
    public uint regReadFailed;

    [NativeTypeName("unsigned int")]
    public uint regWriteFailed;

    [NativeTypeName("unsigned int")]
    public uint portErrors;

    [NativeTypeName("BOOL")]
    public int cameraPowerUp;

    /// <summary>
    /// Fixed buffers are not bounds-checked in C#, so index cameraVoltages only from 0 to 7,
    /// whatever numVoltages holds. The same limit applies to cameraCurrents.
    /// </summary>
    [NativeTypeName("float [8]")]
    public unsafe fixed float cameraVoltages[8];

    [NativeTypeName("unsigned int")]
    public uint numVoltages;

    [NativeTypeName("float [8]")]
    public unsafe fixed float cameraCurrents[8];

    [NativeTypeName("unsigned int")]
    public uint numCurrents;

    [NativeTypeName("unsigned int")]
    public uint temperature;

    [NativeTypeName("unsigned int")]
    public uint timeSinceInitialization;

    [NativeTypeName("unsigned int")]
    public uint timeSinceBusReset;

    [NativeTypeName("fc2TimeStamp")]
    public fc2TimeStamp timeStamp;

    [NativeTypeName("unsigned int")]
    public uint numResendPacketsRequested;

    [NativeTypeName("unsigned int")]
    public uint numResendPacketsReceived;

    [NativeTypeName("unsigned int [16]")]
    public unsafe fixed uint reserved[16];
}

public struct _fc2Config
{
    [NativeTypeName("unsigned int")]
    public uint numBuffers;

    [NativeTypeName("unsigned int")]
    public uint numImageNotifications;

    [NativeTypeName("unsigned int")]
    public uint minNumImageNotifications;

    /// <summary>
    /// A signed int, unlike the uints around it, so it can hold negative values such as
    /// FC2_TIMEOUT_INFINITE (-1) and FC2_TIMEOUT_UNSPECIFIED (-2) from _fc2GrabTimeout.
    /// </summary>
    public int grabTimeout;

    public fc2GrabMode grabMode;

    [NativeTypeName("BOOL")]
    public int highPerformanceRetrieveBuffer;

    [NativeTypeName("fc2BusSpeed")]
    public fc2BusSpeed isochBusSpeed;

    [NativeTypeName("fc2BusSpeed")]
    public fc2BusSpeed asyncBusSpeed;

    [NativeTypeName("fc2BandwidthAllocation")]
    public fc2BandwidthAllocation bandwidthAllocation;

    [NativeTypeName("unsigned int")]
    public uint registerTimeoutRetries;

    [NativeTypeName("unsigned int")]
    public uint registerTimeout;

    /// <summary>
    /// Reserved tail of 16 uints, 64 bytes, which must stay so the struct keeps its full size.
    /// </summary>
    [NativeTypeName("unsigned int [16]")]
    public unsafe fixed uint reserved[16];
}

public struct _fc2ConfigROM
{
    [NativeTypeName("unsigned int")]
    public uint nodeVendorId;

    [NativeTypeName("unsigned int")]
    public uint chipIdHi;

    [NativeTypeName("unsigned int")]
    public uint chipIdLo;

    [NativeTypeName("unsigned int")]
    public uint unitSpecId;

    [NativeTypeName("unsigned int")]
    public uint unitSWVer;

    [NativeTypeName("unsigned int")]
    public uint unitSubSWVer;

    [NativeTypeName("unsigned int")]
    public uint vendorUniqueInfo_0;

    [NativeTypeName("unsigned int")]
    public uint vendorUniqueInfo_1;

    [NativeTypeName("unsigned int")]
    public uint vendorUniqueInfo_2;

    [NativeTypeName("unsigned int")]
    public uint vendorUniqueInfo_3;

    /// <summary>
    /// Despite the psz prefix this is an inline 512-byte buffer, not a pointer: its bytes live
    /// inside the struct itself.
    /// </summary>
    [NativeTypeName("char [512]")]
    public unsafe fixed sbyte pszKeyword[512];

    [NativeTypeName("unsigned int [16]")]
    public unsafe fixed uint reserved[16];
}

/// <summary>
/// Holds raw native pointers next to their byte counts. Copying the struct copies only the
/// addresses, not the data, and the garbage collector neither tracks nor frees what they point to.
/// </summary>
public struct _fc2EventCallbackData
{
    [NativeTypeName("void *")]
    public unsafe void* EventUserData;

    [NativeTypeName("unsigned int")]
    public uint EventUserDataSize;

    [NativeTypeName("char *")]
    public unsafe sbyte* EventName;

    /// <summary>
    /// C unsigned long long is 64 bits, hence ulong. A uint would lose any value above 4294967295.
    /// </summary>
    [NativeTypeName("unsigned long long")]
    public ulong EventID;

    [NativeTypeName("unsigned long long")]
    public ulong EventTimestamp;

    [NativeTypeName("void *")]
    public unsafe void* EventData;

    [NativeTypeName("unsigned int")]
    public uint EventDataSize;
}

public struct _fc2EventOptions
{
    /// <summary>
    /// Function pointer carried as IntPtr. One obtained from Marshal.GetFunctionPointerForDelegate
    /// stays valid only while the delegate object stays reachable, so keep a reference to it for as
    /// long as native code may call back.
    /// </summary>
    [NativeTypeName("fc2Callback")]
    public IntPtr EventCallbackFcn;

    [NativeTypeName("const char *")]
    public unsafe sbyte* EventName;

    [NativeTypeName("void *")]
    public unsafe void* EventUserData;

    [NativeTypeName("unsigned int")]
    public uint EventUserDataSize;
}

/// <summary>
/// Ten property fields embedded by value, from timestamp to ROIPosition. Their order fixes each
/// offset, so it must match the native declaration.
/// </summary>
public struct _fc2EmbeddedImageInfo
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

/// <summary>
/// Two separate 32-bit BOOL flags, 8 bytes in total, each read as zero for false and nonzero for
/// true.
/// </summary>
public struct _fc2EmbeddedImageInfoProperty
{
    [NativeTypeName("BOOL")]
    public int available;

    [NativeTypeName("BOOL")]
    public int onOff;
}

/// <summary>
/// Offsets and sizes are uint, so a negative value cannot be stored. Subtracting past zero wraps
/// instead: in unchecked code 0u - 1 gives 4294967295.
/// </summary>
public struct _fc2Format7ImageSettings
{
    public fc2Mode mode;

    [NativeTypeName("unsigned int")]
    public uint offsetX;

    [NativeTypeName("unsigned int")]
    public uint offsetY;

    [NativeTypeName("unsigned int")]
    public uint width;

    [NativeTypeName("unsigned int")]
    public uint height;

    [NativeTypeName("fc2PixelFormat")]
    public fc2PixelFormat pixelFormat;

    [NativeTypeName("unsigned int [8]")]
    public unsafe fixed uint reserved[8];
}

public struct _fc2Format7Info
{
    public fc2Mode mode;

    [NativeTypeName("unsigned int")]
    public uint maxWidth;

    [NativeTypeName("unsigned int")]
    public uint maxHeight;

    [NativeTypeName("unsigned int")]
    public uint offsetHStepSize;

    [NativeTypeName("unsigned int")]
    public uint offsetVStepSize;

    [NativeTypeName("unsigned int")]
    public uint imageHStepSize;

    [NativeTypeName("unsigned int")]
    public uint imageVStepSize;

    [NativeTypeName("unsigned int")]
    public uint pixelFormatBitField;

    [NativeTypeName("unsigned int")]
    public uint vendorPixelFormatBitField;

    [NativeTypeName("unsigned int")]
    public uint packetSize;

    [NativeTypeName("unsigned int")]
    public uint minPacketSize;

    [NativeTypeName("unsigned int")]
    public uint maxPacketSize;

    /// <summary>
    /// C float maps to the 32-bit C# float, keeping this field at 4 bytes.
    /// </summary>
    public float percentage;

    [NativeTypeName("unsigned int [16]")]
    public unsafe fixed uint reserved[16];
}

/// <summary>
/// Three uints plus eight reserved uints: 12 + 32 = 44 bytes.
/// </summary>
public struct _fc2Format7PacketInfo
{
    [NativeTypeName("unsigned int")]
    public uint recommendedBytesPerPacket;

    [NativeTypeName("unsigned int")]
    public uint maxBytesPerPacket;

    [NativeTypeName("unsigned int")]
    public uint unitBytesPerPacket;

    [NativeTypeName("unsigned int [8]")]
    public unsafe fixed uint reserved[8];
}

/// <summary>
/// BOOL as int, then two uints and eight reserved uints: 4 + 8 + 32 = 44 bytes.
/// </summary>
public struct _fc2GigEConfig
{
    [NativeTypeName("BOOL")]
    public int enablePacketResend;

    [NativeTypeName("unsigned int")]
    public uint registerTimeoutRetries;

    [NativeTypeName("unsigned int")]
    public uint registerTimeout;

    [NativeTypeName("unsigned int [8]")]
    public unsafe fixed uint reserved[8];
}

public struct _fc2GigEImageSettings
{
    [NativeTypeName("unsigned int")]
    public uint offsetX;

    [NativeTypeName("unsigned int")]
    public uint offsetY;

    [NativeTypeName("unsigned int")]
    public uint width;

    [NativeTypeName("unsigned int")]
    public uint height;

    public fc2PixelFormat pixelFormat;

    [NativeTypeName("unsigned int [8]")]
    public unsafe fixed uint reserved[8];
}

public struct _fc2GigEImageSettingsInfo
{
    [NativeTypeName("unsigned int")]
    public uint maxWidth;

    [NativeTypeName("unsigned int")]
    public uint maxHeight;

    [NativeTypeName("unsigned int")]
    public uint offsetHStepSize;

    [NativeTypeName("unsigned int")]
    public uint offsetVStepSize;

    [NativeTypeName("unsigned int")]
    public uint imageHStepSize;

    [NativeTypeName("unsigned int")]
    public uint imageVStepSize;

    [NativeTypeName("unsigned int")]
    public uint pixelFormatBitField;

    [NativeTypeName("unsigned int")]
    public uint vendorPixelFormatBitField;

    [NativeTypeName("unsigned int [16]")]
    public unsafe fixed uint reserved[16];
}

/// <summary>
/// Nothing in the struct checks that value lies between min and max. Any range check has to happen
/// before the struct is filled.
/// </summary>
public struct _fc2GigEProperty
{
    [NativeTypeName("fc2GigEPropertyType")]
    public fc2GigEPropertyType propType;

    [NativeTypeName("BOOL")]
    public int isReadable;

    [NativeTypeName("BOOL")]
    public int isWritable;

    [NativeTypeName("unsigned int")]
    public uint min;

    [NativeTypeName("unsigned int")]
    public uint max;

    [NativeTypeName("unsigned int")]
    public uint value;

    [NativeTypeName("unsigned int [8]")]
    public unsafe fixed uint reserved[8];
}

/// <summary>
/// The address field is embedded inline, and the reserved tail of eight uints completes the layout.
/// </summary>
public struct _fc2GigEStreamChannel
{
    [NativeTypeName("unsigned int")]
    public uint networkInterfaceIndex;

    [NativeTypeName("unsigned int")]
    public uint hostPort;

    [NativeTypeName("BOOL")]
    public int doNotFragment;

    [NativeTypeName("unsigned int")]
    public uint packetSize;

    [NativeTypeName("unsigned int")]
    public uint interPacketDelay;

    [NativeTypeName("fc2IPAddress")]
    public fc2IPAddress destinationIpAddress;

    [NativeTypeName("unsigned int")]
    public uint sourcePort;

    [NativeTypeName("unsigned int [8]")]
    public unsafe fixed uint reserved[8];
}

public struct _fc2H264Option
{
    public float frameRate;

    [NativeTypeName("unsigned int")]
    public uint width;

    [NativeTypeName("unsigned int")]
    public uint height;

    [NativeTypeName("unsigned int")]
    public uint bitrate;

    [NativeTypeName("unsigned int [256]")]
    public unsafe fixed uint reserved[256];
}

/// <summary>
/// Exactly four bytes with no padding, so it can be embedded inline in the structs above.
/// Fixed-buffer indexes past 3 are not checked.
/// </summary>
public struct _fc2IPAddress
{
    [NativeTypeName("unsigned char [4]")]
    public unsafe fixed byte octets[4];
}

/// <summary>
/// Image header whose pixel bytes live at pData, outside the struct. Copying an _fc2Image copies
/// only the pointer, so both copies refer to the same pixel buffer.
/// </summary>
public struct _fc2Image
{
    [NativeTypeName("unsigned int")]
    public uint rows;

    [NativeTypeName("unsigned int")]
    public uint cols;

    /// <summary>
    /// In the usual meaning of stride, row r begins at pData + r * stride bytes; with a stride of
    /// 1920, row 3 begins 5760 bytes in. Step between rows by stride, not by cols.
    /// </summary>
    [NativeTypeName("unsigned int")]
    public uint stride;

    [NativeTypeName("unsigned char *")]
    public unsafe byte* pData;

    [NativeTypeName("unsigned int")]
    public uint dataSize;

    [NativeTypeName("unsigned int")]
    public uint receivedDataSize;

    [NativeTypeName("fc2PixelFormat")]
    public fc2PixelFormat format;

    [NativeTypeName("fc2BayerTileFormat")]
    public fc2BayerTileFormat bayerFormat;

    /// <summary>
    /// Opaque native pointer: nothing in this struct gives it a type or a size.
    /// </summary>
    [NativeTypeName("void *")]
    public unsafe void* imageImpl;
}

/// <summary>
/// Ten embedded values plus 31 reserved uints: 41 × 4 = 164 bytes.
/// </summary>
public struct _fc2ImageMetadata
{
    [NativeTypeName("unsigned int")]
    public uint embeddedTimeStamp;

    [NativeTypeName("unsigned int")]
    public uint embeddedGain;

    [NativeTypeName("unsigned int")]
    public uint embeddedShutter;

    [NativeTypeName("unsigned int")]
    public uint embeddedBrightness;

    [NativeTypeName("unsigned int")]
    public uint embeddedExposure;

    [NativeTypeName("unsigned int")]
    public uint embeddedWhiteBalance;

    [NativeTypeName("unsigned int")]
    public uint embeddedFrameCounter;

    [NativeTypeName("unsigned int")]
    public uint embeddedStrobePattern;

    [NativeTypeName("unsigned int")]
    public uint embeddedGPIOPinState;

    [NativeTypeName("unsigned int")]
    public uint embeddedROIPosition;

    [NativeTypeName("unsigned int [31]")]
    public unsafe fixed uint reserved[31];
}

/// <summary>
/// An int, a uint and 16 reserved uints: 4 + 4 + 64 = 72 bytes.
/// </summary>
public struct _fc2JPEGOption
{
    public int progressive;

    [NativeTypeName("unsigned int")]
    public uint quality;

    [NativeTypeName("unsigned int [16]")]
    public unsafe fixed uint reserved[16];
}

/// <summary>
/// Same reserved tail as the JPEG option but with only a quality field: 4 + 64 = 68 bytes.
/// </summary>
public struct _fc2JPG2Option
{
    [NativeTypeName("unsigned int")]
    public uint quality;

    [NativeTypeName("unsigned int [16]")]
    public unsafe fixed uint reserved[16];
}

/// <summary>
/// Property and _Property declare the same fields in the same order, so they have the same layout
/// and size.
/// </summary>
public struct Property
{
    [NativeTypeName("fc2PropertyType")]
    public fc2PropertyType type;

    [NativeTypeName("BOOL")]
    public int present;

    [NativeTypeName("BOOL")]
    public int absControl;

    [NativeTypeName("BOOL")]
    public int onePush;

    [NativeTypeName("BOOL")]
    public int onOff;

    [NativeTypeName("BOOL")]
    public int autoManualMode;

    [NativeTypeName("unsigned int")]
    public uint valueA;

    [NativeTypeName("unsigned int")]
    public uint valueB;

    [NativeTypeName("float")]
    public float absValue;

    [NativeTypeName("unsigned int [8]")]
    public unsafe fixed uint reserved[8];
}

/// <summary>
/// Matches Property field for field. A change to either struct must be made to both to keep their
/// layouts identical.
/// </summary>
public struct _Property
{
    [NativeTypeName("fc2PropertyType")]
    public fc2PropertyType type;

    [NativeTypeName("BOOL")]
    public int present;

    [NativeTypeName("BOOL")]
    public int absControl;

    [NativeTypeName("BOOL")]
    public int onePush;

    [NativeTypeName("BOOL")]
    public int onOff;

    [NativeTypeName("BOOL")]
    public int autoManualMode;

    [NativeTypeName("unsigned int")]
    public uint valueA;

    [NativeTypeName("unsigned int")]
    public uint valueB;

    [NativeTypeName("float")]
    public float absValue;

    [NativeTypeName("unsigned int [8]")]
    public unsafe fixed uint reserved[8];
}
