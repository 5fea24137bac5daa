/*
 * Declares the managed bindings for the native UniTransform.dll image-conversion library. Nested
 * enums and structs give the values and memory layouts passed across the boundary, constants give
 * the native result codes, and stdcall P/Invoke declarations expose conversions of raw camera
 * buffers (Bayer raw, mono, packed 12-bit, YUV, RGB) into BGR, mono or separate planes. The
 * conversion entry points take pointers to memory the caller allocates and owns, and every entry
 * point returns a native int status that callers compare against the UNI_RESULT constants. A
 * static constructor tries once to load the DLL and logs a failure instead of throwing. Enum
 * values cross the boundary as uint after a cast.
 */
namespace TelnoRen.Video.Prosilica.GigE.Interop
{
    using System;
    using System.Runtime.InteropServices;
    using TelnoRen.Services.Logging;
    using TelnoRen.Utilities;

    /// <summary>
    /// Has no instance members. Calling any extern method first runs the static constructor and so
    /// attempts the DLL load. Using a const or a nested type does not, because consts are compiled
    /// into the calling code and nested types have their own initialization.
    /// </summary>
    public class UniTransform
    {
        /// <summary>
        /// Only 0 and 2 have names; a raw value of 1 cast to this type has no named member.
        /// </summary>
        public enum E_INPUTPIN_MODES
        {
            E_IPINMODE_OFF,
            E_IPINMODE_TRIGGER = 2
        }

        /// <summary>
        /// Values 3 to 5 and 11 to 254 have no names, and E_OPINMODE_UNKNOWN sits apart at 0xFF
        /// (255).
        /// </summary>
        public enum E_OUTPUTPIN_MODES
        {
            E_OPINMODE_OFF,
            E_OPINMODE_PINSTATE = 1,
            E_OPINMODE_INTENA = 2,
            E_OPINMODE_FRAMEVALID = 6,
            E_OPINMODE_BUSY = 7,
            E_OPINMODE_FOLLOW_IN = 8,
            E_OPINMODE_PWM = 9,
            E_OPINMODE_WAITINGFORTRIGGER = 10,
            E_OPINMODE_UNKNOWN = 0xFF
        }

        /// <summary>
        /// Names come in pairs that share a value: FIXED_SHUTTER and EDGE are both 0,
        /// INTEGRATION_ENABLE and LEVEL are both 1. A switch cannot list both names of a pair as
        /// case labels, because that would be a duplicate case, and ToString returns only one of
        /// them.
        /// </summary>
        public enum E_TRIGGER_MODES
        {
            E_TRIGGERMODE_HW_FIXED_SHUTTER = 0,
            E_TRIGGERMODE_HW_EDGE = 0,
            E_TRIGGERMODE_HW_INTEGRATION_ENABLE = 1,
            E_TRIGGERMODE_HW_LEVEL = 1,
            /// <summary>
            /// BULK is 15, separate from the 0 and 1 pairs above.
            /// </summary>
            E_TRIGGERMODE_HW_BULK = 15
        }

        /// <summary>
        /// Passed across as uint after a cast. E_ALIGNMENT_LAST is 0xFF, well above the two real
        /// values 0 and 1.
        /// </summary>
        public enum E_UNI_ALIGNMENT
        {
            E_ALIGNMENT_MSB,
            E_ALIGNMENT_LSB = 1,
            E_ALIGNMENT_LAST = 0xFF
        }

        /// <summary>
        /// NONE and AUTO are negative while every native parameter that takes a pattern is uint.
        /// Under C#'s default unchecked conversion, E_BP_AUTO cast to uint becomes 4294967295
        /// (0xFFFFFFFF) and E_BP_NONE becomes 4294967294. The 2x2 patterns occupy 0 to 3 and the
        /// second group starts at 0x80.
        /// </summary>
        public enum E_UNI_BAYER_PATTERN
        {
            E_BP_NONE = -2,
            E_BP_AUTO = -1,
            E_BP_RGGB,
            E_BP_GBRG,
            E_BP_GRBG,
            E_BP_BGGR,
            E_BP_CYGM = 0x80,
            E_BP_GMCY = 0x81,
            /// <summary>
            /// Written in decimal, but 130 equals 0x82, so the group 0x80 to 0x83 is contiguous.
            /// </summary>
            E_BP_CYMG = 130,
            E_BP_MGCY = 0x83,
            E_BP_LAST = 0xFF
        }

        /// <summary>
        /// BEGIN and MONO8 share 0, and LAST and COLOR_CODE_END share 0xFF, so a loop from BEGIN to
        /// END includes MONO8 and the 255 marker. Named values form a block 0 to 10 and a block
        /// from 0x80, where 0x83 has no name (MONOB is 130, that is 0x82, and MONO12 is 0x84);
        /// RGBA8 stands alone at 0x8D.
        /// </summary>
        public enum E_UNI_COLOR_CODE
        {
            E_CC_COLOR_CODE_BEGIN,
            E_CC_MONO8 = 0,
            E_CC_YUV411 = 1,
            E_CC_YUV422 = 2,
            E_CC_YUV444 = 3,
            E_CC_RGB8 = 4,
            E_CC_MONO16 = 5,
            E_CC_RGB16 = 6,
            E_CC_SMONO16 = 7,
            E_CC_SRGB16 = 8,
            E_CC_RAW8 = 9,
            E_CC_RAW16 = 10,
            E_CC_MONOR = 0x80,
            E_CC_MONOG = 0x81,
            /// <summary>
            /// 130 is 0x82, the third entry of the 0x80 block.
            /// </summary>
            E_CC_MONOB = 130,
            E_CC_MONO12 = 0x84,
            E_CC_RGB12 = 0x85,
            E_CC_SMONO12 = 0x86,
            E_CC_SRGB12 = 0x87,
            E_CC_RAW12 = 0x88,
            E_CC_RGBA8 = 0x8D,
            E_CC_LAST = 0xFF,
            E_CC_COLOR_CODE_END = 0xFF
        }

