using System.ComponentModel;

using TelnoRen.Video.Interfaces;

using DirectShowLib;

namespace TelnoRen.Video.DirectShow.VideoRenderers
{
    public static class VideoRendererHelper
    {
        /// <summary>
        /// RGB32 is fixed because the capture path relies on four-byte pixels.
        /// </summary>
        public static IVideoRenderer CreateVideoRenderer(ISynchronizeInvoke owner, IVideoElement element, IGraphVideo graph)
        {
            // Hard-code MediaSubType.RGB32 since that is required for currect capture functionality
            return new VideoRendererCallback(owner, element, graph, MediaSubType.RGB32);
        }        
    }
}
