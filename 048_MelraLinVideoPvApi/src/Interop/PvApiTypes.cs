/*
 * Declares managed mirrors of native camera structures and enums so unmanaged calls can fill or
 * read them through marshalling. Field order, the Pack value and the fixed sizes in the MarshalAs
 * attributes set the native memory layout, so any change must match the native definition.
 */
using System.Runtime.InteropServices;

namespace MelraLin.Video.PvApi.Interop;

/// <summary>
/// Extended camera information structure.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct tPvCameraInfoEx
{
    public uint StructVer;
    public uint UniqueId;
    
    /// <summary>
    /// ByValTStr embeds a fixed 32-character buffer inline, and longer strings are truncated to
    /// fit, keeping the struct size constant.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string CameraName;          // [32]
    
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string ModelName;           // [32]
    
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string PartNumber;          // [32]
    
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string SerialNumber;        // [32]
    
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string FirmwareVersion;     // [32]
    
    public uint PermittedAccess;
    public uint InterfaceId;
    /// <summary>
    /// The uint backing gives this enum four bytes, like the neighbouring fields.
    /// </summary>
    public tPvInterface InterfaceType;
}

/// <summary>
/// Interface documentation
/// https://cdn.allmybrands.com/gev/sdk_1.3/API/page_interface.htm#gsc.tab=0
/// </summary>
public enum tPvInterface : uint
{
	eInterfaceFirewire = 1,
	eInterfaceEthernet = 2
}

/// <summary>
/// IP configuration enumeration.
/// </summary>
public enum tPvIpConfig : uint
{
	/// <summary>
	/// Each value is a separate bit, so modes can be combined, for example Dhcp | AutoIp = 6.
	/// </summary>
	eIpConfigPersistent = 0x00000001,
	eIpConfigDhcp       = 0x00000002,
	eIpConfigAutoIp     = 0x00000004
}

/// <summary>
/// IP settings structure
/// https://cdn.allmybrands.com/gev/sdk_1.3/API/structtPvIpSettings.htm#gsc.tab=0
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct tPvIpSettings
{
	public tPvIpConfig ConfigMode;
	public uint ConfigModeSupport;
	public uint CurrentIpAddress;
	public uint CurrentIpSubnet;
	public uint CurrentIpGateway;
	public uint PersistentIpAddr;
	public uint PersistentIpSubnet;
	public uint PersistentIpGateway;
	
	/// <summary>
	/// Reserves eight uints (32 bytes) inline after the address fields.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
	public uint[] _reserved1;
}
