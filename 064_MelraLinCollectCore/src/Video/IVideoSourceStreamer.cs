/*
 * Contract for the object that reads raw frames from one video source, identified by
 * VideoSourceIdentifier and timed by its precision clock. CreateVideoBufferPool returns the
 * Ref-wrapped pool type that StartAsync takes along with the buffering time. CurrentState
 * publishes StreamerState values, and GetStatistics may return null.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.MotionCatalyst.DomainModel.Video;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

//This is responsible for reading the raw data from the camera or other video source
public interface IVideoSourceStreamer: IDisposable
{
    Task OpenAsync(VideoSource videoSource);
    Task StartAsync(TimeSpan bufferingTime, Ref<IVideoBufferPool> videoBufferPoolBuffering);
    Task StopAsync();
    Task CloseAsync();
    VideoSourceIdentifier VideoSourceIdentifier { get; }
    INonBlockingObservable<StreamerState> CurrentState { get; }
    ImagePixelFormatEnum? ActivePixelFormat { get; }
    IVideoSourceConfigurator GetConfig();
    VideoStreamerStatistics? GetStatistics();
    Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan videoBufferLength);
    IPrecisionClock Clock { get; }
}
