/*
 * Makes a thumbnail image from a video file by passing the work to a new FFThumbnailGenerator,
 * which is disposed when the call ends.
 */
using TelnoRen.Model.Interfaces.Services;

namespace MelraLin.Video.FFmpeg;

/// <summary>
/// Windows implementation of IThumbnailService via FFmpeg.
/// </summary>
/// <seealso cref="FFThumbnailGenerator"/>
public sealed class WindowsThumbnailService : IThumbnailService
{
    public async Task CreateThumbnailAsync(FileInfo videoFile, FileInfo outputFile, double seekFraction = 0.5, double scale = 1.0, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(videoFile);
        ArgumentNullException.ThrowIfNull(outputFile);

        using var generator = new FFThumbnailGenerator();
        // The generator takes scale, token and seek fraction in that order, which differs from
        // this method's parameter order.
        await generator.CreateThumbnailAsync(videoFile, outputFile, scale, ct, seekFraction).ConfigureAwait(false);
    }
}
