// Stand-in for the IDS uEye interop class (uEye.cs, device SDK, not served) in the form the older TelnoRen.Video.IDS
// camera code (parts 166+171) calls it: the functions as static members of uEye, the commands, colour modes and
// structures it names, written from those callers. A plain stand-in: there is no driver behind it, so no camera is
// ever listed (GetCameraList yields none), is_GetDLLVersion reports version 0 and every camera function answers
// Status.NO_SUCCESS without touching the buffers handed in. The values and layouts are not the driver's: with the IDS
// driver installed, the vendor's class must take its place.
using System;
using System.Runtime.InteropServices;

namespace TelnoRen.Video.IDS.Interop
{
    public static unsafe class uEye
    {
        // Parameters of is_SetAutoParameter.
        public const int IS_GET_ENABLE_AUTO_GAIN = 0x8800;
        public const int IS_SET_ENABLE_AUTO_GAIN = 0x8801;
        public const int IS_GET_ENABLE_AUTO_SHUTTER = 0x8802;
        public const int IS_SET_ENABLE_AUTO_SHUTTER = 0x8803;
        public const int IS_GET_ENABLE_AUTO_WHITEBALANCE = 0x8804;
        public const int IS_SET_ENABLE_AUTO_WHITEBALANCE = 0x8805;
        public const int IS_GET_ENABLE_AUTO_FRAMERATE = 0x8806;
        public const int IS_SET_ENABLE_AUTO_FRAMERATE = 0x8807;
        public const int IS_GET_ENABLE_AUTO_GAIN_SENSOR = 0x8808;
        public const int IS_SET_ENABLE_AUTO_GAIN_SENSOR = 0x8809;
        public const int IS_GET_ENABLE_AUTO_SHUTTER_SENSOR = 0x880A;
        public const int IS_SET_ENABLE_AUTO_SHUTTER_SENSOR = 0x880B;
        public const int IS_GET_ENABLE_AUTO_WHITEBALANCE_SENSOR = 0x880C;
        public const int IS_SET_ENABLE_AUTO_WHITEBALANCE_SENSOR = 0x880D;
        public const int IS_GET_ENABLE_AUTO_FRAMERATE_SENSOR = 0x880E;
        public const int IS_SET_ENABLE_AUTO_FRAMERATE_SENSOR = 0x880F;
        public const int IS_GET_AUTO_REFERENCE = 0x8810;
        public const int IS_SET_AUTO_REFERENCE = 0x8811;
        public const int IS_GET_AUTO_GAIN_MAX = 0x8812;
        public const int IS_SET_AUTO_GAIN_MAX = 0x8813;
        public const int IS_GET_AUTO_SHUTTER_MAX = 0x8814;
        public const int IS_SET_AUTO_SHUTTER_MAX = 0x8815;
        public const int IS_GET_AUTO_WB_GAIN_RANGE = 0x8816;
        public const int IS_SET_AUTO_WB_GAIN_RANGE = 0x8817;
        public const int IS_GET_RED_OFFSET = 0x8818;
        public const int IS_SET_RED_OFFSET = 0x8819;

        /// <summary>Asks is_SetFrameRate for the current rate instead of setting one.</summary>
        public const int IS_GET_FRAMERATE = 0x8000;

        /// <summary>Asks is_SetGainBoost for the current state (1 = on).</summary>
        public const int IS_GET_GAINBOOST = 0x8008;

        /// <summary>Asks is_SetHardwareGamma whether the sensor has hardware gamma.</summary>
        public const int IS_SET_HW_GAMMA_GET_SUPPORTED = 0x8002;

        /// <summary>Master gain index of is_SetHardwareGain's read-back parameters.</summary>
        public const int GAIN_MASTER = 0x8000;

        public enum Status
        {
            NO_SUCCESS = -1,
            SUCCESS = 0,
        }

