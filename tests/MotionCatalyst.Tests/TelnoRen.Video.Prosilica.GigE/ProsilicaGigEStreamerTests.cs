/*
 * Checks the order of work in the ProsilicaGigEStreamer constructor when no driver is present: it
 * must switch the collector to DirectIntoRingBuffer and then fail on its initialisation check. The
 * test constructor points the static Log at the temp folder so that Log.Video can be handed to the
 * streamer.
 */
using System;
using System.IO;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Prosilica.GigE;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoProsilicaGigE
{
    /// <summary>
    /// The streamer writes frames straight into the collector's ring buffer, so it puts the collector in
    /// direct mode before anything else; without the PvAPI driver it cannot be made at all.
    /// </summary>
    public class ProsilicaGigEStreamerTests
    {
        public ProsilicaGigEStreamerTests()
        {
            var dir = new DirectoryInfo(Path.GetTempPath());
            Log.Init(new LoggingService(LoggingService.LogServiceType.Debug, dir, dir));
        }

        /// <summary>
        /// A do-nothing collector whose only state is Mode, so the mode is the one trace the
        /// streamer can leave on it; DirectRingBufferGetEmptyBuffer returns null.
        /// </summary>
        private sealed class Collector : IVideoFrameCollectorConstantSize
        {
            public VideoFrameCollectorModeEnum Mode { get; set; }
            public void Start() { }
            public void Stop() { }
            public void FrameReceived(MediaSample mediaSample) { }
            public void FrameDropped(MediaSample mediaSample) { }
            public void FramesDropped(uint num) { }
            public MediaSample DirectRingBufferGetEmptyBuffer(uint frameSize) { return null; }
            public void DirectRingBufferEnqueueBuffer(MediaSample mediaSample) { }
            public void SetConstantSizeBuffers(uint bufferSize) { }
        }

        [Fact]
        public void The_collector_is_put_in_direct_mode_and_without_the_driver_no_streamer_is_made()
        {
            var collector = new Collector();

            // Assert.Throws matches the exact type, so the constructor must throw Exception itself
            // and not a subclass.
            var ex = Assert.Throws<Exception>(() => new ProsilicaGigEStreamer(
                Log.Video, null, new VideoSourceProsilicaGigE("1234", "Prosilica test"), null, collector));

            Assert.Equal("can not use ProsilicaGigEStreamer without ProsilicaGigE being initialized", ex.Message);
            // The mode is already set although construction failed, which shows the assignment
            // comes before the initialisation check.
            Assert.Equal(VideoFrameCollectorModeEnum.DirectIntoRingBuffer, collector.Mode);
        }
    }
}
