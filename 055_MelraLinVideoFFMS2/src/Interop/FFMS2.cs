/*
 * Declares the managed side of the FFMS2 native API: enums whose numbers must equal the library's
 * constants, structs that native code reads or fills through pointers, and DllImport entry points
 * into libffms2-5.dll. A typical path builds an FFMS_Index, either through an FFMS_Indexer and
 * FFMS_DoIndexing2 or with FFMS_ReadIndex, opens a video or audio source for a track number looked
 * up in that index, reads properties, frames or samples through the returned pointers, and
 * releases each handle with its Destroy call. Enum-valued parameters are declared as int, so
 * callers cast enum members when passing them. The static constructor runs Initialize before any
 * of these members is used.
 */
#pragma warning disable CS1591

using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;

namespace MelraLin.Video.FFMS2.Interop;

public static unsafe partial class FFMS2
{
    /// <summary>
    /// Serves both as the library name of every DllImport below and, after the FFMS2 folder prefix,
    /// as the file Initialize loads, so the module that gets loaded and the module the externs bind
    /// to carry the same name.
    /// </summary>
    private const string FFMS2_DLL_NAME = "libffms2-5.dll";

    /// <summary>
    /// An explicit static constructor runs before the first access to any static member of this
    /// class, extern methods included, so the DLL is loaded before any P/Invoke binds. If
    /// Initialize throws here, the runtime records the failure, and every later use of FFMS2 throws
    /// TypeInitializationException without running Initialize again. An explicit call to Initialize
    /// triggers this constructor first and then finds _initialized already set.
    /// </summary>
    static FFMS2() => Initialize();
    #region FFMS2 enums

    /// <summary>
    /// Cast to int for the SeekMode argument of FFMS_CreateVideoSource; the raw numbers -1 through
    /// 3 are what reach native code, so they must stay as written.
    /// </summary>
    public enum FFMS_SeekMode
    {
        FFMS_SEEK_LINEAR_NO_RW = -1, // linear without having to parse everything?

        FFMS_SEEK_LINEAR = 0, // linear with requesting further frames if needed

        FFMS_SEEK_NORMAL = 1, /* Normal, something in-between. It should always be
                                 at least as fast as linear mode, but will decode as
                                 few frames as it can in some cases (not guaranteed to
                                 ever actually happen however) */

        FFMS_SEEK_UNSAFE = 2, /* decode as few frames as possible - for f.ex first-pass
                                 of two-pass where it's essential that we avoid needlessly
                                 decoding every single frame and that we don't mind
                                 if it doesn't seek properly*/

        FFMS_SEEK_AGGRESSIVE = 3, /* debugging tool, don't decode as few frames	 as possible,
						    and actively avoid doing so if feasible */
    }
    /// <summary>
    /// ErrorType and SubType of FFMS_ErrorInfo are read as this enum. The numbers jump from 11 to
    /// 20, so 12 through 19 have no member, and such a value would print as a bare number.
    /// </summary>
    public enum FFMS_Errors
    {
        FFMS_ERROR_SUCCESS = 0,
        FFMS_ERROR_INDEX = 1,
        FFMS_ERROR_INDEXING = 2,
        FFMS_ERROR_POSTPROCESSING = 3,
        FFMS_ERROR_SCALING = 4,
        FFMS_ERROR_DECODING = 5,
        FFMS_ERROR_SEEKING = 6,
        FFMS_ERROR_PARSER = 7,
        FFMS_ERROR_TRACK = 8,
        FFMS_ERROR_WAVE_WRITER = 9,
        FFMS_ERROR_CANCELLED = 10,
        FFMS_ERROR_RESAMPLING = 11,
        FFMS_ERROR_UNKNOWN = 20,
        FFMS_ERROR_UNSUPPORTED = 21,
        FFMS_ERROR_FILE_READ = 22,
        FFMS_ERROR_FILE_WRITE = 23,
        FFMS_ERROR_NO_FILE = 24,
        FFMS_ERROR_VERSION = 25,
        FFMS_ERROR_ALLOCATION_FAILED = 26,
        FFMS_ERROR_INVALID_ARGUMENT = 27,
        FFMS_ERROR_CODEC = 28,
        FFMS_ERROR_NOT_AVAILABLE = 29,
        FFMS_ERROR_FILE_MISMATCH = 30,
        FFMS_ERROR_USER = 31,
    }

    /// <summary>
    /// Passed as the int ErrorHandling argument of the indexing calls, and returned already typed
    /// by FFMS_GetErrorHandling.
    /// </summary>
    public enum FFMS_IndexErrorHandling
    {
        FFMS_IEH_ABORT = 0,         /* abort operation */
        FFMS_IEH_CLEAR_TRACK = 1,
        FFMS_IEH_STOP_TRACK = 2,    /* stop indexing this track but keep already indexed data */
        FFMS_IEH_IGNORE = 3,      /* ignore the error and continue indexing */
    }

    /// <summary>
    /// Members after UNKNOWN take implicit values: VIDEO 0, AUDIO 1, DATA 2, SUBTITLE 3, ATTACHMENT
    /// 4. Inserting a member in the middle would renumber the rest and break the match with the int
    /// TrackType values exchanged with native code.
    /// </summary>
    public enum FFMS_TrackType
    {
        FFMS_TYPE_UNKNOWN = -1,
        FFMS_TYPE_VIDEO,
        FFMS_TYPE_AUDIO,
        FFMS_TYPE_DATA,
        FFMS_TYPE_SUBTITLE,
        FFMS_TYPE_ATTACHMENT
    }

