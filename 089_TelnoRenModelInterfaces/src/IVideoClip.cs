using TelnoRen.Video.Interfaces;

namespace TelnoRen.Model.Interfaces
{
    /// <summary>
    /// One recorded video clip tied to its take's hardware data.
    /// </summary>
    public interface IVideoClip
    {
        IHardwareData HardwareData { get; }

        string Name { get; }         // filename without the extension or angle

        string Angle { get; }        // the video clip's angle
        /// <summary>
        /// Falls back to Name when Angle is empty, so a label is always available.
        /// </summary>
        string AngleOrName { get; }  // the video clip's angle else name if angle is empty
        VideoSourceType SourceType { get; }
        string ThumbnailFilePath { get; }
        string VideoFilePath { get; }

        VideoSourceDirectShow CreateVideoSource(string id2);
    }
}