        /// <summary>
        /// Passed across as uint; only 0 and 1 are real byte orders, and 0xFF is the LAST marker.
        /// </summary>
        public enum E_UNI_ENDIANNESS
        {
            E_ENDIANNESS_LITTLE,
            E_ENDIANNESS_BIG = 1,
            E_ENDIANNESS_LAST = 0xFF
        }

        /// <summary>
        /// HORIZONTAL is an alias of LEFT_RIGHT (1) and VERTICAL is an alias of TOP_DOWN (2). BOTH
        /// is 3, which equals HORIZONTAL | VERTICAL. This value is cast to uint for the eFlipMode
        /// parameter of UIT_Flip.
        /// </summary>
        public enum E_UNI_FLIP_MODE
        {
            E_FLIP_MODE_NONE = 0,
            E_FLIP_MODE_LEFT_RIGHT = 1,
            E_FLIP_MODE_HORIZONTAL = 1,
            E_FLIP_MODE_TOP_DOWN = 2,
            E_FLIP_MODE_VERTICAL = 2,
            E_FLIP_MODE_BOTH = 3
        }

        /// <summary>
        /// FIREWIRE is 0 and GIGE is 1; 0xFF is the LAST marker.
        /// </summary>
        public enum E_UNI_INTERFACE
        {
            E_INTF_FIREWIRE,
            E_INTF_GIGE = 1,
            E_INTF_LAST = 0xFF
        }

        /// <summary>
        /// Each value is a separate bit, so modes can be ORed into one mask; for example PERSISTENT
        /// | AUTO_IP is 5. The type carries no Flags attribute, so ToString of such a mask prints
        /// the number.
        /// </summary>
        public enum E_UNI_IP_CONFIGURATION_MODE
        {
            E_IPCM_PERSISTENT = 1,
            E_IPCM_DHCP = 2,
            E_IPCM_AUTO_IP = 4
        }

        /// <summary>
        /// Contiguous values 0 to 8, with no gaps and no LAST marker.
        /// </summary>
        public enum E_UNI_LICENSE_TYPE
        {
            E_LT_NOLICENSE,
            E_LT_CARDGUID = 1,
            E_LT_HARDDISK = 2,
            E_LT_ETHERNET = 3,
            E_LT_VENDOR = 4,
            E_LT_DATELIMITED = 5,
            E_LT_DEVICE = 6,
            E_LT_FRAMELIMITED = 7,
            E_LT_NOTLIMITED = 8
        }

        /// <summary>
        /// Cast to uint for the nRopMode parameter of UIT_ResampleScanlines and
        /// UIT_ResampleScanlinesEx.
        /// </summary>
        public enum E_UNI_ROPMODE
        {
            E_ROP_SRCCPY,
            E_ROP_LININTERPOL = 1
        }

        /// <summary>
        /// USE_GUID_FIRMWARE is 0x81, that is 0x80 | USE_GUID, so a test (mode &amp; 1) != 0 is
        /// true for both GUID modes.
        /// </summary>
        public enum E_UNI_SETTINGS_SELECT_MODE
        {
            E_SSM_USE_TYPE,
            E_SSM_USE_GUID = 1,
            E_SSM_USE_GUID_FIRMWARE = 0x81
        }

        /// <summary>
        /// Cast to uint for the eImageFormat parameters of the *ImageTransform calls. E_SIF_LAST is
        /// 8, one past BGR48, so it equals the number of real formats (0 to 7).
        /// </summary>
        public enum E_UNI_SIMPLE_IMAGE_FORMAT
        {
            E_SIF_MONO8_REC601,
            E_SIF_BGR24 = 1,
            E_SIF_BGRA32 = 2,
            E_SIF_MONO8_REC709 = 3,
            E_SIF_UYVY = 4,
            E_SIF_MONO16_REC601 = 5,
            E_SIF_MONO16_REC709 = 6,
            E_SIF_BGR48 = 7,
            E_SIF_LAST = 8
        }

        /// <summary>
        /// Cast to uint for the eSISType parameter of UIT_GetSIS; 0 means not present.
        /// </summary>
        public enum E_UNI_SIS_TYPE
        {
            E_SIS_NOT_PRESENT,
            E_SIS_MARLIN = 1,
            E_SIS_PIKE = 2
        }

        /// <summary>
        /// Sequential, ANSI layout. Each field is a raw pointer to one image plane, in the order
        /// red, green, blue, Y.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct ImageAsMultiPlanes
        {
            public IntPtr pImageRed;
            public IntPtr pImageGreen;
            public IntPtr pImageBlue;
            public IntPtr pImageY;
        }

