using System.Globalization;
using MelraLin.Video.MediaInfo;

namespace MelraLin.Video.FFmpeg;

/// <summary>
/// Writes one frame from the middle of the video (or at seekFraction of its duration) to an image
/// file using the external ffmpeg process.
/// </summary>
public sealed class FFThumbnailGenerator : IDisposable
{
    private readonly FFmpegProcessEncodingService _encodingService;

    public FFThumbnailGenerator()
    {
        _encodingService = new FFmpegProcessEncodingService(null);
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// scale multiplies the width, and the height follows from the aspect ratio; scales within 0.01
    /// of 1 are not applied.
    /// </summary>
    public async Task CreateThumbnailAsync(FileInfo inputVideoFile, FileInfo outputImageFile, double scale = 1.0d,
        CancellationToken cancellationToken = default, double seekFraction = 0.5d)
    {
        ArgumentNullException.ThrowIfNull(inputVideoFile);
        ArgumentNullException.ThrowIfNull(outputImageFile);

        double rotation = 0.0d;

        using var mediaInfoHelper = new MediaInfoHelper(inputVideoFile);

        var mediaInfoVideoStreams =
            mediaInfoHelper.VideoStreams[0];
        if (mediaInfoHelper.VideoStreams.Count >= 1)
        {
            rotation = mediaInfoVideoStreams.Rotation;
        }

        var duration = mediaInfoVideoStreams.Duration;
        // Seeking to seekFraction of the duration: 0.5 of a 10 s clip gives 00:00:05.000.
        var seekTime = TimeSpan.FromTicks((long)(duration.Ticks * seekFraction));

        // Build video filters
        double normalizedRotation = rotation % 360;
        string? filters = null;

        // Apply rotation only for non-axis-aligned angles (arbitrary angles)
        if (Math.Abs(normalizedRotation % 90) >= 0.1) 
        {
            filters = string.Format(CultureInfo.InvariantCulture, "rotate={0}*PI/180", normalizedRotation);
        }

        // Apply scale if not 1.0
        if (Math.Abs(scale - 1.0d) > 0.01d)
        {
            // Starting from an empty string lets scale be appended after an optional rotate
            // filter, separated by a comma.
            filters ??= "";
            if (!string.IsNullOrWhiteSpace(filters))
                filters += ",";
            filters += string.Format(CultureInfo.InvariantCulture,"scale=iw*{0}:-1", scale);
        }

        // Wrap in -vf if we have any filters
        if (!string.IsNullOrWhiteSpace(filters))
        {
            filters = "-vf \"" + filters + "\"";
        }


        // -ss comes before -i, so ffmpeg seeks the input before decoding.
        var args =
            $"-hide_banner -ss {seekTime:hh':'mm':'ss'.'fff} -i \"{inputVideoFile.FullName}\" -metadata:s:v:0 rotate=0 {filters} -f image2 -frames:v 1 \"{outputImageFile.FullName}\"";

        var job = _encodingService.CreateJob(args, null, cancellationToken);

        await job.Start().ConfigureAwait(false);
        outputImageFile.Refresh();

        // Success is judged by the output file existing after the job finishes.
        if (!File.Exists(outputImageFile.FullName))
        {
            throw new FileNotFoundException("Output file not found", outputImageFile.FullName);
        }
    }
}
