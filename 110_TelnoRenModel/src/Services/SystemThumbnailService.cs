/*
 * Saves one frame of a video as an image by running ffmpeg. It first asks the injected
 * IVideoProbeService for the duration and seeks to seekFraction of it. Scaling by width is
 * optional. A non-zero ffmpeg exit throws through CliWrap's validation. A missing output file
 * afterwards throws FileNotFoundException.
 */
using System.Globalization;
using System.IO;
using CliWrap;
using CliWrap.Buffered;
using TelnoRen.Model.Interfaces.Services;

namespace TelnoRen.Model.Services;

public sealed class SystemThumbnailService(IVideoProbeService videoProbeService, string ffmpegPath = "ffmpeg") : IThumbnailService
{
    private readonly string                  _ffmpegPath        = ffmpegPath;
    private readonly IVideoProbeService _videoProbeService = videoProbeService ?? throw new ArgumentNullException(nameof(videoProbeService));

    public async Task CreateThumbnailAsync(FileInfo videoFile, FileInfo outputFile, double seekFraction = 0.5, double scale = 1.0, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(videoFile);
        ArgumentNullException.ThrowIfNull(outputFile);

        var probe = await _videoProbeService.ProbeAsync(videoFile, ct)
                                            .ConfigureAwait(false);

        // seekFraction is not clamped. For example, a 100 s video with 0.5 gives 50 s, written as
        // "00:00:50.000". The "hh" format writes only the hours part, so days are dropped.
        var seekTime = TimeSpan.FromTicks((long)(probe.Duration.Ticks * seekFraction));

        // "-ss" comes before "-i", so ffmpeg seeks in the input before decoding.
        var args = new List<string>
                   {
                       "-hide_banner", "-ss", seekTime.ToString("hh\\:mm\\:ss\\.fff", CultureInfo.InvariantCulture), "-i", videoFile.FullName, // input
                   };

        // Optional scaling
        if (Math.Abs(scale - 1.0) > 0.01)
        {
            // Used only when scale differs from 1 by more than 0.01. For example, 0.5 gives
            // "scale=iw*0.5:-1", where -1 keeps the aspect ratio.
            args.Add("-vf");
            args.Add(string.Format(CultureInfo.InvariantCulture, "scale=iw*{0}:-1", scale));
        }

        // The image2 muxer writes exactly one video frame to the output path.
        args.AddRange(
                      [
                          "-f", "image2", "-frames:v", "1", outputFile.FullName,
                      ]);

        _ = await Cli.Wrap(_ffmpegPath)
                     .WithArguments(args)
                     .WithValidation(CommandResultValidation.ZeroExitCode)
                     .ExecuteBufferedAsync(ct)
                     .ConfigureAwait(false);

        // FileInfo caches Exists from earlier, so it must be refreshed after ffmpeg writes the
        // file.
        outputFile.Refresh();

        if (!outputFile.Exists)
        {
            throw new FileNotFoundException("Output file not found", outputFile.FullName);
        }
    }
}
