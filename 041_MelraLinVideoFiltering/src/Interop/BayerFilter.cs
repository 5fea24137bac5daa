/*
 * Exposes routines from the native BayerFilter.dll that debayer 8- and 16-bit raw data to RGB,
 * convert between color codings, and turn RGB24 into BGR24 or BGRA32. The static constructor calls
 * Initialize once to load the library from a dependencies location, and it logs a failure instead
 * of throwing. Enums and structs give the integer codes and the frame layout that cross the native
 * boundary. MIN and MAX constants mark the ends of several of those code ranges. Three natives
 * pair a private extern taking IntPtr by value with a public wrapper taking ref IntPtr.
 */
using System;
using System.Runtime.InteropServices;
using MelraLin.Win32;
using TelnoRen.Services.Logging;

namespace MelraLin.Video.Filtering.Interop
{
  public static class BayerFilter
  {
    private const string DLL_FILENAME = "BayerFilter.dll";

    /// <summary>
    /// Each MIN and MAX pair comes from the first and last member of its enum below, so it follows
    /// those explicit base values. Color coding runs from 352 (MONO8) to 362 (RAW16), color filter
    /// from 512 to 515, byte order from 800 to 801, and log from 768 to 770.
    /// </summary>
    public const dc1394video_mode_t DC1394_VIDEO_MODE_MIN = dc1394video_mode_t.DC1394_VIDEO_MODE_160x120_YUV444;
    public const dc1394video_mode_t DC1394_VIDEO_MODE_MAX = dc1394video_mode_t.DC1394_VIDEO_MODE_FORMAT7_31;
    public const dc1394video_mode_t DC1394_VIDEO_MODE_NUM = (dc1394video_mode_t)(DC1394_VIDEO_MODE_MAX - DC1394_VIDEO_MODE_MIN - 1);

    /// <summary>
    /// FORMAT7_0 sits 24 places after the base of 64, so the Format7 modes span 88 to 119.
    /// </summary>
    public const dc1394video_mode_t DC1394_VIDEO_MODE_FORMAT7_MIN = dc1394video_mode_t.DC1394_VIDEO_MODE_FORMAT7_0;
    public const dc1394video_mode_t DC1394_VIDEO_MODE_FORMAT7_MAX = dc1394video_mode_t.DC1394_VIDEO_MODE_FORMAT7_31;
    public const dc1394video_mode_t DC1394_VIDEO_MODE_FORMAT7_NUM = (dc1394video_mode_t)(DC1394_VIDEO_MODE_FORMAT7_MAX - DC1394_VIDEO_MODE_FORMAT7_MIN - 1);

    public const dc1394color_coding_t DC1394_COLOR_CODING_MIN = dc1394color_coding_t.DC1394_COLOR_CODING_MONO8;
    public const dc1394color_coding_t DC1394_COLOR_CODING_MAX = dc1394color_coding_t.DC1394_COLOR_CODING_RAW16;
    public const dc1394color_coding_t DC1394_COLOR_CODING_NUM = (dc1394color_coding_t)(DC1394_COLOR_CODING_MAX - DC1394_COLOR_CODING_MIN - 1);

    public const dc1394color_filter_t DC1394_COLOR_FILTER_MIN = dc1394color_filter_t.DC1394_COLOR_FILTER_RGGB;
    public const dc1394color_filter_t DC1394_COLOR_FILTER_MAX = dc1394color_filter_t.DC1394_COLOR_FILTER_BGGR;
    public const dc1394color_filter_t DC1394_COLOR_FILTER_NUM = (dc1394color_filter_t)(DC1394_COLOR_FILTER_MAX - DC1394_COLOR_FILTER_MIN - 1);

    public const dc1394byte_order_t DC1394_BYTE_ORDER_MIN = dc1394byte_order_t.DC1394_BYTE_ORDER_UYVY;
    public const dc1394byte_order_t DC1394_BYTE_ORDER_MAX = dc1394byte_order_t.DC1394_BYTE_ORDER_YUYV;
    public const dc1394byte_order_t DC1394_BYTE_ORDER_NUM = (dc1394byte_order_t)(DC1394_BYTE_ORDER_MAX - DC1394_BYTE_ORDER_MIN - 1);

