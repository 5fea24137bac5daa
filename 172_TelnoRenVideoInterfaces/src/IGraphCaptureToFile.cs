namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// A capture that writes what it captures to a file. A name set while a capture runs is
    /// used for the next capture.
    /// </summary>
    public interface IGraphCaptureToFile
    {
        /// <summary>
        /// Destination filename for the video file capture; null lets the capture pick a
        /// temporary file.
        /// </summary>
        string DestinationFileName { get; set; }
    }
}
