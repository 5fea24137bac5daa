namespace MelraLin.Video.Core;

/// <summary>
/// Helper class for working with <see cref="VideoFileContainerFormat"/> values.
/// </summary>
public static class VideoFileContainerFormatHelper
{
    /// <summary>
    /// Gets the file extension for the specified video file container format.
    /// </summary>
    /// <param name="fileContainerFormat">The video file container format.</param>
    /// <returns>The file extension (including the period) for the specified format.</returns>
    public static string GetExtension(this VideoFileContainerFormat fileContainerFormat)
    {
        // Any format without a case here, including values cast from out-of-range integers, throws
        // ArgumentOutOfRangeException instead of returning an empty extension.
        return fileContainerFormat switch
        {
            VideoFileContainerFormat.Avi => ".avi",
            VideoFileContainerFormat.Mp4 => ".mp4",
            VideoFileContainerFormat.Mkv => ".mkv",
            VideoFileContainerFormat.Y4M => ".y4m",
            VideoFileContainerFormat.Nut => ".nut",
            _ => throw new ArgumentOutOfRangeException(nameof(fileContainerFormat), fileContainerFormat, null)
        };
    }

   /// <summary>
   /// Attempts to guess the video file container format from the specified destination filename extension.
   /// </summary>
   /// <param name="dstFilenameExtension">Filename extension to guess from</param>
   /// <returns><see cref="VideoFileContainerFormat"/> or <see langword="null"/> if extension could not be determined</returns>
   public static VideoFileContainerFormat? GuessFileContainerFromExtension(string dstFilenameExtension)
   {
      // The match is exact and case-sensitive on a bare extension: "mp4" maps to Mp4, but ".mp4"
      // and "MP4" return null, as does "y4m", even though GetExtension produces ".y4m".
      return dstFilenameExtension switch
      {
         "avi" => VideoFileContainerFormat.Avi,
         "mp4" => VideoFileContainerFormat.Mp4,
         "mkv" => VideoFileContainerFormat.Mkv,
         _ => null
      };
   }
}
