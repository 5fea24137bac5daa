/*
 * Tests pin down how setting values are read from and written to HALCON tuples, how GenICam pixel
 * format names map to image pixel formats in both directions, that the settings of a frozen open
 * configurator stay locked, and what the connectivity service does when the HALCON runtime cannot
 * be loaded. The tuple tests need no camera. The service test depends on the native loader having
 * failed, and since the loader keeps its first outcome, the result does not depend on test order.
 */
using HalconDotNet;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.GenICam.PFNC;
using MelraLin.Video.Halcon;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Devices.GigEVision;
using MelraLin.Video.Halcon.Extensions;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.Video.Halcon
{
    /// <summary>
    /// HALCON cameras: setting values read from and written to HALCON tuples, the GenICam pixel
    /// format names mapped to image pixel formats, and the connectivity service when HALCON is not
    /// installed (no camera).
    /// </summary>
    public class HalconTests
    {
        /// <summary>
        /// A static constructor runs once, before the first test of the class, so logging is ready
        /// before any test reaches the loader or the service.
        /// </summary>
        static HalconTests()
        {
            // The loader and the service log through the Video and Halcon loggers, set up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        [Fact]
        public void Single_value_is_read_as_the_setting_type()
        {
            Assert.Equal(2.5, new HTuple(2.5).CastSingle<double>());
            // The same double tuple also reads back as its text, so CastSingle converts the
            // element to the requested type rather than only casting it.
            Assert.Equal("2.5", new HTuple(2.5).CastSingle<string>());
            // A tuple holding the long 42 reads back as the int 42.
            Assert.Equal(42, new HTuple(42L).CastSingle<int>());
            Assert.Equal("Mono8", new HTuple("Mono8").CastSingle<string>());
            // An empty tuple gives default(int), which is 0, and does not throw.
            Assert.Equal(0, new HTuple().CastSingle<int>());
        }

        [Fact]
        public void Tuple_with_several_values_is_no_single_value()
        {
            // A tuple of two elements throws ArgumentException, so a single value means one
            // element or none.
            Assert.Throws<ArgumentException>(() => new HTuple(new long[] { 1, 2 }).CastSingle<long>());
        }

        [Fact]
        public void String_value_is_no_number()
        {
            // Text that is not a number throws InvalidCastException rather than giving a default.
            Assert.Throws<InvalidCastException>(() => new HTuple("on").CastSingle<int>());
        }

        [Fact]
        public void Arrays_go_to_tuples_and_back()
        {
            // A long array becomes a tuple of type LONG, and each element can then be read back as
            // text.
            var tuple = new[] { 1L, 2L, 3L }.CastMulti();
            Assert.Equal(HTupleType.LONG, tuple.Type);
            Assert.Equal(new[] { "1", "2", "3" }, tuple.CastMulti<string>());
            Assert.Equal(new[] { "a", "b" }, new[] { "a", "b" }.CastMulti().CastMulti<string>());
            // An empty tuple gives an empty array.
            Assert.Empty(new HTuple().CastMulti<long>());
            // A float array is refused with ArgumentOutOfRangeException, so float is not an
            // element type CastMulti accepts.
            Assert.Throws<ArgumentOutOfRangeException>(() => new[] { 1f }.CastMulti());
        }

        [Theory]
        [InlineData(1L, true)]
        [InlineData(0L, false)]
        [InlineData(2L, false)]
        public void Boolean_setting_is_true_only_for_one(long value, bool expected)
        {
            var converter = new HalconTypeConverterBool();

            // Only 1 reads as true; 2 reads as false, not as any nonzero value.
            Assert.Equal(expected, converter.FromHalconType(new HTuple(value)));
            // Writing a boolean back gives the integer 1 or 0, read here through I.
            Assert.Equal(expected ? 1 : 0, converter.ToHalconType(expected).I);
        }

        [Theory]
        [InlineData("BayerRG8", ImagePixelFormatEnum.Bayer8_RGGB)]
        [InlineData("BayerBG16", ImagePixelFormatEnum.Bayer16_BGGR)]
        [InlineData("RGB8Packed", ImagePixelFormatEnum.RGB24)]
        [InlineData("Mono8", ImagePixelFormatEnum.GRAY8)]
        [InlineData("Mono12", ImagePixelFormatEnum.Unknown)]
        public void GenICam_pixel_format_name_maps_to_image_pixel_format(string name, ImagePixelFormatEnum expected)
        {
            // A name with no image pixel format, such as Mono12, gives Unknown instead of
            // throwing.
            Assert.Equal(expected, SFNCHelper.TryParse(name));
        }

        [Fact]
        public void Image_pixel_format_maps_back_to_its_GenICam_name()
        {
            Assert.Equal(SFNC_PixelFormat.BGRA8Packed, SFNCHelper.ToSFNC(ImagePixelFormatEnum.BGRA32));
            // NV12 has no GenICam name, so ToSFNC returns null.
            Assert.Null(SFNCHelper.ToSFNC(ImagePixelFormatEnum.NV12));
        }

        [Fact]
        public void Second_freeze_keeps_the_settings_locked()
        {
            using var configurator = new HalconOpenConfigurator(new HalconFrameGrabberGigEVision(HFrameGrabberInterfaceType.GigEVision), []);
            configurator.Freeze();
            // The second Freeze is accepted without an exception.
            configurator.Freeze();

            // Writing 640 to the first setting still throws InvalidOperationException, so the
            // repeated Freeze has not released the lock.
            Assert.Throws<InvalidOperationException>(() => configurator.Settings.Items.First().Value.Value = 640L);
        }

        [Fact]
        public void Without_HALCON_the_service_finds_no_camera()
        {
            using var service = new HardwareSystemConnectivityServiceVideoHalcon();

            Assert.Equal(0, service.Devices.Count);
            // Types still reports Halcon even though no camera was found.
            Assert.Equal(new[] { VideoSourceTypeEnum.Halcon }, service.Types);
            // An identifier of another camera type gives null.
            Assert.Null(service.CreateVideoSource(new VideoSourceIdentifier("cam", VideoSourceTypeEnum.UEye)));
            // The outcome of the first load is kept; asking again gives it without loading again.
            Assert.False(HalconNativeLibLoader.Initialize());
            // Error is read through Value, and its text names the HALCONROOT variable.
            Assert.Contains("HALCONROOT", HalconNativeLibLoader.Error.Value);
        }
    }
}
