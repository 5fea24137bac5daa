namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Transforms already applied to a frame by its source or to be applied on the way to a
    /// window. Default asks for none.
    /// </summary>
    public sealed class ImageProcessingTransforms
    {
        public static readonly ImageProcessingTransforms Default = new ImageProcessingTransforms();
    }
}
