/*
 * Drives VideoWhiteBalanceAnalyzer with uniform 16x16 BGRA frames and a clock that the tests set
 * by hand. Each Analyze call builds a frame and passes it with the settings to
 * AnalyzeFrameIfNeeded. Each result the analyzer uses shows up as one error value in _updates, and
 * the gains are read back from the settings object the analyzer writes to. The native block behind
 * each frame is kept in _blocks and freed in Dispose at the end of the test.
 */
using System.Runtime.InteropServices;
using VideoWhiteBalanceFilterSettings = MelraLin.Collect.Core.Video.VideoWhiteBalanceFilterSettings;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using Xunit;

namespace MotionCatalyst.Tests.Video.Filtering
{
    /// <summary>
    /// The automatic white balance of the filter chain: when a frame is analysed (off, once,
    /// continuous with its warm-up pace), which results are used, and how the gains written to the
    /// filter settings follow the analysis. Frames are real BGRA VideoFrames over a plain block.
    /// </summary>
    public sealed class VideoWhiteBalanceAnalyzerTests : IDisposable
    {
        private const int Side = 16;
        /// <summary>
        /// Every block allocated by Frame stays here until Dispose frees it.
        /// </summary>
        private readonly List<nint> _blocks = [];
        /// <summary>
        /// The analyzer reads time only from this clock, so the warm-up timing is decided by the
        /// values the tests assign.
        /// </summary>
        private readonly Clock _clock = new();
        /// <summary>
        /// The error value of each update callback, in order; its count is the number of results
        /// used.
        /// </summary>
        private readonly List<float> _updates = [];

