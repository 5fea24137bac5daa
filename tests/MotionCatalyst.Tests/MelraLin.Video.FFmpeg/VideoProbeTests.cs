/*
 * Tests the ffprobe support in two layers. FFProbeHelper parses a fixed JSON sample, and each
 * field is checked, including how malformed or missing values come out. Its argument builder is
 * checked for the frame switches and for the check that the file exists. WindowsVideoProbeService,
 * wrapping an FFmpegProbeService pointed at the ffprobe found on PATH, then probes clips that the
 * ffmpeg program makes on the spot in a temp folder. These tests return early, and so pass, when
 * either program is not on PATH.
 */
using System.Diagnostics;
using MelraLin.Utils.Types;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Utils;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.VideoFFmpeg
{
    /// <summary>
    /// Video probing (import-videos): ffprobe's JSON is read into the container, stream and frame details,
    /// and WindowsVideoProbeService reports the first video stream of a real file.
    /// </summary>
    public class VideoProbeTests
    {
        /// <summary>
        /// One H.264 video stream and one AAC audio stream. Times are h:mm:ss.micro strings, the
        /// video's avg_frame_rate is not a ratio, and the audio duration is "N/A", so the parser's
        /// fallbacks can be checked.
        /// </summary>
        private const string ProbeJson = """
            {
                "streams": [
                    {
                        "index": 0,
                        "codec_name": "h264",
                        "codec_type": "video",
                        "codec_tag_string": "avc1",
                        "codec_tag": "0x31637661",
                        "width": 1920,
                        "height": 1080,
                        "has_b_frames": 2,
                        "sample_aspect_ratio": "1:1",
                        "display_aspect_ratio": "16:9",
                        "pix_fmt": "yuv420p",
                        "level": 40,
                        "r_frame_rate": "30000/1001",
                        "avg_frame_rate": "bogus",
                        "time_base": "1/30000",
                        "start_pts": 0,
                        "start_time": "0:00:00.000000",
                        "duration_ts": 90090,
                        "duration": "0:00:03.003000",
                        "nb_frames": "90",
                        "tags": { "rotate": "90", "language": "und" }
                    },
                    {
                        "index": 1,
                        "codec_name": "aac",
                        "codec_type": "audio",
                        "r_frame_rate": "0/0",
                        "avg_frame_rate": "0/0",
                        "time_base": "1/48000",
                        "start_time": "0:00:00.000000",
                        "duration": "N/A",
                        "nb_frames": "141"
                    }
                ],
                "format": {
                    "filename": "take.mp4",
                    "nb_streams": 2,
                    "format_name": "mov,mp4,m4a,3gp,3g2,mj2",
                    "format_long_name": "QuickTime / MOV",
                    "start_time": "0:00:00.000000",
                    "duration": "0:01:30.500000",
                    "size": "1048576",
                    "bit_rate": "92683"
                }
            }
            """;

        public VideoProbeTests()
        {
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        [Fact]
        public void ParseOutput_ReadsContainerAndStreams()
        {
            var info = FFProbeHelper.ParseOutput(ProbeJson);

            Assert.Equal("take.mp4", info.Format.FileName);
            Assert.Equal(2, info.Format.NumberOfStreams);
            // "0:01:30.500000" reads as 90.5 seconds.
            Assert.Equal(TimeSpan.FromSeconds(90.5), info.Format.Duration);
            // Size and bit rate are strings in the JSON but come out as longs.
            Assert.Equal(1048576L, info.Format.Size);
            Assert.Equal(92683L, info.Format.BitRate);

            var video = info.Streams[0];
            Assert.Equal(CodecType.Video, video.Type);
            Assert.Equal((1920, 1080), (video.Width, video.Height));
            // "30000/1001" stays an exact Rational and is not rounded to 29.97.
            Assert.Equal(new Rational(30000, 1001), video.FrameRate);
            // The colon form "16:9" is parsed into a Rational too.
            Assert.Equal(new Rational(16, 9), video.DisplayAspectRatio);
            // "0:00:03.003000" gives 3003 ms, which agrees with duration_ts 90090 at time base
            // 1/30000 (90090 / 30000 = 3.003 s).
            Assert.Equal(TimeSpan.FromMilliseconds(3003), video.Duration);
            // nb_frames is the string "90" and is read as a long.
            Assert.Equal(90L, video.TotalFrames);
            // has_b_frames is the count 2; any count above zero reads as true.
            Assert.True(video.HasBFrames);
            // The rotation comes from the stream's tags, where "rotate" is "90".
            Assert.Equal(90d, video.Rotation);
            // Malformed ratios and times read as 0/0 and zero rather than failing the probe.
            Assert.Equal(new Rational(0, 0), video.AverageFrameRate);
            Assert.Equal(CodecType.Audio, info.Streams[1].Type);
            // The audio stream's "N/A" duration becomes zero.
            Assert.Equal(TimeSpan.Zero, info.Streams[1].Duration);
            // Frames are only listed with -show_frames.
            Assert.Empty(info.Frames);
        }

        [Theory]
        [InlineData("   ")]
        [InlineData("null")]
        public void ParseOutput_WithoutJson_Throws(string output)
        {
            // Blank output and the literal "null" both yield no JSON object, and both must raise
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => FFProbeHelper.ParseOutput(output));
        }

        [Fact]
        public void GenerateFFProbeParameters_AsksForFramesOnlyWhenRequested_AndNeedsAnExistingFile()
        {
            // GetTempFileName creates an empty file, so the path exists while the parameters are
            // built.
            var file = new FileInfo(Path.GetTempFileName());
            try
            {
                var plain = FFProbeHelper.GenerateFFProbeParameters(file);
                var withFrames = FFProbeHelper.GenerateFFProbeParameters(file, showFrames: true, countFrames: true);

                Assert.DoesNotContain("-show_frames", plain);
                Assert.Contains("-show_frames", withFrames);
                Assert.Contains("-count_frames", withFrames);
                // The input file goes last, quoted, after -i.
                Assert.EndsWith($"-i \"{file.FullName}\"", plain);
            }
            finally
            {
                file.Delete();
            }

            // The file is gone now, and the builder must refuse the missing path with
            // FileNotFoundException instead of producing arguments.
            Assert.Throws<FileNotFoundException>(() => FFProbeHelper.GenerateFFProbeParameters(file));
        }

        [Fact]
        public async Task ProbeAsync_ReportsTheVideoStreamOfAClip()
        {
            var ffmpeg = FindTool("ffmpeg");
            var ffprobe = FindTool("ffprobe");
            if (ffmpeg == null || ffprobe == null)
            {
                // Probing runs the ffprobe program; without FFmpeg on the machine there is nothing to run.
                return;
            }

            var dir = Directory.CreateTempSubdirectory("probe");
            try
            {
                var clip = new FileInfo(Path.Combine(dir.FullName, "clip.mp4"));
                // A 2 s test pattern at 25 fps and 320x240, which is 50 frames, encoded as MPEG-4.
                RunFFmpeg(ffmpeg, $"-v error -f lavfi -i testsrc=duration=2:size=320x240:rate=25 -c:v mpeg4 -pix_fmt yuv420p \"{clip.FullName}\"");
                var service = new WindowsVideoProbeService(new FFmpegProbeService(new FileInfo(ffprobe)));

                var result = await service.ProbeAsync(clip);

                Assert.Equal(320, result.Width);
                Assert.Equal(240, result.Height);
                // The frame rate is compared to three decimal places and the duration to one, so
                // small container rounding is tolerated.
                Assert.Equal(25d, result.FrameRate, 3);
                Assert.Equal(2d, result.Duration.TotalSeconds, 1);
                // The generated clip has no rotate tag, so the rotation is 0.
                Assert.Equal(0d, result.Rotation);
            }
            finally
            {
                dir.Delete(recursive: true);
            }
        }

        [Fact]
        public async Task ProbeAsync_OfAFileWithoutVideo_ReportsNoVideo()
        {
            var ffmpeg = FindTool("ffmpeg");
            var ffprobe = FindTool("ffprobe");
            if (ffmpeg == null || ffprobe == null)
            {
                return;
            }

            var dir = Directory.CreateTempSubdirectory("probe");
            try
            {
                var sound = new FileInfo(Path.Combine(dir.FullName, "sound.wav"));
                // A WAV file with a single audio stream and no video stream.
                RunFFmpeg(ffmpeg, $"-v error -f lavfi -i sine=frequency=440:duration=1 \"{sound.FullName}\"");
                var service = new WindowsVideoProbeService(new FFmpegProbeService(new FileInfo(ffprobe)));

                var result = await service.ProbeAsync(sound);

                // With no video stream the service reports zero size and zero duration instead of
                // throwing.
                Assert.Equal((0, 0), (result.Width, result.Height));
                Assert.Equal(TimeSpan.Zero, result.Duration);
            }
            finally
            {
                dir.Delete(recursive: true);
            }
        }

        internal static string? FindTool(string name)
        {
            // PATH entries are tried in order and the first hit wins. The name is joined to each
            // directory as given, with no extension added.
            foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                var candidate = Path.Combine(dir, name);
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
            return null;
        }

        internal static void RunFFmpeg(string ffmpeg, string arguments)
        {
            // -y is put in front so ffmpeg overwrites existing outputs without asking. The call
            // blocks until exit, and any non-zero exit code fails the test.
            using var process = Process.Start(new ProcessStartInfo(ffmpeg, "-y " + arguments) { UseShellExecute = false })!;
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }
}