    /// <summary>
    /// The DelayMode parameters of FFMS_CreateAudioSource and FFMS_CreateAudioSource2 are int,
    /// which lets them carry a non-negative track number such as 2 that has no member here.
    /// </summary>
    public enum FFMS_AudioDelayModes
    {
        FFMS_DELAY_NO_SHIFT = -3,          /* Don't shift timestamps at all           */
        FFMS_DELAY_TIME_ZERO = -2,          /* Shift to zero                           */
        FFMS_DELAY_FIRST_VIDEO_TRACK = -1,  /* Shift; first video track with >=0 delay */
                                            /* Non-negative values indicate track number to pull offset from */
    }

    /// <summary>
    /// Flags combine with bitwise OR into the int CPUFeatures argument of FFMS_Init; for example
    /// MMX | SSE2 is 0x01 | 0x20 = 0x21.
    /// </summary>
    [Flags]
    public enum FFMS_CPUFeatures
    {
        FFMS_CPU_CAPS_MMX = 0x01,
        FFMS_CPU_CAPS_MMX2 = 0x02,
        FFMS_CPU_CAPS_3DNOW = 0x04,
        FFMS_CPU_CAPS_ALTIVEC = 0x08,
        FFMS_CPU_CAPS_BFIN = 0x10,
        FFMS_CPU_CAPS_SSE2 = 0x20
    }
    enum FFMS_AudioGapFillModes
    {
        FFMS_GAP_FILL_AUTO = -1,
        FFMS_GAP_FILL_DISABLED = 0,
        FFMS_GAP_FILL_ENABLED = -1
    }
    /// <summary>
    /// Implicit members continue from the previous value: RGB 0, BT709 1, UNSPECIFIED 2, then FCC
    /// restarts at 4, so BT470BG is 5, SMPTE170M 6, SMPTE240M 7, YCOCG 8, BT2020_NCL 9 and
    /// BT2020_CL 10, while 3 has no member. The int ColorSpace field of FFMS_Frame and the
    /// ColorSpace argument of FFMS_SetInputFormatV carry these numbers.
    /// </summary>
    public enum FFMS_ColorSpaces
    {
        FFMS_CS_RGB = 0, /* order of coefficients is actually GBR, also IEC 61966-2-1 (sRGB), YZX and ST 428-1 */
        FFMS_CS_BT709, /* also ITU-R BT1361 / IEC 61966-2-4 / SMPTE RP177 Annex B */
        FFMS_CS_UNSPECIFIED,
        FFMS_CS_FCC = 4,
        FFMS_CS_BT470BG, /* also ITU-R BT601-6 625 / ITU-R BT1358 625 / ITU-R BT1700 625 PAL & SECAM */
        FFMS_CS_SMPTE170M, /* also ITU-R BT601-6 525 / ITU-R BT1358 525 / ITU-R BT1700 NTSC */
        FFMS_CS_SMPTE240M,
        FFMS_CS_YCOCG,
        FFMS_CS_BT2020_NCL, /* ITU-R BT2020 non-constant luminance system */
        FFMS_CS_BT2020_CL, /* ITU-R BT2020 constant luminance system */
    }
    /// <summary>
    /// UNSPECIFIED is 0, MPEG 1 and JPEG 2. Tracing the formulas beside them, 8-bit samples give
    /// 219 * 2^0 = 219 steps for MPEG and 2^8 - 1 = 255 for JPEG, while 10-bit samples give 219 * 4
    /// = 876 against 1023.
    /// </summary>
    public enum FFMS_ColorRanges
    {
        FFMS_CR_UNSPECIFIED = 0,
        FFMS_CR_MPEG, /* 219 * 2^(n-8) "TV.601" */
        FFMS_CR_JPEG /* 2^n-1 "PC.601" */
    }
    /// <summary>
    /// Every value is explicit, so these match the int ColorPrimaries field of FFMS_Frame by
    /// number, not by position.
    /// </summary>
    public enum FFMS_ColorPrimaries
    {
        FFMS_PRI_RESERVED0 = 0,
        FFMS_PRI_BT709 = 1, /* also ITU-R BT1361 / IEC 61966-2-4 / SMPTE RP177 Annex B */
        FFMS_PRI_UNSPECIFIED = 2,
        FFMS_PRI_RESERVED = 3,
        FFMS_PRI_BT470M = 4, /* also FCC Title 47 Code of Federal Regulations 73.682 (a)(20) */
        FFMS_PRI_BT470BG = 5, /* also ITU-R BT601-6 625 / ITU-R BT1358 625 / ITU-R BT1700 625 PAL & SECAM */
        FFMS_PRI_SMPTE170M = 6, /* also ITU-R BT601-6 525 / ITU-R BT1358 525 / ITU-R BT1700 NTSC */
        FFMS_PRI_SMPTE240M = 7, /* functionally identical to above */
        FFMS_PRI_FILM = 8,
        FFMS_PRI_BT2020 = 9
    }
    /// <summary>
    /// Explicit values 0 through 15, compared against the int TransferCharateristics field of
    /// FFMS_Frame.
    /// </summary>
    public enum FFMS_TransferCharacteristic
    {
        FFMS_TRC_RESERVED0 = 0,
        FFMS_TRC_BT709 = 1, /* also ITU-R BT601-6 525 or 625 / ITU-R BT1358 525 or 625 / ITU-R BT1700 NTSC */
        FFMS_TRC_UNSPECIFIED = 2,
        FFMS_TRC_RESERVED = 3,
        FFMS_TRC_GAMMA22 = 4, /* also ITU-R BT470M / ITU-R BT1700 625 PAL & SECAM */
        FFMS_TRC_GAMMA28 = 5, /* also ITU-R BT470BG */
        FFMS_TRC_SMPTE170M = 6, /* also ITU-R BT601-6 525 or 625 / ITU-R BT1358 525 or 625 / ITU-R BT1700 NTSC */
        FFMS_TRC_SMPTE240M = 7,
        FFMS_TRC_LINEAR = 8, /* "Linear transfer characteristics" */
        FFMS_TRC_LOG = 9, /* "Logarithmic transfer characteristic (100:1 range)" */
        FFMS_TRC_LOG_SQRT = 10, /* "Logarithmic transfer characteristic (100 * Sqrt(10) : 1 range)" */
        FFMS_TRC_IEC61966_2_4 = 11, /* IEC 61966-2-4 */
        FFMS_TRC_BT1361_ECG = 12, /* ITU-R BT1361 Extended Colour Gamut */
        FFMS_TRC_IEC61966_2_1 = 13, /* IEC 61966-2-1 (sRGB or sYCC) */
        FFMS_TRC_BT2020_10 = 14, /* ITU-R BT2020 for 10-bit system */
        FFMS_TRC_BT2020_12 = 15 /* ITU-R BT2020 for 12-bit system */
    }
    /// <summary>
    /// Not public; its values are for comparing with the int Stereo3DType field of
    /// FFMS_VideoProperties, where 0 is the 2D case.
    /// </summary>
    enum FFMS_Stereo3DType
    {
        FFMS_S3D_TYPE_2D = 0,
        FFMS_S3D_TYPE_SIDEBYSIDE = 1,
        FFMS_S3D_TYPE_TOPBOTTOM = 2,
        FFMS_S3D_TYPE_FRAMESEQUENCE = 3,
        FFMS_S3D_TYPE_CHECKERBOARD = 4,
        FFMS_S3D_TYPE_SIDEBYSIDE_QUINCUNX = 5,
        FFMS_S3D_TYPE_LINES = 6,
        FFMS_S3D_TYPE_COLUMNS = 7
    }
    /// <summary>
    /// A single bit, 1 &lt;&lt; 0 = 1, tested against the int Stereo3DFlags field with a bitwise
    /// AND.
    /// </summary>
    enum FFMS_Stereo3DFlags
    {
        FFMS_S3D_FLAGS_INVERT = 1 << 0
    }
    /// <summary>
    /// Implicit values run from UNSPECIFIED 0 through LEFT 1, CENTER 2, TOPLEFT 3, TOP 4 and
    /// BOTTOMLEFT 5 to BOTTOM 6, for the int ChromaLocation field of FFMS_Frame.
    /// </summary>
    enum FFMS_ChromaLocations
    {
        FFMS_LOC_UNSPECIFIED = 0,
        FFMS_LOC_LEFT,
        FFMS_LOC_CENTER,
        FFMS_LOC_TOPLEFT,
        FFMS_LOC_TOP,
        FFMS_LOC_BOTTOMLEFT,
        FFMS_LOC_BOTTOM
    }
    /// <summary>
    /// U8 is 0, S16 1, S32 2, FLT 3 and DBL 4. FFMS_AudioProperties stores this value as a plain
    /// int, while FFMS_ResampleOptions stores the enum itself; both take four bytes because the
    /// enum's underlying type is int.
    /// </summary>
    public enum FFMS_SampleFormat
    {
        FFMS_FMT_U8,
        FFMS_FMT_S16,
        FFMS_FMT_S32,
        FFMS_FMT_FLT,
        FFMS_FMT_DBL,
    }
    /// <summary>
    /// Bits combine with OR into the long ChannelLayout fields. FRONT_LEFT | FRONT_RIGHT is 0x3,
    /// and adding FRONT_CENTER, LOW_FREQUENCY, BACK_LEFT and BACK_RIGHT gives 0x3F. Bits 18 through
    /// 28 have no member. The enum is int-based, so a value is widened to long when it is stored
    /// into ChannelLayout.
    /// </summary>
    [Flags]
    public enum FFMS_AudioChannel
    {
        FFMS_CH_FRONT_LEFT = 0x00000001,
        FFMS_CH_FRONT_RIGHT = 0x00000002,
        FFMS_CH_FRONT_CENTER = 0x00000004,
        FFMS_CH_LOW_FREQUENCY = 0x00000008,
        FFMS_CH_BACK_LEFT = 0x00000010,
        FFMS_CH_BACK_RIGHT = 0x00000020,
        FFMS_CH_FRONT_LEFT_OF_CENTER = 0x00000040,
        FFMS_CH_FRONT_RIGHT_OF_CENTER = 0x00000080,
        FFMS_CH_BACK_CENTER = 0x00000100,
        FFMS_CH_SIDE_LEFT = 0x00000200,
        FFMS_CH_SIDE_RIGHT = 0x00000400,
        FFMS_CH_TOP_CENTER = 0x00000800,
        FFMS_CH_TOP_FRONT_LEFT = 0x00001000,
        FFMS_CH_TOP_FRONT_CENTER = 0x00002000,
        FFMS_CH_TOP_FRONT_RIGHT = 0x00004000,
        FFMS_CH_TOP_BACK_LEFT = 0x00008000,
        FFMS_CH_TOP_BACK_CENTER = 0x00010000,
        FFMS_CH_TOP_BACK_RIGHT = 0x00020000,
        FFMS_CH_STEREO_LEFT = 0x20000000,
        FFMS_CH_STEREO_RIGHT = 0x40000000
    }
    /// <summary>
    /// This enum and the three after it use implicit values from 0 and are stored as enum fields
    /// inside FFMS_ResampleOptions, so the member order fixes the numbers native code receives.
    /// </summary>
    public enum FFMS_MixingCoefficientType
    {
        FFMS_MIXING_COEFFICIENT_Q8,
        FFMS_MIXING_COEFFICIENT_Q15,
        FFMS_MIXING_COEFFICIENT_FLT
    }
    public enum FFMS_MatrixEncoding
    {
        FFMS_MATRIX_ENCODING_NONE,
        FFMS_MATRIX_ENCODING_DOBLY,
        FFMS_MATRIX_ENCODING_PRO_LOGIC_II,
        FFMS_MATRIX_ENCODING_PRO_LOGIC_IIX,
        FFMS_MATRIX_ENCODING_PRO_LOGIC_IIZ,
        FFMS_MATRIX_ENCODING_DOLBY_EX,
        FFMS_MATRIX_ENCODING_DOLBY_HEADPHONE
    }
    public enum FFMS_ResampleFilterType
    {
        FFMS_RESAMPLE_FILTER_CUBIC,
        FFMS_RESAMPLE_FILTER_SINC,
        FFMS_RESAMPLE_FILTER_KAISER
    }
    public enum FFMS_AudioDitherMethod
    {
        FFMS_RESAMPLE_DITHER_NONE,
        FFMS_RESAMPLE_DITHER_RECTANGULAR,
        FFMS_RESAMPLE_DITHER_TRIANGULAR,
        FFMS_RESAMPLE_DITHER_TRIANGULAR_HIGHPASS,
        FFMS_RESAMPLE_DITHER_TRIANGULAR_NOISESHAPING,
    }
    /// <summary>
    /// Powers of two up to 0x0400, passed as the int Resizer argument of FFMS_SetOutputFormatV2;
    /// BICUBIC, for example, sends 4.
    /// </summary>
    [Flags]
    public enum FFMS_Resizers
    {
        FFMS_RESIZER_FAST_BILINEAR = 0x0001,
        FFMS_RESIZER_BILINEAR = 0x0002,
        FFMS_RESIZER_BICUBIC = 0x0004,
        FFMS_RESIZER_X = 0x0008,
        FFMS_RESIZER_POINT = 0x0010,
        FFMS_RESIZER_AREA = 0x0020,
        FFMS_RESIZER_BICUBLIN = 0x0040,
        FFMS_RESIZER_GAUSS = 0x0080,
        FFMS_RESIZER_SINC = 0x0100,
        FFMS_RESIZER_LANCZOS = 0x0200,
        FFMS_RESIZER_SPLINE = 0x0400
    }
    /// <summary>
    /// DEFAULT is 0, the empty mask. FFMS_GetPresentSources and FFMS_GetEnabledSources return an
    /// int mask of these bits, so 0x03 means LAVF and MATROSKA. The Demuxer argument of
    /// FFMS_CreateIndexerWithDemuxer also takes one of these values.
    /// </summary>
    [Flags]
    public enum FFMS_Sources
    {
        FFMS_SOURCE_DEFAULT = 0x00,
        FFMS_SOURCE_LAVF = 0x01,
        FFMS_SOURCE_MATROSKA = 0x02,
        FFMS_SOURCE_HAALIMPEG = 0x04,
        FFMS_SOURCE_HAALIOGG = 0x08,
    }
    /// <summary>
    /// Levels step by 8 from PANIC 0 to TRACE 56, with QUIET below them at -8; FFMS_SetLogLevel and
    /// FFMS_GetLogLevel exchange them as int.
    /// </summary>
    public enum FFMS_LogLevels
    {
        FFMS_LOG_QUIET = -8,
        FFMS_LOG_PANIC = 0,
        FFMS_LOG_FATAL = 8,
        FFMS_LOG_ERROR = 16,
        FFMS_LOG_WARNING = 24,
        FFMS_LOG_INFO = 32,
        FFMS_LOG_VERBOSE = 40,
        FFMS_LOG_DEBUG = 48,
        FFMS_LOG_TRACE = 56
    }
    #endregion