        /// <summary>
        /// Two bytes plus a word whose low two nibbles are read by the properties below.
        /// </summary>
        public struct S_12BIT_2PACKED
        {
            public byte m_nVal8_1;
            public uint bitvector1;
            public byte m_nVal8_2;
            public uint m_nVal8_1Low
            {
                get
                {
                    // Keeps the low 4 bits; for example, bitvector1 = 0xA5 gives 5.
                    return (this.bitvector1 & 15);
                }
                set
                {
                    this.bitvector1 = value | this.bitvector1;
                }
            }
            public uint m_nVal8_2Low
            {
                get
                {
                    // Masks bits 4 to 7, then divides by 16 to shift them down; for example, 0xA5
                    // & 0xF0 is 0xA0, and 0xA0 / 16 is 10.
                    return ((this.bitvector1 & 240) / 16);
                }
                set
                {
                    this.bitvector1 = (value * 16) | this.bitvector1;
                }
            }
        }

        /// <summary>
        /// Three ushorts, so 6 bytes per pixel in blue, green, red order. A 640×480 image of these
        /// needs 1,843,200 bytes of destination.
        /// </summary>
        public struct S_BGR16
        {
            public ushort B;
            public ushort G;
            public ushort R;
        }

        /// <summary>
        /// 3 bytes per pixel, blue first; a 640×480 image needs 921,600 bytes.
        /// </summary>
        public struct S_BGR8
        {
            public byte B;
            public byte G;
            public byte R;
        }

        /// <summary>
        /// 4 bytes per pixel, blue first and alpha last; a 640×480 image needs 1,228,800 bytes.
        /// </summary>
        public struct S_BGRA8
        {
            public byte B;
            public byte G;
            public byte R;
            public byte A;
        }

