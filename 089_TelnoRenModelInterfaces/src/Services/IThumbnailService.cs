namespace TelnoRen.Model.Interfaces.Services;

/// <summary>
/// Interface for thumbnail generation operations.
/// </summary>
public interface IThumbnailService
{
   /// <summary>
   /// Creates a thumbnail from a video file at a specified seek position.
   /// </summary>
   /// <param name="videoFile">The input video file to generate a thumbnail from.</param>
   /// <param name="outputFile">The output file where the thumbnail will be saved.</param>
   /// <param name="seekFraction">The position in the video (0.0 to 1.0, where 0.5 is middle).</param>
   /// <param name="scale">Scaling factor for the thumbnail size (1.0 = original size).</param>
   /// <param name="ct">Cancellation token for the operation.</param>
   /// <returns>A task representing the asynchronous operation.</returns>
   Task CreateThumbnailAsync(FileInfo videoFile, FileInfo outputFile, double seekFraction = 0.5, double scale = 1.0, CancellationToken ct = default);
}
