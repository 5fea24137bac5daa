/*
 * Pixel size of a thumbnail, implemented by ThumbnailDto with settable properties.
 */
namespace MelraLin.ObvaNex.Dto
{
    public interface IThumbnail
    {
        int Width { get; }
        
        int Height { get; }
    }
}
