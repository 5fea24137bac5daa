/*
 * Declares a capture worker bound to one VideoSource and its streamer. It opens and closes the
 * source, starts capture into a sink consumer (returning a start scope), and stops capture.
 */
using System;
using System.Threading.Tasks;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using ReactiveUI;
using TelnoRen.Video;

namespace TelnoRen.Video.Capture
{
  public interface IVideoCaptureWorker : IDisposable, IReactiveObject
  {
    VideoSource VideoSource { get; }
    IVideoSourceStreamer Streamer { get; }
    Task OpenAsync();
    Task CloseAsync();
    Task<IVideoCaptureWorkerStartScope> StartAsync( TimeSpan bufferDuration, IMediaSinkConsumer sinkConsumer );
    Task StopAsync();
  }
}
