using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using Xunit;

namespace MotionCatalyst.Tests.CollectCore
{
    /// <summary>
    /// Formats whose member name holds RGB or BGR are RGB; the name read is the format's own, not
    /// that of an alias other parts know the same value by.
    /// </summary>
    public class PixelFormatColorSpaceTests
    {
        [Theory]
        [InlineData(ImagePixelFormatEnum.BGRA32, true)]
        [InlineData(ImagePixelFormatEnum.GRAY8, true)]
        [InlineData(ImagePixelFormatEnum.Bayer8_GBRG, false)]
        [InlineData(ImagePixelFormatEnum.Bayer16_GBRG, false)]
        [InlineData(ImagePixelFormatEnum.CHWTensorU8, false)]
        [InlineData(ImagePixelFormatEnum.YUV420P, false)]
        public void Rgb_is_decided_by_the_format_name(ImagePixelFormatEnum format, bool rgb)
        {
            Assert.Equal(rgb, VideoFormatExtensions.IsRgb(format));
            Assert.Equal(rgb ? ColorSpace.RGB : ColorSpace.Unspecified, format.GuessColorSpace());
        }
    }
}