        /// <summary>The commands of is_AOI, is_Exposure, is_PixelClock, is_EdgeEnhancement, is_HotPixel and is_ImageFormat.</summary>
        public enum Command : uint
        {
            IMAGE_AOI = 1,
            IMAGE_SIZE,
            IMAGE_GET_SIZE,
            IMAGE_POS_INC,
            IMAGE_POS_MIN,
            IMAGE_POS_MAX,
            IMAGE_SIZE_INC,
            IMAGE_SIZE_MIN,
            IMAGE_SIZE_MAX,
            IMGFRMT_CMD_GET_ARBITRARY_AOI_SUPPORTED,
            EXPOSURE_CMD_GET_CAPS,
            EXPOSURE_CMD_GET_EXPOSURE,
            EXPOSURE_CMD_SET_EXPOSURE,
            EXPOSURE_CMD_GET_EXPOSURE_RANGE,
            EXPOSURE_CMD_GET_FINE_INCREMENT_RANGE,
            EXPOSURE_CMD_LONG_EXPOSURE_ENABLE,
            PIXELCLOCK_CMD_GET,
            PIXELCLOCK_CMD_SET,
            PIXELCLOCK_CMD_GET_RANGE,
            EDGE_ENHANCEMENT_CMD_GET,
            EDGE_ENHANCEMENT_CMD_SET,
            CMD_GET_SUPPORTED_SETTINGS,
        }

        /// <summary>Colour modes of is_SetColorMode and SENSORINFO.nColorMode (the values the callers' comments give).</summary>
        public enum ColorMode
        {
            SensorRaw = 0,
            RGB8Packed = 1,
            BGR565Packed = 2,
            BGR5Packed = 3,
            RGBA8Packed = 4,
            BGRA8UnpackedFlipped = 5,
            Mono8 = 6,
            YUV422Packed = 7,
            UYVY8Unpacked = 8,
            CbYCrY8Packed = 9,
            Monochrome = 10,
            BayerRGBGr8 = 11,
            BayerRGGB12Packed = 12,
            BayerRGGB12UnpackedInvalid = 13,
            BayerRGGB16UnpackedInvalid = 14,
            BGRA8UnpackedInvalid = 15,
            RGB12S = 16,
            SensoryCrYCb10Unpacked = 17,
        }

        public enum BoardType
        {
            USB_BOARD_10 = 0x40,
        }

        public enum IS_SET_DM
        {
            DIB = 1,
        }

        public enum IS_RENDER_MODE
        {
            RENDER_S0 = 0x10,
        }

        public enum IS_EXPOSURE_CAPS : uint
        {
            EXPOSURE_CAP_FINE_INCREMENT = 0x4,
        }

        /// <summary>Bits of UEYE_AUTO_INFO.AutoAbility.</summary>
        [Flags]
        public enum AC_AUTOFEATURES : uint
        {
            AC_AUTO_GAIN = 0x1,
            AC_AUTO_SHUTTER = 0x2,
            AC_AUTO_WB = 0x4,
            AC_AUTO_FRAMERATE = 0x8,
            AC_AUTO_GAIN_SENSOR = 0x10,
            AC_AUTO_SHUTTER_SENSOR = 0x20,
            AC_AUTO_WB_SENSOR = 0x40,
            AC_AUTO_FRAMERATE_SENSOR = 0x80,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IS_RECT
        {
            public int s32X;
            public int s32Y;
            public int s32Width;
            public int s32Height;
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

        /// <summary>
        /// The driver's SENSORINFO begins with a WORD SensorID before strSensorName. After
        /// nMaxHeight it has more fields: the gain flags, the shutter type, the pixel size, the
        /// first Bayer pixel and reserved bytes. This shorter struct therefore matches neither its
        /// size nor its field offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SENSORINFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string strSensorName;
            public byte nColorMode;
            public uint nMaxWidth;
            public uint nMaxHeight;
        }

        /// <summary>
        /// In the driver's BOARDINFO, the ID, Version and Date strings and the Select byte lie
        /// between SerNo and Type. Type therefore sits at a later offset there than in this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct BOARDINFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string SerNo;
            public byte Type;
        }

