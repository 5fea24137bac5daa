/*
 * An endpoint names its renderer kind and exposes the IVideoElement it draws into. The
 * frame-pointer variant also returns an IVideoRendererFramePtr for a given set of image
 * transforms.
 */
namespace TelnoRen.Video.Interfaces
{
    public interface IVideoEndpoint
    {
        VideoRendererTypeEnum VideoRendererType { get; }

        IVideoElement VideoElement { get; }
    }

    public interface IVideoEndpointFramePtr : IVideoEndpoint
    {
        IVideoRendererFramePtr GetVideoRendererFramePtr(ImageProcessingTransforms imageProcessingTransforms);
    }
}
