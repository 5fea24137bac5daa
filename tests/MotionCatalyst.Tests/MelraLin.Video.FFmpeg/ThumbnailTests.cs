using System.Diagnostics;
using MelraLin.Video.FFmpeg;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.VideoFFmpeg
{
    /// <summary>
    /// Thumbnails of imported videos (import-videos): one frame from the middle of the clip (or at the fraction asked), scaled by width,
    /// written by the ffmpeg program that the thumbnail service expects beside its assembly.
    /// </summary>
    public class ThumbnailTests
    {
        public ThumbnailTests()
        {
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        [Theory]
        [InlineData(0.5, 255)]
        [InlineData(0.1, 0)]
        public async Task Thumbnail_IsTheFrameAtTheSeekFraction_ScaledByWidth(double seekFraction, int shade)
        {
            var ffmpeg = FindTool("ffmpeg");
            if (ffmpeg == null || FindTool("ffprobe") == null)
            {
                // The thumbnail runs the ffmpeg program and reads the clip with ffprobe; without FFmpeg there is nothing to run.
                return;
            }

            // The service runs ffmpeg.exe from the folder of its own assembly.
            var besideAssembly = Path.Combine(Path.GetDirectoryName(typeof(WindowsThumbnailService).Assembly.Location)!, "ffmpeg.exe");
            var linked = false;
            if (!File.Exists(besideAssembly))
            {
                File.CreateSymbolicLink(besideAssembly, ffmpeg);
                linked = true;
            }

            var dir = Directory.CreateTempSubdirectory("thumb");
            try
            {
                // 3 s: black, white, black; the middle (1.5 s) is white, 0.3 s is black.
                var clip = new FileInfo(Path.Combine(dir.FullName, "clip.mp4"));
                Run(ffmpeg, "-v error -y -f lavfi -i color=black:size=160x120:rate=25:duration=1 -f lavfi -i color=white:size=160x120:rate=25:duration=1 " +
                            "-f lavfi -i color=black:size=160x120:rate=25:duration=1 -filter_complex \"[0][1][2]concat=n=3\" -c:v mpeg4 -q:v 2 " +
                            $"\"{clip.FullName}\"");
                var image = new FileInfo(Path.Combine(dir.FullName, "thumb.png"));

                await new WindowsThumbnailService().CreateThumbnailAsync(clip, image, seekFraction, scale: 0.5);

                var raw = Path.Combine(dir.FullName, "thumb.raw");
                Run(ffmpeg, $"-v error -y -i \"{image.FullName}\" -f rawvideo -pix_fmt gray \"{raw}\"");
                var pixels = File.ReadAllBytes(raw);
                Assert.Equal(80 * 60, pixels.Length);
                Assert.InRange(pixels.Average(p => p), shade - 55, shade + 55);
            }
            finally
            {
                dir.Delete(recursive: true);
                if (linked)
                {
                    File.Delete(besideAssembly);
                }
            }
        }

        private static string? FindTool(string name)
        {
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
            using var process = Process.Start(new ProcessStartInfo(tool, arguments) { UseShellExecute = false })!;
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }
}
