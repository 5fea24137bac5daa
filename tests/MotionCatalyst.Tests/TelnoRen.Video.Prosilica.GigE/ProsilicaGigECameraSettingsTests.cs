/*
 * Exercises ProsilicaGigECamera members that work on a camera that was never opened. Every camera
 * comes from the Camera helper, which passes a VideoSourceProsilicaGigE and null for both other
 * constructor arguments. The frame-time test sets the tick frequency and the clock start before
 * calling GetSystemTimeForFrame, because the result is built from both.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Prosilica.GigE;
using TelnoRen.Video.Prosilica.GigE.Interop;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoProsilicaGigE
{
    /// <summary>
    /// The camera's own rules that need no opened camera: its identity, frame times, the names it matches
    /// and the settings it refuses to write while closed (a write that reached the driver would throw here).
    /// </summary>
    public class ProsilicaGigECameraSettingsTests
    {
        private static ProsilicaGigECamera Camera(string identifier = "1234")
        {
            // The constructor parses the identifier as a number, so "1234" works and a non-numeric
            // identifier throws FormatException.
            return new ProsilicaGigECamera(new VideoSourceProsilicaGigE(identifier, "Prosilica test"), null, null);
        }

        [Fact]
        public void A_source_whose_identifier_is_not_a_number_is_no_camera()
        {
            Assert.Throws<FormatException>(() => Camera("GC1380"));
        }

        [Theory]
        [InlineData(0u, 72_000_000u, 12.0)]
        [InlineData(1u, 0u, 10.0 + 4294967296.0 / 36_000_000)]
        public void A_frame_time_is_the_clock_start_plus_its_ticks_over_the_tick_frequency(uint hi, uint lo, double seconds)
        {
            var camera = Camera();
            camera.TimeStampFrequency = 36_000_000;
            camera.SystemTimeCameraClockStart = TimeSpan.FromSeconds(10);

            // The two halves form one 64-bit tick count. With hi 1 and lo 0 that is 4294967296
            // ticks, or about 119.30 s at 36 MHz, so the result is about 129.30 s. With hi 0 and
            // lo 72,000,000 it is 2 s, so the result is 12 s.
            var time = camera.GetSystemTimeForFrame(new tFrame { TimestampHi = hi, TimestampLo = lo });

            // Compared to 6 decimal places because the division is inexact.
            Assert.Equal(seconds, time.TotalSeconds, 6);
        }

        [Fact]
        public void Setting_writes_are_dropped_while_the_camera_is_closed()
        {
            var camera = Camera();

            camera.SetUIntSettingValue(ProsilicaUIntValueSetting.ExposureValue, 100);
            camera.SetFloatSettingValue(ProsilicaFloatValueSetting.FrameRate, 30);
            camera.SetModeValue(ProsilicaModeValueSetting.PixelFormat, "Mono8");

            // The real check is that none of the three writes threw; a write that reached the
            // driver while closed would have failed.
            Assert.False(camera.IsOpen);
        }

        [Fact]
        public void Attribute_values_match_every_enum_name_that_equals_or_contains_them()
        {
            // The expected list shows that the leading space in " Mono" is ignored and that a
            // value found inside a longer name, such as Mono in eFmtMono8 and eFmtMono16, matches
            // each of those names.
            var matched = Camera().MatchWithEnum<tImageFormat>(new[] { " Mono", "Bgr24" });

            Assert.Equal(new List<tImageFormat> { tImageFormat.eFmtMono8, tImageFormat.eFmtMono16, tImageFormat.eFmtBgr24 }, matched);
        }

        [Fact]
        public void Matching_needs_an_enum_type()
        {
            // Int is a value type but not an enum, and the method rejects it with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Camera().MatchWithEnum<int>(new[] { "1" }));
        }
    }
}