    /// <summary>
    /// /!\ When new errors are added, DC1394_ERROR_MIN now have to match the
    /// EXACT value of the first error defined. /!\ Lets hope it won't change :-)
    /// </summary>
    public const dc1394error_t DC1394_ERROR_MIN = dc1394error_t.DC1394_BASLER_UNKNOWN_SFF_CHUNK;
    /// <summary>
    /// Error codes climb from -39 to SUCCESS at 0, so every failure is negative.
    /// </summary>
    public const dc1394error_t DC1394_ERROR_MAX = dc1394error_t.DC1394_SUCCESS;
    public const dc1394error_t DC1394_ERROR_NUM = (dc1394error_t)(DC1394_ERROR_MAX - DC1394_ERROR_MIN - 1);

    public const dc1394log_t DC1394_LOG_MIN = dc1394log_t.DC1394_LOG_ERROR;
    public const dc1394log_t DC1394_LOG_MAX = dc1394log_t.DC1394_LOG_DEBUG;
    public const dc1394log_t DC1394_LOG_NUM = (dc1394log_t)(DC1394_LOG_MAX - DC1394_LOG_MIN - 1);

    public const dc1394bayer_method_t DC1394_BAYER_METHOD_MIN = dc1394bayer_method_t.DC1394_BAYER_METHOD_NEAREST;
    public const dc1394bayer_method_t DC1394_BAYER_METHOD_MAX = dc1394bayer_method_t.DC1394_BAYER_METHOD_AHD;
    public const dc1394bayer_method_t DC1394_BAYER_METHOD_NUM = dc1394bayer_method_t.DC1394_BAYER_METHOD_VNG;

    #region Constructor & Destructor

    /// <summary>
    /// A load failure is caught and logged inside Initialize, so no exception leaves this
    /// constructor. The bool that Initialize returns is dropped here.
    /// </summary>
    static BayerFilter()
    {
      Initialize();
    }

    #endregion
    #region Enums

    /// <summary>
    /// These methods are not exact duplicates of those found in
    /// Unicap. In order to implement all the methods in unicap we would
    /// need to store and pass additional instance variables to the
    /// debayering function. We do not want dc1394 to maintain its own
    /// internal state, so the include will have to do. This is used to
    /// choose the method used in assembling the RGB data.
    /// </summary>
    public enum dc1394bayer_method_t : int
    {
      /// <summary>
      /// Members carry no explicit values, so NEAREST is 0 and AHD is 7. Adding or moving a member
      /// changes every later number that is sent to the native side.
      /// </summary>
      DC1394_BAYER_METHOD_NEAREST,
      DC1394_BAYER_METHOD_SIMPLE,
      DC1394_BAYER_METHOD_BILINEAR,
      DC1394_BAYER_METHOD_HQLINEAR,
      DC1394_BAYER_METHOD_DOWNSAMPLE,
      DC1394_BAYER_METHOD_EDGESENSE,
      DC1394_BAYER_METHOD_VNG,
      DC1394_BAYER_METHOD_AHD,
    }

    public enum dc1394byte_order_t : int
    {
      /// <summary>
      /// These values are sent to the native library as plain ints, so every number must stay
      /// exactly as it is.
      /// </summary>
      DC1394_BYTE_ORDER_UYVY = 800,
      DC1394_BYTE_ORDER_YUYV,
    }

    /// <summary>
    /// /!\ DON'T MODIFY THIS ORDER /!\ MIN AND MAX ARE USED TO SELECT THE
    /// COLOR CODINGS
    /// </summary>
    public enum dc1394color_coding_t : int
    {
      /// <summary>
      /// Each later member counts up by one from 352. Inserting a member would renumber every
      /// coding after it and shift the MAX bound.
      /// </summary>
      DC1394_COLOR_CODING_MONO8 = 352,
      DC1394_COLOR_CODING_YUV411,
      DC1394_COLOR_CODING_YUV422,
      DC1394_COLOR_CODING_YUV444,
      DC1394_COLOR_CODING_RGB8,
      DC1394_COLOR_CODING_MONO16,
      DC1394_COLOR_CODING_RGB16,
      DC1394_COLOR_CODING_MONO16S,
      DC1394_COLOR_CODING_RGB16S,
      DC1394_COLOR_CODING_RAW8,
      DC1394_COLOR_CODING_RAW16,
    }

