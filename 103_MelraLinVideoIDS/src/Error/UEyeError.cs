using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.IDS.Interop;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using MotionCatalyst.Logging;

namespace MelraLin.Video.IDS.Error;

/// <summary>
/// Turns raw uEye driver return codes into names, readable messages and VideoExceptionUEye throws.
/// Zero means success everywhere in this class.
/// </summary>
static class UEyeError {
	/// <summary>
	/// Some codes carry two names: 1 is both IS_INVALID_CAMERA_HANDLE and IS_INVALID_HANDLE, and
	/// 102 is both IS_CANT_FIND_FALCHOOK and IS_CANT_FIND_HOOK. Which name ToString returns for
	/// them is not specified, so compare numbers, not CodeName text. Gaps such as 56–59 and 149 are
	/// undefined and use the fallback text.
	/// </summary>
	public enum ErrorCodesEnum {

		/// <summary>
		/// GetErrorText compares is_GetError's return against this value to decide whether the
		/// lookup failed.
		/// </summary>
		IS_NO_SUCCESS = -1,
		IS_SUCCESS = 0,
		IS_INVALID_CAMERA_HANDLE = 1,
		/// <summary>
		/// Same value as IS_INVALID_CAMERA_HANDLE, so casting 1 back to the enum cannot tell the
		/// two apart.
		/// </summary>
		IS_INVALID_HANDLE = 1,

		IS_IO_REQUEST_FAILED = 2,
		IS_CANT_OPEN_DEVICE = 3,
		IS_CANT_CLOSE_DEVICE = 4,
		IS_CANT_SETUP_MEMORY = 5,
		IS_NO_HWND_FOR_ERROR_REPORT = 6,
		IS_ERROR_MESSAGE_NOT_CREATED = 7,
		IS_ERROR_STRING_NOT_FOUND = 8,
		IS_HOOK_NOT_CREATED = 9,
		IS_TIMER_NOT_CREATED = 10,
		IS_CANT_OPEN_REGISTRY = 11,
		IS_CANT_READ_REGISTRY = 12,
		IS_CANT_VALIDATE_BOARD = 13,
		IS_CANT_GIVE_BOARD_ACCESS = 14,
		IS_NO_IMAGE_MEM_ALLOCATED = 15,
		IS_CANT_CLEANUP_MEMORY = 16,
		IS_CANT_COMMUNICATE_WITH_DRIVER = 17,
		IS_FUNCTION_NOT_SUPPORTED_YET = 18,
		IS_OPERATING_SYSTEM_NOT_SUPPORTED = 19,
		IS_INVALID_VIDEO_IN = 20,
		IS_INVALID_IMG_SIZE = 21,
		IS_INVALID_ADDRESS = 22,
		IS_INVALID_VIDEO_MODE = 23,
		IS_INVALID_AGC_MODE = 24,
		IS_INVALID_GAMMA_MODE = 25,
		IS_INVALID_SYNC_LEVEL = 26,
		IS_INVALID_CBARS_MODE = 27,
		IS_INVALID_COLOR_MODE = 28,
		IS_INVALID_SCALE_FACTOR = 29,
		IS_INVALID_IMAGE_SIZE = 30,
		IS_INVALID_IMAGE_POS = 31,
		IS_INVALID_CAPTURE_MODE = 32,
		IS_INVALID_RISC_PROGRAM = 33,
		IS_INVALID_BRIGHTNESS = 34,
		IS_INVALID_CONTRAST = 35,
		IS_INVALID_SATURATION_U = 36,
		IS_INVALID_SATURATION_V = 37,
		IS_INVALID_HUE = 38,
		IS_INVALID_HOR_FILTER_STEP = 39,
		IS_INVALID_VERT_FILTER_STEP = 40,
		IS_INVALID_EEPROM_READ_ADDRESS = 41,
		IS_INVALID_EEPROM_WRITE_ADDRESS = 42,
		IS_INVALID_EEPROM_READ_LENGTH = 43,
		IS_INVALID_EEPROM_WRITE_LENGTH = 44,
		IS_INVALID_BOARD_INFO_POINTER = 45,
		IS_INVALID_DISPLAY_MODE = 46,
		IS_INVALID_ERR_REP_MODE = 47,
		IS_INVALID_BITS_PIXEL = 48,
		IS_INVALID_MEMORY_POINTER = 49,

