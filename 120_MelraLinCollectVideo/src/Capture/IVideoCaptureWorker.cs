using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Collect.Core.Video;
using ReactiveUI;

namespace MelraLin.Collect.Video.Capture
{
    /// <summary>
    /// Represents a video capture worker that opens, starts, stops and closes
    /// the streamer of a video source.
    /// </summary>
    public interface IVideoCaptureWorker : IDisposable, IReactiveObject
    {
        /// <summary>
        /// The source this worker was built for; it stays fixed for the worker's lifetime.
        /// </summary>
        VideoSource VideoSource { get; }
        
        /// <inheritdoc cref="Core.Video.IVideoSourceStreamer.CurrentState"/>
        INonBlockingObservable<StreamerState> CurrentState { get; }

        /// <exception cref="VideoCaptureWorkerException">Error opening</exception>           
        Task OpenAsync();
        
        /// <exception cref="VideoCaptureWorkerException">Failed to close</exception>           
        Task CloseAsync();

        /// <exception cref="VideoCaptureWorkerException">Error starting</exception>
        Task<AcquisitionScope> StartAsync(TimeSpan bufferDuration, IReadOnlyList<IVideoSink> videoSinks);

        /// <exception cref="VideoCaptureWorkerException">Error while stopping</exception>           
        Task StopAsync();

        /// <summary>
        /// Null when no streamer exists yet.
        /// </summary>
        MelraLin.MotionCatalyst.DomainModel.Video.IVideoSourceConfigurator? GetConfig();
        
        /// <summary>
        /// Null when no streamer exists yet.
        /// </summary>
        VideoStreamerStatistics? GetStatistics();
    }
}
