/*
 * Audio channel positions, each a single bit in a ulong, and named speaker layouts built by OR-ing
 * those bits. A layout's channel count is its number of set bits. Larger layouts are composed from
 * smaller ones, so changing one member's value changes every layout built on it. The enum has no
 * [Flags] attribute, so ToString of an OR that matches no named member prints the number.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Video
{
    /// <summary>
    /// https://www.ffmpeg.org/doxygen/2.8/channel__layout_8h.html    
    /// </summary>
    public enum ChannelLayoutEnum : ulong
    {
        /// <summary>
        /// The ulong base is needed because values reach past 32 bits; literals from 4294967296u on
        /// are typed ulong by C#.
        /// </summary>
        AV_CH_FRONT_LEFT = 1u,
        AV_CH_FRONT_RIGHT = 2u,
        AV_CH_FRONT_CENTER = 4u,
        AV_CH_LOW_FREQUENCY = 8u,
        AV_CH_BACK_LEFT = 16u,
        AV_CH_BACK_RIGHT = 32u,
        AV_CH_FRONT_LEFT_OF_CENTER = 64u,
        AV_CH_FRONT_RIGHT_OF_CENTER = 128u,
        AV_CH_BACK_CENTER = 256u,
        AV_CH_SIDE_LEFT = 512u,
        AV_CH_SIDE_RIGHT = 1024u,
        AV_CH_TOP_CENTER = 2048u,
        AV_CH_TOP_FRONT_LEFT = 4096u,
        AV_CH_TOP_FRONT_CENTER = 8192u,
        AV_CH_TOP_FRONT_RIGHT = 16384u,
        AV_CH_TOP_BACK_LEFT = 32768u,
        AV_CH_TOP_BACK_CENTER = 65536u,
        AV_CH_TOP_BACK_RIGHT = 131072u,
        /// <summary>
        /// Bits 18 to 28 are unused here, so STEREO_LEFT jumps from 2^17 to 2^29.
        /// </summary>
        AV_CH_STEREO_LEFT = 536870912u,
        AV_CH_STEREO_RIGHT = 1073741824u,
        AV_CH_WIDE_LEFT = 2147483648u,
        AV_CH_WIDE_RIGHT = 4294967296u,
        AV_CH_SURROUND_DIRECT_LEFT = 8589934592u,
        AV_CH_SURROUND_DIRECT_RIGHT = 17179869184u,
        AV_CH_LOW_FREQUENCY_2 = 34359738368u,
        /// <summary>
        /// FRONT_LEFT | FRONT_RIGHT = 1 | 2 = 3, two set bits, two channels.
        /// </summary>
        AV_CH_LAYOUT_STEREO = AV_CH_FRONT_LEFT | AV_CH_FRONT_RIGHT,
        AV_CH_LAYOUT_MONO = AV_CH_FRONT_CENTER,
        AV_CH_LAYOUT_2POINT1 = AV_CH_LAYOUT_STEREO | AV_CH_LOW_FREQUENCY,
        AV_CH_LAYOUT_2_1 = AV_CH_LAYOUT_STEREO | AV_CH_BACK_CENTER,
        AV_CH_LAYOUT_SURROUND = AV_CH_LAYOUT_STEREO | AV_CH_FRONT_CENTER,
        AV_CH_LAYOUT_3POINT1 = AV_CH_LAYOUT_SURROUND | AV_CH_LOW_FREQUENCY,
        AV_CH_LAYOUT_4POINT0 = AV_CH_LAYOUT_SURROUND | AV_CH_BACK_CENTER,
        AV_CH_LAYOUT_4POINT1 = AV_CH_LAYOUT_4POINT0 | AV_CH_LOW_FREQUENCY,
        AV_CH_LAYOUT_2_2 = AV_CH_LAYOUT_STEREO | AV_CH_SIDE_LEFT | AV_CH_SIDE_RIGHT,
        AV_CH_LAYOUT_QUAD = AV_CH_LAYOUT_STEREO | AV_CH_BACK_LEFT | AV_CH_BACK_RIGHT,
        AV_CH_LAYOUT_5POINT0 = AV_CH_LAYOUT_SURROUND | AV_CH_SIDE_LEFT | AV_CH_SIDE_RIGHT,
        /// <summary>
        /// SURROUND (1|2|4 = 7) | SIDE_LEFT 512 | SIDE_RIGHT 1024 gives 1543 for 5POINT0, and
        /// adding LOW_FREQUENCY 8 gives 1551 with six bits set, the five main channels and the
        /// low-frequency channel.
        /// </summary>
        AV_CH_LAYOUT_5POINT1 = AV_CH_LAYOUT_5POINT0 | AV_CH_LOW_FREQUENCY,
        AV_CH_LAYOUT_5POINT0_BACK = AV_CH_LAYOUT_SURROUND | AV_CH_BACK_LEFT | AV_CH_BACK_RIGHT,
        AV_CH_LAYOUT_5POINT1_BACK = AV_CH_LAYOUT_5POINT0_BACK | AV_CH_LOW_FREQUENCY,
        AV_CH_LAYOUT_6POINT0 = AV_CH_LAYOUT_5POINT0 | AV_CH_BACK_CENTER,
        AV_CH_LAYOUT_6POINT0_FRONT = AV_CH_LAYOUT_2_2 | AV_CH_FRONT_LEFT_OF_CENTER | AV_CH_FRONT_RIGHT_OF_CENTER,
        AV_CH_LAYOUT_HEXAGONAL = AV_CH_LAYOUT_5POINT0_BACK | AV_CH_BACK_CENTER,
        AV_CH_LAYOUT_6POINT1 = AV_CH_LAYOUT_5POINT1 | AV_CH_BACK_CENTER,
        AV_CH_LAYOUT_6POINT1_FRONT = AV_CH_LAYOUT_6POINT0_FRONT | AV_CH_LOW_FREQUENCY,
        AV_CH_LAYOUT_7POINT0 = AV_CH_LAYOUT_5POINT0 | AV_CH_BACK_LEFT | AV_CH_BACK_RIGHT,
        AV_CH_LAYOUT_7POINT0_FRONT = AV_CH_LAYOUT_5POINT0 | AV_CH_FRONT_LEFT_OF_CENTER | AV_CH_FRONT_RIGHT_OF_CENTER,
        AV_CH_LAYOUT_7POINT1 = AV_CH_LAYOUT_5POINT1 | AV_CH_BACK_LEFT | AV_CH_BACK_RIGHT,
        AV_CH_LAYOUT_7POINT1_WIDE = AV_CH_LAYOUT_5POINT1 | AV_CH_FRONT_LEFT_OF_CENTER | AV_CH_FRONT_RIGHT_OF_CENTER,
        AV_CH_LAYOUT_7POINT1_WIDE_BACK = AV_CH_LAYOUT_5POINT1_BACK | AV_CH_FRONT_LEFT_OF_CENTER | AV_CH_FRONT_RIGHT_OF_CENTER,
        AV_CH_LAYOUT_OCTAGONAL = AV_CH_LAYOUT_5POINT0 | AV_CH_BACK_LEFT | AV_CH_BACK_CENTER | AV_CH_BACK_RIGHT,
        /// <summary>
        /// OCTAGONAL is eight bits: the five of 5POINT0 plus BACK_LEFT, BACK_CENTER and BACK_RIGHT
        /// (1543 | 304 = 1847). The two wide and six top channels add eight more, so this layout
        /// has 16 bits set.
        /// </summary>
        AV_CH_LAYOUT_HEXADECAGONAL = AV_CH_LAYOUT_OCTAGONAL | AV_CH_WIDE_LEFT | AV_CH_WIDE_RIGHT | AV_CH_TOP_BACK_LEFT | AV_CH_TOP_BACK_RIGHT | AV_CH_TOP_BACK_CENTER | AV_CH_TOP_FRONT_CENTER | AV_CH_TOP_FRONT_LEFT | AV_CH_TOP_FRONT_RIGHT,
        AV_CH_LAYOUT_STEREO_DOWNMIX = AV_CH_STEREO_LEFT | AV_CH_STEREO_RIGHT,

        // Other names the video code uses for the same values.
        Stereo1 = AV_CH_LAYOUT_STEREO, // one stereo pair (front left and right)
    }
}