		IS_FILE_WRITE_OPEN_ERROR = 50,
		IS_FILE_READ_OPEN_ERROR = 51,
		IS_FILE_READ_INVALID_BMP_ID = 52,
		IS_FILE_READ_INVALID_BMP_SIZE = 53,
		IS_FILE_READ_INVALID_BIT_COUNT = 54,
		IS_WRONG_KERNEL_VERSION = 55,

		IS_RISC_INVALID_XLENGTH = 60,
		IS_RISC_INVALID_YLENGTH = 61,
		IS_RISC_EXCEED_IMG_SIZE = 62,

		// DirectDraw Error List
		IS_DD_MAIN_FAILED = 70,
		IS_DD_PRIMSURFACE_FAILED = 71,
		IS_DD_SCRN_SIZE_NOT_SUPPORTED = 72,
		IS_DD_CLIPPER_FAILED = 73,
		IS_DD_CLIPPER_HWND_FAILED = 74,
		IS_DD_CLIPPER_CONNECT_FAILED = 75,
		IS_DD_BACKSURFACE_FAILED = 76,
		IS_DD_BACKSURFACE_IN_SYSMEM = 77,
		IS_DD_MDL_MALLOC_ERR = 78,
		IS_DD_MDL_SIZE_ERR = 79,
		IS_DD_CLIP_NO_CHANGE = 80,
		IS_DD_PRIMMEM_NULL = 81,
		IS_DD_BACKMEM_NULL = 82,
		IS_DD_BACKOVLMEM_NULL = 83,
		IS_DD_OVERLAYSURFACE_FAILED = 84,
		IS_DD_OVERLAYSURFACE_IN_SYSMEM = 85,
		IS_DD_OVERLAY_NOT_ALLOWED = 86,
		IS_DD_OVERLAY_COLKEY_ERR = 87,
		IS_DD_OVERLAY_NOT_ENABLED = 88,
		IS_DD_GET_DC_ERROR = 89,
		IS_DD_DDRAW_DLL_NOT_LOADED = 90,
		IS_DD_THREAD_NOT_CREATED = 91,
		IS_DD_CANT_GET_CAPS = 92,
		IS_DD_NO_OVERLAYSURFACE = 93,
		IS_DD_NO_OVERLAYSTRETCH = 94,
		IS_DD_CANT_CREATE_OVERLAYSURFACE = 95,
		IS_DD_CANT_UPDATE_OVERLAYSURFACE = 96,
		IS_DD_INVALID_STRETCH = 97,

		IS_EV_INVALID_EVENT_NUMBER = 100,
		IS_INVALID_MODE = 101,
		IS_CANT_FIND_FALCHOOK = 102,
		/// <summary>
		/// Same value as IS_CANT_FIND_FALCHOOK.
		/// </summary>
		IS_CANT_FIND_HOOK = 102,
		IS_CANT_GET_HOOK_PROC_ADDR = 103,
		IS_CANT_CHAIN_HOOK_PROC = 104,
		IS_CANT_SETUP_WND_PROC = 105,
		IS_HWND_NULL = 106,
		IS_INVALID_UPDATE_MODE = 107,
		IS_NO_ACTIVE_IMG_MEM = 108,
		IS_CANT_INIT_EVENT = 109,
		IS_FUNC_NOT_AVAIL_IN_OS = 110,
		IS_CAMERA_NOT_CONNECTED = 111,
		IS_SEQUENCE_LIST_EMPTY = 112,
		IS_CANT_ADD_TO_SEQUENCE = 113,
		IS_LOW_OF_SEQUENCE_RISC_MEM = 114,
		IS_IMGMEM2FREE_USED_IN_SEQ = 115,
		IS_IMGMEM_NOT_IN_SEQUENCE_LIST = 116,
		IS_SEQUENCE_BUF_ALREADY_LOCKED = 117,
		IS_INVALID_DEVICE_ID = 118,
		IS_INVALID_BOARD_ID = 119,
		IS_ALL_DEVICES_BUSY = 120,
		IS_HOOK_BUSY = 121,
		IS_TIMED_OUT = 122,
		IS_NULL_POINTER = 123,
		IS_WRONG_HOOK_VERSION = 124,
		IS_INVALID_PARAMETER = 125,
		IS_NOT_ALLOWED = 126,
		IS_OUT_OF_MEMORY = 127,
		IS_INVALID_WHILE_LIVE = 128,
		IS_ACCESS_VIOLATION = 129,
		IS_UNKNOWN_ROP_EFFECT = 130,
		IS_INVALID_RENDER_MODE = 131,
		IS_INVALID_THREAD_CONTEXT = 132,
		IS_NO_HARDWARE_INSTALLED = 133,
		IS_INVALID_WATCHDOG_TIME = 134,
		IS_INVALID_WATCHDOG_MODE = 135,
		IS_INVALID_PASSTHROUGH_IN = 136,
		IS_ERROR_SETTING_PASSTHROUGH_IN = 137,
		IS_FAILURE_ON_SETTING_WATCHDOG = 138,
		IS_NO_USB20 = 139, //!< the usb port doesnt support usb 2.0
		IS_CAPTURE_RUNNING = 140, //!< there is already a capture running