    public enum dc1394color_filter_t : int
    {
      /// <summary>
      /// NONE stands apart at 0, below the 512 to 515 run that the MIN and MAX bounds cover.
      /// </summary>
      DC1394_COLOR_FILTER_NONE = 0,
      DC1394_COLOR_FILTER_RGGB = 512,
      DC1394_COLOR_FILTER_GBRG,
      DC1394_COLOR_FILTER_GRBG,
      DC1394_COLOR_FILTER_BGGR,
    }

    public enum dc1394error_t : int
    {
      /// <summary>
      /// All members have explicit values, so reordering them here does not change any code. Native
      /// calls return one of these values, and success is 0.
      /// </summary>
      DC1394_BASLER_UNKNOWN_SFF_CHUNK = -39,
      DC1394_BASLER_CORRUPTED_SFF_CHUNK = -38,
      DC1394_BASLER_NO_MORE_SFF_CHUNKS = -37,
      DC1394_INVALID_STEREO_METHOD = -36,
      DC1394_INVALID_BYTE_ORDER = -35,
      DC1394_INVALID_LOG_TYPE = -34,
      DC1394_INVALID_FEATURE_MODE = -33,
      DC1394_INVALID_TRIGGER_POLARITY = -32,
      DC1394_INVALID_OPERATION_MODE = -31,
      DC1394_INVALID_VIDEO1394_DEVICE = -30,
      DC1394_INVALID_BAYER_METHOD = -29,
      DC1394_INVALID_ERROR_CODE = -28,
      DC1394_INVALID_CAPTURE_POLICY = -27,
      DC1394_INVALID_COLOR_FILTER = -26,
      DC1394_INVALID_COLOR_CODING = -25,
      DC1394_INVALID_IIDC_VERSION = -24,
      DC1394_INVALID_ISO_SPEED = -23,
      DC1394_INVALID_TRIGGER_SOURCE = -22,
      DC1394_INVALID_TRIGGER_MODE = -21,
      DC1394_INVALID_FRAMERATE = -20,
      DC1394_INVALID_VIDEO_MODE = -19,
      DC1394_INVALID_VIDEO_FORMAT = -18,
      DC1394_INVALID_FEATURE = -17,
      DC1394_REQ_VALUE_OUTSIDE_RANGE = -16,
      DC1394_INVALID_ARGUMENT_VALUE = -15,
      DC1394_FORMAT7_ERROR_FLAG_2 = -14,
      DC1394_FORMAT7_ERROR_FLAG_1 = -13,
      DC1394_RAW1394_FAILURE = -12,
      DC1394_CAPTURE_IS_RUNNING = -11,
      DC1394_CAPTURE_IS_NOT_SET = -10,
      DC1394_IOCTL_FAILURE = -9,
      DC1394_NO_BANDWIDTH = -8,
      DC1394_NO_ISO_CHANNEL = -7,
      DC1394_TAGGED_REGISTER_NOT_FOUND = -6,
      DC1394_MEMORY_ALLOCATION_FAILURE = -5,
      DC1394_CAMERA_NOT_INITIALIZED = -4,
      DC1394_FUNCTION_NOT_SUPPORTED = -3,
      DC1394_NOT_A_CAMERA = -2,
      DC1394_FAILURE = -1,
      DC1394_SUCCESS = 0,
    }

    public enum dc1394log_t : int
    {
      /// <summary>
      /// The values count up from 768, so WARNING is 769 and DEBUG is 770.
      /// </summary>
      DC1394_LOG_ERROR = 768,
      DC1394_LOG_WARNING,
      DC1394_LOG_DEBUG,
    }

    public enum dc1394switch_t : int
    {
      /// <summary>
      /// ON takes the value 1 implicitly.
      /// </summary>
      DC1394_OFF = 0,
      DC1394_ON,
    }

