namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Settings access of one opened video source; each camera kind has its own sub-interface
    /// with the settings it knows, so callers cast to that one.
    /// </summary>
    public interface IVideoSourceConfigurator
    {
    }
}
