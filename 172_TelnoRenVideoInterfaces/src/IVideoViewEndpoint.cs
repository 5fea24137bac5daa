/*
 * A source that feeds several video endpoints. Each endpoint is added with its own image
 * transforms, removed singly or all at once, and queried for its statistics.
 */
using TelnoRen.Common;

namespace TelnoRen.Video.Interfaces
{
    public interface IVideoViewEndpoint
    {
        void AddVideoWindow(IVideoEndpoint videoEndpoint, ImageProcessingTransforms imageSettingsTransforms);

        void RemoveVideoWindow(IVideoEndpoint videoEndpoint);
        void RemoveAllVideoWindows();
        
        VideoEndpointStatistics GetVideoEndpointStatistics(IVideoEndpoint element);
    }
}
