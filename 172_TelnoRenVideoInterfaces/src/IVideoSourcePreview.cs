/*
 * Previews several sources: it adds them, attaches a window to each, and starts, stops, opens,
 * closes or removes them one at a time or all together. It extends the configuration service and
 * redeclares several of its members with the same signatures.
 */
namespace TelnoRen.Video.Interfaces
{
    public interface IVideoSourcePreview
        : IVideoConfigurationService
    {
        void AddVideoSource(VideoSource videoSource);
        void SetVideoWindow(VideoSource videoSource, IVideoEndpoint element);

        /// <summary>
        /// Redeclaring an inherited member in a derived interface hides the base member. A single
        /// public method on an implementing class satisfies both declarations.
        /// </summary>
        bool IsStarted(VideoSource videoSource);
        void Start(VideoSource videoSource);
        /// <summary>
        /// The All variants act on every added source, while the single-source calls take a
        /// VideoSource.
        /// </summary>
        void StartAll();
        void Stop(VideoSource videoSource);
        void StopAll();

        bool IsOpen(VideoSource videoSource);
        void Open(VideoSource videoSource);
        void Close(VideoSource videoSource);
        void CloseAll();

        void RemoveVideoSource(VideoSource videoSource);
        void RemoveAll();

        IVideoSourceConfigurator GetConfig(VideoSource videoSource);
        VideoSourceStatistics GetVideoSourceStatistics(VideoSource videoSource);
        VideoEndpointStatistics GetVideoEndpointStatistics(VideoSource videoSource, IVideoEndpoint element);
    }
}
