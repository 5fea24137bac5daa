// Stand-in for the IDS uEye interop class (uEye.cs, device SDK, not served): the constants and
// structures the callers use, written from the callers. The functions are bound by the project's own
// IuEye (ueye_api.dll); with no camera driver none of these structures is ever filled. The values and
// layouts are not the driver's: with the IDS driver installed, the vendor's class must take its place.
using System.Runtime.InteropServices;

namespace MelraLin.Video.IDS.Interop
{
    public static class uEye
    {
        // Return codes (as the project's UEyeError names them).
        public const int IS_SUCCESS = 0;
        public const int IS_INVALID_CAMERA_HANDLE = 1;

        /// <summary>
        /// Flag OR-ed into a device ID passed to is_InitCamera.
        /// </summary>
        public const int IS_USE_DEVICE_ID = 0x8000;

        /// <summary>
        /// The window message the driver posts; wParam carries the event.
        /// </summary>
        public const int IS_UEYE_MESSAGE = 0x0400 + 0x0100;

        // Auto feature abilities (bits of UEYE_AUTO_INFO.AutoAbility).
        public const int AC_FRAMERATE = 0x1;
        public const int AC_GAIN = 0x2;
        public const int AC_SENSOR_FRAMERATE = 0x4;
        public const int AC_SENSOR_GAIN = 0x8;
        public const int AC_SENSOR_SHUTTER = 0x10;
        public const int AC_SENSOR_WB = 0x20;
        public const int AC_SHUTTER = 0x40;
        public const int AC_WHITEBAL = 0x80;

