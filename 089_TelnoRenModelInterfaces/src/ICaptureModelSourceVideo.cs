using MelraLin.Video.Common;
using MelraLin.Video.Core;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.Model.Interfaces {
    /// <summary>
    /// A video source combines buffering, connection and interval-data behaviour.
    /// </summary>
    public interface ICaptureModelSourceVideo: ICaptureModelSourceBuffering, ICaptureModelSourceWithConnection, ICaptureModelSourceInterval {
        IVideoDeviceModelDevice VideoDevice { get; }

        IVideoFrameDistributor VideoFrameDistributor { get; }

        IMotionCaptureLiveModel MotionCaptureLiveModel { get; }

        IMotionCaptureModel MotionCaptureEncodingModel { get; }

        /// <summary>
        /// Adds the video sink to the video frame distributor while buffering.
        /// </summary>
        /// <param name="sink">The sink to be registered as a buffering sink.</param>
        /// <returns>The subscription to the sink.</returns>
        /// <remarks>
        /// The returned subscription will automatically be remove while buffering and added back when
        /// the buffering stops. Disposing of the returned subscription will unsubscribe the sink permanently.
        /// </remarks>
        IDisposable AddVideoSinkBuffering(IVideoSink sink);

        /// <summary>
        /// Adds the video sink to the video frame distributor with the encoding confguration applied.
        /// </summary>
        /// <param name="sink">The sink to be registered as an encoding sink.</param>
        /// <returns>The subscription to the sink.</returns>
        /// <remarks>
        /// The returned subscription will always remain subscribed to the associated sink. Disposing
        /// of the subscription will unsubscribe the sink and apply the existing buffering configuration.
        /// </remarks>
        IDisposable AddVideoSinkEncoding(IVideoSink sink);
    }
}
