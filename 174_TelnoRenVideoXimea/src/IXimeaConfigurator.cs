using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Ximea
{
    /// <summary>
    /// Settings access of an opened XIMEA camera; the XIMEA streamer offers no settings of its own yet.
    /// </summary>
    public interface IXimeaConfigurator : IVideoSourceConfigurator
    {
    }
}
