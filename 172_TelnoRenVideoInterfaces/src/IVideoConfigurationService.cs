/*
 * Handles configuration and lifecycle for each source. For a given VideoSource it returns a
 * configurator and statistics, reports whether the source is open or started, and opens, closes,
 * starts or stops it. Endpoint statistics are looked up by the pair of source and endpoint.
 */
namespace TelnoRen.Video.Interfaces
{
    public interface IVideoConfigurationService
    {
        IVideoSourceConfigurator GetConfig(VideoSource videoSource);
        VideoSourceStatistics GetVideoSourceStatistics(VideoSource videoSource);
        VideoEndpointStatistics GetVideoEndpointStatistics(VideoSource videoSource, IVideoEndpoint element);


        bool IsOpen(VideoSource videoSource);
        bool IsStarted(VideoSource videoSource);

        void Close(VideoSource videoSource);
        void Open(VideoSource videoSource);
        
        void Start(VideoSource videoSource);
        void Stop(VideoSource videoSource);
    }
}