        /// <summary>
        /// In the driver's UEYE_AUTO_INFO, AutoAbility is followed by brightness and white-balance
        /// status blocks and further fields. This stub keeps only the leading field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct UEYE_AUTO_INFO
        {
            public uint AutoAbility;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct UEYEIMAGEINFO
        {
            public uint dwImageWidth;
            public uint dwImageHeight;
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

        private const int NoSuccess = (int)Status.NO_SUCCESS;

        /// <summary>Lists the attached cameras: none without a driver.</summary>
        public static int GetCameraList(out UEYE_CAMERA_INFO[] cameras)
        {
            cameras = Array.Empty<UEYE_CAMERA_INFO>();
            return (int)Status.SUCCESS;
        }

        /// <summary>The packed driver version (major in the top byte): 0, no driver.</summary>
        public static int is_GetDLLVersion() => 0;

        public static int is_EnableMessage(uint hCam, int which, IntPtr hWnd) => NoSuccess;
        public static int is_InitCamera(ref uint hCam, IntPtr hWnd) => NoSuccess;
        public static int is_ExitCamera(uint hCam) => NoSuccess;
        public static int is_GetError(uint hCam, ref int pErr, IntPtr ppcErr) => NoSuccess;
        public static int is_GetSensorInfo(uint hCam, ref SENSORINFO info) => NoSuccess;
        public static int is_GetCameraInfo(uint hCam, ref BOARDINFO info) => NoSuccess;
        public static int is_GetAutoInfo(uint hCam, ref UEYE_AUTO_INFO info) => NoSuccess;
        /// <summary>
        /// The driver returns a board type code from this call (compare BoardType), not a status.
        /// The -1 this stub returns matches no BoardType member.
        /// </summary>
        public static int is_GetCameraType(uint hCam) => NoSuccess;
        public static int is_SetDisplayMode(uint hCam, int mode) => NoSuccess;
        public static int is_SetRopEffect(uint hCam, int effect, int param, int reserved) => NoSuccess;
        public static int is_SetColorMode(uint hCam, int mode) => NoSuccess;
        public static int is_GetColorConverter(uint hCam, int colorMode, ref int currentConvertMode, ref int defaultConvertMode, ref int supportedConvertModes) => NoSuccess;
        public static int is_AOI(uint hCam, uint command, void* param, uint size) => NoSuccess;
        public static int is_ImageFormat(uint hCam, uint command, void* param, uint size) => NoSuccess;
        public static int is_Exposure(uint hCam, uint command, void* param, uint size) => NoSuccess;
        public static int is_PixelClock(uint hCam, uint command, void* param, uint size) => NoSuccess;
        public static int is_EdgeEnhancement(uint hCam, uint command, void* param, uint size) => NoSuccess;
        public static int is_HotPixel(uint hCam, uint command, void* param, uint size) => NoSuccess;
        public static int is_GetFramesPerSecond(uint hCam, ref double fps) => NoSuccess;
        public static int is_SetFrameRate(uint hCam, double fps, ref double newFps) => NoSuccess;
        public static int is_GetFrameTimeRange(uint hCam, ref double min, ref double max, ref double interval) => NoSuccess;
        public static int is_SetOptimalCameraTiming(uint hCam, int mode, int timeoutMs, ref int pixelClock, ref double frameRate) => NoSuccess;
        public static int is_SetAutoParameter(uint hCam, int param, ref double value1, ref double value2) => NoSuccess;
        /// <summary>
        /// Given a read-back parameter, the driver returns the queried gain rather than a status.
        /// This stub returns -1 for every argument, so a caller that reads the result as a gain
        /// gets -1.
        /// </summary>
        public static int is_SetHardwareGain(uint hCam, int master, int red, int green, int blue) => NoSuccess;
        public static int is_SetHardwareGamma(uint hCam, int mode) => NoSuccess;
        /// <summary>
        /// With IS_GET_GAINBOOST, the driver returns the current boost state. This stub always
        /// returns -1, which is neither the on value nor off.
        /// </summary>
        public static int is_SetGainBoost(uint hCam, int mode) => NoSuccess;
        public static int is_SetExternalTrigger(uint hCam, int triggerMode) => NoSuccess;
        public static int is_SetAllocatedImageMem(uint hCam, int width, int height, int bitsPerPixel, sbyte* imageMem, int* memId) => NoSuccess;
        public static int is_AddToSequence(uint hCam, IntPtr imageMem, int memId) => NoSuccess;
        public static int is_ClearSequence(uint hCam) => NoSuccess;
        public static int is_FreeImageMem(uint hCam, IntPtr imageMem, int memId) => NoSuccess;
        public static int is_InitImageQueue(uint hCam, int mode) => NoSuccess;
        public static int is_ExitImageQueue(uint hCam) => NoSuccess;
        public static int is_CaptureVideo(uint hCam, int wait) => NoSuccess;
        public static int is_StopLiveVideo(uint hCam, int wait) => NoSuccess;
        public static int is_GetActSeqBuf(uint hCam, ref int memId, ref IntPtr currentMem, ref IntPtr lastMem) => NoSuccess;
        public static int is_LockSeqBuf(uint hCam, int memId, IntPtr imageMem) => NoSuccess;
        public static int is_UnlockSeqBuf(uint hCam, int memId, IntPtr imageMem) => NoSuccess;
        public static int is_GetImageInfo(uint hCam, int memId, ref UEYEIMAGEINFO info, int size) => NoSuccess;
    }
}
