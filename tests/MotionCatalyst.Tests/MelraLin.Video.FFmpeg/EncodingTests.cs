/*
 * Tests the managed parts of the FFmpeg encoding code plus two jobs that run the ffmpeg
 * executable. The pure tests cover the AVSampleFormat mapping in both directions and
 * FFmpegLogFingerprint turning a log line into a three-part grouping key. They also cover
 * FFmpegLogConditions spotting NVENC driver and CUDA context messages, and FFmpegPSNR reading the
 * psnr and ssim filter summaries from output lines. The process tests look for ffmpeg on PATH with
 * FindTool and return early without it. Otherwise they build test clips in a temporary directory
 * that is deleted in finally.
 */
using System.Diagnostics;
using FFmpeg.AutoGen;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.FFmpeg;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.VideoFFmpeg
{
    /// <summary>
    /// The encoding side that needs no native FFmpeg library: the encoder's sample format mapping, the reading of
    /// FFmpeg's log lines into error-report fingerprints and driver conditions, the PSNR/SSIM score read from the
    /// ffmpeg program's output, and the ffmpeg program jobs (encoding with progress, quality comparison).
    /// </summary>
    public class EncodingTests
    {
        public EncodingTests()
        {
            // Logging is set up once per test instance before the code under test runs.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        [Theory]
        [InlineData(AVSampleFormat.AV_SAMPLE_FMT_U8, AudioFormatEnum.Unsigned8)]
        [InlineData(AVSampleFormat.AV_SAMPLE_FMT_S16, AudioFormatEnum.Signed16)]
        [InlineData(AVSampleFormat.AV_SAMPLE_FMT_S32, AudioFormatEnum.Signed32)]
        [InlineData(AVSampleFormat.AV_SAMPLE_FMT_FLT, AudioFormatEnum.Float)]
        [InlineData(AVSampleFormat.AV_SAMPLE_FMT_DBL, AudioFormatEnum.Double)]
        [InlineData(AVSampleFormat.AV_SAMPLE_FMT_U8P, AudioFormatEnum.Unsigned8P)]
        [InlineData(AVSampleFormat.AV_SAMPLE_FMT_S16P, AudioFormatEnum.Signed16P)]
        [InlineData(AVSampleFormat.AV_SAMPLE_FMT_S32P, AudioFormatEnum.Signed32P)]
        [InlineData(AVSampleFormat.AV_SAMPLE_FMT_FLTP, AudioFormatEnum.FloatP)]
        [InlineData(AVSampleFormat.AV_SAMPLE_FMT_DBLP, AudioFormatEnum.DoubleP)]
        public void SampleFormats_MapBothWays(AVSampleFormat ffmpegFormat, AudioFormatEnum format)
        {
            // Each row checks GetFormat and GetFFmpegFormat, so the two directions stay inverse
            // for interleaved and planar (P) formats alike.
            Assert.Equal(format, ffmpegFormat.GetFormat());
            Assert.Equal(ffmpegFormat, format.GetFFmpegFormat());
        }

        [Fact]
        public void SampleFormat_WithoutAppFormat_IsRejected()
        {
            // S64 has no AudioFormatEnum counterpart, and GetFormat throws rather than returning a
            // default.
            Assert.Throws<ArgumentOutOfRangeException>(() => AVSampleFormat.AV_SAMPLE_FMT_S64.GetFormat());
        }

        [Theory]
        // The component, the encoder's error code and every size, address and number become placeholders, so
        // the same failure on other machines and streams groups together.
        [InlineData("[h264_nvenc @ 0x1a2b3c4d] OpenEncodeSessionEx failed (-22): out of memory (10): Invalid argument",
            "h264_nvenc", "OpenEncodeSessionEx failed (#):")]
        [InlineData("[swscaler @ 000001d2f3a4b5c6] Warning: data is not aligned! This can lead to a speed loss",
            "swscaler", "Warning: data is not aligned! This can lead to a speed loss")]
        [InlineData("Input picture width (1921x1080) is greater than stride (1920)",
            "(none)", "Input picture width (#) is greater than stride (#)")]
        public void LogFingerprint_GroupsTheSameFailure(string logLine, string component, string template)
        {
            // In these rows the key is "ffmpeg-log", then the bracketed component or "(none)",
            // then the template; for example, (1921x1080) becomes (#), and in the nvenc row the
            // template stops after the first code, dropping the rest of the message.
            Assert.Equal(new[] { "ffmpeg-log", component, template }, FFmpegLogFingerprint.Create(logLine));
        }

        [Theory]
        [InlineData("[h264_nvenc @ 0x55] Driver does not support the required nvenc API version. Required: 12.1 Found: 11.0", true, false)]
        [InlineData("[hevc_nvenc @ 0x55] The minimum required Nvidia driver for nvenc is 530.41 or newer", true, false)]
        [InlineData("[AVHWDeviceContext @ 0x55] cuDevicePrimaryCtxSetFlags(...) failed -> CUDA_ERROR_PRIMARY_CONTEXT_ACTIVE", false, true)]
        [InlineData("[AVHWDeviceContext @ 0x55] cuDevicePrimaryCtxSetFlags(...) failed -> CUDA_ERROR_INVALID_VALUE", false, false)]
        [InlineData(null, false, false)]
        public void LogConditions_RecogniseDriverAndCudaFailures(string? logLine, bool driverTooOld, bool cudaBusy)
        {
            // A null line matches neither condition, and a CUDA error other than
            // PRIMARY_CONTEXT_ACTIVE does not count as busy.
            Assert.Equal(driverTooOld, FFmpegLogConditions.IsNvencDriverTooOld(logLine));
            Assert.Equal(cudaBusy, FFmpegLogConditions.IsCudaPrimaryContextBusy(logLine));
        }

        [Theory]
        [InlineData("[Parsed_psnr_2 @ 0x5] PSNR y:35.1 u:40.2 v:40.3 average:35.243028 min:30.1 max:40.2",
            "[Parsed_ssim_3 @ 0x6] SSIM Y:0.91 (10.5) U:0.95 V:0.95 All:0.464478 (2.72)", 35.243028, 0.464478)]
        [InlineData("[Parsed_psnr_2 @ 0x5] PSNR y:inf u:inf v:inf average:inf min:inf max:inf",
            "[Parsed_ssim_3 @ 0x6] SSIM Y:1.000000 (inf) All:inf", double.PositiveInfinity, double.PositiveInfinity)]
        [InlineData("frame=   50 fps=0.0 q=-0.0 Lsize=N/A time=00:00:02.00", "no score here", double.NaN, double.NaN)]
        public void Psnr_IsReadFromTheFilterSummaries(string psnrLine, string ssimLine, double psnr, double ssim)
        {
            // Each filter warns first when the inputs' time bases differ; the score is on its summary line.
            var score = new FFmpegPSNR(new[]
            {
                "[Parsed_psnr_2 @ 0x5] not matching timebases found between first input: 1/12800 and second input 1/25, results may be incorrect!",
                "[Parsed_ssim_3 @ 0x6] not matching timebases found between first input: 1/12800 and second input 1/25, results may be incorrect!",
                "frame=   50 fps=0.0",
                psnrLine,
                ssimLine
            });

            // PSNR is taken from average: and SSIM from All:, not from the per-plane values; inf
            // reads as positive infinity, and lines without a summary leave NaN; 6 is the number
            // of decimal places compared.
            Assert.Equal(psnr, score.PSNR, 6);
            Assert.Equal(ssim, score.SSIM, 6);
        }

        [Fact]
        public async Task EncodingJob_ReportsTheFramesWritten_AndFailsOnAnFFmpegError()
        {
            // FindTool looks for a file named exactly "ffmpeg" in each PATH directory, with no
            // extension added.
            var ffmpeg = FindTool("ffmpeg");
            if (ffmpeg == null)
            {
                // The job runs the ffmpeg program; without FFmpeg on the machine there is nothing to run.
                return;
            }

            // A new temporary subdirectory keeps the outputs apart and is removed with its
            // contents in finally.
            var dir = Directory.CreateTempSubdirectory("encode");
            try
            {
                var output = new FileInfo(Path.Combine(dir.FullName, "out.mp4"));
                var service = new FFmpegProcessEncodingService(new FileInfo(ffmpeg));
                var progress = new RecordingProgress();

                // testsrc at rate 25 for duration 2 gives 2 × 25 = 50 frames, the highest progress
                // value expected.
                var job = service.CreateJob($"-hide_banner -y -f lavfi -i testsrc=duration=2:size=160x120:rate=25 -c:v mpeg4 \"{output.FullName}\"", progress);
                await job.Start();

                Assert.True(File.Exists(output.FullName));
                // Checking Max means the test does not depend on the order or number of progress
                // reports.
                Assert.Equal(50, progress.Values.Max());

                // The input file does not exist, so ffmpeg fails; ThrowsAnyAsync accepts any
                // exception type that Start raises for it.
                var failing = service.CreateJob($"-hide_banner -y -i \"{Path.Combine(dir.FullName, "missing.mp4")}\" \"{output.FullName}\"", new RecordingProgress());
                await Assert.ThrowsAnyAsync<Exception>(() => failing.Start());
            }
            finally
            {
                dir.Delete(recursive: true);
            }
        }

        [Fact]
        public async Task PsnrJob_ScoresAnEncodedClipAgainstItsSource()
        {
            var ffmpeg = FindTool("ffmpeg");
            if (ffmpeg == null)
            {
                return;
            }

            var dir = Directory.CreateTempSubdirectory("psnr");
            try
            {
                var source = new FileInfo(Path.Combine(dir.FullName, "source.avi"));
                var encoded = new FileInfo(Path.Combine(dir.FullName, "encoded.mp4"));
                // The source is stored as raw yuv420p video, and the second run re-encodes it with
                // lossy mpeg4 at quality scale 10.
                Run(ffmpeg, $"-v error -y -f lavfi -i testsrc=duration=1:size=160x120:rate=25 -c:v rawvideo -pix_fmt yuv420p \"{source.FullName}\"");
                Run(ffmpeg, $"-v error -y -i \"{source.FullName}\" -c:v mpeg4 -q:v 10 \"{encoded.FullName}\"");
                var service = new FFmpegProcessPSNRService(new FileInfo(ffmpeg));

                var lossy = await service.CreateJob(encoded, source, new RecordingProgress()).Start();
                // Scoring the source against itself compares identical frames, which gives an
                // infinite PSNR.
                var identical = await service.CreateJob(source, source, new RecordingProgress()).Start();

                // The ranges are wide so the test holds whatever exact score the installed encoder
                // produces.
                Assert.InRange(lossy.PSNR, 15d, 60d);
                Assert.InRange(lossy.SSIM, 0.3d, 1d);
                Assert.Equal(double.PositiveInfinity, identical.PSNR);
            }
            finally
            {
                dir.Delete(recursive: true);
            }
        }

        /// <summary>
        /// The lock serialises Report calls, so reports from several threads cannot corrupt the
        /// list.
        /// </summary>
        private sealed class RecordingProgress : IProgress<int>
        {
            public List<int> Values { get; } = new();

            public void Report(int value)
            {
                lock (Values)
                {
                    Values.Add(value);
                }
            }
        }

        private static string? FindTool(string name)
        {
            // A missing PATH counts as empty and empty entries are skipped, so Path.Combine never
            // gets a blank directory.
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

        private static void Run(string tool, string arguments)
        {
            // The tool runs directly without the shell; the test waits for it and requires exit
            // code 0, so a failed clip preparation fails the test before any scoring.
            using var process = Process.Start(new ProcessStartInfo(tool, arguments) { UseShellExecute = false })!;
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }
}
