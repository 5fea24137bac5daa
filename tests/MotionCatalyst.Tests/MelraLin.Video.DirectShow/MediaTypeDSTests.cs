/*
 * Exercises the conversions between DirectShow subtype GUIDs, FourCC codes, DSImagePixelFormatEnum
 * values and the app's ImagePixelFormatEnum. The FourCC helpers build and read subtype GUIDs, and
 * FromDSGuid looks up a GUID. The extension methods translate between the two enums and report
 * whether the U and V planes must be swapped. GetDSImagePixelFormatFromAmMediaType reads a format
 * block that the test places in unmanaged memory and frees in finally.
 */
using System.Runtime.InteropServices;
using DirectShowLib;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.VideoDirectShow
{
    /// <summary>
    /// A capture pin's pixel formats (camera settings, DirectShow sources): the subtype GUID or FourCC gives the
    /// DirectShow format, which maps to the app's pixel format and back. (MediaTypeDS itself copies its format block
    /// with kernel32, which these Linux tests cannot load.)
    /// </summary>
    public class MediaTypeDSTests
    {
        /// <summary>
        /// The first character sits in the low byte, so the first 'Y' (0x59) appears last in the
        /// hex literal.
        /// </summary>
        private const uint Yuy2 = 0x32595559; // 'Y','U','Y','2'

        public MediaTypeDSTests()
        {
            // xUnit creates the class once per test, so the logging setup runs before every test.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        [Fact]
        public void FourCC_RoundTripsThroughTheSubtypeGuid()
        {
            // The YUY2 row of FromDSGuid below shows the same FourCC value as the first field of
            // the subtype GUID.
            var guid = DSImagePixelFormat.MakeGuid('Y', 'U', 'Y', '2');

            Assert.Equal(MediaSubType.YUY2, guid);
            Assert.Equal(Yuy2, DSImagePixelFormat.GetFourCCFromGuid(guid));
            Assert.Equal("YUY2", DSImagePixelFormat.GetStringFromFourCC(Yuy2));
            // The RGB subtypes are no FourCC codes.
            Assert.Null(DSImagePixelFormat.GetFourCCFromGuid(MediaSubType.RGB24));
        }

        [Theory]
        [InlineData("e436eb7d-524f-11ce-9f53-0020af0ba770", DSImagePixelFormatEnum.RGB24)]
        [InlineData("32595559-0000-0010-8000-00aa00389b71", DSImagePixelFormatEnum.YUY2)]
        [InlineData("00000000-1111-2222-3333-444444444444", DSImagePixelFormatEnum.Unknown)]
        public void FromDSGuid_FindsThePixelFormat(string subtype, DSImagePixelFormatEnum expected)
        {
            // The GUIDs are parsed from strings because attribute arguments cannot be Guid values;
            // a GUID that matches nothing gives Unknown rather than an exception.
            Assert.Equal(expected, DSImagePixelFormat.FromDSGuid(new Guid(subtype)));
        }

        [Theory]
        [InlineData(DSImagePixelFormatEnum.YV12, ImagePixelFormatEnum.Yuv_420, true)]
        [InlineData(DSImagePixelFormatEnum.IYUV, ImagePixelFormatEnum.Yuv_420, false)]
        [InlineData(DSImagePixelFormatEnum.VYUY, ImagePixelFormatEnum.Yuv_422_YUY2, false)]
        [InlineData(DSImagePixelFormatEnum.UYVY, ImagePixelFormatEnum.YVYU_422, false)]
        [InlineData(DSImagePixelFormatEnum.BA81, ImagePixelFormatEnum.CFA_BG, false)]
        [InlineData(DSImagePixelFormatEnum.BGCp, ImagePixelFormatEnum.CFA_BG_Companded, false)]
        [InlineData(DSImagePixelFormatEnum.YV16, ImagePixelFormatEnum.Yuv_422, true)]
        public void DSFormat_MapsToTheAppFormat_SwappingUvForTheYVPlanarFormats(DSImagePixelFormatEnum dsFormat, ImagePixelFormatEnum expected, bool expectedSwapUv)
        {
            // Several DirectShow formats share one app format: YV12 and IYUV both give Yuv_420,
            // and only YV12 sets the swap flag.
            Assert.Equal(expected, dsFormat.GetImagePixelFormatFromDSImagePixelFormatEnum(out var mustSwapUv));
            Assert.Equal(expectedSwapUv, mustSwapUv);
        }

        [Fact]
        public void A16BitBitfieldHeader_LeavesTheFormatToTheSubtype()
        {
            // 5-6-5 pixels: 16 bits with BI_BITFIELDS (3); only the subtype tells 5-6-5 from 5-5-5.
            var header = new VideoInfoHeader { BmiHeader = new BitmapInfoHeader { BitCount = 16, Compression = 3 } };
            // Marshal.SizeOf gives the unmanaged size of the header, so StructureToPtr has room
            // for the whole block.
            var formatPtr = Marshal.AllocHGlobal(Marshal.SizeOf<VideoInfoHeader>());
            try
            {
                // false because the new allocation holds no earlier structure that would need
                // releasing.
                Marshal.StructureToPtr(header, formatPtr, false);
                // FormatType.VideoInfo tells the reader to interpret formatPtr as a
                // VideoInfoHeader.
                var mediaType = new AMMediaType { subType = MediaSubType.RGB565, formatType = FormatType.VideoInfo, formatPtr = formatPtr };

                Assert.Equal(DSImagePixelFormatEnum.RGB16_565, MediaTypeDS.GetDSImagePixelFormatFromAmMediaType(mediaType));
            }
            finally
            {
                // Freed in finally so that a failing assertion does not leak the unmanaged block.
                Marshal.FreeHGlobal(formatPtr);
            }
        }

        [Fact]
        public void AppFormat_GoesToTheFirstDSFormatOfItsList()
        {
            // Companded Bayer is a format of its own, not the plain 8-bit Bayer one.
            Assert.Equal(DSImagePixelFormatEnum.BGGR, ImagePixelFormatEnum.CFA_BG.GetDSImagePixelFormat());
            // CFA_BG_Companded gives BGCp, while CFA_BG above gives BGGR.
            Assert.Equal(DSImagePixelFormatEnum.BGCp, ImagePixelFormatEnum.CFA_BG_Companded.GetDSImagePixelFormat());
            Assert.Equal(DSImagePixelFormatEnum.I420, ImagePixelFormatEnum.YUV420P.GetDSImagePixelFormat());
            // H264 has no DirectShow pixel format, so the lookup falls back to Unknown.
            Assert.Equal(DSImagePixelFormatEnum.Unknown, ImagePixelFormatEnum.H264.GetDSImagePixelFormat());
        }
    }
}
