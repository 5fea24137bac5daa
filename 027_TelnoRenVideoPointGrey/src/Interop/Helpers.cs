/*
 * Managed copies of native camera-library structs and enums, declared so that P/Invoke can marshal
 * them field by field. C# structs use sequential layout by default, so the declaration order is
 * the native field order and must not change. The MarshalAs attributes fix each field's native
 * size: bools become 4-byte BOOLs, strings become inline fixed buffers, and reserved arrays become
 * inline 32-bit words.
 */
using System;
using System.Runtime.InteropServices;
namespace TelnoRen.Video.PointGrey.Interop
{
    public struct fc2StrobeInfo
    {
        public UInt32 source;

        /// <summary>
        /// UnmanagedType.Bool marshals as a 4-byte integer, so each of these flags takes four bytes
        /// in the native struct, not one.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool present;

        [MarshalAs(UnmanagedType.Bool)]
        public bool readOutSupported;

        [MarshalAs(UnmanagedType.Bool)]
        public bool onOffSupported;

        [MarshalAs(UnmanagedType.Bool)]
        public bool polaritySupported;

        public float minValue;

        public float maxValue;

        /// <summary>
        /// ByValArray embeds exactly 8 unsigned 32-bit words inline, so before this struct is
        /// marshaled to native code the array must be allocated with 8 elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U4)]
        public UInt32[] reserved;
    };

    public struct fc2SystemInfo
    {
        // OS description.
        public fc2OSType osType;

        /// <summary>
        /// ByValTStr reserves a fixed 512-character buffer inside the struct, and a longer string
        /// is truncated to fit it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String osDescription;

        // Host byte order.
        public fc2ByteOrder byteOrder;

        // System memory size in MB
        public UInt32 sysMemSize;

        // Processor description.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String cpuDescription;

        // Number of processor cores.
        public UInt32 numCpuCores;

        // Driver names.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String driverList;

        // Library names.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String libraryList;

        // GPU description.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String gpuDescription;

        // Screen width.
        public UInt32 screenWidth;

        // Screen height.
        public UInt32 screenHeight;

        // Reserved for future use.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U4)]
        public UInt32[] reserved;
    };

    /// <summary>
    /// Numbering starts at 1, not 0, so default(fc2TIFFCompressionMethod) matches no named member.
    /// </summary>
    public enum fc2TIFFCompressionMethod
    {
        FC2_TIFF_NONE = 1,
        FC2_TIFF_PACKBITS = 2,
        FC2_TIFF_DEFLATE = 3,
        FC2_TIFF_ADOBE_DEFLATE = 4,
        FC2_TIFF_CCITTFAX3 = 5,
        FC2_TIFF_CCITTFAX4 = 6,
        FC2_TIFF_LZW = 7,
        FC2_TIFF_JPEG = 8,
    }

    public struct fc2TriggerModeInfo
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool present;

        [MarshalAs(UnmanagedType.Bool)]
        public bool readOutSupported;

        [MarshalAs(UnmanagedType.Bool)]
        public bool onOffSupported;

        [MarshalAs(UnmanagedType.Bool)]
        public bool polaritySupported;

        [MarshalAs(UnmanagedType.Bool)]
        public bool valueReadable;

        // See fc2TriggerSource for bitmap definitions.
        public UInt32 sourceMask;

        [MarshalAs(UnmanagedType.Bool)]
        public bool softwareTriggerSupported;

        // If bit i is set, mode i is supported. See fc2TriggerMode for mode descriptions
        public UInt32 modeMask;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U4)]
        public UInt32[] reserved;
    };

    /// <summary>
    /// Four 32-bit fields, 16 bytes in all, marshaled in this order.
    /// </summary>
    public struct fc2Version
    {
        public UInt32 major;
        public UInt32 minor;
        public UInt32 type;
        public UInt32 build;
    };

    public enum fc2StatisticsChannel
    {
        FC2_STATISTICS_GREY = 0,
        FC2_STATISTICS_RED = 1,
        FC2_STATISTICS_GREEN = 2,
        FC2_STATISTICS_BLUE = 3,
        FC2_STATISTICS_HUE = 4,
        FC2_STATISTICS_SATURATION = 5,
        FC2_STATISTICS_LIGHTNESS = 6,
        /// <summary>
        /// 0x7FFFFFFF is int.MaxValue, and a C# enum is int-sized by default, so this member does
        /// not widen the type.
        /// </summary>
        FC2_STATISTICS_FORCE_32BITS = 0x7FFFFFFF
    }
    public enum fc2VideoMode
    {
        /// <summary>
        /// Values are implicit and positional, starting at 0, so FC2_VIDEOMODE_FORMAT7 is 23 and
        /// FC2_NUM_VIDEOMODES is 24, the count of the modes before it. Inserting or reordering a
        /// member shifts every value after it.
        /// </summary>
        FC2_VIDEOMODE_160x120YUV444,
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
        FC2_VIDEOMODE_FORCE_32BITS = 0x7FFFFFFF
    }
}