		IS_MEMORY_BOARD_ACTIVATED = 141, //!< operation could not execute while mboard is enabled
		IS_MEMORY_BOARD_DEACTIVATED = 142, //!< operation could not execute while mboard is disabled
		IS_NO_MEMORY_BOARD_CONNECTED = 143, //!< no memory board connected
		IS_TOO_LESS_MEMORY = 144, //!< image size is above memory capacity
		IS_IMAGE_NOT_PRESENT = 145, //!< requested image is no longer present in the camera
		IS_MEMORY_MODE_RUNNING = 146,
		IS_MEMORYBOARD_DISABLED = 147, //!< Memboard are still disabled. Image sequence will be aborted.

		IS_TRIGGER_ACTIVATED = 148, //!< operation could not execute while trigger is enabled
		/// <summary>
		/// 149 is skipped, so CodeName(149) gives "uEye error 149".
		/// </summary>
		IS_WRONG_KEY = 150,
		IS_CRC_ERROR = 151,
		IS_NOT_YET_RELEASED = 152,
		IS_NOT_CALIBRATED = 153,
		IS_WAITING_FOR_KERNEL = 154,
		IS_NOT_SUPPORTED = 155,
		IS_TRIGGER_NOT_ACTIVATED = 156, //!< operation could not execute while trigger is disabled
		IS_OPERATION_ABORTED = 157,
		IS_BAD_STRUCTURE_SIZE = 158,
		IS_INVALID_BUFFER_SIZE = 159,
		IS_INVALID_PIXEL_CLOCK = 160,
		IS_INVALID_EXPOSURE_TIME = 161,
		IS_AUTO_EXPOSURE_RUNNING = 162,
		IS_CANNOT_CREATE_BB_SURF = 163, //!< error creating backbuffer surface
		IS_CANNOT_CREATE_BB_MIX = 164, //!< backbuffer mixer surfaces can not be created
		IS_BB_OVLMEM_NULL = 165, //!< backbuffer overlay mem could not be locked
		IS_CANNOT_CREATE_BB_OVL = 166, //!< backbuffer overlay mem could not be created
		IS_NOT_SUPP_IN_OVL_SURF_MODE = 167, //!< function not supported in overlay surface mode
		IS_INVALID_SURFACE = 168, //!< surface invalid
		IS_SURFACE_LOST = 169, //!< surface was lost
		IS_RELEASE_BB_OVL_DC = 170, //!< error releasing backbuffer overlay DC
		IS_BB_TIMER_NOT_CREATED = 171, //!< backbuffer timer could not be created
		IS_BB_OVL_NOT_EN = 172, //!< backbuffer overlay has not been enabled
		IS_ONLY_IN_BB_MODE = 173, //!< only possible in backbuffer mode
		IS_INVALID_COLOR_FORMAT = 174, //!< invalid color format
		IS_INVALID_WB_BINNING_MODE = 175, //!< invalid binning mode for AWB
		IS_INVALID_I2C_DEVICE_ADDRESS = 176, //!< invalid I2C device address
		IS_COULD_NOT_CONVERT = 177, //!< current image couldn't be converted
		IS_TRANSFER_ERROR = 178, //!< transfer failed
		IS_PARAMETER_SET_NOT_PRESENT = 179, //!< the parameter set is not present
		IS_INVALID_CAMERA_TYPE = 180, //!< the camera type in the ini file doesn't match
		IS_INVALID_HOST_IP_HIBYTE = 181, //!< HIBYTE of host's IP address is wrong
		IS_CM_NOT_SUPP_IN_CURR_DISPLAYMODE = 182, //!< color mode is not supported in the current display mode
		IS_NO_IR_FILTER = 183,
		/// <summary>
		/// VideoExceptionUEye treats this code as an incompatible camera whatever error type the
		/// caller passed.
		/// </summary>
		IS_STARTER_FW_UPLOAD_NEEDED = 184, //!< device starter firmware is not compatible

