/*
 * Media container formats, each tagged with a DescriptionAttribute that lists its file extensions,
 * or repeats its own name for the None, Unknown and Other values. The attribute text is reachable
 * by reflection on each enum field.
 */
using MelraLin.ObvaNex.Dto.Attributes;

namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum MediaContainer
    {
        [Description("None")]
        None = 0,

        [Description("Unknown")]
        Unknown = 1,

        [Description("Other")]
        Other = 2,

        [Description(".avi")]
        AVI = 3,

        /// <summary>
        /// Several extensions share one value, separated by ", " inside a single description
        /// string.
        /// </summary>
        [Description(".mkv, .mk3d, .mka, .mks")]
        Matroska = 4,

        [Description(".mp4")]
        Mpeg4Part14 = 5,

        [Description(".mov, .qt")]
        QuickTimeMov = 6,

        [Description(".3gp")]
        ThreeGP = 7,

        [Description(".wmv, .wma, .asf")]
        AdvancedSystemsFormat = 8,

        [Description(".divx")]
        DivXMediaFormat = 9,

        // Flash Video Container
        [Description(".flv")]
        FlashVideoFLV = 10,

        [Description(".f4v")]
        FlashVideoF4V = 11,

        // Mpeg Program Stream
        [Description(".mpg, .mpeg")]
        MpegVideoFile = 12,

        [Description(".ts")]
        MpegProgramStream = 13,

        [Description(".m2ts")]
        Mpeg2TransportStream = 14,

        [Description(".ogg, .ogv, .oga, .ogx, .spx, .opus")]
        Ogg = 15,
    }
}