        public VideoWhiteBalanceAnalyzerTests()
        {
            // The analyzer logs through the Video logger, which the program sets up at start; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        public void Dispose()
        {
            foreach (var block in _blocks)
                Marshal.FreeHGlobal(block);
        }

        /// <summary>
        /// Time never advances by itself; Restart sets it back to zero.
        /// </summary>
        private sealed class Clock : ITimeProvider
        {
            public long ElapsedMilliseconds { get; set; }
            public void Restart() => ElapsedMilliseconds = 0;
        }

        private Ref<IVideoFrame> Frame(byte r, byte g, byte b)
        {
            // 16 * 16 pixels * 4 bytes = 1024 bytes, with a row stride of 64 bytes.
            const int size = Side * Side * 4;
            var block = Marshal.AllocHGlobal(size);
            _blocks.Add(block);
            var pixels = new byte[size];
            for (var i = 0; i < size; i += 4)
            {
                // BGRA byte order: blue first, red third, and alpha always 255.
                pixels[i] = b;
                pixels[i + 1] = g;
                pixels[i + 2] = r;
                pixels[i + 3] = 255;
            }

            Marshal.Copy(pixels, 0, block, size);
            var mediaType = new ImageMediaType(new ImageFormat(ImagePixelFormatEnum.BGRA32, ColorRange.Full, ColorSpace.RGB), new Size(Side, Side));
            var image = new NativeImage1(mediaType, new NativeBufferDummy(block, size), Side * 4, new NativeImageSize(new Size(Side, Side), ImagePixelFormatEnum.BGRA32));
            // The Ref is returned to Analyze, which disposes it after the call.
            return Ref.Own<IVideoFrame>(new VideoFrame(Ref.Own<NativeImage>(image)));
        }

        /// <summary>
        /// Gray-world mode with the adaptive preset off; the gains start at 1, as the first test
        /// shows.
        /// </summary>
        private static VideoWhiteBalanceFilterSettings Settings(WhiteBalanceAutoSamplingMode sampling) => new()
        {
            Mode = WhiteBalanceMode.GrayWorld,
            AutoSamplingMode = sampling,
            AdaptivePreset = WhiteBalanceAdaptivePreset.Off,
        };

        private void Analyze(VideoWhiteBalanceAnalyzer analyzer, VideoWhiteBalanceFilterSettings settings, byte r, byte g, byte b)
        {
            using var frame = Frame(r, g, b);
            // Only the error argument of the callback is recorded; the other three are ignored.
            analyzer.AnalyzeFrameIfNeeded(frame, settings, (error, _, _, _) => _updates.Add(error));
        }

        // Gray world of a uniform (200, 150, 100) frame, sRGB taken as gamma 2.2.
        private static readonly float WarmR = (float)Math.Pow(0.75, 2.2);
        /// <summary>
        /// Green mean 150 over red 200 gives 0.75, and 150 over blue 100 gives 1.5. Raised to the
        /// 2.2 power, that is WarmR ≈ 0.531 and WarmB ≈ 2.440.
        /// </summary>
        private static readonly float WarmB = (float)Math.Pow(1.5, 2.2);

        [Fact]
        public void With_sampling_disabled_nothing_is_analysed()
        {
            using var analyzer = new VideoWhiteBalanceAnalyzer(_clock);
            var settings = Settings(WhiteBalanceAutoSamplingMode.Disabled);

            Analyze(analyzer, settings, 200, 150, 100);

            // No callback ran, and the settings keep their gains of 1.
            Assert.Empty(_updates);
            Assert.Equal((1f, 1f, 1f), (settings.GainR, settings.GainG, settings.GainB));
        }

        [Fact]
        public void Once_writes_the_first_result_unblended_and_then_stops_until_reset()
        {
            using var analyzer = new VideoWhiteBalanceAnalyzer(_clock);
            var settings = Settings(WhiteBalanceAutoSamplingMode.Once);

            Analyze(analyzer, settings, 200, 150, 100);

            // The first confident result is written in full, with no step limit.
            Assert.Single(_updates);
            Assert.Equal(WarmR, settings.GainR, 3);
            Assert.Equal(1f, settings.GainG);
            Assert.Equal(WarmB, settings.GainB, 3);

            // An opposite cast after the first result is ignored while Once is spent.
            Analyze(analyzer, settings, 100, 150, 200);
            Assert.Single(_updates);

            analyzer.Reset();
            Analyze(analyzer, settings, 100, 150, 200);
            Assert.Equal(2, _updates.Count);
            // After Reset the blue-cast frame is analysed. It mirrors the warm one, so red now
            // gets 150 / 100 raised to 2.2, the WarmB value.
            Assert.Equal(WarmB, settings.GainR, 3);
        }

        [Fact]
        public void A_result_with_low_confidence_is_not_used_and_once_tries_again_on_the_next_frame()
        {
            using var analyzer = new VideoWhiteBalanceAnalyzer(_clock);
            var settings = Settings(WhiteBalanceAutoSamplingMode.Once);

            Analyze(analyzer, settings, 10, 10, 10); // too dark to judge

            // The dark frame produced no update and left the gains alone, so Once is still
            // pending.
            Assert.Empty(_updates);
            Assert.Equal(1f, settings.GainR);

            Analyze(analyzer, settings, 200, 150, 100);

            Assert.Single(_updates);
            Assert.Equal(WarmR, settings.GainR, 3);
        }

        [Fact]
        public void Gains_applied_by_calibration_are_multiplied_in_and_renormalised_to_green()
        {
            using var analyzer = new VideoWhiteBalanceAnalyzer(_clock) { AppliedGains = new AppliedWhiteBalanceGains(2f, 0.5f, 1f) };
            var settings = Settings(WhiteBalanceAutoSamplingMode.Once);

            Analyze(analyzer, settings, 200, 150, 100);

            // The applied gains (2, 0.5, 1) are multiplied in and the result is divided by the
            // green factor 0.5. Red becomes 0.531 * 2 / 0.5 ≈ 2.12. Blue becomes 2.44 / 0.5 ≈
            // 4.88, which is clamped to 3.
            Assert.Equal(Math.Clamp(WarmR * 2f / 0.5f, 0.5f, 3f), settings.GainR, 3);
            Assert.Equal(1f, settings.GainG);
            Assert.Equal(Math.Clamp(WarmB / 0.5f, 0.5f, 3f), settings.GainB, 3);
        }

        [Fact]
        public void Continuous_sampling_waits_50_ms_in_warm_up_and_then_moves_gains_by_at_most_0_05_per_update()
        {
            using var analyzer = new VideoWhiteBalanceAnalyzer(_clock);
            var settings = Settings(WhiteBalanceAutoSamplingMode.Continuous);

            // 49 ms is still short of the 50 ms warm-up pace, so no analysis happens.
            _clock.ElapsedMilliseconds = 49;
            Analyze(analyzer, settings, 200, 150, 100);
            Assert.Empty(_updates);

            // At 50 ms the frame is analysed, and the first continuous result is written without a
            // step limit.
            _clock.ElapsedMilliseconds = 50;
            Analyze(analyzer, settings, 200, 150, 100);
            Assert.Single(_updates);
            Assert.Equal(WarmR, settings.GainR, 3);

            // The scene turns blue: the next estimate is far away, the written gains only step.
            _clock.ElapsedMilliseconds = 50;
            Analyze(analyzer, settings, 100, 150, 200);
            Assert.Equal(2, _updates.Count);
            // The red target is about 2.44, but red only moves from 0.531 to about 0.581; blue
            // moves from 2.440 down to about 2.390.
            Assert.Equal(WarmR + 0.05f, settings.GainR, 3);
            Assert.Equal(WarmB - 0.05f, settings.GainB, 3);
            // The reported error is WarmB - WarmR ≈ 1.909, the gap between the new estimate and
            // the gains before the step, which is the same for red and blue here.
            Assert.Equal(WarmB - WarmR, analyzer.CurrentErrorMagnitude, 3);
        }
    }
}