    public enum dc1394video_mode_t : int
    {
      /// <summary>
      /// The value 64 is explicit and the rest count up by one: EXIF is 87, FORMAT7_0 is 88 and
      /// FORMAT7_31 is 119.
      /// </summary>
      DC1394_VIDEO_MODE_160x120_YUV444 = 64,
      DC1394_VIDEO_MODE_320x240_YUV422,
      DC1394_VIDEO_MODE_640x480_YUV411,
      DC1394_VIDEO_MODE_640x480_YUV422,
      DC1394_VIDEO_MODE_640x480_RGB8,
      DC1394_VIDEO_MODE_640x480_MONO8,
      DC1394_VIDEO_MODE_640x480_MONO16,
      DC1394_VIDEO_MODE_800x600_YUV422,
      DC1394_VIDEO_MODE_800x600_RGB8,
      DC1394_VIDEO_MODE_800x600_MONO8,
      DC1394_VIDEO_MODE_1024x768_YUV422,
      DC1394_VIDEO_MODE_1024x768_RGB8,
      DC1394_VIDEO_MODE_1024x768_MONO8,
      DC1394_VIDEO_MODE_800x600_MONO16,
      DC1394_VIDEO_MODE_1024x768_MONO16,
      DC1394_VIDEO_MODE_1280x960_YUV422,
      DC1394_VIDEO_MODE_1280x960_RGB8,
      DC1394_VIDEO_MODE_1280x960_MONO8,
      DC1394_VIDEO_MODE_1600x1200_YUV422,
      DC1394_VIDEO_MODE_1600x1200_RGB8,
      DC1394_VIDEO_MODE_1600x1200_MONO8,
      DC1394_VIDEO_MODE_1280x960_MONO16,
      DC1394_VIDEO_MODE_1600x1200_MONO16,
      DC1394_VIDEO_MODE_EXIF,
      DC1394_VIDEO_MODE_FORMAT7_0,
      DC1394_VIDEO_MODE_FORMAT7_1,
      DC1394_VIDEO_MODE_FORMAT7_2,
      DC1394_VIDEO_MODE_FORMAT7_3,
      DC1394_VIDEO_MODE_FORMAT7_4,
      DC1394_VIDEO_MODE_FORMAT7_5,
      DC1394_VIDEO_MODE_FORMAT7_6,
      DC1394_VIDEO_MODE_FORMAT7_7,
      DC1394_VIDEO_MODE_FORMAT7_8,
      DC1394_VIDEO_MODE_FORMAT7_9,
      DC1394_VIDEO_MODE_FORMAT7_10,
      DC1394_VIDEO_MODE_FORMAT7_11,
      DC1394_VIDEO_MODE_FORMAT7_12,
      DC1394_VIDEO_MODE_FORMAT7_13,
      DC1394_VIDEO_MODE_FORMAT7_14,
      DC1394_VIDEO_MODE_FORMAT7_15,
      DC1394_VIDEO_MODE_FORMAT7_16,
      DC1394_VIDEO_MODE_FORMAT7_17,
      DC1394_VIDEO_MODE_FORMAT7_18,
      DC1394_VIDEO_MODE_FORMAT7_19,
      DC1394_VIDEO_MODE_FORMAT7_20,
      DC1394_VIDEO_MODE_FORMAT7_21,
      DC1394_VIDEO_MODE_FORMAT7_22,
      DC1394_VIDEO_MODE_FORMAT7_23,
      DC1394_VIDEO_MODE_FORMAT7_24,
      DC1394_VIDEO_MODE_FORMAT7_25,
      DC1394_VIDEO_MODE_FORMAT7_26,
      DC1394_VIDEO_MODE_FORMAT7_27,
      DC1394_VIDEO_MODE_FORMAT7_28,
      DC1394_VIDEO_MODE_FORMAT7_29,
      DC1394_VIDEO_MODE_FORMAT7_30,
      DC1394_VIDEO_MODE_FORMAT7_31,
    }
     #endregion

    #region Structures