        // Commands and modes.
        public const int IMGFRMT_CMD_GET_ARBITRARY_AOI_SUPPORTED = 0x108;
        public const int IS_AOI_IMAGE_GET_AOI = 0x109;
        public const int IS_AOI_IMAGE_GET_POS_INC = 0x10A;
        public const int IS_AOI_IMAGE_GET_POS_MIN = 0x10B;
        public const int IS_AOI_IMAGE_GET_SIZE = 0x10C;
        public const int IS_AOI_IMAGE_GET_SIZE_INC = 0x10D;
        public const int IS_AOI_IMAGE_GET_SIZE_MAX = 0x10E;
        public const int IS_AOI_IMAGE_GET_SIZE_MIN = 0x10F;
        public const int IS_AOI_IMAGE_SET_AOI = 0x110;
        public const int IS_BEST_PCLK_RUN_ONCE = 0x111;
        public const int IS_CM_BAYER_RG10 = 0x112;
        public const int IS_CM_BAYER_RG12 = 0x113;
        public const int IS_CM_BAYER_RG16 = 0x114;
        public const int IS_CM_BAYER_RG8 = 0x115;
        public const int IS_CM_BGR565_PACKED = 0x116;
        public const int IS_CM_BGR8_PACKED = 0x117;
        public const int IS_CM_BGRA8_PACKED = 0x118;
        public const int IS_CM_MONO10 = 0x119;
        public const int IS_CM_MONO12 = 0x11A;
        public const int IS_CM_MONO16 = 0x11B;
        public const int IS_CM_MONO8 = 0x11C;
        public const int IS_CM_RGB8_PACKED = 0x11D;
        public const int IS_CM_RGBA8_PACKED = 0x11E;
        public const int IS_COLORMODE_BAYER = 0x11F;
        public const int IS_EDGE_EN_CMD_GET = 0x120;
        public const int IS_EDGE_EN_CMD_GET_RANGE = 0x121;
        public const int IS_EDGE_EN_CMD_SET = 0x122;
        public const int IS_EXPOSURE_CMD_GET_CAPS = 0x123;
        public const int IS_EXPOSURE_CMD_GET_EXPOSURE = 0x124;
        public const int IS_EXPOSURE_CMD_GET_EXPOSURE_RANGE = 0x125;
        public const int IS_EXPOSURE_CMD_GET_FINE_INCREMENT_RANGE = 0x126;
        public const int IS_EXPOSURE_CMD_SET_EXPOSURE = 0x127;
        public const int IS_EXPOSURE_CMD_SET_LONG_EXPOSURE_ENABLE = 0x128;
        public const int IS_GET_AUTO_GAIN_MAX = 0x129;
        public const int IS_GET_AUTO_REFERENCE = 0x12A;
        public const int IS_GET_AUTO_SHUTTER_MAX = 0x12B;
        public const int IS_GET_AUTO_WB_GAIN_RANGE = 0x12C;
        public const int IS_GET_AUTO_WB_OFFSET = 0x12D;
        public const int IS_GET_BLUE_GAIN = 0x12E;
        public const int IS_GET_ENABLE_AUTO_FRAMERATE = 0x12F;
        public const int IS_GET_ENABLE_AUTO_GAIN = 0x130;
        public const int IS_GET_ENABLE_AUTO_SENSOR_FRAMERATE = 0x131;
        public const int IS_GET_ENABLE_AUTO_SENSOR_GAIN = 0x132;
        public const int IS_GET_ENABLE_AUTO_SENSOR_SHUTTER = 0x133;
        public const int IS_GET_ENABLE_AUTO_SENSOR_WHITEBALANCE = 0x134;
        public const int IS_GET_ENABLE_AUTO_SHUTTER = 0x135;
        public const int IS_GET_ENABLE_AUTO_WHITEBALANCE = 0x136;
        public const int IS_GET_FRAMERATE = 0x137;
        public const int IS_GET_GAINBOOST = 0x138;
        public const int IS_GET_GREEN_GAIN = 0x139;
        public const int IS_GET_HW_SUPPORTED_GAMMA = 0x13A;
        public const int IS_GET_MASTER_GAIN = 0x13B;
        public const int IS_GET_RED_GAIN = 0x13C;
        public const int IS_HOTPIXEL_GET_SUPPORTED_CORRECTION_MODES = 0x13D;
        public const int IS_PIXELCLOCK_CMD_GET = 0x13E;
        public const int IS_PIXELCLOCK_CMD_GET_RANGE = 0x13F;
        public const int IS_PIXELCLOCK_CMD_SET = 0x140;
        public const int IS_SET_AUTO_GAIN_MAX = 0x141;
        public const int IS_SET_AUTO_REFERENCE = 0x142;
        public const int IS_SET_AUTO_SHUTTER_MAX = 0x143;
        public const int IS_SET_AUTO_WB_GAIN_RANGE = 0x144;
        public const int IS_SET_AUTO_WB_OFFSET = 0x145;
        public const int IS_SET_ENABLE_AUTO_FRAMERATE = 0x146;
        public const int IS_SET_ENABLE_AUTO_GAIN = 0x147;
        public const int IS_SET_ENABLE_AUTO_SENSOR_FRAMERATE = 0x148;
        public const int IS_SET_ENABLE_AUTO_SENSOR_GAIN = 0x149;
        public const int IS_SET_ENABLE_AUTO_SENSOR_SHUTTER = 0x14A;
        public const int IS_SET_ENABLE_AUTO_SENSOR_WHITEBALANCE = 0x14B;
        public const int IS_SET_ENABLE_AUTO_SHUTTER = 0x14C;
        public const int IS_SET_ENABLE_AUTO_WHITEBALANCE = 0x14D;
        public const int IS_SET_GAINBOOST_OFF = 0x14E;
        public const int IS_SET_GAINBOOST_ON = 0x14F;
        public const int IS_SET_HW_GAMMA_ON = 0x150;

        public static class IS
        {
            public const int DONT_WAIT = 0;
            public const int WAIT = 1;
        }

        public static class UEvent
        {
            public const int FrameReceived = 2;
        }

        public enum SET_TRIGGER
        {
            IS_SET_TRIGGER_OFF = 0
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IS_POINT_2D
        {
            public int s32X;
            public int s32Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IS_SIZE_2D
        {
            public int s32Width;
            public int s32Height;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IS_RECT
        {
            public int s32X;
            public int s32Y;
            public int s32Width;
            public int s32Height;
        }

        /// <summary>
        /// This stub holds only four fields. The SDK structure puts the sensor ID and name ahead of
        /// the color mode, so these fields sit at other offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SENSORINFO
        {
            public int nColorMode;
            public uint nMaxWidth;
            public uint nMaxHeight;
            public int nUpperLeftBayerPixel;
        }

        /// <summary>
        /// Empty in this stub, as are the next three structures. The SDK's versions of all four
        /// carry fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BOARDINFO
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct REVISIONINFO
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct _SENSORSCALERINFO
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct UEYE_ETH_ADDR_MAC
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct UEYE_AUTO_INFO
        {
            public int AutoAbility;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct UEYEIMAGEINFO
        {
            public ulong u64TimestampDevice;
            public ulong u64FrameNumber;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct UEYE_CAMERA_INFO
        {
            public uint dwDeviceID;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string SerNo;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Model;
        }
    }
}