        /// <summary>
        /// Holds nested inline arrays: 3 mode entries of 8 rate entries of 8 uints each, 192 uints
        /// or 768 bytes in total. When passed to native code, every array must be assigned and must
        /// have exactly its SizeConst length, or the marshaler throws.
        /// </summary>
        public struct S_IIDC_VIDEOINFO_FORMAT
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=3, ArraySubType=UnmanagedType.Struct)]
            public UniTransform.S_IIDC_VIDEOINFO_MODE[] m_FormatInq;
        }

        /// <summary>
        /// 8 uints, 32 bytes inline.
        /// </summary>
        public struct S_IIDC_VIDEOINFO_FPS
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=8, ArraySubType=UnmanagedType.U4)]
            public uint[] m_FpsInq;
        }

        /// <summary>
        /// 8 rate entries of 32 bytes, 256 bytes per mode.
        /// </summary>
        public struct S_IIDC_VIDEOINFO_MODE
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=8, ArraySubType=UnmanagedType.Struct)]
            public UniTransform.S_IIDC_VIDEOINFO_FPS[] m_ModeInq;
        }

        /// <summary>
        /// Same 3-byte size as S_BGR8 but with red first, so the two layouts are not
        /// interchangeable without swapping bytes.
        /// </summary>
        public struct S_RGB8
        {
            public byte R;
            public byte G;
            public byte B;
        }

        /// <summary>
        /// Red-first counterpart of S_BGRA8, 4 bytes per pixel.
        /// </summary>
        public struct S_RGBA8
        {
            public byte R;
            public byte G;
            public byte B;
            public byte A;
        }

        /// <summary>
        /// Uses default sequential layout, and the ANSI default makes each string character one
        /// byte. Every field then falls on its natural alignment: twelve bytes of counters, eight
        /// of AOI values, shutter at 20, gain and reserved at 24, the 4+2+2 string bytes at 28,
        /// four single bytes at 36, serial and user value at 40, and the enable word at 48, for 52
        /// bytes in total. UIT_GetSIS fills it by reference.
        /// </summary>
        public struct S_SIS_DATA
        {
            public uint m_CycleCounter;
            public uint m_FrameCounter;
            public uint m_TriggerCounter;
            public ushort m_AOILeft;
            public ushort m_AOITop;
            public ushort m_AOIWidth;
            public ushort m_AOIHeight;
            public uint m_Shutter;
            public ushort m_Gain;
            public ushort m_Reserved0;
            /// <summary>
            /// Fixed inline buffers of 4, 2 and 2 characters keep the struct a fixed size, but the
            /// values arrive as .NET strings rather than byte arrays.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=4)]
            public string m_OutputState;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=2)]
            public string m_InputState;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=2)]
            public string m_Reservec1;
            public byte m_SequenceIndex;
            public byte m_Reserved2a;
            public byte m_ColorCoding;
            public byte m_Reserved2b;
            public uint m_SerialNumber;
            public uint m_UserValue;
            /// <summary>
            /// A 32-bit word whose bits are read through S_SIS_ENABLE.
            /// </summary>
            public UniTransform.S_SIS_ENABLE m_SISEnable;
        }

        /// <summary>
        /// Struct1 and m_Data overlay the same 4 bytes. For example, writing m_Data = 0x80000003
        /// makes Struct1.m_CycleCounter, Struct1.m_FrameCounter and Struct1.m_Valid each read 1.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct S_SIS_ENABLE
        {
            [FieldOffset(0)]
            public UniTransform.S_SIS_ENABLE_S_SIS_ENABLE_FIELDS Struct1;
            [FieldOffset(0)]
            public uint m_Data;
        }

        /// <summary>
        /// Each property reads one bit of bitvector1 by masking it and dividing by the bit's value,
        /// giving 0 or 1. The flags run from bit 0 (m_CycleCounter) to bit 17 (m_UserValue),
        /// Reserved2 spans bits 18 to 30, and m_Valid is bit 31.
        /// </summary>
        public struct S_SIS_ENABLE_S_SIS_ENABLE_FIELDS
        {
            public uint bitvector1;
            public uint m_CycleCounter
            {
                get
                {
                    // Bit 0 needs no shift, so the mask alone gives 0 or 1.
                    return (this.bitvector1 & 1);
                }
                set
                {
                    this.bitvector1 = value | this.bitvector1;
                }
            }
            public uint m_FrameCounter
            {
                get
                {
                    // For example, bitvector1 = 0x0A gives (0x0A & 2) / 2 = 1, while
                    // m_TriggerCounter on the same word gives (0x0A & 4) / 4 = 0.
                    return ((this.bitvector1 & 2) / 2);
                }
                set
                {
                    this.bitvector1 = (value * 2) | this.bitvector1;
                }
            }
            public uint m_TriggerCounter
            {
                get
                {
                    return ((this.bitvector1 & 4) / 4);
                }
                set
                {
                    this.bitvector1 = (value * 4) | this.bitvector1;
                }
            }
            public uint m_AOILeft
            {
                get
                {
                    return ((this.bitvector1 & 8) / 8);
                }
                set
                {
                    this.bitvector1 = (value * 8) | this.bitvector1;
                }
            }
            public uint m_AOITop
            {
                get
                {
                    return ((this.bitvector1 & 0x10) / 0x10);
                }
                set
                {
                    this.bitvector1 = (value * 0x10) | this.bitvector1;
                }
            }
            public uint m_AOIWidth
            {
                get
                {
                    return ((this.bitvector1 & 0x20) / 0x20);
                }
                set
                {
                    this.bitvector1 = (value * 0x20) | this.bitvector1;
                }
            }
            public uint m_AOIHeight
            {
                get
                {
                    return ((this.bitvector1 & 0x40) / 0x40);
                }
                set
                {
                    this.bitvector1 = (value * 0x40) | this.bitvector1;
                }
            }
            public uint m_Shutter
            {
                get
                {
                    return ((this.bitvector1 & 0x80) / 0x80);
                }
                set
                {
                    this.bitvector1 = (value * 0x80) | this.bitvector1;
                }
            }
            public uint m_Gain
            {
                get
                {
                    return ((this.bitvector1 & 0x100) / 0x100);
                }
                set
                {
                    this.bitvector1 = (value * 0x100) | this.bitvector1;
                }
            }
            public uint Reserved0
            {
                get
                {
                    return ((this.bitvector1 & 0x200) / 0x200);
                }
                set
                {
                    this.bitvector1 = (value * 0x200) | this.bitvector1;
                }
            }
            public uint m_OutputState
            {
                get
                {
                    return ((this.bitvector1 & 0x400) / 0x400);
                }
                set
                {
                    this.bitvector1 = (value * 0x400) | this.bitvector1;
                }
            }
            public uint m_InputState
            {
                get
                {
                    return ((this.bitvector1 & 0x800) / 0x800);
                }
                set
                {
                    this.bitvector1 = (value * 0x800) | this.bitvector1;
                }
            }
            public uint m_SequenceIndex
            {
                get
                {
                    return ((this.bitvector1 & 0x1000) / 0x1000);
                }
                set
                {
                    this.bitvector1 = (value * 0x1000) | this.bitvector1;
                }
            }
            public uint Reserved2a
            {
                get
                {
                    return ((this.bitvector1 & 0x2000) / 0x2000);
                }
                set
                {
                    this.bitvector1 = (value * 0x2000) | this.bitvector1;
                }
            }
            public uint m_ColorCoding
            {
                get
                {
                    return ((this.bitvector1 & 0x4000) / 0x4000);
                }
                set
                {
                    this.bitvector1 = (value * 0x4000) | this.bitvector1;
                }
            }
            public uint Reserved2b
            {
                get
                {
                    return ((this.bitvector1 & 0x8000) / 0x8000);
                }
                set
                {
                    this.bitvector1 = (value * 0x8000) | this.bitvector1;
                }
            }
            public uint m_SerialNumber
            {
                get
                {
                    return ((this.bitvector1 & 0x10000) / 0x10000);
                }
                set
                {
                    this.bitvector1 = (value * 0x10000) | this.bitvector1;
                }
            }
            public uint m_UserValue
            {
                get
                {
                    return ((this.bitvector1 & 0x20000) / 0x20000);
                }
                set
                {
                    this.bitvector1 = (value * 0x20000) | this.bitvector1;
                }
            }
            public uint Reserved2
            {
                get
                {
                    // The mask 0x7FFC0000 covers bits 18 to 30, and dividing by 0x40000 (2^18)
                    // shifts them down to a value from 0 to 8191. For example, 0x00C40000 gives
                    // 0xC40000 / 0x40000 = 49.
                    return ((this.bitvector1 & 0x7FFC0000) / 0x40000);
                }
                set
                {
                    this.bitvector1 = (value * 0x40000) | this.bitvector1;
                }
            }
            public uint m_Valid
            {
                get
                {
                    // 2147483648 does not fit in int, so the literal is a uint and the mask and
                    // division stay unsigned; the result is 0 or 1.
                    return ((this.bitvector1 & 0x80000000) / 2147483648);
                }
                set
                {
                    this.bitvector1 = (value * 2147483648) | this.bitvector1;
                }
            }
        }

        /// <summary>
        /// Two ints, 8 bytes; filled as part of S_TECHNO_INFO.
        /// </summary>
        public struct S_SUPPORT_STATE
        {
            public int Processor;
            public int OperatingSystem;
        }

        /// <summary>
        /// Six 8-byte entries, 48 bytes, written by UIT_GetTechnoInfo through its ref parameter.
        /// </summary>
        public struct S_TECHNO_INFO
        {
            public UniTransform.S_SUPPORT_STATE IntelMMX;
            public UniTransform.S_SUPPORT_STATE IntelSSE;
            public UniTransform.S_SUPPORT_STATE IntelSSE2;
            public UniTransform.S_SUPPORT_STATE IntelSSE3;
            public UniTransform.S_SUPPORT_STATE IntelSSSE3;
            public UniTransform.S_SUPPORT_STATE AMD3DNow;
        }

        /// <summary>
        /// The union sImageData follows 4 + 52 + 4 bytes of earlier fields. It therefore starts at
        /// byte 60 in a 32-bit process, but at byte 64 in a 64-bit one, because pointer alignment
        /// adds 4 padding bytes there.
        /// </summary>
        public struct S_UNI_IMAGE
        {
            public uint uImageformat;
            public UniTransform.S_SIS_DATA SISData;
            public int SISEnabled;
            public UniTransform.Anonymous_6e8cd904_30a0_42d5_bfc7_232cdf5db4bd sImageData;
        }

        /// <summary>
        /// Both fields sit at offset 0, so pImageAsSinglePlane and Struct1.pImageRed are the same
        /// storage. Writing one overwrites the other, and the union is as large as four pointers:
        /// 16 bytes in a 32-bit process, 32 in a 64-bit one.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Anonymous_6e8cd904_30a0_42d5_bfc7_232cdf5db4bd
        {
            [FieldOffset(0)]
            public IntPtr pImageAsSinglePlane;
            [FieldOffset(0)]
            public UniTransform.ImageAsMultiPlanes Struct1;
        }

        /// <summary>
        /// Nine uints, 36 bytes; enum values are stored as uint after a cast. Passed by reference
        /// to UIT_Raw16ImageTransformEx and UIT_Y16ImageTransformEx.
        /// </summary>
        public struct S_UNI_TRANSPORT_FORMAT_INFO
        {
            public uint eColorCode;
            public uint eAlignment;
            public uint nBitDepth;
            public uint eEndianness;
            public uint eBayerPattern;
            public uint nReserved0;
            public uint nReserved1;
            public uint nReserved2;
            public uint nReserved3;
        }

        /// <summary>
        /// 6 bytes carry four Y samples that share one U and one V, so 1.5 bytes per pixel: a
        /// 640×480 frame is 460,800 bytes. This size is per pixel and not per row, which fits the
        /// nPixelCount parameter of the YUV411 calls.
        /// </summary>
        public struct S_YUV411
        {
            public byte U;
            public byte Y0;
            public byte Y1;
            public byte V;
            public byte Y2;
            public byte Y3;
        }

        /// <summary>
        /// 4 bytes carry two Y samples that share U and V, stored as U, Y0, V, Y1, so 2 bytes per
        /// pixel: a 640×480 frame is 614,400 bytes.
        /// </summary>
        public struct S_YUV422
        {
            public byte U;
            public byte Y0;
            public byte V;
            public byte Y1;
        }

        /// <summary>
        /// One full U, Y, V triple per pixel, 3 bytes, with U first.
        /// </summary>
        public struct S_YUV444
        {
            public byte U;
            public byte Y;
            public byte V;
        }

        /// <summary>
        /// Result codes are negative and run one apart from API_ERROR (-2013265920) to
        /// NOTIFICATION_NO_TYPE (-2013265889). After PARAMETER_INVALID_12 (-2013265907), the values
        /// -2013265906 and -2013265905 have no name. PARAMETER_INVALID_n is API_ERROR + 1 + n.
        /// </summary>
        public const int UNI_RESULT_API_ERROR = -2013265920;
        public const int UNI_RESULT_UNKNOWN_ERROR = -2013265919;
        public const int UNI_RESULT_PARAMETER_INVALID_1 = -2013265918;
        public const int UNI_RESULT_PARAMETER_INVALID_2 = -2013265917;
        public const int UNI_RESULT_PARAMETER_INVALID_3 = -2013265916;
        public const int UNI_RESULT_PARAMETER_INVALID_4 = -2013265915;
        public const int UNI_RESULT_PARAMETER_INVALID_5 = -2013265914;
        public const int UNI_RESULT_PARAMETER_INVALID_6 = -2013265913;
        public const int UNI_RESULT_PARAMETER_INVALID_7 = -2013265912;
        public const int UNI_RESULT_PARAMETER_INVALID_8 = -2013265911;
        public const int UNI_RESULT_PARAMETER_INVALID_9 = -2013265910;
        public const int UNI_RESULT_PARAMETER_INVALID_10 = -2013265909;
        public const int UNI_RESULT_PARAMETER_INVALID_11 = -2013265908;
        public const int UNI_RESULT_PARAMETER_INVALID_12 = -2013265907;
        public const int UNI_RESULT_CAMERA_NOT_FOUND = -2013265904;
        public const int UNI_RESULT_AVT_CAMERA_NOT_FOUND = -2013265903;
        public const int UNI_RESULT_FEATURE_NOT_IMPLEMENTED = -2013265902;
        public const int UNI_RESULT_FEATURE_NOT_SUPPORTED = -2013265901;
        public const int UNI_RESULT_INVALID_FEATURECAPABILITY = -2013265900;
        public const int UNI_RESULT_API_NOT_INITIALIZED = -2013265899;
        public const int UNI_RESULT_GRAB_NOT_INITIALIZED = -2013265898;
        public const int UNI_RESULT_CAMERA_BUSY = -2013265897;
        public const int UNI_RESULT_INVALID_SETTINGS = -2013265896;
        public const int UNI_RESULT_INSUFFICIENT_RESOURCES = -2013265895;
        public const int UNI_RESULT_OUT_OF_MEMORY = -2013265894;
        public const int UNI_RESULT_NOT_ALLOWED_IN_THIS_MODE = -2013265893;
        public const int UNI_RESULT_CAMERA_TIMEOUT = -2013265892;
        public const int UNI_RESULT_API_ALREADY_INITIALIZED = -2013265891;
        public const int UNI_RESULT_COMMAND_ABORTED = -2013265890;
        public const int UNI_RESULT_NOTIFICATION_NO_TYPE = -2013265889;
        public const string UNI_RESULT_MORE_DATA = "ERROR_MORE_DATA";
        /// <summary>
        /// UNI_UNDEFINED and UNI_ALL_CAMERAS are both -1, so a value of -1 matches either and the
        /// two cannot be told apart.
        /// </summary>
        public const int UNI_UNDEFINED = -1;
        public const int UNI_ALL_CAMERAS = -1;
        /// <summary>
        /// A separate negative base, above every UNI_RESULT code listed before it.
        /// </summary>
        public const int UNI_RESULT_FIREGRAB_ERROR = -1979711488;
        public const string MAKE_FGRAB_ERROR = "(fce) (fce | UNI_RESULT_FIREGRAB_ERROR)";
        /// <summary>
        /// 0x40 is 64; input and output pins are each limited to 4.
        /// </summary>
        public const int UNI_MAX_SIO_TX_DATA = 0x40;
        public const int UNI_MAX_INPUT_PINS = 4;
        public const int UNI_MAX_OUTPUT_PINS = 4;

        /// <summary>
        /// Set only after the load call returns without an exception; after that, Initialize
        /// returns true at once.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// The runtime runs this once, before the first static method call. Initialize's bool
        /// result is not kept, so a failed load still leaves the type usable and the failure shows
        /// up only in the log.
        /// </summary>
        static UniTransform()
        {
            UniTransform.Initialize();
        }

        /// <summary>
        /// Returns true at once if an earlier call succeeded. Otherwise it loads the DLL and
        /// returns whether that worked. The inner catch wraps any load error with a message, and
        /// the outer catch logs it, so no exception leaves this method and the static constructor
        /// cannot fail with a TypeInitializationException. If loading fails, each DllImport still
        /// resolves UniTransform.dll by the runtime's normal search on its first call, and throws
        /// DllNotFoundException there if it is not found.
        /// </summary>
        private static bool Initialize()
        {
            if (_initialized)
            {
                return true;
            }
            try
            {
                try
                {
                    NativeLibLoader.LoadFromStandardPath("UniTransform.dll");
                    Log.Video.Info("UniTransform.Initialize: Loaded native dlls");
                    _initialized = true;
                }
                catch (Exception reason)
                {
                    throw new Exception("Failed to load native dlls", reason);
                }
            }
            catch (Exception exception)
            {
                Log.Video.ErrorFormat("UniTransform.Initialize: failed to initialize\n" + exception, new object[0]);
            }
            return _initialized;
        }

        /// <summary>
        /// Marshaled as a pointer to one float, so to hand over a coefficient array pass ref to its
        /// first element; the array is pinned for the call. The native side writes an IntPtr into
        /// phCC, and that value is what the _CC calls and UIT_DestroyColorCorrection take.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_CreateColorCorrectionMatrix_Int16(ref float fArrayCorr, ref IntPtr phCC);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_CreateColorCorrectionMatrix_Int8(ref float fArrayCorr, ref IntPtr phCC);

        /// <summary>
        /// Takes the IntPtr that a Create call wrote into phCC, passed by value.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_DestroyColorCorrection(IntPtr hCC);

        /// <summary>
        /// Works in place on the single pImage buffer; the mode and color code are enum values cast
        /// to uint.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Flip(IntPtr pImage, uint nXSize, uint nYSize, uint eFlipMode, uint eccColorCode);

        /// <summary>
        /// Takes byte counts, not pixel counts: a 640×480 BGR24 image gives nBytesPerLine 1920 and
        /// nLines 480.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_FlipVertical(IntPtr pImage, uint nBytesPerLine, uint nLines);

        /// <summary>
        /// The result arrives through the ref uint; the returned int is the status.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_GetBitsPerPixel(uint ColorCode, ref uint BitsPerPixel);

        /// <summary>
        /// The caller supplies and frees an unmanaged buffer of nMaxStrLen bytes, and reads it back
        /// after the call, for example with Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_GetErrorInfo(int nErrCode, IntPtr pszInfoString, uint nMaxStrLen);

        /// <summary>
        /// Writes the destination width through pDstXSize, so it can be called before
        /// UIT_ResampleScanlines to size its nDstXSize and destination buffer.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_GetResampledScanlineLength(ref int pDstXSize, int nSrcXSize, float nDstPixelSize, float nSrcPixelSize);

        /// <summary>
        /// Fills the S_SIS_DATA passed by reference; nSISPos is signed and eSISType comes from
        /// E_UNI_SIS_TYPE.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_GetSIS(ref UniTransform.S_SIS_DATA pSISData, [In, MarshalAs(UnmanagedType.LPStr)] string pImage, uint nXSize, uint nYSize, uint eColorCode, int nSISPos, uint eSISType);

        /// <summary>
        /// The struct is written through the ref, so a default-initialized S_TECHNO_INFO can be
        /// passed in.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_GetTechnoInfo(ref UniTransform.S_TECHNO_INFO pTechnoInfo);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_GetVersion(ref uint pnValue);

        /// <summary>
        /// Source and destination are separate pointers of nXSize by nYSize.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_InterlacedToProgressive(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize);

        /// <summary>
        /// This and the following CYGM calls take width and height separately, not a pixel count,
        /// and both buffers are unmanaged pointers the caller owns. eImageFormat comes from
        /// E_UNI_SIMPLE_IMAGE_FORMAT and the pattern from E_UNI_BAYER_PATTERN, both cast to uint.
        /// The _3x3 and _Bin variants share this exact signature.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_IRaw8CYGMImageTransform(IntPtr pDst, [In] IntPtr pSrc, uint XSize, uint YSize, uint eImageFormat, uint bayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_IRaw8CYGMImageTransform_3x3(IntPtr pDst, [In] IntPtr pSrc, uint XSize, uint YSize, uint eImageFormat, uint bayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_IRaw8CYGMImageTransform_Bin(IntPtr pDst, [In] IntPtr pSrc, uint XSize, uint YSize, uint eImageFormat, uint bayerPattern);

        /// <summary>
        /// Same inputs as the transform calls, but without a format argument; the output layout is
        /// fixed by the entry point.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_IRaw8CYGMToBGR(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_IRaw8CYGMToBGR_3x3(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_IRaw8CYGMToBGR_Bin(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_IRaw8CYGMToMono(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern);

        /// <summary>
        /// Unlike the IntPtr variants, the destination is a ref ushort, so passing ref to a ushort
        /// array's first element lets the call write straight into a pinned managed array.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Packed12BitTo16Bit(ref ushort pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Packed12BitTo8Bit(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize);

        /// <summary>
        /// Same argument shape as the other raw transforms, with eImageFormat and the pattern both
        /// cast to uint.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw12ImageTransform(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint eImageFormat, uint BayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw12ToBGR(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint BayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw12ToBGR16(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint BayerPattern);

        /// <summary>
        /// The _CC variants add the IntPtr produced by a UIT_CreateColorCorrectionMatrix call as
        /// their last argument.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw12ToBGR16_CC(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint BayerPattern, IntPtr ColCor);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw12ToBGR_CC(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint BayerPattern, IntPtr ColCor);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw16ImageTransform(IntPtr pDst, IntPtr pSrc, uint XSize, uint YSize, uint eImageFormat, uint bayerPattern);

        /// <summary>
        /// Takes format details through a by-reference S_UNI_TRANSPORT_FORMAT_INFO in place of a
        /// bare pattern value.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw16ImageTransformEx(IntPtr pDst, IntPtr pSrc, uint XSize, uint YSize, uint eImageFormat, ref UniTransform.S_UNI_TRANSPORT_FORMAT_INFO psFormatInfo);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw16ToBGR(IntPtr pDst, IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern);

        /// <summary>
        /// Adds an nShiftBits count after the pattern; the _CC and Y16 variants below keep that
        /// argument order.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw16ToBGR16(IntPtr pDst, IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern, uint nShiftBits);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw16ToBGR16_CC(IntPtr pDst, IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern, uint nShiftBits, IntPtr hColCor);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw16ToY16(IntPtr pDst, IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern, uint nShiftBits);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw16ToY16_CC(IntPtr pDst, IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern, uint nShiftBits, IntPtr hColCor);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ImageTransform(IntPtr pDst, [In] IntPtr pSrc, uint XSize, uint YSize, uint eImageFormat, uint bayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ImageTransform_3x3(IntPtr pDst, [In] IntPtr pSrc, uint XSize, uint YSize, uint eImageFormat, uint bayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ImageTransform_IntLCAA(IntPtr pDst, IntPtr pSrc, uint XSize, uint YSize, uint eImageFormat, uint bayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ImageTransform_IntLCAAV(IntPtr pDst, IntPtr pSrc, uint XSize, uint YSize, uint eImageFormat, uint bayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ImageTransform_IntYUV422(IntPtr pDst, IntPtr pSrc, uint XSize, uint YSize, uint eImageFormat, uint bayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ToBGR(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ToBGR_3x3(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ToBGR_CC(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern, IntPtr ColCor);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ToBGR_IntLCAA(IntPtr pDst, IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ToBGR_IntLCAAV(IntPtr pDst, IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ToBGR_IntYUV422(IntPtr pDst, IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ToBGR_mono(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ToY8(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Raw8ToY8_CC(IntPtr pDst, [In] IntPtr pSrc, uint nXSize, uint nYSize, uint nBayerPattern, IntPtr ColCor);

        /// <summary>
        /// Sizes are signed ints here while other calls use uint. nBytesPerPixel describes the
        /// pixel size, and nRopMode is an E_UNI_ROPMODE value cast to uint.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_ResampleScanlines(IntPtr pDst, [In] IntPtr pSrc, int nDstXSize, int nSrcXSize, int nSrcYSize, float nDstPixelSize, float nSrcPixelSize, uint nBytesPerPixel, uint nRopMode);

        /// <summary>
        /// Adds source and destination pitches after the matching widths, so rows can be stepped by
        /// a stride other than width times bytes per pixel.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_ResampleScanlinesEx(IntPtr pDst, [In] IntPtr pSrc, int nDstXSize, int nDstPitch, int nSrcXSize, int nSrcPitch, int nSrcYSize, float nDstPixelSize, float nSrcPixelSize, uint nBytesPerPixel, uint nRopMode);

        /// <summary>
        /// Works on a flat pixel count, since RGB8 input needs no row structure.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_RGB8ImageTransform(IntPtr pDst, IntPtr pSrc, uint nPixelCount, uint eImageFormat);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_RGB8ToBGR(IntPtr pDst, IntPtr pSrc, uint nPixelCount);

        /// <summary>
        /// Writes four separate destination planes: red, green, blue and Y, in the same order as
        /// the ImageAsMultiPlanes fields.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_RGB8ToRGBYPlanes(IntPtr pR, IntPtr pG, IntPtr pB, IntPtr pY, [In] IntPtr pSrc, uint nXSize, uint nYSize);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_RGB8ToY8(IntPtr pDst, IntPtr pSrc, uint nPixelCount);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_RGBA8ImageTransform(IntPtr pDst, IntPtr pSrc, uint nPixelCount, uint eImageFormat);

        /// <summary>
        /// Takes a pixel count and an E_UNI_SIMPLE_IMAGE_FORMAT value cast to uint.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Y12ImageTransform(IntPtr pDst, [In] IntPtr pSrc, uint nPixelCount, uint eImageFormat);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Y16ImageTransform(IntPtr pDst, IntPtr pSrc, uint nPixelCount, uint eImageFormat);

        /// <summary>
        /// The Ex form adds the by-reference transport format info.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Y16ImageTransformEx(IntPtr pDst, IntPtr pSrc, uint nPixelCount, uint eImageFormat, ref UniTransform.S_UNI_TRANSPORT_FORMAT_INFO psFormatInfo);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Y16ToBGR(IntPtr pDst, IntPtr pSrc, uint nPixelCount);

        /// <summary>
        /// The Ex forms take endianness, alignment and bit depth as separate uint arguments in
        /// place of the struct.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Y16ToBGREx(IntPtr pDst, IntPtr pSrc, uint nPixelCount, uint nEndianness, uint nAlignment, uint nPixelDepth);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Y16ToY8(IntPtr pDst, IntPtr pSrc, uint nPixelCount);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Y16ToY8Ex(IntPtr pDst, IntPtr pSrc, uint nPixelCount, uint nEndianness, uint nAlignment, uint nPixelDepth);

        /// <summary>
        /// Same signature as UIT_Y16ToY8, so the two take identical arguments.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Y16ToY8_MMX(IntPtr pDst, IntPtr pSrc, uint nPixelCount);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Y8ImageTransform(IntPtr pDst, [In] IntPtr pSrc, uint nPixelCount, uint eImageFormat);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_Y8ToBGR(IntPtr pDst, IntPtr pSrc, uint nPixelCount);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_YUV411ImageTransform(IntPtr pDst, IntPtr pSrc, uint nPixelCount, uint eImageFormat);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_YUV411ToBGR(IntPtr pDst, IntPtr pSrc, uint nPixelCount);

        /// <summary>
        /// Produces three planes; the RGBY variant below adds a fourth Y plane before the source
        /// pointer.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_YUV411ToRGBPlanes(IntPtr pR, IntPtr pG, IntPtr pB, [In] IntPtr pSrc, uint nXSize, uint nYSize);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_YUV411ToRGBYPlanes(IntPtr pR, IntPtr pG, IntPtr pB, IntPtr pY, [In] IntPtr pSrc, uint nXSize, uint nYSize);

        /// <summary>
        /// Same pixel-count convention as the YUV411 calls.
        /// </summary>
        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_YUV422ImageTransform(IntPtr pDst, IntPtr pSrc, uint nPixelCount, uint eImageFormat);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_YUV422ToBGR(IntPtr pDst, IntPtr pSrc, uint nPixelCount);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_YUV422ToRGBPlanes(IntPtr pR, IntPtr pG, IntPtr pB, [In] IntPtr pSrc, uint nXSize, uint nYSize);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_YUV422ToRGBYPlanes(IntPtr pR, IntPtr pG, IntPtr pB, IntPtr pY, [In] IntPtr pSrc, uint nXSize, uint nYSize);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_YUV444ImageTransform(IntPtr pDst, IntPtr pSrc, uint nPixelCount, uint eImageFormat);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_YUV444ToBGR(IntPtr pDst, IntPtr pSrc, uint nPixelCount);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_YUV444ToRGBPlanes(IntPtr pR, IntPtr pG, IntPtr pB, [In] IntPtr pSrc, uint nXSize, uint nYSize);

        [DllImport("UniTransform.dll", CallingConvention=CallingConvention.StdCall)]
        public static extern int UIT_YUV444ToRGBYPlanes(IntPtr pR, IntPtr pG, IntPtr pB, IntPtr pY, [In] IntPtr pSrc, uint nXSize, uint nYSize);
    }
}