    #region FFMS2 structs

    /// <summary>
    /// Two 64-bit fields read through the pointer that FFMS_GetTimeBase returns for a track.
    /// </summary>
    public struct FFMS_TrackTimeBase
    {
        public long Num;  /**< numerator of frame duration in seconds   */
        public long Den;  /**< denominator of frame duration in seconds */
    }
    /// <summary>
    /// Key and Value point to null-terminated byte strings. FFMS_CreateIndexer2 takes a pointer to
    /// the first of NumOptions consecutive entries, so the entries and their strings must stay at
    /// fixed addresses for that call.
    /// </summary>
    public struct FFMS_KeyValuePair
    {
        public sbyte* Key;
        public sbyte* Value;
    }
    /// <summary>
    /// Read through the pointer that FFMS_GetFrameInfo returns. RepeatPict and KeyFrame are int to
    /// keep the four-byte native size; a C# bool field would take one byte and shift OriginalPTS.
    /// </summary>
    public struct FFMS_FrameInfo
    {
        public long PTS;
        public int RepeatPict;
        public int KeyFrame;
        public long OriginalPTS;
    }

    /// <summary>
    /// Passed by ref to every import below that has an ErrorInfo parameter. Buffer points at room
    /// for the message text and BufferSize gives its length in bytes; ErrorType and SubType report
    /// the category.
    /// </summary>
    public struct FFMS_ErrorInfo
    {
        public FFMS_Errors ErrorType;
        public FFMS_Errors SubType;
        public int BufferSize;
        public sbyte* Buffer;
    }
    /// <summary>
    /// Mirrors a native array of four byte pointers with four separate fields, because C#
    /// fixed-size buffers cannot hold pointer types. Sequential layout puts the fields back to
    /// back, so the struct has that array's size and offsets.
    /// </summary>
    public struct ArrayWrapper_BytePtr4
    {
        public byte* I0;
        public byte* I1;
        public byte* I2;
        public byte* I3;

