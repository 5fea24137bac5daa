using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using TelnoRen.Utilities;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.Utilities.Interop
{
	public class BayerFilter
	{
		#region DLL Imports
		/// <summary>
		/// All imports use the Cdecl calling convention and resolve against DLL_FILENAME. Entry
		/// point names must match the native exports exactly, because no EntryPoint is given.
		/// </summary>
		[DllImport(DLL_FILENAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		public static extern dc1394error_t dc1394_convert_to_YUV422(ref uint src, ref uint dest,
			uint width, uint height, uint byte_order, dc1394color_coding_t source_coding, uint bits);

		[DllImport(DLL_FILENAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		public static extern dc1394error_t dc1394_convert_to_MONO8(ref uint src, ref uint dest,
			uint width, uint height, uint byte_order, dc1394color_coding_t source_coding, uint bits);

		/// <summary>
		/// Source and destination are taken by reference to an IntPtr, and the buffer addresses
		/// they hold are what the native side receives.
		/// </summary>
		[DllImport(DLL_FILENAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern dc1394error_t dc1394_convert_to_RGB8(IntPtr src, IntPtr dest,
			uint width, uint height, uint byte_order, dc1394color_coding_t source_coding, uint bits);

		public static dc1394error_t dc1394_convert_to_RGB8(ref IntPtr src, ref IntPtr dest,
			uint width, uint height, uint byte_order, dc1394color_coding_t source_coding, uint bits)
		{
			return dc1394_convert_to_RGB8(src, dest, width, height, byte_order, source_coding, bits);
		}

		[DllImport(DLL_FILENAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern dc1394error_t dc1394_bayer_decoding_8bit(IntPtr bayer, IntPtr rgb,
			uint width, uint height, dc1394color_filter_t tile, dc1394bayer_method_t method);

		public static dc1394error_t dc1394_bayer_decoding_8bit(ref IntPtr bayer, ref IntPtr rgb,
			uint width, uint height, dc1394color_filter_t tile, dc1394bayer_method_t method)
		{
			return dc1394_bayer_decoding_8bit(bayer, rgb, width, height, tile, method);
		}

		[DllImport(DLL_FILENAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern dc1394error_t dc1394_bayer_decoding_16bit(IntPtr bayer, IntPtr rgb,
			uint width, uint height, dc1394color_filter_t tile,
			dc1394bayer_method_t method, uint bits);

		public static dc1394error_t dc1394_bayer_decoding_16bit(ref IntPtr bayer, ref IntPtr rgb,
			uint width, uint height, dc1394color_filter_t tile,
			dc1394bayer_method_t method, uint bits)
		{
			return dc1394_bayer_decoding_16bit(bayer, rgb, width, height, tile, method, bits);
		}

		[DllImport(DLL_FILENAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		public static extern dc1394error_t dc1394_get_color_coding_bit_size(dc1394color_coding_t color_coding, ref uint bits);

		/// <summary>
		/// Both frames are marshalled by reference. The frame struct holds ByValArray fields, so
		/// the managed copy is marshalled in and out across the call.
		/// </summary>
		[DllImport(DLL_FILENAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		public static extern dc1394error_t dc1394_debayer_frames(ref dc1394video_frame_t @in, ref dc1394video_frame_t @out, dc1394bayer_method_t method);

		/// <summary>
		/// size is a long, which is 64 bits in C#, so the native parameter must be a 64-bit integer
		/// for the stack layout to match under Cdecl.
		/// </summary>
		[DllImport(DLL_FILENAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		public static extern void rgb24tobgra32(IntPtr src, IntPtr dst, long size);

		[DllImport(DLL_FILENAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		public static extern void rgb24tobgr24(IntPtr src, IntPtr dst, long size);
		#endregion

		#region Enums
		/// <summary>
		/// Members are numbered implicitly from 0, from NEAREST = 0 to AHD = 7. The order must
		/// match the native enum.
		/// </summary>
		public enum dc1394bayer_method_t
		{
			DC1394_BAYER_METHOD_NEAREST,  /**< fast but low quality */
			DC1394_BAYER_METHOD_SIMPLE,   /**< average of up, down, left,
                                     and right but diagonals are
                                     skipped */
			DC1394_BAYER_METHOD_BILINEAR, /**< bilinear interpolation */
			DC1394_BAYER_METHOD_HQLINEAR, /**< high quality bilinear (not
                                     implemented) */
			DC1394_BAYER_METHOD_DOWNSAMPLE, /**< superfast and poor quality */
			DC1394_BAYER_METHOD_EDGESENSE, /**< edge sensing (not implemented) */
			DC1394_BAYER_METHOD_VNG, /**< Variable Number of Gradients */
			DC1394_BAYER_METHOD_AHD  /**< Adaptive Homogeneity-Directed demosaicing */
		};

		/** Boolean used in IIDC */
		public enum dc1394bool_t
		{
			DC1394_FALSE = 0,
			DC1394_TRUE = 1
		};

		/** The byte_order enum. Used for the YUV 422 color_coding. The
YUV 422 field can have 2 different byte_orders, which are
represented by this enum */
		public enum dc1394byte_order_t
		{
			/// <summary>
			/// Numbering starts at 800, so YUYV is 801. These values cross the native boundary and
			/// must not be renumbered.
			/// </summary>
			DC1394_BYTE_ORDER_UYVY = 800,  /**< most cameras produce this byte order */
			DC1394_BYTE_ORDER_YUYV         /**< a few cameras produce this byte order */
		};

		/** Color coding, AKA pixel format */
		public enum dc1394color_coding_t
		{
			/// <summary>
			/// Numbering starts at 352 and each following member counts up by one. Inserting or
			/// reordering members shifts every value that is sent to the native side.
			/// </summary>
			DC1394_COLOR_CODING_MONO8  = 352, /**< Y only, 8 bits per pixel */
			DC1394_COLOR_CODING_YUV411,   /**< YUV 4:1:1, 12 bits per pixel */
			DC1394_COLOR_CODING_YUV422,   /**< YUV 4:2:2, 16 bits per pixel */
			DC1394_COLOR_CODING_YUV444,   /**< YUV 4:4:4, 24 bits per pixel */
			DC1394_COLOR_CODING_RGB8,     /**< R,G,B, 8 bits per channel */
			DC1394_COLOR_CODING_MONO16,   /**< Y only, 16 bits per pixel */
			DC1394_COLOR_CODING_RGB16,    /**< R,G,B, 16 bits per channel */
			DC1394_COLOR_CODING_MONO16S,  /**< Y only, signed, 16 bits per pixel */
			DC1394_COLOR_CODING_RGB16S,   /**< R,G,B, signed, 16 bits per channel */
			DC1394_COLOR_CODING_RAW8,     /**< RAW, 8 bits per pixel, Bayer encoded */
			DC1394_COLOR_CODING_RAW16,    /**< RAW, 16 bits per pixel, Bayer encoded */
		};

		/** List of supported color codings by the node */
		public struct dc1394color_codings_t
		{
			/** number of supported color codings */
			public uint num;
			/** list of color_codings */
			public dc1394color_coding_t[] codings;
		};

		/**
 * The color_filter enum. Determines the pattern of the color filter of a
 * raw (Bayer) color coded frame.
 */
		public enum dc1394color_filter_t
		{
			/** no color filter */
			DC1394_COLOR_FILTER_NONE = 0,
			/** RGB pattern, first line RG, second line GB*/
			DC1394_COLOR_FILTER_RGGB = 512,
			/** GBRG pattern, first line GB, second line RG */
			DC1394_COLOR_FILTER_GBRG,
			/** GRBG pattern, first line GR, second line BG */
			DC1394_COLOR_FILTER_GRBG,
			/** BGGR pattern, first line BG, second line GR */
			DC1394_COLOR_FILTER_BGGR,
		};

		/** The error enum. All functions of libdc1394 that return an error value
return them with this enum. */
		public enum dc1394error_t
		{
			/// <summary>
			/// Zero is success and every failure is negative, which is why ERROR_MAX is SUCCESS and
			/// ERROR_MIN is the most negative code.
			/// </summary>
			DC1394_SUCCESS = 0,
			DC1394_FAILURE = -1,
			DC1394_NOT_A_CAMERA = -2,
			DC1394_FUNCTION_NOT_SUPPORTED = -3,
			DC1394_CAMERA_NOT_INITIALIZED = -4,
			DC1394_MEMORY_ALLOCATION_FAILURE = -5,
			DC1394_TAGGED_REGISTER_NOT_FOUND = -6,
			DC1394_NO_ISO_CHANNEL = -7,
			DC1394_NO_BANDWIDTH = -8,
			DC1394_IOCTL_FAILURE = -9,
			DC1394_CAPTURE_IS_NOT_SET = -10,
			DC1394_CAPTURE_IS_RUNNING = -11,
			DC1394_RAW1394_FAILURE = -12,
			DC1394_FORMAT7_ERROR_FLAG_1 = -13,
			DC1394_FORMAT7_ERROR_FLAG_2 = -14,
			DC1394_INVALID_ARGUMENT_VALUE = -15,
			DC1394_REQ_VALUE_OUTSIDE_RANGE = -16,
			DC1394_INVALID_FEATURE = -17,
			DC1394_INVALID_VIDEO_FORMAT = -18,
			DC1394_INVALID_VIDEO_MODE = -19,
			DC1394_INVALID_FRAMERATE = -20,
			DC1394_INVALID_TRIGGER_MODE = -21,
			DC1394_INVALID_TRIGGER_SOURCE = -22,
			DC1394_INVALID_ISO_SPEED = -23,
			DC1394_INVALID_IIDC_VERSION = -24,
			DC1394_INVALID_COLOR_CODING = -25,
			DC1394_INVALID_COLOR_FILTER = -26,
			DC1394_INVALID_CAPTURE_POLICY = -27,
			DC1394_INVALID_ERROR_CODE = -28,
			DC1394_INVALID_BAYER_METHOD = -29,
			DC1394_INVALID_VIDEO1394_DEVICE = -30,
			DC1394_INVALID_OPERATION_MODE = -31,
			DC1394_INVALID_TRIGGER_POLARITY = -32,
			DC1394_INVALID_FEATURE_MODE = -33,
			DC1394_INVALID_LOG_TYPE = -34,
			DC1394_INVALID_BYTE_ORDER = -35,
			DC1394_INVALID_STEREO_METHOD = -36,
			DC1394_BASLER_NO_MORE_SFF_CHUNKS = -37,
			DC1394_BASLER_CORRUPTED_SFF_CHUNK = -38,
			DC1394_BASLER_UNKNOWN_SFF_CHUNK = -39
		};

		/** Levels of debugging. All logging functions use these. */
		public enum dc1394log_t
		{
			/// <summary>
			/// Explicit values start at 768, and the MIN/MAX constants below are defined from them.
			/// </summary>
			DC1394_LOG_ERROR = 768,
			DC1394_LOG_WARNING = 769,
			DC1394_LOG_DEBUG = 770,
		};

		/** Boolean-like type, but 3-state */
		public enum dc1394switch_t
		{
			DC1394_OFF = 0,
			DC1394_ON = 1,
		};

		/**
	 * \struct dc1394video_frame_t
	 * \brief Information about a video frame.
	 *
	 * This struct contains information for the video frame to be
	 * displayed and also for using libdc1394's built in conversion
	 * functions.  The first part contains all the information about
	 * the image itself.  The second part is information for libdc1394
	 * use only.  The third part is currently only used for Format_7,
	 * but will be used for more in future.  The fourth part is for
	 * internal use, do not touch these variables.
	 */

		public struct dc1394video_frame_t
		{
			////////////////// For the image:
			/** Pointer to the actual image data. The format of this data
	is specified below (see color_coding) */
			public IntPtr image;
			/** size of the image in pixels */
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.U4)]
			public uint[] size;
			/** position of the top left corner of the image in pixels.
	 This is not used by libdc1394, and is mainly here for the
	 user or to be used with Format_7 cameras. */
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.U4)]
			public uint[] position;
			/** color coding of the image. Raw1394 uses YUV444 internally, but
	libdc1394 can convert YUV411, YUV422, YUV444, MONO8 and RGB
	from/to all of the above (also in place). MONO16 and RGB16 are
	also able to convert between each other but not YUV and MONO8.
	Raw data must be converted to the desired image format before
	display. See offset above, however for alignment in cases of
	YUV transfer. */
			public dc1394color_coding_t color_coding;
			/** color filter of a raw Bayer image, set to
	DC1394_COLOR_FILTER_NONE for images that are not raw Bayer */
			public dc1394color_filter_t color_filter;
			/** YUV byte order, do not depend on this, may be removed in
	future releases */
			public uint yuv_byte_order;
			/** data depth of the image:
	YUV411 -> 12
	YUV422 -> 16
	YUV444 -> 24
	 RGB8  -> 24
	  MONO8 -> 8
	MONO16 -> 16
	 RGB16 -> 48
  MONO16S -> 16
   RGB16S -> 48
	   RAW8 -> 8
	  RAW16 -> 16
	libdc1394 uses this to tell libraw how to send the frame.

	N.B. Obsolete: Use dc1394_get_color_coding_bit_size() to compute the
	                color depth unless you need to know the padded bits. For
	                example, a RAW12 bit frame is likely to have 16 bits
	                data_depth.

	*/
			public uint data_depth;
			/** how much memory must be allocated to the image pointer */
			public uint stride; /* bytes from row to row */

			////////////////// For the user
			/** the content is not used by libdc1394. It is often used by
	the user to keep track of video mode so that the frame can be
	rendered correctly. */
			public dc1394video_mode_t video_mode;
			/** total bytes in frame. This must always be at least
	size[0]*size[1]*stride.  It may actually be larger than this,
	but this region is currently unused (the isochronous DMA transfer
	goes into this region).
	This is the buffer size to malloc before capture if you want to
	allocate it yourself.  */
			public ulong total_bytes;

			/** The size of the useful data portion of the frame (excluding any padding or status
	*   information. It is set by libdc1394's capture functions to the number of bytes
	*   that were actually transferred by isochronous DMA and decoded, and is equal to or
	*   less than total_bytes. You can use this information if you need to, for example,
	*   copy the actual size of a short frame to a separate buffer.
	* \n
	* This includes padding_bytes and extra per-packet data bytes as well as actual pixel
	* data bytes, so it is not exactly equal to size[0] * size[0] * stride.
	* \n
	*/
			public uint image_bytes;

			/** The number of bytes of padding at the end of a full frame of data. These bytes
	* may or may not be part of the image (often are not), and may or may not contain
	* embedded image metadata.
	*/
			public uint padding_bytes;

			////////////////// For non-asynchronous transmission an DMA:
			/** the size of isochronous packet in bytes. This is the data size
	that is actually transmitted from the camera each isochronous
	cycle (or every other isochronous cycle for 400 Mb/s cameras).
	Not the total amount of data per frame.  It comes from the
	registers and is provided for information only. */
			public uint packet_size;
			/** indicates how many packets are needed to transmit the
	whole image. This can be used by non-blocking DMA transfer
	methods. For example allocate total_bytes, then use the direct
	DMA transfer (non-blocking) to fill it, check how many packets
	have been transmitted until all the data has arrived, then copy it
	into a standard image buffer of size stride*size[0]*size[1], and
	return that to the user.
	I doubt this detail will be useful to many users.
	Both the packet_size and packets_per_frame are output from the
	dc1394_dma_setup_format7_capture() function which can modify
	your requests. */
			public uint packets_per_frame;

			//////////////////////// For libdc1394:
			/** time stamp of the frame. LibDC1394 will use the data in
	the isochronous header of the packet, and the arrival time of
	the packet stored in the DMA driver to create the timestamp
	for the frame. The time stamp here is the time in milliseconds
	that the frame was completed to be received. As for all time
	parameters of the frame, the user is free to modify this value
	as needed. */
			public ulong timestamp;
			/** number of frames still in the frames behind the current
	one. These can be retrieved for timestamps etc, however large
	latency is built in. If you are getting unacceptable latency
	(order of hundreds of milliseconds) use dc1394_dma_flush_frames()
	to flush the buffers of already acquired frames. */
			public uint frames_behind;

			//////////////////////////// New deinterlacing information:
			/** the computerID is the unique id number of the computer this
	frame is appearing on. This is useful for DMA based multi
	camera systems, such as stereo, trinocular etc. */
			public uint id;
			/** This is the total number of bytes allocated for the image buffer
	*   (will be at least size[1] * stride, but if each row is padded
	*   to a certain alignment for efficient DMA or image processing, that
	*   padding will be included there).
	*   It is populated by libdc1394's memory allocation functions. If you
	*   implement your own allocation function, be sure to set this to
	*   the total number of bytes in the buffer if that information will be useful.
	*/
			public ulong allocated_image_bytes;
			/** This denotes the endianness of the data. This is populated by libdc1394
	*		The default is big endian: non-zero indicates little endian
	*/
			public dc1394bool_t little_endian;
			/** This denotes the whether or not there is image data in the first one or two bytes of
	*   each row of padding at the end of the frame. If non-zero, libdc1394 will look for image
	*   data in the padding and process it as well. This is useful for processing raw Bayer (CFA)
	*   data in Format_7 modes which requrie an even number of columns, where there is actually an
	*   odd number of columns of data and the last one or two columns are output as padding.
	*   Setting this to zero if it is non-zero will disable unpacking of this data. DO NOT assume this
	*   data will always remain in the frame, since it is not eligible to be returned by the "take frame"
	*   DMA ioctls (the frame buffers are managed entirely by libraw1394):
	*   there is no reason to return padding data in images.
	*/
			public dc1394bool_t data_in_padding;
		};

		/** The different video modes supported by the spec. New video-modes can come up
with new versions of the spec, we then allocate new numbers. Please check the
header for the latest additions. */
		public enum dc1394video_mode_t
		{
			/// <summary>
			/// Numbering starts at 64 and the members count up by one through FORMAT7_31, which is
			/// 95. The MIN and MAX constants below rely on this order.
			/// </summary>
			DC1394_VIDEO_MODE_160x120_YUV444 = 64, /**< 160x120 YUV444, 24 bits per pixel */
			DC1394_VIDEO_MODE_320x240_YUV422,      /**< 320x240 YUV422, 16 bits per pixel */
			DC1394_VIDEO_MODE_640x480_YUV411,      /**< 640x480 YUV411, 12 bits per pixel */
			DC1394_VIDEO_MODE_640x480_YUV422,      /**< 640x480 YUV422, 16 bits per pixel */
			DC1394_VIDEO_MODE_640x480_RGB8,        /**< 640x480 RGB8, 24 bits per pixel */
			DC1394_VIDEO_MODE_640x480_MONO8,       /**< 640x480, MONO8, 8 bits per pixel */
			DC1394_VIDEO_MODE_640x480_MONO16,      /**< 640x480, MONO16, 16 bits per pixel */

			DC1394_VIDEO_MODE_800x600_YUV422,      /**< 800x600 YUV422, 16 bits per pixel */
			DC1394_VIDEO_MODE_800x600_RGB8,        /**< 800x600 RGB8, 24 bits per pixel */
			DC1394_VIDEO_MODE_800x600_MONO8,       /**< 800x600, MONO8, 8 bits per pixel */

			DC1394_VIDEO_MODE_1024x768_YUV422,     /**< 1024x768 YUV422, 16 bits per pixel */
			DC1394_VIDEO_MODE_1024x768_RGB8,       /**< 1024x768 RGB8, 24 bits per pixel */
			DC1394_VIDEO_MODE_1024x768_MONO8,      /**< 1024x768 MONO8, 8 bits per pixel */

			DC1394_VIDEO_MODE_800x600_MONO16,      /**< 800x600 MONO16, 16 bits per pixel */
			DC1394_VIDEO_MODE_1024x768_MONO16,     /**< 1024x768 MONO16, 16 bits per pixel */

			DC1394_VIDEO_MODE_1280x960_YUV422,     /**< 1280x960 YUV422, 16 bits per pixel */
			DC1394_VIDEO_MODE_1280x960_RGB8,       /**< 1280x960 RGB8, 24 bits per pixel */
			DC1394_VIDEO_MODE_1280x960_MONO8,      /**< 1280x960 MONO8, 8 bits per pixel */
			DC1394_VIDEO_MODE_1600x1200_YUV422,    /**< 1600x1200 YUV422, 16 bits per pixel */
			DC1394_VIDEO_MODE_1600x1200_RGB8,      /**< 1600x1200 RGB8, 24 bits per pixel */
			DC1394_VIDEO_MODE_1600x1200_MONO8,     /**< 1600x1200 MONO8, 8 bits per pixel */

			DC1394_VIDEO_MODE_1280x960_MONO16,     /**< 1280x960 MONO16, 16 bits per pixel */
			DC1394_VIDEO_MODE_1600x1200_MONO16,    /**< 1600x1200 MONO16, 16 bits per pixel */
			DC1394_VIDEO_MODE_EXIF,                /**< EXIF mode, not really fully supported in libdc1394*/
			DC1394_VIDEO_MODE_FORMAT7_0,           /**< Format 7 mode 0 */
			DC1394_VIDEO_MODE_FORMAT7_1,           /**< Format 7 mode 1 */
			DC1394_VIDEO_MODE_FORMAT7_2,           /**< Format 7 mode 2 */
			DC1394_VIDEO_MODE_FORMAT7_3,           /**< Format 7 mode 3 */
			DC1394_VIDEO_MODE_FORMAT7_4,           /**< Format 7 mode 4 */
			DC1394_VIDEO_MODE_FORMAT7_5,           /**< Format 7 mode 5 */
			DC1394_VIDEO_MODE_FORMAT7_6,           /**< Format 7 mode 6 */
			DC1394_VIDEO_MODE_FORMAT7_7,           /**< Format 7 mode 7 */
			DC1394_VIDEO_MODE_FORMAT7_8,           /**< Format 7 mode 8 */
			DC1394_VIDEO_MODE_FORMAT7_9,           /**< Format 7 mode 9 */
			DC1394_VIDEO_MODE_FORMAT7_10,          /**< Format 7 mode 10 */
			DC1394_VIDEO_MODE_FORMAT7_11,          /**< Format 7 mode 11 */
			DC1394_VIDEO_MODE_FORMAT7_12,          /**< Format 7 mode 12 */
			DC1394_VIDEO_MODE_FORMAT7_13,          /**< Format 7 mode 13 */
			DC1394_VIDEO_MODE_FORMAT7_14,          /**< Format 7 mode 14 */
			DC1394_VIDEO_MODE_FORMAT7_15,          /**< Format 7 mode 15 */
			DC1394_VIDEO_MODE_FORMAT7_16,          /**< Format 7 mode 16 */
			DC1394_VIDEO_MODE_FORMAT7_17,          /**< Format 7 mode 17 */
			DC1394_VIDEO_MODE_FORMAT7_18,          /**< Format 7 mode 18 */
			DC1394_VIDEO_MODE_FORMAT7_19,          /**< Format 7 mode 19 */
			DC1394_VIDEO_MODE_FORMAT7_20,          /**< Format 7 mode 20 */
			DC1394_VIDEO_MODE_FORMAT7_21,          /**< Format 7 mode 21 */
			DC1394_VIDEO_MODE_FORMAT7_22,          /**< Format 7 mode 22 */
			DC1394_VIDEO_MODE_FORMAT7_23,          /**< Format 7 mode 23 */
			DC1394_VIDEO_MODE_FORMAT7_24,          /**< Format 7 mode 24 */
			DC1394_VIDEO_MODE_FORMAT7_25,          /**< Format 7 mode 25 */
			DC1394_VIDEO_MODE_FORMAT7_26,          /**< Format 7 mode 26 */
			DC1394_VIDEO_MODE_FORMAT7_27,          /**< Format 7 mode 27 */
			DC1394_VIDEO_MODE_FORMAT7_28,          /**< Format 7 mode 28 */
			DC1394_VIDEO_MODE_FORMAT7_29,          /**< Format 7 mode 29 */
			DC1394_VIDEO_MODE_FORMAT7_30,          /**< Format 7 mode 30 */
			DC1394_VIDEO_MODE_FORMAT7_31           /**< Format 7 mode 31 */
		};

		/** List of supported video modes by the node */
		public struct dc1394video_modes_t
		{   /** number of supported video modes */
			/// <summary>
			/// When this struct is marshalled, the array field is a managed reference and is not
			/// laid out inline.
			/// </summary>
			public uint num;
			/** list of video modes */
			public dc1394video_mode_t[] modes;
		};
		#endregion

		#region Constants
		public const dc1394video_mode_t DC1394_VIDEO_MODE_MIN = dc1394video_mode_t.DC1394_VIDEO_MODE_160x120_YUV444;
		public const dc1394video_mode_t DC1394_VIDEO_MODE_MAX = dc1394video_mode_t.DC1394_VIDEO_MODE_FORMAT7_31;
		/// <summary>
		/// The subtraction gives one less than the value count, not the count itself. Video modes
		/// run from 64 to 95 (32 values), so this yields 30 rather than 32.
		/// </summary>
		public const dc1394video_mode_t DC1394_VIDEO_MODE_NUM = (dc1394video_mode_t)(DC1394_VIDEO_MODE_MAX - DC1394_VIDEO_MODE_MIN - 1);
		public const dc1394video_mode_t DC1394_VIDEO_MODE_FORMAT7_MIN = dc1394video_mode_t.DC1394_VIDEO_MODE_FORMAT7_0;
		public const dc1394video_mode_t DC1394_VIDEO_MODE_FORMAT7_MAX = dc1394video_mode_t.DC1394_VIDEO_MODE_FORMAT7_31;
		public const dc1394video_mode_t DC1394_VIDEO_MODE_FORMAT7_NUM = (dc1394video_mode_t)(DC1394_VIDEO_MODE_FORMAT7_MAX - DC1394_VIDEO_MODE_FORMAT7_MIN - 1);
		public const dc1394color_coding_t DC1394_COLOR_CODING_MIN = dc1394color_coding_t.DC1394_COLOR_CODING_MONO8;
		public const dc1394color_coding_t DC1394_COLOR_CODING_MAX = dc1394color_coding_t.DC1394_COLOR_CODING_RAW16;
		/// <summary>
		/// Color codings span 352 to 362 (11 values), so MAX - MIN - 1 gives 9.
		/// </summary>
		public const dc1394color_coding_t DC1394_COLOR_CODING_NUM = (dc1394color_coding_t)(DC1394_COLOR_CODING_MAX - DC1394_COLOR_CODING_MIN - 1);
		public const dc1394color_filter_t DC1394_COLOR_FILTER_MIN = dc1394color_filter_t.DC1394_COLOR_FILTER_RGGB;
		public const dc1394color_filter_t DC1394_COLOR_FILTER_MAX = dc1394color_filter_t.DC1394_COLOR_FILTER_BGGR;
		/// <summary>
		/// Filters span 512 to 515 (4 values), so this gives 2.
		/// </summary>
		public const dc1394color_filter_t DC1394_COLOR_FILTER_NUM = (dc1394color_filter_t)(DC1394_COLOR_FILTER_MAX - DC1394_COLOR_FILTER_MIN - 1);
		public const dc1394byte_order_t DC1394_BYTE_ORDER_MIN = dc1394byte_order_t.DC1394_BYTE_ORDER_UYVY;
		public const dc1394byte_order_t DC1394_BYTE_ORDER_MAX = dc1394byte_order_t.DC1394_BYTE_ORDER_YUYV;
		public const dc1394byte_order_t DC1394_BYTE_ORDER_NUM = (dc1394byte_order_t)(DC1394_BYTE_ORDER_MAX - DC1394_BYTE_ORDER_MIN - 1);
		public const dc1394error_t DC1394_ERROR_MIN = dc1394error_t.DC1394_BASLER_UNKNOWN_SFF_CHUNK;
		public const dc1394error_t DC1394_ERROR_MAX = dc1394error_t.DC1394_SUCCESS;
		/// <summary>
		/// Errors span -39 to 0 (40 values), so this gives 38.
		/// </summary>
		public const dc1394error_t DC1394_ERROR_NUM = (dc1394error_t)(DC1394_ERROR_MAX - DC1394_ERROR_MIN - 1);
		public const dc1394log_t DC1394_LOG_MIN = dc1394log_t.DC1394_LOG_ERROR;
		public const dc1394log_t DC1394_LOG_MAX = dc1394log_t.DC1394_LOG_DEBUG;
		/// <summary>
		/// Log levels span 768 to 770 (3 values), so this gives 1.
		/// </summary>
		public const dc1394log_t DC1394_LOG_NUM = (dc1394log_t)(DC1394_LOG_MAX - DC1394_LOG_MIN - 1);
		public const dc1394bayer_method_t DC1394_BAYER_METHOD_MIN = dc1394bayer_method_t.DC1394_BAYER_METHOD_NEAREST;
		public const dc1394bayer_method_t DC1394_BAYER_METHOD_MAX = dc1394bayer_method_t.DC1394_BAYER_METHOD_AHD;
		/// <summary>
		/// Unlike the other NUM constants, this one names an enum member directly rather than
		/// computing a difference.
		/// </summary>
		public const dc1394bayer_method_t DC1394_BAYER_METHOD_NUM = dc1394bayer_method_t.DC1394_BAYER_METHOD_VNG;
		private const string DLL_FILENAME = "BayerFilter.dll";

		#endregion

		/// <summary>
		/// Runs Initialize once, on the first use of any static member of this class. A failure to
		/// load is logged and swallowed there, so type initialization still succeeds and the fault
		/// only shows later, when an imported function is called.
		/// </summary>
		static BayerFilter()
		{
			Initialize();
		}

		//=====================================================================
		/// <summary>
		/// Initialize the native BayerFilter DLL
		/// </summary>
		private static bool _initialized = false;
		/// <summary>
		/// Returns whether the native library is loaded. A load failure is wrapped, logged and not
		/// rethrown, so this returns false instead of throwing, and a later call tries the load
		/// again because _initialized stays false.
		/// </summary>
		private static bool Initialize()
		{
			if (!_initialized)
			{
				try
				{
					try
					{
						NativeLibLoader.LoadFromStandardPath(DLL_FILENAME);
						Log.Video.Info("BayerFilter.Initialize: Loaded native dlls");
						// Set only after the load call returns without throwing, so a failed load
						// leaves the flag false.
						_initialized = true;
					}
					catch (Exception exception)
					{
						// Wrapping keeps the loader's exception as the inner exception, so the
						// logged text carries both messages.
						throw new Exception("Failed to load native dlls", exception);
					}
				}
				catch (Exception ex)
				{
					Log.Video.ErrorFormat("BayerFilter.Initialize: failed to initialize\n" + ex);
				}
			}

			return _initialized;
		}
	}
}