    /// <summary>
    /// Sequential layout keeps the fields in declaration order when the struct is marshaled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct dc1394color_codings_t
    {
      public UInt32 num;
      /**< number of order_ts in the list */
      public dc1394color_coding_t[] codings;
      /**< array containing the codings */
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct dc1394video_frame_t
    {
      /// <summary>
      /// Fields are laid out in declaration order, so inserting, removing or reordering one shifts
      /// the offset of every later field that dc1394_debayer_frames reads or writes. Size and
      /// position are fixed inline pairs of 32-bit values, not pointers.
      /// </summary>
      public SafeHandle image;
      /**< pointer to the start of the image data buffer */
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.U4)]
      public UInt32[] size;
      /**< image size in pixels, size[0]=width, size[1]=height */
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.U4)]
      public UInt32[] position;
      /**< beginning of image in pixels, position[0]=left, position[1]=right */
      public dc1394color_coding_t color_coding;
      /**< image color coding */
      public dc1394color_filter_t color_filter;
      /**< byte ordering for raw modes */
      public UInt32 yuv_byte_order;
      /**< data depth in bits for raw modes */
      public UInt32 data_depth;
      /**< row stride in bytes */
      public UInt32 stride;
      /**< the video mode that produced this frame */
      public dc1394video_mode_t video_mode;
      /**< total number of bytes used for the current image */
      public UInt64 total_bytes;
      /**< size of image, excluding padding */
      public UInt32 image_bytes;
      /**< number of padding bytes per packet excluded the image data */
      public UInt32 padding_bytes;
      /**< the packet size in bytes according to dc1394_format7_get_packet_size */
      public UInt32 packet_size;
      /**< usage unknown */
      public UInt32 packets_per_frame;
      /**< camera supplied image timestamp */
      public UInt64 timestamp;
      /**< 0 or 1 indicating the also current or previous frame */
      public UInt32 frames_behind;
      /**< camera_id copied from the dc1394camera_t this image came from */
      public UInt32 id;
      /**< size of the image buffer in bytes */
      public UInt64 allocated_image_bytes;
      /**< indicates whether the frame buffer uses little endian */
      public dc1394bool_t little_endian;
      /// <summary>
      /// This is the last field, so the struct's marshaled size ends here.
      /// </summary>
      public dc1394bool_t data_in_padding;
    };

    /// <summary>
    /// Int-backed, so each flag takes four bytes in the frame layout.
    /// </summary>
    public enum dc1394bool_t : int
    {
      DC1394_FALSE = 0,
      DC1394_TRUE = 1

    };

    /// <summary>
    /// The num field gives how many entries in modes are meaningful.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct dc1394video_modes_t
    {
      public uint num;
      /**< number of modes in list */
      public dc1394video_mode_t[] modes;
      /**< array containing all modes */
    };

    #endregion

    #region P/Invoke

    /// <summary>
    /// src and dest parameters are size of width x height
    /// </summary>
    [DllImport(DLL_FILENAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern dc1394error_t dc1394_convert_to_YUV422(
      ref UInt32 src, ref UInt32 dest,
      UInt32 width, UInt32 height,
      UInt32 byte_order,
      dc1394color_coding_t source_coding, UInt32 bits);

    /// <summary>
    /// A ref UInt32 parameter passes the address of the caller's variable. The native side treats
    /// that address as the start of the image buffer.
    /// </summary>
    [DllImport(DLL_FILENAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern dc1394error_t dc1394_convert_to_MONO8(
      ref UInt32 src, ref UInt32 dest,
      UInt32 width, UInt32 height,
      UInt32 byte_order,
      dc1394color_coding_t source_coding, UInt32 bits);

    /// <summary>
    /// This private extern takes the pointers by value. The public overload below differs only by
    /// ref.
    /// </summary>
    [DllImport(DLL_FILENAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private static extern dc1394error_t dc1394_convert_to_RGB8(
      IntPtr src, IntPtr dest,
      UInt32 width, UInt32 height,
      UInt32 byte_order,
      dc1394color_coding_t source_coding, UInt32 bits);

    /// <summary>
    /// The wrapper forwards the pointer values themselves and never the address of the variables,
    /// so the native side writes into the buffer that dest points at and the caller's IntPtr is
    /// left unchanged.
    /// </summary>
    public static dc1394error_t dc1394_convert_to_RGB8(
      ref IntPtr src, ref IntPtr dest,
      UInt32 width, UInt32 height,
      UInt32 byte_order,
      dc1394color_coding_t source_coding, UInt32 bits)
    {
      return dc1394_convert_to_RGB8(src, dest, width, height, byte_order, source_coding, bits);
    }

    /// <summary>
    /// This private extern follows the same pattern as the RGB8 conversion: it takes the buffer
    /// pointers by value.
    /// </summary>
    [DllImport(DLL_FILENAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private static extern dc1394error_t dc1394_bayer_decoding_8bit(
      IntPtr bayer, IntPtr rgb,
      UInt32 width, UInt32 height,
      dc1394color_filter_t tile, dc1394bayer_method_t method);

    /// <summary>
    /// Forwards tile and method unchanged. The rgb buffer is the one the caller's pointer
    /// designates.
    /// </summary>
    public static dc1394error_t dc1394_bayer_decoding_8bit(
      ref IntPtr bayer, ref IntPtr rgb,
      UInt32 width, UInt32 height,
      dc1394color_filter_t tile, dc1394bayer_method_t method)
    {
      return dc1394_bayer_decoding_8bit(bayer, rgb, width, height, tile, method);
    }

    /// <summary>
    /// The bits argument is passed straight through with the 16-bit data.
    /// </summary>
    [DllImport(DLL_FILENAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private static extern dc1394error_t dc1394_bayer_decoding_16bit(
      IntPtr bayer, IntPtr rgb,
      UInt32 width, UInt32 height,
      dc1394color_filter_t tile, dc1394bayer_method_t method, UInt32 bits);

    /// <summary>
    /// This wrapper follows the same pattern as the 8-bit version and adds the bits argument.
    /// </summary>
    public static dc1394error_t dc1394_bayer_decoding_16bit(
      ref IntPtr bayer, ref IntPtr rgb,
      UInt32 width, UInt32 height,
      dc1394color_filter_t tile, dc1394bayer_method_t method, UInt32 bits)
    {
      return dc1394_bayer_decoding_16bit(bayer, rgb, width, height, tile, method, bits);
    }

    /// <summary>
    /// The native side writes its answer into the caller's bits variable. Check the returned error
    /// before using that value.
    /// </summary>
    [DllImport(DLL_FILENAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern dc1394error_t dc1394_get_color_coding_bit_size(dc1394color_coding_t color_coding, ref uint bits);

    /// <summary>
    /// Both frames are passed by reference, so the native code reads and writes the
    /// dc1394video_frame_t layout defined above.
    /// </summary>
    [DllImport(DLL_FILENAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern dc1394error_t dc1394_debayer_frames(ref dc1394video_frame_t @in, ref dc1394video_frame_t @out,
      dc1394bayer_method_t method);

    /// <summary>
    /// Here size is marshaled as a 64-bit integer.
    /// </summary>
    [DllImport(DLL_FILENAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void rgb24tobgra32(IntPtr src, IntPtr dst, long size);

    /// <summary>
    /// This call takes the same argument shapes as rgb24tobgra32.
    /// </summary>
    [DllImport(DLL_FILENAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void rgb24tobgr24(IntPtr src, IntPtr dst, long size);
    #endregion
    #region Public Variables

    #endregion
    #region Private Variables

    /// <summary>
    /// This flag is set only after a successful load. It stops repeat calls from loading the
    /// library again.
    /// </summary>
    private static bool _initialized;
    #endregion
    #region Public Methods

    #endregion
    #region Private Methods

    /// <summary>
    /// Nested try blocks turn any load error into a NativeLibLoaderException, then log it and
    /// swallow it. The method returns false on failure and true once loaded.
    /// </summary>
    private static bool Initialize()
    {
      if (!_initialized)
      {
        try
        {
          try
          {
            // Loading happens in the static constructor path, which places the library in the
            // process before the first call on this class.
            NativeLibLoader.LoadFromStandardPath(DLL_FILENAME, "dependencies");
            Log.Video.Info("Loaded native dlls");
            // This line runs only after the load and the log call both return, so a throw in
            // either one leaves the flag false.
            _initialized = true;
          }
          catch (Exception e)
          {
            // Wrapping gives the outer handler one exception type and message, with the original
            // error kept as the inner exception.
            throw new NativeLibLoaderException("Failed to load native dlls", e);
          }
        }
        catch (Exception ex)
        {
          // The error is logged here and not rethrown, so callers learn about the failure only
          // from the return value.
          Log.Video.Error(ex, "Failed to initialize");
        }
      }
      // Returns the shared flag, so a later call reports true once any earlier load has succeeded.
      return _initialized;

    }

    #endregion
  }
}