        public const sbyte Length = 4;

        /// <summary>
        /// Maps indexes 0 through 3 to I0 through I3; any other index, such as 4 or -1, throws
        /// ArgumentOutOfRangeException in both get and set.
        /// </summary>
        public byte* this[sbyte idx]
        {
            readonly get
            {
                return idx switch
                {
                    0 => I0,
                    1 => I1,
                    2 => I2,
                    3 => I3,
                    _ => throw new ArgumentOutOfRangeException(),
                };
            }

            set
            {
                switch (idx)
                {
                    case 0:
                        I0 = value; break;
                    case 1:
                        I1 = value; break;
                    case 2:
                        I2 = value; break;
                    case 3:
                        I3 = value; break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Treats I0 through I3 as four consecutive pointer-sized integers, which depends on the
        /// fields staying adjacent and in this order.
        /// </summary>
        public Span<nint> GetPinnableReference()
        {
            fixed (byte** ptr = &I0)
            { return new Span<nint>(ptr, 4); }
        }
    }
    /// <summary>
    /// Read through the pointer that FFMS_GetFrame or FFMS_GetFrameByTime returns, so field order
    /// and sizes must match the native struct exactly; adding, removing or reordering a field
    /// shifts every later offset. Data[i] and Linesize[i] go together: plane i starts at Data[i],
    /// and its rows are Linesize[i] bytes apart.
    /// </summary>
    public struct FFMS_Frame
    {
        public ArrayWrapper_BytePtr4 Data;
        /// <summary>
        /// A fixed buffer keeps the four ints inline, as in the native struct, instead of holding a
        /// reference to a separate managed array.
        /// </summary>
        public fixed int Linesize[4];
        public int EncodedWidth;
        public int EncodedHeight;
        public int EncodedPixelFormat;
        public int ScaledWidth;
        public int ScaledHeight;
        public int ConvertedPixelFormat;
        public int KeyFrame;
        public int RepeatPict;
        public int InterlacedFrame;
        public int TopFieldFirst;
        /// <summary>
        /// A single signed byte between int fields; sequential layout pads after it so that
        /// ColorSpace starts on a four-byte boundary, as C struct alignment does.
        /// </summary>
        public sbyte PictType;
        /// <summary>
        /// ColorSpace through ChromaLocation hold raw numbers from the color enums above; cast them
        /// to those enums to compare.
        /// </summary>
        public int ColorSpace;
        public int ColorRange;
        public int ColorPrimaries;
        public int TransferCharateristics;
        public int ChromaLocation;
        public int HasMasteringDisplayPrimaries;
        /// <summary>
        /// Fixed buffers of three inline doubles each, one x and one y value per primary.
        /// </summary>
        public fixed double MasteringDisplayPrimariesX[3];
        public fixed double MasteringDisplayPrimariesY[3];
        public double MasteringDisplayWhitePointX;
        public double MasteringDisplayWhitePointY;
        public int HasMasteringDisplayLuminance;
        public double MasteringDisplayMinLuminance;
        public double MasteringDisplayMaxLuminance;
        public int HasContentLightLevel;
        public uint ContentLightLevelMax;
        public uint ContentLightLevelAverage;
        /// <summary>
        /// Pairs with DolbyVisionRPUSize, the number of bytes to read from this pointer.
        /// </summary>
        public byte* DolbyVisionRPU;
        public int DolbyVisionRPUSize;
    }

    /// <summary>
    /// Read through the pointer from FFMS_GetVideoProperties, so the same layout rule applies. The
    /// frame rate is FPSNumerator / FPSDenominator, for example 30000 / 1001 ≈ 29.97. Declaration
    /// order, not naming, decides the offsets, so FPSDenominator must stay before FPSNumerator.
    /// </summary>
    public struct FFMS_VideoProperties
{
    public int FPSDenominator;
    public int FPSNumerator;
    public int RFFDenominator;
    public int RFFNumerator;
    public int NumFrames;
    public int SARNum;
    public int SARDen;
    public int CropTop;
    public int CropBottom;
    public int CropLeft;
    public int CropRight;
    public int TopFieldFirst;
    /// <summary>
    /// Marked obsolete but kept, because removing ColorSpace or ColorRange would move FirstTime and
    /// every later field to the wrong offset.
    /// </summary>
    [Obsolete]
    public int ColorSpace;
    [Obsolete]
    public int ColorRange;
    public double FirstTime;
    public double LastTime;
    public int Rotation;
    public int Stereo3DType;
    public int Stereo3DFlags;
    public double LastEndTime;
    public int HasMasteringDisplayPrimaries;
    public fixed double MasteringDisplayPrimariesX[3];
    public fixed double MasteringDisplayPrimariesY[3];
    public double MasteringDisplayWhitePointX;
    public double MasteringDisplayWhitePointY;
    public int HasMasteringDisplayLuminance;
    public double MasteringDisplayMinLuminance;
    public double MasteringDisplayMaxLuminance;
    public int HasContentLightLevel;
    public uint ContentLightLevelMax;
    public int ContentLightLevelAverage;
    public int Flip;
}

    /// <summary>
    /// Read through the pointer from FFMS_GetAudioProperties. NumSamples is long, so counts above
    /// int.MaxValue fit; at 48000 samples per second that limit is passed after about 12.4 hours.
    /// </summary>
    public struct FFMS_AudioProperties
    {
        public int SampleFormat;  // sample format
        public int SampleRate;         // sample rate
        public int BitsPerSample;      // bits per sample
        public int Channels;           // number of channels
        public long ChannelLayout;        // channel layout - bitmask of FFMS_CH_* constants
        public long NumSamples;           // total number of (resampled) samples
        public double FirstTime;        // timestamp of the first sample
        public double LastTime;         // timestamp of the last sample
        public double LastEndTime;      // when the last sample will stop being displayed (last sample's audio duration added to last sample's PTS)
    }
    #endregion

    #region FFMS2 classes

    /// <summary>
    /// Obtained from FFMS_CreateResampleOptions for a given audio source, edited in place through
    /// that pointer, applied with FFMS_SetOutputFormatA and released with
    /// FFMS_DestroyResampleOptions. Native code reads it through the pointer, so its layout must
    /// match the native struct.
    /// </summary>
    public struct FFMS_ResampleOptions
    {
        public long ChannelLayout;        // output channel layout - FFMS_CH_* constants
        public FFMS_SampleFormat SampleFormat;   // ditto sample format - FFMS_FMT_* constants
        public int SampleRate;         // ditto - sample rate

        // Mixing options
        public FFMS_MixingCoefficientType MixingCoefficientType;
        public double CenterMixLevel;
        public double SurroundMixLevel;
        public double LFEMixLevel;
        /// <summary>
        /// Normalize, ForceResample and LinearInterpolation are int flags matching native int
        /// fields; zero or nonzero values cross the boundary, not C# bool.
        /// </summary>
        public int Normalize;

        // Resampling options
        public int ForceResample;
        public int ResampleFilterSize;
        public int ResamplePhaseShift;
        public int LinearInterpolation;
        public double CutoffFrequencyRatio;
        public FFMS_MatrixEncoding MatrixedStereoEncoding;
        public FFMS_ResampleFilterType FilterType;
        public int KaiserBeta;
        public FFMS_AudioDitherMethod DitherMethod;
    }

    #endregion

    #region FFMS2 functions

    /// <summary>
    /// Every import here uses Cdecl and ExactSpelling, so the entry name must match the exported
    /// symbol exactly, with no A or W suffix probing. CharSet.Ansi affects only string and
    /// StringBuilder parameters without their own MarshalAs; the path strings marked LPUTF8Str are
    /// sent as UTF-8. UseUTF8Paths is an int flag.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_Init", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_Init(int CPUFeatures, int UseUTF8Paths);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_Deinit", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_Deinit(int CPUFeatures, int UseUTF8Paths);

    /// <summary>
    /// Returns the version packed into one int; Initialize logs it as a decimal number.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetVersion", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetVersion();

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetLogLevel", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetLogLevel();

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_SetLogLevel", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_SetLogLevel(int Level);

    /// <summary>
    /// Track is a number from the index lookups below, and SeekMode is an FFMS_SeekMode cast to
    /// int. The returned FFMS_VideoSource pointer is the handle that every video call takes until
    /// FFMS_DestroyVideoSource.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_CreateVideoSource", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_VideoSource* FFMS_CreateVideoSource([MarshalAs(UnmanagedType.LPUTF8Str)] string SourceFile, int Track, FFMS_Index* Index, int Threads, int SeekMode, ref FFMS_ErrorInfo ErrorInfo);

    /// <summary>
    /// Unlike the video call, SourceFile here is a raw sbyte pointer, so the caller supplies
    /// null-terminated bytes and keeps them at a fixed address for the call.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_CreateAudioSource", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_AudioSource* FFMS_CreateAudioSource(sbyte* SourceFile, int Track, FFMS_Index* Index, int DelayMode, ref FFMS_ErrorInfo ErrorInfo);

    /// <summary>
    /// Adds fillGaps, an int for FFMS_AudioGapFillModes values, and a double DrcScale to the
    /// arguments of FFMS_CreateAudioSource.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_CreateAudioSource2", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_AudioSource* FFMS_CreateAudioSource2(sbyte* SourceFile, int Track, FFMS_Index* Index, int DelayMode, int fillGaps, double DrcScale, ref FFMS_ErrorInfo ErrorInfo);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_DestroyVideoSource", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_DestroyVideoSource(FFMS_VideoSource* V);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_DestroyAudioSource", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_DestroyAudioSource(FFMS_AudioSource* A);

    /// <summary>
    /// The returned pointer comes from V, so do not keep it past FFMS_DestroyVideoSource on that
    /// source; the same holds for the audio call below.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetVideoProperties", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_VideoProperties* FFMS_GetVideoProperties(FFMS_VideoSource* V);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetAudioProperties", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_AudioProperties* FFMS_GetAudioProperties(FFMS_AudioSource* A);

    /// <summary>
    /// n selects a frame by number, while FFMS_GetFrameByTime selects one by a double time; both
    /// return a pointer that is read with the FFMS_Frame layout.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetFrame", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_Frame* FFMS_GetFrame(FFMS_VideoSource* V, int n, ref FFMS_ErrorInfo ErrorInfo);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetFrameByTime", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_Frame* FFMS_GetFrameByTime(FFMS_VideoSource* V, double Time, ref FFMS_ErrorInfo ErrorInfo);

    /// <summary>
    /// Buf has no length argument, so it must already hold room for Count samples in the output
    /// format. Start and Count are long sample positions on the same scale as
    /// FFMS_AudioProperties.NumSamples.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetAudio", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetAudio(FFMS_AudioSource* A, void* Buf, long Start, long Count, ref FFMS_ErrorInfo ErrorInfo);

    /// <summary>
    /// TargetFormats has no count argument, so the int list must carry its own end marker in the
    /// form native code expects; the pixel format numbers can come from FFMS_GetPixFmt. Width and
    /// Height give the scaled size, and Resizer takes an FFMS_Resizers value.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_SetOutputFormatV2", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_SetOutputFormatV2(FFMS_VideoSource* V, int* TargetFormats, int Width, int Height, int Resizer, ref FFMS_ErrorInfo ErrorInfo);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_ResetOutputFormatV", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_ResetOutputFormatV(FFMS_VideoSource* V);

    /// <summary>
    /// ColorSpace and ColorRange take FFMS_ColorSpaces and FFMS_ColorRanges values as int;
    /// FFMS_ResetInputFormatV is its counterpart without arguments.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_SetInputFormatV", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_SetInputFormatV(FFMS_VideoSource* V, int ColorSpace, int ColorRange, int Format, ref FFMS_ErrorInfo ErrorInfo);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_ResetInputFormatV", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_ResetInputFormatV(FFMS_VideoSource* V);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_CreateResampleOptions", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_ResampleOptions* FFMS_CreateResampleOptions(FFMS_AudioSource* A);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_SetOutputFormatA", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_SetOutputFormatA(FFMS_AudioSource* A, FFMS_ResampleOptions* options, ref FFMS_ErrorInfo ErrorInfo);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_DestroyResampleOptions", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_DestroyResampleOptions(FFMS_ResampleOptions* options);

    /// <summary>
    /// Releases an index from FFMS_DoIndexing2, FFMS_ReadIndex or the obsolete FFMS_MakeIndex and
    /// FFMS_DoIndexing.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_DestroyIndex", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_DestroyIndex(FFMS_Index* Index);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetSourceType", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetSourceType(FFMS_Index* Index);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetSourceTypeI", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetSourceTypeI(FFMS_Indexer* Indexer);

    /// <summary>
    /// TrackType is an FFMS_TrackType cast to int, for example 0 for video. The int result is the
    /// kind of value that FFMS_CreateVideoSource and FFMS_CreateAudioSource take as Track.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetFirstTrackOfType", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetFirstTrackOfType(FFMS_Index* Index, int TrackType, ref FFMS_ErrorInfo ErrorInfo);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetFirstIndexedTrackOfType", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetFirstIndexedTrackOfType(FFMS_Index* Index, int TrackType, ref FFMS_ErrorInfo ErrorInfo);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetNumTracks", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetNumTracks(FFMS_Index* Index);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetNumTracksI", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetNumTracksI(FFMS_Indexer* Indexer);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetTrackType", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetTrackType(FFMS_Track* T);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetTrackTypeI", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetTrackTypeI(FFMS_Indexer* Indexer, int Track);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetErrorHandling", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_IndexErrorHandling FFMS_GetErrorHandling(FFMS_Index* Index);

    /// <summary>
    /// Returns a raw sbyte pointer instead of string, so the marshaller does not try to free native
    /// memory it does not own; convert the null-terminated bytes on the managed side.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetCodecNameI", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* FFMS_GetCodecNameI(FFMS_Indexer* Indexer, int Track);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetFormatNameI", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* FFMS_GetFormatNameI(FFMS_Indexer* Indexer);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetNumFrames", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetNumFrames(FFMS_Track* T);

    /// <summary>
    /// Frame indexes into the track whose frame count FFMS_GetNumFrames reports.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetFrameInfo", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_FrameInfo* FFMS_GetFrameInfo(FFMS_Track* T, int Frame);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetTrackFromIndex", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_Track* FFMS_GetTrackFromIndex(FFMS_Index* Index, int Track);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetTrackFromVideo", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_Track* FFMS_GetTrackFromVideo(FFMS_VideoSource* V);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetTrackFromAudio", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_Track* FFMS_GetTrackFromAudio(FFMS_AudioSource* A);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetTimeBase", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_TrackTimeBase* FFMS_GetTimeBase(FFMS_Track* T);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_WriteTimecodes", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_WriteTimecodes(FFMS_Track* T, [MarshalAs(UnmanagedType.LPUTF8Str)] string TimecodeFile, ref FFMS_ErrorInfo ErrorInfo);

    /// <summary>
    /// ANC and IC take function pointers as plain nint addresses, so any delegate behind them must
    /// stay reachable while indexing runs.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_MakeIndex", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [Obsolete]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_Index* FFMS_MakeIndex(sbyte* SourceFile, int IndexMask, int DumpMask, nint ANC, void* ANCPrivate, int ErrorHandling, nint IC, void* ICPrivate, ref FFMS_ErrorInfo ErrorInfo);

    /// <summary>
    /// FileName is a StringBuilder filled as an ANSI buffer because of CharSet.Ansi; its capacity
    /// should be at least FNSize so the native side has that much room.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_DefaultAudioFilename", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_DefaultAudioFilename(sbyte* SourceFile, int Track, FFMS_AudioProperties* AP, StringBuilder FileName, int FNSize, void* Private);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_CreateIndexer", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_Indexer* FFMS_CreateIndexer([MarshalAs(UnmanagedType.LPUTF8Str)] string SourceFile, ref FFMS_ErrorInfo ErrorInfo);

    /// <summary>
    /// DemuxerOptions points at NumOptions FFMS_KeyValuePair entries laid out back to back.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_CreateIndexer2", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_Indexer* FFMS_CreateIndexer2([MarshalAs(UnmanagedType.LPUTF8Str)] string SourceFile, FFMS_KeyValuePair* DemuxerOptions, int NumOptions, ref FFMS_ErrorInfo ErrorInfo);

    /// <summary>
    /// Demuxer takes an FFMS_Sources value as int, and SourceFile is a raw null-terminated byte
    /// pointer.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_CreateIndexerWithDemuxer", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_Indexer* FFMS_CreateIndexerWithDemuxer(sbyte* SourceFile, int Demuxer, ref FFMS_ErrorInfo ErrorInfo);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_DoIndexing", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [Obsolete]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_Index* FFMS_DoIndexing(FFMS_Indexer* Indexer, int IndexMask, int DumpMask, nint ANC, void* ANCPrivate, int ErrorHandling, nint IC, void* ICPrivate, ref FFMS_ErrorInfo ErrorInfo);

    /// <summary>
    /// Index and Dump are int flags for one track number; FFMS_TrackTypeIndexSettings takes an
    /// FFMS_TrackType value as int in place of the track number.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_TrackIndexSettings", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_TrackIndexSettings(FFMS_Indexer* Indexer, int Track, int Index, int Dump);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_TrackTypeIndexSettings", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_TrackTypeIndexSettings(FFMS_Indexer* Indexer, int TrackType, int Index, int Dump);

    /// <summary>
    /// The delegate is marshalled to a native function pointer that the indexer holds. The caller
    /// must keep a reference to the delegate until indexing ends, or the garbage collector can
    /// reclaim it and a later callback would run through a dead pointer.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_SetAudioNameCallback", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_SetAudioNameCallback(FFMS_Indexer* Indexer, TAudioNameCallback ANC, void* ANCPrivate);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_SetProgressCallback", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_SetProgressCallback(FFMS_Indexer* Indexer, TIndexCallback IC, void* ICPrivate);

    /// <summary>
    /// Runs indexing on an indexer set up by the calls above; ErrorHandling is an
    /// FFMS_IndexErrorHandling value cast to int.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_DoIndexing2", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_Index* FFMS_DoIndexing2(FFMS_Indexer* Indexer, int ErrorHandling, ref FFMS_ErrorInfo ErrorInfo);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_CancelIndexing", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_CancelIndexing(FFMS_Indexer* Indexer);

    /// <summary>
    /// IndexFile is sent as UTF-8. FFMS_IndexBelongsToFile takes a loaded index and a source path
    /// with the same marshalling.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_ReadIndex", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern FFMS_Index* FFMS_ReadIndex([MarshalAs(UnmanagedType.LPUTF8Str)] string IndexFile, ref FFMS_ErrorInfo ErrorInfo);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_IndexBelongsToFile", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_IndexBelongsToFile(FFMS_Index* Index, [MarshalAs(UnmanagedType.LPUTF8Str)] string SourceFile, ref FFMS_ErrorInfo ErrorInfo);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_WriteIndex", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_WriteIndex([MarshalAs(UnmanagedType.LPUTF8Str)] string IndexFile, FFMS_Index* Index, ref FFMS_ErrorInfo ErrorInfo);

    /// <summary>
    /// BufferPtr receives the address of a native buffer and Size its length in bytes; pass the
    /// same BufferPtr to FFMS_FreeIndexBuffer once the bytes are copied out.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_WriteIndexToBuffer", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_WriteIndexToBuffer(byte** BufferPtr, ulong* Size, FFMS_Index* Index, ref FFMS_ErrorInfo ErrorInfo);

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_FreeIndexBuffer", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FFMS_FreeIndexBuffer(byte** BufferPtr);

    /// <summary>
    /// Looks up a pixel format number by name, for the TargetFormats list of
    /// FFMS_SetOutputFormatV2.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetPixFmt", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetPixFmt([MarshalAs(UnmanagedType.LPUTF8Str)] string Name);

    /// <summary>
    /// Returns an int mask of FFMS_Sources bits, as FFMS_GetEnabledSources does.
    /// </summary>
    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetPresentSources", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetPresentSources();

    [DllImport(FFMS2_DLL_NAME, EntryPoint = "FFMS_GetEnabledSources", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FFMS_GetEnabledSources();

    #endregion
}
