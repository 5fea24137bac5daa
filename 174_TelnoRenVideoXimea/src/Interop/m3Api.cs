/*
 * Declares the constants, blittable structs and P/Invoke entry points through which managed code
 * drives a camera via the native m3Api.dll; nothing here holds managed state, and every method is
 * an extern call. Control flows by handle: mmGetNumberDevices gives a device count, mmGetDevice
 * turns an index into a chip id, and mmInitialize takes that chip id and writes the IntPtr handle
 * that the handle-taking calls use until mmUninitialize. Frames are waited for or acquired on that
 * handle and then copied out into MMGETFRAME, MMGETFRAMEEX or MMGETBITMAP structs. An
 * mm40-prefixed family repeats enumeration, initialization and acquisition with its own
 * signatures. A Raw family takes no handle at all, so whatever it carries from one call to the
 * next lives inside the native library.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TelnoRen.Video.Ximea.Interop {
	/// <summary>
	/// Static container of constants, nested types and extern methods only, so it is never
	/// instantiated. Callers need unsafe code enabled because most signatures use raw pointers, and
	/// those pointers must refer to fixed or stack memory for the whole call.
	/// </summary>
	public static class m3Api {
		/// <summary>
		/// Status constants for the int results of the extern methods, with 0 as success. They run
		/// from 0 to 52 with no constant for 37, which gives 52 names in all, so a lookup table
		/// indexed directly by code has a hole at 37.
		/// </summary>
		public const int MM40_OK = 0;
		public const int MM40_INVALID_HANDLE = 1;
		public const int MM40_READREG = 2;
		public const int MM40_WRITEREG = 3;
		public const int MM40_FREE_RESOURCES = 4;
		public const int MM40_FREE_CHANNEL = 5;
		public const int MM40_FREE_BANDWIDTH = 6;
		public const int MM40_READBLK = 7;
		public const int MM40_WRITEBLK = 8;
		public const int MM40_NO_IMAGE = 9;
		public const int MM40_TIMEOUT = 10;
		public const int MM40_INVALID_ARG = 11;
		public const int MM40_NOT_SUPPORTED = 12;
		public const int MM40_ISOCH_ATTACH_BUFFERS = 13;
		public const int MM40_GET_OVERLAPPED_RESULT = 14;
		public const int MM40_MEMORY_ALLOCATION = 15;
		public const int MM40_DLLCONTEXTISNULL = 16;
		public const int MM40_DLLCONTEXTISNONZERO = 17;
		public const int MM40_DLLCONTEXTEXIST = 18;
		public const int MM40_TOOMANYDEVICES = 19;
		public const int MM40_ERRORCAMCONTEXT = 20;
		public const int MM40_UNKNOWN_HARDWARE = 21;
		public const int MM40_INVALID_TM_FILE = 22;
		public const int MM40_INVALID_TM_TAG = 23;
		public const int MM40_INCOMPLETE_TM = 24;
		public const int MM40_BUS_RESET_FAILED = 25;
		public const int MM40_NOT_IMPLEMENTED = 26;
		public const int MM40_SHADING_TOOBRIGHT = 27;
		public const int MM40_SHADING_TOODARK = 28;
		public const int MM40_TOO_LOW_GAIN = 29;
		public const int MM40_INVALID_BPL = 30;
		public const int MM40_BPL_REALLOC = 31;
		public const int MM40_INVALID_PIXEL_LIST = 32;
		public const int MM40_INVALID_FFS = 33;
		public const int MM40_INVALID_PROFILE = 34;
		public const int MM40_INVALID_CALIBRATION = 35;
		public const int MM40_INVALID_BUFFER = 36;
		public const int MM40_INVALID_DATA = 38;
		public const int MM40_TGBUSY = 39;
		public const int MM40_IO_WRONG = 40;
		public const int MM40_ACQUISITION_ALREADY_UP = 41;
		public const int MM40_OLD_DRIVER_VERSION = 42;
		public const int MM40_GET_LAST_ERROR = 43;
		public const int MM40_CANT_PROCESS = 44;
		public const int MM40_ACQUISITION_STOPED = 45;
		public const int MM40_ACQUISITION_STOPED_WERR = 46;
		public const int MM40_INVALID_INPUT_ICC_PROFILE = 47;
		public const int MM40_INVALID_OUTPUT_ICC_PROFILE = 48;
		public const int MM40_DEVICE_NOT_READY = 49;
		public const int MM40_SHADING_TOOCONTRAST = 50;
		public const int MM40_ALREADY_INITIALIZED = 51;
		public const int MM40_NOT_ENOUGH_PRIVILEGES = 52;
		/// <summary>
		/// Plain string constant; with CharSet.Ansi on the imports, any string passed to a string
		/// parameter such as pFriendlyName reaches native code as narrow characters.
		/// </summary>
		public const string szMM40_Name = "SoftHard Technology MV4.0 Camera";
		/// <summary>
		/// The doubled backslash is a C# escape, so the runtime string holds a single backslash
		/// between its two parts.
		/// </summary>
		public const string REG_PATH = "SoftHard\\mm40api";
		public const string CHUNK_SIZE_REG_VAR = "Chunk";
		public const string PPTB_REG_VAR = "PPTB";
		public const string DBPC_REG_VAR = "DoBPC";
		public const string DCCCD_REG_VAR = "DoCCCD";
		public const string DDN_REG_VAR = "DoDeNoise";
		public const string EN_RES_REL_REG_VAR = "EnResRel";
		/// <summary>
		/// The SETMODE struct below sizes to 56 under default sequential layout: two ushorts (4),
		/// nine uints (36) to offset 40, wUPD at 40, two padding bytes so dwPackets_per_buffer
		/// aligns at 44, then four ushorts from 48 to 56. V2 and V3 share 56, so a length alone
		/// can't tell those two apart.
		/// </summary>
		public const int SETMODE_STRUCT_LEN_V1 = 52;
		public const int SETMODE_STRUCT_LEN_V2 = 56;
		public const int SETMODE_STRUCT_LEN_V3 = 56;
		/// <summary>
		/// FIELDINFO sizes to 28: two ushorts (4), two uints to 12, four ushorts to 20, dwExposure
		/// to 24 and fGain to 28. That matches the V3 value, with V1 and V2 shorter.
		/// </summary>
		public const int FIELDINFO_STRUCT_LEN_V1 = 12;
		public const int FIELDINFO_STRUCT_LEN_V2 = 20;
		public const int FIELDINFO_STRUCT_LEN_V3 = 28;
		public const int MM_GAIN_RANGE = 1024;
		/// <summary>
		/// 0x4000 is 16384; both shading constants fit the ushort range used by the wOff and wMul
		/// arguments of mmInitializeShading.
		/// </summary>
		public const int MMSHADING_MUL1 = 0x4000;
		public const int MMSHADING_SUB0 = 0;
		/// <summary>
		/// The MM_TRIG set and the MM40_TRIG set below agree on 0 to 3 but differ at 4: here 4 is
		/// MM_TRIG_SOFTW, while there it is MM40_TRIG_MAX. Don't feed a value from one set into
		/// code that expects the other.
		/// </summary>
		public const int MM_TRIG_OFF = 0;
		public const int MM_TRIG_IN_EDGE = 1;
		public const int MM_TRIG_IN_LEVEL = 2;
		public const int MM_TRIG_OUT = 3;
		public const int MM_TRIG_SOFTW = 4;
		public const int MM_TRIG_MAX = 5;
		/// <summary>
		/// 16 is bit 4, above every plain MM_TRIG value from 0 to 5, which all fit in three bits.
		/// If it is ORed with a mode, nothing collides: 16 | 1 is 17, and 17 &amp; 15 gives back 1.
		/// </summary>
		public const int MM_TRIG_IN_EDGE_INV = 16;
		/// <summary>
		/// Equals the length of the fixed ox and oy arrays in BADPIXEL, so any index into them must
		/// stay below 8.
		/// </summary>
		public const int MM_BPL_MAXCNT = 8;
		/// <summary>
		/// Shift amounts for fields packed into one integer: CHIP at bit 20, MOSAIC at 16, RELEASE
		/// at 4 and ADC at 0. The ADC codes below reach 15, so they fit in the four bits under
		/// RELEASE. The MOSAIC codes 0 to 2 fit under CHIP. If the mosaic field is four bits wide,
		/// (v &gt;&gt; 16) &amp; 15 isolates it.
		/// </summary>
		public const int MM40_HWN2_SHIFT_CHIP = 20;
		public const int MM40_HWN2_SHIFT_MOSAIC = 16;
		public const int MM40_HWN2_SHIFT_RELEASE = 4;
		public const int MM40_HWN2_SHIFT_ADC = 0;
		public const int MM40_HWN2_ICX282 = 642;
		public const int MM40_HWN2_ICX252 = 594;
		public const int MM40_HWN2_ICX285 = 645;
		public const int MM40_HWN2_ICX456 = 1110;
		public const int MM40_HWN2_ICX274 = 628;
		public const int MM40_HWN2_ICX413 = 1043;
		public const int MM40_HWN2_TC285 = 3205;
		public const int MM40_HWN2_IBIS4_6M = 3174;
		public const int MM40_HWN2_KAI4021M = 2625;
		public const int MM40_HWN2_KAI11002M = 2578;
		public const int MM40_HWN2_KAI16000M = 2582;
		public const int MM40_HWN2_MT9P031 = 2896;
		public const int MM40_HWN2_MT9V034 = 2821;
		public const int MM40_HWN2_EV76C560 = 3603;
		public const int MM40_HWN2_MU9P031 = 2353;
		public const int MM40_HWN2_VITA1300 = 259;
		public const int MM40_HWN2_CMV300 = 3075;
		public const int MM40_HWN2_CMV2000 = 3104;
		public const int MM40_HWN2_CMV4000 = 3136;
		/// <summary>
		/// Mosaic codes 0 to 2; 1 and 2 line up with MMM_RGGB and MMM_CMYG in the MMMOSAIC enum and
		/// with MM40_MODEXT_RGGB and MM40_MODEXT_CMYG.
		/// </summary>
		public const int MM40_HWN2_MOSAIC_BW = 0;
		public const int MM40_HWN2_MOSAIC_RGB = 1;
		public const int MM40_HWN2_MOSAIC_CMYG = 2;
		/// <summary>
		/// ADC codes 1 to 8 plus 15, all within four bits, so each fits below the RELEASE shift of
		/// 4.
		/// </summary>
		public const int MM40_HWN2_ADC_9224 = 1;
		public const int MM40_HWN2_ADC_9844 = 2;
		public const int MM40_HWN2_ADC_9845B = 3;
		public const int MM40_HWN2_ADC_9824 = 4;
		public const int MM40_HWN2_ADC_9949A = 5;
		public const int MM40_HWN2_ADC_2247 = 6;
		public const int MM40_HWN2_ADC_9942 = 7;
		public const int MM40_HWN2_ADC_9970 = 8;
		public const int MM40_HWN2_ADC_CMOS = 15;
		/// <summary>
		/// Values 0 to 3 name the layout and are selected by MM40_MODEXT_MASK (3).
		/// MM40_MODEXT_SHOOT (4) is the next bit up, outside the mask. Example: an extension of 5
		/// gives 5 &amp; 3 = 1, which is RGGB, and 5 &amp; 4 = 4, so the shoot bit is set.
		/// </summary>
		public const int MM40_MODEXT_BWHBIN = 0;
		public const int MM40_MODEXT_RGGB = 1;
		public const int MM40_MODEXT_CMYG = 2;
		public const int MM40_MODEXT_RGR = 3;
		public const int MM40_MODEXT_MAX = 4;
		public const int MM40_MODEXT_MASK = 3;
		public const int MM40_MODEXT_SHOOT = 4;
		/// <summary>
		/// Same numbering as MM_TRIG for 0 to 3, but MAX is 4 here instead of 5.
		/// </summary>
		public const int MM40_TRIG_OFF = 0;
		public const int MM40_TRIG_IN_EDGE = 1;
		public const int MM40_TRIG_IN_LEVEL = 2;
		public const int MM40_TRIG_OUT = 3;
		public const int MM40_TRIG_MAX = 4;
		public const int LTM_NORM = 0;
		public const int LTM_CNT = 1;
		public const int LTM_CNT_OR_TRG_SYNC = 2;
		public const int LTM_CNT_OR_TRG_ASYN = 3;
		/// <summary>
		/// Each device mask is a distinct bit (1, 2, 4, 8, 16), so masks combine by OR. USB20 |
		/// PCIE is 6, and DEV_MASK_ALL (255) covers all eight low bits, including ones no named
		/// mask uses.
		/// </summary>
		public const int DEV_MASK_1394 = 1;
		public const int DEV_MASK_USB20 = 2;
		public const int DEV_MASK_PCIE = 4;
		public const int DEV_MASK_VIRT = 8;
		public const int DEV_MASK_USB30 = 16;
		public const int DEV_MASK_ALL = 255;

		/// <summary>
		/// Passed by pointer to mmSetModeEx and mmGetModeEx, so native code reads and writes this
		/// exact memory layout. Reordering or retyping a field shifts every later offset away from
		/// the sizes given by the SETMODE_STRUCT_LEN constants. Its first fields carry the same
		/// values that mmSetMode takes as separate arguments.
		/// </summary>
		public struct SETMODE
		{
			/// <summary>
			/// The version constant is 3, matching the _V3 length of 56 that this layout sizes to.
			/// </summary>
			public const int SETMODE_STRUCT_VER = 3;
			public ushort wVersion;
			public ushort wLenght;
			public uint dwExpUsec;
			public uint dwModeNum;
			public uint x0;
			public uint y0;
			public uint cx;
			public uint cy;
			public uint dwKEEP;
			public uint dwLTmode;
			public uint dwLTcnt;
			/// <summary>
			/// wUPD ends at offset 42, and the uint after it is aligned to 44, so two hidden
			/// padding bytes sit between them.
			/// </summary>
			public ushort wUPD;
			public uint dwPackets_per_buffer;
			/// <summary>
			/// These four ushorts occupy offsets 48 to 56 and close the struct with no tail
			/// padding.
			/// </summary>
			public ushort wChunkSize;
			public ushort wNoClean;
			public ushort wNoData;
			public ushort wSSSequence;
		}

		/// <summary>
		/// Written by mmWaitForFieldEx through its pointer argument. The offsets are 0 and 2 for
		/// the version and length, 4 and 8 for the two uints, 12 to 20 for the four ushort mode
		/// fields, 20 for dwExposure and 24 for fGain.
		/// </summary>
		public struct FIELDINFO
		{
			public const int FIELDINFO_STRUCT_VER = 3;
			public ushort wVersion;
			public ushort wLenght;
			public uint dwFieldNum;
			public uint dwModeNum;
			public ushort modeX0;
			public ushort modeY0;
			public ushort modeCX;
			public ushort modeCY;
			public uint dwExposure;
			public float fGain;
		}

		/// <summary>
		/// Backed by int, so mmWaitForEvent receives it as a plain 32-bit value.
		/// </summary>
		public enum EVENT : int
		{
			EXT_EVENT_P_CAMERA = 0,
			EXT_EVENT_N_CAMERA = 1
		}

		/// <summary>
		/// Filled through pointers by mmRetrieveBitmapAdv, mmRetrieveBitmapDn and their Raw
		/// variants, and later handed to mmApplyPCS or mmFreeBitmap. The first field is a pointer,
		/// so the offsets of everything after it depend on whether the process is 32-bit or 64-bit.
		/// The native DLL must match the process bitness for any of this to load.
		/// </summary>
		public struct MMGETBITMAP
		{
			/// <summary>
			/// A raw native pointer that the garbage collector neither tracks nor frees, so its
			/// target stays valid only while the native side keeps that memory.
			/// </summary>
			unsafe public void* bp;
			public long z;
			public uint w;
			public uint h;
			public uint cx;
			public uint cy;
			public long x0;
			public long y0;
			public uint fn;
			public uint fpf;
			public uint binX;
			public uint binY;
			public uint dwBPP;
			/// <summary>
			/// Embedded by value, not by pointer: the 8 named doubles plus the 6-element fixed
			/// array put 14 doubles, 112 bytes, inline at the end of this struct.
			/// </summary>
			public DARKSIDE darkSide;
		}

		/// <summary>
		/// Option block passed by pointer next to MMGETBITMAP in the bitmap retrieval calls. Its
		/// region fields are named xc and yc where the other structs use cx and cy.
		/// </summary>
		public struct MMGETBITMAPOPT
		{
			public bool bDoAll;
			public bool bTranspose;
			public bool bBW;
			public uint dwBin;
			public uint x0;
			public uint y0;
			public uint xc;
			public uint yc;
		}

		/// <summary>
		/// The flag constants are separate bits, so they combine by OR: COLUMN | ROW is 0x0C. Size
		/// is 80 bytes, made of four uints (16) and two inline fixed int[8] arrays (32 each), so
		/// arrays of BADPIXEL advance 80 bytes per entry.
		/// </summary>
		public unsafe struct BADPIXEL
		{
			public const int MM_BPL_END = 0x00000001;
			public const int MM_BPL_REQ = 0x00000002;
			public const int MM_BPL_COLUMN = 0x00000004;
			public const int MM_BPL_ROW = 0x00000008;
			public const int MM_BPL_CLUSTER = 0x00000010;
			public const int MM_BPL_DARKPOINT = 0x00000020;
			public const int MM_BPL_HIGHDPIX = 0x00000040;
			public const int MM_BPL_BRIGHTPOINT = 0x00000080;
			public uint dwFlags;
			public uint dwX;
			public uint dwY;
			public uint dwCnt;
			public fixed int ox[8];
			public fixed int oy[8];
		}

		/// <summary>
		/// Six uint counters, two inline 256-byte buffers, a float, a bool and a pointer to
		/// BADPIXEL entries. mmGetBadPixelsList writes a pointer to one of these through a double
		/// pointer, so that struct lives in memory the native side provides rather than in a
		/// managed local.
		/// </summary>
		public unsafe struct BADPIXELSTATISTICS
		{
			public uint dwPoints;
			public uint dwColumns;
			public uint dwRows;
			public uint dwClusters;
			public uint dwPixClusters;
			public uint dwTotal;
			/// <summary>
			/// Inline signed-byte buffers. If they hold zero-terminated text, new string(sbyte*) in
			/// an unsafe block reads up to the first zero byte; it must not run past the 256 bytes.
			/// </summary>
			public fixed sbyte cCCD[256];
			public fixed sbyte cCCDSN[256];
			public float fVAB;
			public bool bColor;
			unsafe public BADPIXEL* lpBP;
		}

		/// <summary>
		/// Begins with the same seven 4-byte fields as MMMODE, in the same order (dwCx through
		/// dwRDO, 28 bytes). A pointer to MMMODEX therefore reads those fields identically, and the
		/// extra timing fields follow after them.
		/// </summary>
		public unsafe struct MMMODEX
		{
			public uint dwCx;
			public uint dwCy;
			public uint dwFields;
			public uint dwBinX;
			public uint dwBinY;
			public MMMOSAIC mmMosaic;
			public uint dwRDO;
			public int minCy;
			public int swBinX;
			public int swBinY;
			/// <summary>
			/// A 64-byte inline buffer that sits between the software binning ints and the
			/// horizontal geometry ints. Changing its length moves every field after it.
			/// </summary>
			public fixed sbyte description[64];
			public int Hshift;
			public int SynPos;
			public int HblackL;
			public int HgapL;
			public int Horigin;
			public int HgapR;
			public int HblackR;
			public int Htotal;
			public int Vtotal;
			public int Vskip;
			public int VblackT;
			public int VgapT;
			public int Vorigin;
			public int VgapB;
			public int VblackB;
			public int VdummyB;
		}

		/// <summary>
		/// The RP_ constants are not all independent bits. RP_IL_2LINE is 3, equal to RP_PS_MONO |
		/// RP_IL_1LINE, so (x &amp; RP_IL_1LINE) != 0 is also true for 3. RP_PS_COLOR is 0, so it
		/// can only be detected by a mono bit that is clear, never by a mask test.
		/// </summary>
		public struct MMMODE
		{
			public const int RP_PS_COLOR = 0x00000000;
			public const int RP_PS_MONO = 0x00000001;
			public const int RP_IL_1LINE = 0x00000002;
			public const int RP_IL_2LINE = 0x00000003;
			public const int RP_PS_MONO8 = 0x00000008;
			public const int RP_ONLY_RAW = 0x00000010;
			public const int RP_RAW_SUPP = 0x00000020;
			public uint dwCx;
			public uint dwCy;
			public uint dwFields;
			public uint dwBinX;
			public uint dwBinY;
			public MMMOSAIC mmMosaic;
			public uint dwRDO;
		}

		/// <summary>
		/// Passed by pointer to mmRetrieveBitmapDn and mmRetrieveBitmapDnRaw. szIniFileName is a
		/// raw byte pointer, so any string behind it must be held in unmanaged or fixed memory, for
		/// example from Marshal.StringToHGlobalAnsi, and freed by the caller after the call.
		/// </summary>
		public struct NOISE_PARAMS
		{
			public int iISO;
			public int iSensitivity;
			public int iStrength;
			public int iDetails;
			public bool fSharpen;
			public unsafe sbyte* szIniFileName;
		}

		/// <summary>
		/// Backed by int, so it goes to mmSetLED as a 32-bit state value alongside the byte that
		/// picks which LED.
		/// </summary>
		public enum LED : int
		{
			LED_LINK_HB = 0,
			LED_TRIGGER = 1,
			LED_EXT_EVENT = 2,
			LED_STREAMING = 3,
			LED_INTEGRATION = 4,
			LED_ISACQ = 5,
			LED_NIC = 6,
			LED_ZERO = 7,
			LED_ONE = 8
		}

		/// <summary>
		/// mmSetGPIO takes this enum, but mmGetGPIO reports state through a uint pointer. Compare
		/// that result against (uint)GPIO.SET_ONE and similar, not against the enum directly.
		/// </summary>
		public enum GPIO : int
		{
			SET_ZERO = 0,
			SET_ONE = 1,
			SET_EXT_EVENT = 2,
			SET_STROBE_OUT = 3,
			SET_TRIGGER = 4,
			SET_STROBE_OUT_INV = 5,
			SET_STROBE_OUT_INT = 6,
			SET_STROBE_OUT_INT_INV = 7,
			SET_INPUT_OFF = 8
		}
		public enum RAW_TYPE : int
		{
			RAW_TYPE_HALF_ROW = 0
		}

		/// <summary>
		/// The field type of mmMosaic in MMMODE and MMMODEX, occupying 4 bytes there. Values 0 to 3
		/// line up with the MM40_MODEXT layout codes, while 4 to 6 lie outside MM40_MODEXT_MASK.
		/// </summary>
		public enum MMMOSAIC : int
		{
			MMM_NONE = 0,
			MMM_RGGB = 1,
			MMM_CMYG = 2,
			MMM_RGR = 3,
			MMM_BGGR = 4,
			MMM_GRBG = 5,
			MMM_GBRG = 6
		}

		/// <summary>
		/// LUT_SIZE is 1 &lt;&lt; 12 = 4096, and the fixed array below repeats that expression
		/// instead of using the constant. Change both together, or the constant no longer matches
		/// the array. The whole struct is just over 4 KB held inline.
		/// </summary>
		public unsafe struct LUT
		{
			public const int LUT_STRUCT_VER = 1;
			public const int LUT_SIZE = (1 << 12);
			public ushort wVersion;
			public ushort wLenght;
			/// <summary>
			/// One byte per entry, so outputs range from 0 to 255 and inputs index 0 to 4095.
			/// </summary>
			public fixed byte cLut[1 << 12];
			public ushort wStart;
			public ushort wStop;
			public bool bUseDefault;
		}

		/// <summary>
		/// mode* fields and cur* fields come in parallel groups ending with curFN. With the leading
		/// pointer, the size is 4 + 76 = 80 bytes in a 32-bit process and 8 + 76 = 84, padded to
		/// 88, in a 64-bit one.
		/// </summary>
		public struct MMGETFRAME
		{
			unsafe public void* bp;
			public uint modeX0;
			public uint modeCX;
			public uint modeY0;
			public uint modeCY;
			public uint modeBinX;
			public uint modeBinY;
			public uint modeFPF;
			public uint modeBPP;
			public uint modeMTX;
			public uint modeRDO;
			public uint curX0;
			public uint curCX;
			public uint curY0;
			public uint curCY;
			public uint curBinX;
			public uint curBinY;
			public uint curBPP;
			public uint curMTX;
			public uint curFN;
		}

		/// <summary>
		/// Same fields in the same order as MMGETFRAME, with origX0 and origY0 appended. The Ex,
		/// BayerEx, PlaneEx and Raw Ex retrieval calls write into this larger layout.
		/// </summary>
		public struct MMGETFRAMEEX
		{
			unsafe public void* bp;
			public uint modeX0;
			public uint modeCX;
			public uint modeY0;
			public uint modeCY;
			public uint modeBinX;
			public uint modeBinY;
			public uint modeFPF;
			public uint modeBPP;
			public uint modeMTX;
			public uint modeRDO;
			public uint curX0;
			public uint curCX;
			public uint curY0;
			public uint curCY;
			public uint curBinX;
			public uint curBinY;
			public uint curBPP;
			public uint curMTX;
			public uint curFN;
			public uint origX0;
			public uint origY0;
		}
		/// <summary>
		/// mmGetModelFamily reports through a uint pointer, so compare its result with
		/// (uint)FAMILY.FAMILY_MU and similar.
		/// </summary>
		public enum FAMILY : int
		{
			FAMILY_MM = 0,
			FAMILY_MR = 1,
			FAMILY_MU = 2,
			FAMILY_MS = 3,
			FAMILY_MV = 4,
			FAMILY_MQ = 5
		}

		/// <summary>
		/// Implicit values 0, 1, 2. Native code receives them as raw ints, so inserting a member
		/// anywhere but the end renumbers the ones after it.
		/// </summary>
		public enum BITMAP_FORMAT : int
		{
			BITMAP_BGR32 = 0,
			BITMAP_BGR24,
			BITMAP_BGRPLANAR
		}

		/// <summary>
		/// Implicit values 0 to 3, passed as int to mmInitCMS; the same rule against inserting
		/// members applies.
		/// </summary>
		public enum CMS_INTENT : int
		{
			CMS_INTENT_PERCEPTUAL = 0,
			CMS_INTENT_RELATIVE_COLORIMETRIC,
			CMS_INTENT_SATURATION,
			CMS_INTENT_ABSOLUTE_COLORIMETRIC
		}

		/// <summary>
		/// PLANE_GREEN_IN_BLUE and PLANE_BLUE take 2 and 3 implicitly. mmRetrieveFramePlaneEx takes
		/// a uint, so pass (uint)PLANE.PLANE_BLUE, which is 3.
		/// </summary>
		public enum PLANE : int
		{
			PLANE_RED = 0,
			PLANE_GREEN_IN_RED = 1,
			PLANE_GREEN_IN_BLUE,
			PLANE_BLUE
		}

		/// <summary>
		/// Passed by pointer to mmAverageFrame. The two constants declared here are the values for
		/// its mode field.
		/// </summary>
		public struct MMAVER
		{
			public const int MM_AVER_RECURSIVE = 0;
			public const int MM_AVER_ARITHMETIC = 1;
			public uint mode;
			public bool enable;
			public bool reset;
			public uint number_of_frames;
			public uint alpha;
		}

		/// <summary>
		/// Filled through pointers by mmInitializeShading and mmCalculateShading, which also take
		/// the width and height separately. lpSub and lpMul are native pointers the garbage
		/// collector does not manage, and mmReleaseShadingRaw takes this same struct type.
		/// </summary>
		public struct MMSHADING
		{
			public uint shCX;
			public uint shCY;
			public unsafe void* lpSub;
			public unsafe void* lpMul;
		}

		/// <summary>
		/// 12 bytes: two ushorts, one uint, then two ushort flags. Unlike mmSetTrigger, whose
		/// negative flag is a bool, the flags here are ushort values.
		/// </summary>
		public struct SETTRIGGER
		{
			public const int SETSETTRIGGER_STRUCT_VER = 0;
			public ushort wVersion;
			public ushort wLenght;
			public uint dwMode;
			public ushort wNegative;
			public ushort wDoSetMode;
		}

		/// <summary>
		/// 14 doubles, 112 bytes, with no padding; it is embedded by value at the end of
		/// MMGETBITMAP.
		/// </summary>
		public unsafe struct DARKSIDE
		{
			public double blackDummy;
			public double blackDark;
			public double blackLeftUp;
			public double blackLeftMid;
			public double blackLeftDown;
			public double blackRight;
			public double noiseShift;
			public double noiseCCD;
			public fixed double black[6];
		}

		/// <summary>
		/// Size under default layout: dwFilter (4) plus 4 padding bytes to align the doubles, 3
		/// doubles (24) to 32, 16 doubles (128) to 160, three doubles to 184, then dwBPP to 188
		/// padded to 192. The filter code constants are 0 to 3.
		/// </summary>
		public unsafe struct MMFILTER
		{
			public const int MMF_NONE = 0;
			public const int MMF_RGB9331 = 1;
			public const int MMF_SHTNEW = 2;
			public const int MMF_BWNONE = 3;
			public uint dwFilter;
			public fixed double rgbWhiteBal[3];
			public fixed double rgbCorrection[16];
			public double sharpStrength;
			public double gammaY;
			public double gammaC;
			public uint dwBPP;
		}

		/// <summary>
		/// m3Api.dll is resolved when the first import is called, not when the class loads, so a
		/// missing or wrong-bitness DLL surfaces as an exception at that first call. Cdecl must
		/// match the exports, since the caller cleans the stack. Here the string goes over as
		/// narrow characters, and a null string is passed as a null pointer.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmGetNumberDevices([In] string pFriendlyName, [Out] uint* pNumberDevices);
		/// <summary>
		/// The chip id written here has the type mmInitialize takes as lChipId, which is how an
		/// enumerated device becomes an open handle.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmGetDevice([In] uint nIndex, [Out] uint* pChipId);

		/// <summary>
		/// Out pointers like this one take the address of a local: uint v; mmGetFWVersion(h,
		/// &amp;v); needs no fixed because locals don't move.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmGetFWVersion([In] IntPtr drvHandle, [Out] uint* pSoftwareVersion);

		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmGetModelName([In] IntPtr hDevice, [Out] uint* lpdwModel);

		/// <summary>
		/// The StringBuilder becomes a narrow-character buffer, and str_lenght tells native code
		/// how much room it has. Create the builder with at least that capacity so the native write
		/// stays inside it.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mmGetDeviceName([In] IntPtr hDevice, [Out]StringBuilder @string, [In] uint str_lenght);
		/// <summary>
		/// Reports the family as a uint, matching the FAMILY enum values.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetModelFamily([In] IntPtr hDevice, [Out] uint* lpdwFamily);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetHWN2([In] IntPtr hDevice, [Out] uint* pExten);

		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmGetSerialNumber([In] IntPtr hDevice, [Out] uint* lpdwSern);
		/// <summary>
		/// Writes the handle through IntPtr*, for example IntPtr h; mmInitialize(null, chipId,
		/// &amp;h). The calls after it that take hDevice or drvHandle expect this value.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmInitialize([In] string pFriendlyName, [In] uint lChipId, [Out] IntPtr* drvHandle);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mmUninitialize([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mmInitializeHardware([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mmResetHardware([In] IntPtr hDevice);
		/// <summary>
		/// Takes exposure, mode number and region as separate arguments; mmSetModeEx carries the
		/// same values plus more in a SETMODE struct.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mmSetMode([In] IntPtr hDevice, uint dwExpUsec, uint dwModeNum, uint x0, uint y0, uint cx, uint cy);
        [DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mmSetExposure([In] IntPtr hDevice, uint dwExpUsec);

		/// <summary>
		/// Native code reads SETMODE at the exact offsets worked out at SETMODE_STRUCT_LEN_V1, so
		/// the struct declaration must stay in step with them.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmSetModeEx([In] IntPtr hDevice, SETMODE* smode);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmGetModeEx([In] IntPtr hDevice, SETMODE* smode);
		/// <summary>
		/// A bool return with no MarshalAs is read as a 4-byte Win32 BOOL, where any nonzero value
		/// becomes true.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern bool mmIsSetModeComplete([In] IntPtr hDevice);

		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern bool mmIsReady([In] IntPtr hDevice);

		/// <summary>
		/// Start, query and stop form a bracket on the same handle; mmIsAcquisition reports the
		/// state as a 4-byte BOOL.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmStartAcquisition([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern bool mmIsAcquisition([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmStopAcquisition([In] IntPtr hDevice);

		/// <summary>
		/// Speed and error count come back through two separate out pointers in one call.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmGetBusSpeed([In] IntPtr hDevice, [Out] uint* speed, [Out] uint* errors);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mmSetBusSpeed([In] IntPtr hDevice, [In] uint speed);
		/// <summary>
		/// Same two outputs as mmGetBusSpeed, plus a timeout argument whose unit these signatures
		/// don't state.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmTuneBusSpeed([In] IntPtr hDevice, [Out] uint* speed, [Out] uint* errors, [In] uint timeout);

		/// <summary>
		/// Returns int, not bool, so test the result against a number rather than treating it as a
		/// flag.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmIsFieldReady([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmWaitForField([In] IntPtr hDevice, [In] uint dwTimeOut);
		/// <summary>
		/// Fills a FIELDINFO, 28 bytes under this layout, in addition to returning the status.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmWaitForFieldEx([In] IntPtr hDevice, [In] uint dwTimeOut, [Out] FIELDINFO* lpFLDinfo);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmWaitForEvent([In] IntPtr hDevice, [In] EVENT dwEvent, [In] uint dwTimeOut);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmWaitForNewMode([In] IntPtr hDevice, [In] uint dwTimeOut);
		/// <summary>
		/// The IntPtr written here has the type that mmUpdateFrame, mmUpdateBayerFrame and
		/// mmUpdateFrameShading take as their image or field-buffer argument.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmAcquireField([In] IntPtr hDevice, [Out] IntPtr* hImage);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmResetFieldBuffersQueue([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSetNumberFieldBuffers([In] IntPtr hDevice, [In] uint fields);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSetAcquisitionBufferSize([In] IntPtr hDevice, [In] uint size);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmUpdateFrame([In] IntPtr hDevice, [In] IntPtr hImage);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmUpdateBayerFrame([In] IntPtr hDevice, [In] IntPtr hImage);
		/// <summary>
		/// MMAVER goes by pointer, so a stack local passed with &amp;aver needs no pinning.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmAverageFrame([In] IntPtr hDevice, [In] MMAVER* lpAver);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern bool mmIsFrameComplete([In] IntPtr hDevice);
        [DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern bool mmIsBufferOK([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmProcessFrame([In] IntPtr hDevice);
		/// <summary>
		/// On raw pointer parameters, [In, Out] changes nothing: native code reads and writes the
		/// struct memory directly, so input fields must be set before the call and outputs read
		/// afterwards.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmRetrieveFrame([In] IntPtr hDevice, [In, Out] MMGETFRAME* lpGF);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmRetrieveFrameEx([In] IntPtr hDevice, [In, Out] MMGETFRAMEEX* lpGF);
		/// <summary>
		/// The frame type comes back as a raw uint.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmRetrieveFrameType([In] IntPtr hDevice, [In, Out] uint* type);

		/// <summary>
		/// BayerEx and PlaneEx write into the larger MMGETFRAMEEX layout. PlaneEx adds a plane
		/// index whose values line up with the PLANE enum.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmRetrieveFrameBayerEx([In] IntPtr hDevice, [In, Out] MMGETFRAMEEX* lpGF);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmRetrieveFramePlaneEx([In] IntPtr hDevice, [In, Out] MMGETFRAMEEX* lpGF, [In] uint plane);
		/// <summary>
		/// Takes the 192-byte MMFILTER by pointer.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmSetupFilter([In] IntPtr hDevice, [In] MMFILTER* lpFlt);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmApplyDefaultColorCorrectionMatrix([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmApplyDefaultWhiteBalance([In] IntPtr hDevice);
		/// <summary>
		/// Despite the [In] mark, a raw pointer lets native code write through it, so the MMFILTER
		/// pointed to can be filled here.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetFilter([In] IntPtr hDevice, [In] MMFILTER* lpFlt);
		/// <summary>
		/// Takes a low and a high bound as two uints; mmSetupCERaw has the same pair without a
		/// handle.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSetupCE([In] IntPtr hDevice, [In] uint dwLow, [In] uint dwHigh);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSetBitmapFormat([In] IntPtr hDevice, [In] BITMAP_FORMAT bmpf);
		/// <summary>
		/// The bitmap struct and its options both go [In, Out] by pointer; the Dn form adds a
		/// NOISE_PARAMS pointer whose string pointer must outlive the call.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmRetrieveBitmapAdv([In] IntPtr hDevice, [In, Out] MMGETBITMAP* lpGB, [In, Out] MMGETBITMAPOPT* lpGBopt);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmRetrieveBitmapDn([In] IntPtr hDevice, [In, Out] MMGETBITMAP* lpGB, [In, Out] MMGETBITMAPOPT* lpGBopt, [In] NOISE_PARAMS* noise);
		/// <summary>
		/// The two profile pointers are untyped, so the caller owns their memory and its lifetime.
		/// The trailing bool goes over as a 4-byte BOOL.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmInitCMS([In] IntPtr hDevice, void* inProfile, void* outProfile, CMS_INTENT intent, bool fast);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmUninitCMS([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmApplyPCS([In] IntPtr hDevice, [In, Out] MMGETBITMAP* lpGB);
		/// <summary>
		/// Takes the same MMGETBITMAP type the retrieve calls fill, so the struct as they left it
		/// is what reaches this call.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmFreeBitmap([In] IntPtr hDevice, [In, Out] MMGETBITMAP* lpGB);
		/// <summary>
		/// Gain as ushort, so values above 65535 can't be expressed; mmSetGainVal takes a float
		/// instead.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSetGain([In] IntPtr hDevice, [In] ushort wGain);
		/// <summary>
		/// bNegative is marshaled as a 4-byte BOOL by default.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSetTrigger([In] IntPtr hDevice, [In] uint dwMode, [In] bool bNegative);
		/// <summary>
		/// SETTRIGGER is 12 bytes under this layout and goes by pointer.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmSetTriggerEx([In] IntPtr hDevice, [In] SETTRIGGER* trigger);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmGetTrigger([In] IntPtr hDevice, [Out] uint* lpdwMode, [Out] uint* lpbNegative);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmResetCamera([In] IntPtr hDevice);
		/// <summary>
		/// wOff and wMul are ushorts, the range the MMSHADING_SUB0 and MMSHADING_MUL1 constants fit
		/// into.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmInitializeShading([In] IntPtr hDevice, [In, Out] MMSHADING* lpMMS, uint dwCX, uint dwCY, ushort wOff, ushort wMul);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmUpdateFrameShading([In] IntPtr hDevice, [In] IntPtr hFieldBuffer, [In] MMSHADING* lpSahding);
		/// <summary>
		/// pBlack and pWhite are raw pointers. Buffers behind them must be pinned with fixed or
		/// allocated unmanaged for the length of the call.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmCalculateShading([In] IntPtr hDevice, [In, Out] MMSHADING* lpMMS, uint dwCX, uint dwCY, ushort* pBlack, ushort* pWhite);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmIsDeviceExist([In] IntPtr hDevice);
		/// <summary>
		/// The plain form fills the 28-byte MMMODE, the String form writes into a StringBuilder
		/// bounded by str_lenght, and the Ex form fills MMMODEX, which shares MMMODE's leading
		/// fields.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetModeDescriptor([In] IntPtr hDevice, [In] uint dwModeNum, [Out] MMMODE* mode);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmGetModeDescriptorString([In] IntPtr hDevice, [In] uint dwModeNum, [Out] StringBuilder @string, [In] uint str_lenght);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetModeDescriptorEx([In] IntPtr hDevice, [In] uint dwModeNum, [Out] MMMODEX* mode);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetCurrentModeDescriptorEx([In] IntPtr hDevice, [Out] MMMODEX* mode);
		/// <summary>
		/// Both capability queries return 4-byte BOOLs read as bool.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern bool mmIsCooledCamera([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern bool mmIsColorCamera([In] IntPtr hDevice);
		/// <summary>
		/// Two uint outputs and one bool output, each through its own pointer.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetModeSkipping([In] IntPtr hDevice, [In] uint dwModeNum, [Out] uint* lpdwSkipX, [Out] uint* lpdwSkipY, [Out] bool* isSkpMode);
		/// <summary>
		/// fMeans is a raw float pointer, so pin any array passed to it for the call.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetMeans([In] IntPtr hDevice, [In] uint dwX0, [In] uint dwY0, [In] uint dwCX, [In] uint dwCY, [In, Out] float* fMeans);
		/// <summary>
		/// Writes a pointer and a byte count through void** and uint*. mmReleaseRaw takes the same
		/// pointer-and-size pair back.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmRetrieveRaw([In] IntPtr hDevice, void** output, uint* data_size);
		/// <summary>
		/// Takes no handle: source pixels, dimensions and bit depth go straight to the library,
		/// which writes an output pointer and size in the same shape mmReleaseRaw accepts.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmSetSrcData(ushort* input, uint width, uint height, uint bpp, void** output, uint* data_size);
		/// <summary>
		/// From here the Raw calls take no device handle. State set by one, such as the input from
		/// mmSetRawData or the filter from mmSetupFilterRaw, has to be kept inside the native
		/// library for the next one to use.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmSetRawData(void* input);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmSetupFilterRaw([In] MMFILTER* lpFlt);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSetupCERaw([In] uint dwLow, [In] uint dwHigh);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmRetrieveRawFrameEx([In, Out] MMGETFRAMEEX* lpGF);
		/// <summary>
		/// Takes no arguments at all, so it can only act on raw data and settings installed by the
		/// earlier Raw calls.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmProcessRawFrame();
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmRetrieveBitmapAdvRaw([In, Out] MMGETBITMAP* lpGB, [In, Out] MMGETBITMAPOPT* lpGBopt);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmRetrieveBitmapDnRaw([In, Out] MMGETBITMAP* lpGB, [In, Out] MMGETBITMAPOPT* lpGBopt, [In] NOISE_PARAMS* noise);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetFilterRaw([In] MMFILTER* lpFlt);
		/// <summary>
		/// Receives the same output pointer and size that mmRetrieveRaw or mmSetSrcData wrote out.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmReleaseRaw(void* output, uint data_size);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmFreeBitmapRaw([In, Out] MMGETBITMAP* lpGB);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetRawMeans([In] uint dwX0, [In] uint dwY0, [In] uint dwCX, [In] uint dwCY, [In, Out] float* fMeans);
		/// <summary>
		/// Shares the MMSHADING layout with the handle-based shading calls; its two pointer fields
		/// refer to native memory.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmSetShadingRaw([In] MMSHADING* lpMMS);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmCalculateShadingRaw([In, Out] MMSHADING* lpMMS, uint dwCX, uint dwCY, ushort* pBlack, ushort* pWhite);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmReleaseShadingRaw([In] MMSHADING* lpMMS);
		/// <summary>
		/// Four float outputs by pointer. The Maximum variant has the identical shape, so a single
		/// helper can call either.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetModeTiming([In] IntPtr hDevice, [In, Out] float* fTPFI0, [In, Out] float* fTPFIe, [In, Out] float* fTPFR0, [In, Out] float* fTPFRe);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetModeTimingMaximum([In] IntPtr hDevice, [In, Out] float* fTPFI0, [In, Out] float* fTPFIe, [In, Out] float* fTPFR0, [In, Out] float* fTPFRe);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSetFPS([In] IntPtr hDevice, [In] float fFPS);

		/// <summary>
		/// Marked [In], but a raw float pointer still lets native code write the value back.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmGetFPS([In] IntPtr hDevice, [In] float* fFPS);
		/// <summary>
		/// Two float bounds and two uint counts, each through its own pointer; pass addresses of
		/// four locals.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetGainInfo([In] IntPtr hDevice, [In, Out] float* fLow_dB, [In, Out] float* fHigh_dB, [In, Out] uint* lpdwStops, [In, Out] uint* lpdwDefGain);
		/// <summary>
		/// Reads the ushort gain that mmSetGain writes, through a pointer.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetGain([In] IntPtr hDevice, [In] ushort* pwGain);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSetGainVal([In] IntPtr hDevice, [In] float fGain);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetGainVal([In] IntPtr hDevice, [In] float* fGain);
		/// <summary>
		/// bLED selects which LED as a byte, and the LED enum gives the state as a 32-bit int.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSetLED([In] IntPtr hDevice, [In] byte bLED, [In] LED state);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmPingTrigger([In] IntPtr hDevice);
		/// <summary>
		/// A single pixel comes back as a ushort through a pointer at the given coordinates; the Ex
		/// form has the same signature.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetRawPixel([In] IntPtr hDevice, [In] uint dwX, [In] uint dwY, [In, Out] ushort* pPix);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetRawPixelEx([In] IntPtr hDevice, [In] uint dwX, [In] uint dwY, [In, Out] ushort* pPix);
		/// <summary>
		/// Temperature as a uint here; the Ex form below reports housing and chip as two floats.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmGetTemperature([In] IntPtr hDevice, [In, Out] uint* pTemp);

		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetTemperatureEx([In] IntPtr hDevice, [In, Out] float* pThousing, [In, Out] float* pTchip);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmCalibrateTemperature([In] IntPtr hDevice, [In] float fThousing, [In] float fTchip);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmCalibrateTemperature2P([In] IntPtr hDevice, [In] float fThousing, [In] float fTchip);
		/// <summary>
		/// bOn goes over as a 4-byte BOOL, with the target as a float.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSetCooling([In] IntPtr hDevice, [In] bool bOn, float fTargetCT);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSetFlashMode([In] IntPtr hDevice, [In] bool bFlash);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetFlashMode([In] IntPtr hDevice, [In, Out] bool* pbFlash);
		/// <summary>
		/// dwGPIO selects the line, and the GPIO enum gives what to drive onto it.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSetGPIO([In] IntPtr hDevice, [In] uint dwGPIO, [In] GPIO dwGPIOstate);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetGPIO([In] IntPtr hDevice, [In] uint dwGPIO, [In] uint* dwGPIOstate, [In] uint* dwGPIlevel);
		/// <summary>
		/// No buffer lengths are passed, so each StringBuilder's capacity is the only bound on what
		/// native code writes. Size them generously before the call.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmGetFactoryInfo([In] IntPtr hDevice, StringBuilder pCygnal, StringBuilder pFPGA, StringBuilder pCPU, StringBuilder pUser, uint* pPdate);
		/// <summary>
		/// A LUT local is just over 4 KB on the stack. LUT lut; mmSetLUT(h, &amp;lut); works
		/// without fixed, because locals don't move.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmSetLUT([In] IntPtr hDevice, LUT* lut);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmCorrectBadPixels([In] IntPtr hDevice, BADPIXELSTATISTICS* lpBPS);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmGetMaxBPLSize([In] IntPtr hDevice, [Out] uint* size);
		/// <summary>
		/// The StringBuilder carries text into the call as a narrow-character string. bColor goes
		/// over as a 4-byte BOOL.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmParseBadPixelsList([In] IntPtr hDevice, StringBuilder szText, BADPIXELSTATISTICS* lpBPS, bool bColor);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmReleaseBadPixelsList([In] IntPtr hDevice, BADPIXELSTATISTICS* lpBPS);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mmParseProfile([In] IntPtr hDevice, StringBuilder szText);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmApplyCameraProfile([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSaveCameraProfile([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mmSaveBadPixelsList([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmSetBadPixelsList([In] IntPtr hDevice, BADPIXELSTATISTICS* lpBPS);

		/// <summary>
		/// Native code writes a pointer to its own BADPIXELSTATISTICS: declare BADPIXELSTATISTICS*
		/// p and pass &amp;p.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetBadPixelsList([In] IntPtr hDevice, BADPIXELSTATISTICS** lpBPS);
		/// <summary>
		/// If the two parts are seconds and microseconds as named, the total in microseconds is sec
		/// * 1000000 + usec. For example, 2 and 500000 give 2500000. Do the math in ulong, since
		/// the seconds part times 1000000 overflows a uint.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetTimestamp([In] IntPtr hDevice, uint* timestampsec, uint* timestampusec);
		/// <summary>
		/// Takes no handle, so it can be called before any device is opened.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern int mmGetDLLVersion([Out] uint* pSoftwareVersion);

		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmGetSYSVersion([In] IntPtr drvHandle, [Out] uint* pSoftwareVersion);
		/// <summary>
		/// Reads one 32-bit register value at a uint offset.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mmReadReg([In] IntPtr hDevice, [In] uint Offset, [Out] uint* pRegValue);
		/// <summary>
		/// The mm40 family mirrors the enumeration and initialization signatures above: count,
		/// index to chip id, then chip id to an IntPtr handle written through IntPtr*.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetNumberDevices([In] string pFriendlyName, [Out] uint* pNumberDevices);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetDevice([In] uint nIndex, [Out] uint* pChipId);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40Initialize([In] string pFriendlyName, [In] uint lChipId, [Out] IntPtr* drvHandle);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40Uninitialize([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetDLLVersion([Out] uint* pSoftwareVersion);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetFWVersion([In] IntPtr drvHandle, [Out] uint* pSoftwareVersion);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetSYSVersion([In] IntPtr drvHandle, [Out] uint* pSoftwareVersion);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetModelName([In] IntPtr hDevice, [Out] uint* lpdwModel);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetHWN2([In] IntPtr hDevice, [Out] uint* pExten);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetSerialNumber([In] IntPtr hDevice, [Out] uint* lpdwSern);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40IsDeviceExist([In] IntPtr hDevice);
		/// <summary>
		/// The only import here with no arguments and no return value, so it reports nothing back.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern void mm40Abandon();
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40BusReset([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40StartImageAcquisition([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40StartImageShooting([In] IntPtr hDevice);
		/// <summary>
		/// Writes a data pointer through void**. The memory it points to belongs to the native
		/// side, and the garbage collector never frees it.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40AcquireImage([In] IntPtr hDevice, [Out] void** ppData);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40AcquireFirstImage([In] IntPtr hDevice, [Out] void** ppData);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40StopImageAcquisition([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40IsImageReady([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40WaitForImage([In] IntPtr hDevice, [In] uint dwTimeOut);
		/// <summary>
		/// Two uint outputs, seconds and a cycle count, written through pointers.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetLastTimeStamp([In] IntPtr hDevice, uint* pSec, uint* pCycle);
		/// <summary>
		/// All five arguments are uints passed by value, with the handle first.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40StartImageStreaming([In] IntPtr hDevice, uint nPackets, uint dwRsrc, uint dwDescr, uint dwBufCnt);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40StopImageStreaming([In] IntPtr hDevice);
		/// <summary>
		/// [In, Out] on the pointer: the value at pdwChunkSize is readable by native code before it
		/// is written back.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetStreamingChunkSize([In] IntPtr hDevice, [In, Out] uint* pdwChunkSize);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40StartImageCapture([In] IntPtr hDevice, [Out] void** ppData);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40CaptureImage([In] IntPtr hDevice, [Out] void** ppData);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40StopImageCapture([In] IntPtr hDevice);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetModeCount([In] IntPtr hDevice, [Out] uint* lpdwModeCount);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40SetMode([In] IntPtr hDevice, [In] uint dwMode);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40SetModeEx([In] IntPtr hDevice, [In] uint dwMode, [In] uint dwX0, [In] uint dwY0, [In] uint dwCX, [In] uint dwCY);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetMode([In] IntPtr hDevice, [Out] uint* lpdwMode);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40SetExposure([In] IntPtr hDevice, [In] uint dwExposure);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetExposure([In] IntPtr hDevice, [Out] uint* lpdwExposure);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40SetTemperature([In] IntPtr hDevice, [In] uint dwTemp);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetTemperature([In] IntPtr hDevice, [Out] uint* lpdwTemp);
		/// <summary>
		/// Writes signed ints, unlike the uint outputs of mm40GetTemperature, so values below zero
		/// survive here.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetCurrTemp([In] IntPtr hDevice, [Out] int* lpTChip, [Out] int* lpTHousing);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40SetOffset([In] IntPtr hDevice, [In] uint dwOffset);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetOffset([In] IntPtr hDevice, [Out] uint* lpdwOffset);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40SetGain([In] IntPtr hDevice, [In] uint dwGain);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetGain([In] IntPtr hDevice, [Out] uint* lpdwGain);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40SetSerialNumber([In] IntPtr hDevice, [In] uint dwSern);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetModeExtension([In] IntPtr hDevice, [Out] uint* pExten);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40GetModeShooting([In] IntPtr hDevice);
		/// <summary>
		/// Three bools, each marshaled as a 4-byte BOOL.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40EnableTrigger([In] IntPtr hDevice, [In] bool bEnable, [In] bool bNegative, [In] bool bOutput);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40SetTrigger([In] IntPtr hDevice, [In] uint dwMode, [In] bool bNegative);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetTrigger([In] IntPtr hDevice, [Out] uint* lpdwMode, [Out] uint* lpbNegative);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40PingTrigger([In] IntPtr hDevice);
		/// <summary>
		/// Returns a 4-byte BOOL. pFrameNum is a pointer despite [In], so native code can also
		/// write the frame number through it.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern bool mm40IsBufferOK([In] IntPtr hDevice, [In] void* pBuf, [In] uint* pFrameNum);
		/// <summary>
		/// Writes an IntPtr and three uints through pointers, so pass the addresses of four locals.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40GetResolution([In] IntPtr hDevice, [Out] IntPtr* pResolution, [Out] uint* uBufwidth, [Out] uint* uF1offs, [Out] uint* uPixsize);
		/// <summary>
		/// Reads one uint at Offset through a pointer; the write form below takes the value
		/// directly.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40ReadQlet([In] IntPtr hDevice, [In] uint Offset, [Out] uint* pData);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] public static extern int mm40WriteQlet([In] IntPtr hDevice, [In] uint Offset, [In] uint uData);
		/// <summary>
		/// pData must point to pinned or unmanaged memory large enough for Count, held for the
		/// whole call.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40ReadBlock([In] IntPtr hDevice, [In] uint Offset, [In] uint Count, [Out] void* pData);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40WriteBlock([In] IntPtr hDevice, [In] uint Offset, [In] uint Count, [In] void* pData);
		/// <summary>
		/// The offset is split into a ushort high part and a uint low part, passed as two arguments
		/// ahead of Count and the data pointer.
		/// </summary>
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40ReadBlockRaw([In] IntPtr hDevice, [In] ushort OffsetHi, [In] uint OffsetLo, [In] uint Count, [Out] void* pData);
		[DllImport("m3Api.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)] unsafe public static extern int mm40WriteBlockRaw([In] IntPtr hDevice, [In] ushort OffsetHi, [In] uint OffsetLo, [In] uint Count, [In] void* pData);
	}
}