		IS_DR_LIBRARY_NOT_FOUND = 185, //!< Directdraw library not found
		IS_DR_DEVICE_OUT_OF_MEMORY = 186, //!< insufficient graphics memory
		IS_DR_CANNOT_CREATE_SURFACE = 187, //!< Directdraw surface can not be created
		IS_DR_CANNOT_CREATE_VERTEX_BUFFER = 188, //!< Directdraw vertex buffer can not be created
		IS_DR_CANNOT_CREATE_TEXTURE = 189, //!< Directdraw texture can not be created
		IS_DR_CANNOT_LOCK_OVERLAY_SURFACE = 190, //!< Directdraw overlay surface can not be locked
		IS_DR_CANNOT_UNLOCK_OVERLAY_SURFACE = 191, //!< Directdraw overlay surface can not be unlocked
		IS_DR_CANNOT_GET_OVERLAY_DC = 192, //!< Get DC from Directdraw overlay surface failed
		IS_DR_CANNOT_RELEASE_OVERLAY_DC = 193, //!< Release DC from Directdraw overlay surface failed
		IS_DR_DEVICE_CAPS_INSUFFICIENT = 194, //!< insufficient graphics adapter capabilities
		IS_INCOMPATIBLE_SETTING = 195, //!< Operation is not possible because of another incompatible setting
		IS_DR_NOT_ALLOWED_WHILE_DC_IS_ACTIVE = 196, //!< Operation is not possible while the surface DC is in use
		IS_DEVICE_ALREADY_PAIRED = 197, //!< The device is already paired
		IS_SUBNETMASK_MISMATCH = 198, //!< The subnet mask of the device and the PC do not match
		IS_SUBNET_MISMATCH = 199, //!< The subnets of the device and the PC do not match
		IS_INVALID_IP_CONFIGURATION = 200, //!< The IP configuration of the device is invalid and it isn't in DHCP mode
		IS_DEVICE_NOT_COMPATIBLE = 201, //!< The device is (currently) not compatible with this driver
		IS_NETWORK_FRAME_SIZE_INCOMPATIBLE = 202, //!< The frame size settings of the device and the network adapter are incompatible
		IS_NETWORK_CONFIGURATION_INVALID = 203, //!< The network adapter settings are invalid
		IS_ERROR_CPU_IDLE_STATES_CONFIGURATION = 204, //!< Setting the CPU idle state failed
	}

	/// <summary>
	/// Never throws for unknown codes. For example, 184 gives "IS_STARTER_FW_UPLOAD_NEEDED" and 149
	/// gives "uEye error 149".
	/// </summary>
	public static string CodeName(int error) =>
		Enum.IsDefined(typeof(ErrorCodesEnum), error) ? ((ErrorCodesEnum)error).ToString() : $"uEye error {error}";

