using MelraLin.Collect.Core.Video;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.Video;

/// <summary>
/// Factory interface for creating VideoDeviceModelDevice instances.
/// </summary>
public interface IVideoDeviceModelDeviceFactory
{
    /// <summary>
    /// Creates a new VideoDeviceModelDevice instance.
    /// </summary>
    /// <param name="videoSource">The video source to capture from</param>
    /// <returns>A new video device model instance</returns>
    IVideoDeviceModelDevice Create(VideoSource videoSource);
}
