namespace TelnoRen.Video.DirectShow.VideoRenderers
{
    /// <summary>
    /// A renderer that can deinterlace what it shows.
    /// </summary>
    public interface IVideoRendererDeinterlace
    {
    }
}