	/// <summary>
	/// The number is added only for known codes, because the fallback already contains it: 122
	/// gives "IS_TIMED_OUT (122)" and 149 gives "uEye error 149".
	/// </summary>
	public static string DescribeCode(int error) => Enum.IsDefined(typeof(ErrorCodesEnum), error) ? $"{CodeName(error)} ({error})" : CodeName(error);

	/// <summary>
	/// Looks up the message without a camera handle. Used by the overloads that have no handle.
	/// </summary>
	public static string GetErrorText(this IuEye api, int error) {
		// A null camera handle is used here; this gives a correct error msg for camera errors and errors in the .NET space, but on rare occasions it could give a wrong one
		CameraHandle cameraOpenInstance = CameraHandle.NULL;
		return QueryErrorText(api, cameraOpenInstance, error);
	}

	/// <summary>
	/// Prefer this overload when a handle is open, so the driver can report the message for that
	/// camera.
	/// </summary>
	public static string GetErrorText(this IuEye api, CameraHandle handle, int error) {
		//Note, can not pass null here otherwise this becomes a invalid call
		if (handle is null || handle.IsInvalid) {
			return DescribeCode(error);
		}
		return QueryErrorText(api, handle, error);
	}

	/// <summary>
	/// The driver writes the message pointer into a slot that is passed by address.
	/// </summary>
	private static string QueryErrorText(IuEye api, CameraHandle handle, int error) {
		int errorCode = error;
		IntPtr ptrErrorMsg = IntPtr.Zero;
		IntPtr ptrErrorMsgSlot = Marshal.AllocHGlobal(IntPtr.Size);
		try {
			Marshal.WriteIntPtr(ptrErrorMsgSlot, IntPtr.Zero);
			// A failed lookup is only logged, so building an exception message never throws a
			// second exception.
			if (api.is_GetError(handle, ref errorCode, ptrErrorMsgSlot) == (int)ErrorCodesEnum.IS_NO_SUCCESS) {
				Log.Video.Error("UEyeError failed to get error str for: " + error);
			}
			ptrErrorMsg = Marshal.ReadIntPtr(ptrErrorMsgSlot);
		} finally {
			Marshal.FreeHGlobal(ptrErrorMsgSlot);
		}

		// With no message pointer, the text falls back to DescribeCode, so callers always get a
		// non-null string.
		return ptrErrorMsg == IntPtr.Zero ? DescribeCode(error) : Marshal.PtrToStringAnsi(ptrErrorMsg);
	}

	/// <summary>
	/// DebuggerHidden keeps the debugger from stepping into this helper. Every nonzero code throws,
	/// including -1. The message reads like "&lt;method&gt; failed: IS_TIMED_OUT (122)".
	/// </summary>
	[DebuggerHidden]
	public static void ThrowExceptionForError(this IuEye api, CameraHandle handle, VideoErrorEnum errorType, string method, int error) {
		if (error != 0) {
			throw new VideoExceptionUEye(errorType, error, method + " failed: " + GetErrorText(api, handle, error));
		}
	}

	/// <summary>
	/// Without an explicit error type, the exception keeps VideoException's default type; only code
	/// 184 is reclassified.
	/// </summary>
	[DebuggerHidden]
	public static void ThrowExceptionForError(this IuEye api, CameraHandle handle, string method, int error) {
		if (error != 0) {
			throw new VideoExceptionUEye(error, method + " failed: " + GetErrorText(api, handle, error));
		}
	}

	/// <summary>
	/// Same as the handle overloads, but the message comes from the null-handle lookup.
	/// </summary>
	[DebuggerHidden]
	public static void ThrowExceptionForError(this IuEye api, VideoErrorEnum errorType, string method, int error) {
		if (error != 0) {
			throw new VideoExceptionUEye(errorType, error, method + " failed: " + GetErrorText(api, error));
		}
	}

	/// <summary>
	/// Use when no handle is open yet. The message is looked up with a null handle and the default
	/// error type applies.
	/// </summary>
	[DebuggerHidden]
	public static void ThrowExceptionForError(this IuEye api, string method, int error) {
		if (error != 0) {
			throw new VideoExceptionUEye(error, method + " failed: " + GetErrorText(api, error));
		}
	}
}
