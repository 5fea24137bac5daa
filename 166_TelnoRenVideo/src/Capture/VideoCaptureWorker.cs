/*
 * Runs one video source's streamer through a Closed, Opened, Started state machine. OpenAsync,
 * StartAsync, StopAsync and CloseAsync each take an async lock and fire one trigger. The
 * transition handlers then call the streamer and wrap any failure in VideoCaptureWorkerException.
 * Start builds an AcquisitionScope, which StartAsync hands back to the caller. The streamer's own
 * state changes are also pushed into the machine, so the two stay aligned. Dispose stops, closes
 * and releases everything in that order.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Utils;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Utilities;
using LiquidState;
using LiquidState.Awaitable;
using LiquidState.Awaitable.Core;
using LiquidState.Core;
using Nito.AsyncEx;
using TelnoRen.Services.Logging;
using ReactiveUI;

namespace TelnoRen.Video.Capture
{
  public sealed class VideoCaptureWorker : ReactiveObject, IVideoCaptureWorker
  {
    /// <summary>
    /// Shared by all instances so that every worker gets a distinct _instanceNumber for its log
    /// lines and exceptions.
    /// </summary>
    private static readonly ThreadSafeCounter ThreadSafeCounter = new ThreadSafeCounter();
    private readonly long _instanceNumber = ThreadSafeCounter.Increase();
    private readonly ParameterizedTrigger<StreamerTrigger, ( TimeSpan BufferDuration, IMediaSinkConsumer SinkConsumer)>
      _startTrigger;
    /// <summary>
    /// Transitions: Closed to Opened on Open, Opened to Started on Start, Started to Opened on
    /// Stop, and Opened to Closed on Close.
    /// </summary>
    private readonly ScheduledAwaitableStateMachine<StreamerState, StreamerTrigger> _stateMachine;
    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
    /// <summary>
    /// Serialises the public trigger methods so their transitions don't interleave.
    /// </summary>
    private readonly AsyncLock _syncRoot = new AsyncLock();
    /// <summary>
    /// Set by the Start handler and disposed again on entry to Closed and in Dispose.
    /// </summary>
    private AcquisitionScope _acqScope;
    private bool _isDisposed;

    public
      VideoCaptureWorker( VideoSource videoSource,
        IStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> streamerFactory )
    {
      if ( videoSource == null )
        throw new ArgumentNullException(nameof(videoSource));
      if ( streamerFactory == null )
        throw new ArgumentNullException(nameof(streamerFactory));

      VideoSource = videoSource;

      var configuration = StateMachineFactory.CreateAwaitableConfiguration<StreamerState, StreamerTrigger>();
      // Start carries the buffer duration and sink consumer through to InternalHandleStartAsync.
      _startTrigger = configuration.SetTriggerParameter<( TimeSpan, IMediaSinkConsumer)>(StreamerTrigger.Start);
      configuration
        .ForState(StreamerState.Closed)
        .OnEntry(InternalHandleCloseAsync)
        .Permit(StreamerTrigger.Open, StreamerState.Opened, InternalHandleOpenAsync)
        .Ignore(StreamerTrigger.Close);
      configuration
        .ForState(StreamerState.Opened)
        .Permit(_startTrigger, StreamerState.Started, InternalHandleStartAsync)
        .Permit(StreamerTrigger.Close, StreamerState.Closed)
        .Ignore(StreamerTrigger.Open)
        ;
      configuration
        .ForState(StreamerState.Started)
        .Permit(StreamerTrigger.Stop, StreamerState.Opened, InternalHandleStopAsync)
        .Ignore(StreamerTrigger.Start);

      _stateMachine =
        new ScheduledAwaitableStateMachine<StreamerState, StreamerTrigger>(StreamerState.Closed, configuration,
          TaskScheduler.Default);

      // A null result from the factory is turned into InvalidOperationException, so Streamer is
      // never null after construction.
      var streamer = streamerFactory.TryCreateStreamer(videoSource);
      Streamer = streamer ?? throw new InvalidOperationException("Failed to create streamer")
                                .AddVar(() => videoSource);

      // Keeps the machine following states the streamer reaches on its own; the subscription is
      // released in Dispose.
      _subscriptions.Add(Streamer.CurrentState.Subscribe(async state => await HandleStreamerChangedStateAsync(state)));
    }

    public IVideoSourceStreamer Streamer { get; }
    public VideoSource VideoSource { get; }

    public async Task CloseAsync()
    {
      using ( await _syncRoot.LockAsync() )
        await _stateMachine.FireAsync(StreamerTrigger.Close);
    }

    /// <summary>
    /// Fires Stop and then Close before releasing the scope, the state subscription and the
    /// streamer. _isDisposed is set in finally, so a second call returns at once even if the first
    /// one threw.
    /// </summary>
    public void Dispose()
    {
      if ( _isDisposed )
        return;

      try
      {
        // Task.Run with Wait blocks the caller until both awaited transitions finish.
        Task.Run(async () =>
               {
                 await StopAsync()
                   .ConfigureAwait(false);
                 await CloseAsync().ConfigureAwait(false);
               })
            .Wait();
        _acqScope?.Dispose();
        _subscriptions.Dispose();
        Streamer.Dispose();
      }
      finally
      {
        _isDisposed = true;
      }
    }

    public async Task InternalHandleCloseAsync()
    {
      try
      {
        // Ending acquisition before closing the streamer.
        _acqScope?.Dispose();
        await Streamer.CloseAsync();
      }
      catch ( Exception ex )
      {
        Log.Video.Warn(ex, FormattableStringFactory.Create("Failed to open {0}", VideoSource));
        throw new VideoCaptureWorkerException(VideoCaptureWorkerException.VideoCaptureExceptionTypeEnum.Close, ex,
          VideoSource, _instanceNumber);
      }
    }

    public async Task InternalHandleOpenAsync()
    {
      try
      {
        await Streamer.OpenAsync(VideoSource);
      }
      catch ( Exception ex )
      {
        Log.Video.Warn(ex, FormattableStringFactory.Create("Failed to open {0}", VideoSource));
        // Unlike Close and Stop, an Open failure carries a readable message naming the camera.
        var rethrow = "There is a problem opening \"" + VideoSource.Name + "\". Please try a different camera.";
        throw new VideoCaptureWorkerException(VideoCaptureWorkerException.VideoCaptureExceptionTypeEnum.Open, rethrow,
          ex, VideoSource, _instanceNumber);
      }
    }

    public async Task InternalHandleStartAsync(( TimeSpan BufferDuration, IMediaSinkConsumer SinkConsumer) v)
    {
      Log.Video.Info(FormattableStringFactory.Create("Starting {0} with buffer size {1}", VideoSource,
        v.BufferDuration));

      try
      {
        // The source's configured video delay is passed on to the acquisition scope as its sync
        // correction.
        var syncCorrection = VideoSource.SettingsCommon.VideoDelay;
        Log.Video.Info(FormattableStringFactory.Create("{0} {1} SyncCorrection: {2}", _instanceNumber,
          VideoSource.Name,
          syncCorrection));
        // Starts the streamer and keeps the resulting scope; StartAsync returns it once the
        // transition completes.
        _acqScope = await AcquisitionScope.StartStreamerAndCreateAsync(VideoSource, v.SinkConsumer, Streamer,
          v.BufferDuration,
          syncCorrection, _instanceNumber);
      }
      catch ( Exception ex )
      {
        Log.Video.Warn(ex, FormattableStringFactory.Create("Failed to open {0}", VideoSource));
        var rethrow = "There is a problem starting capture with \"" + VideoSource.Name +
                      "\". Please try a different camera.";
        throw new VideoCaptureWorkerException(VideoCaptureWorkerException.VideoCaptureExceptionTypeEnum.OpenStartCapture,
          rethrow,
          ex, VideoSource, _instanceNumber);
      }
    }

    public async Task InternalHandleStopAsync()
    {
      try
      {
        await Streamer.StopAsync();
      }
      catch ( Exception ex )
      {
        Log.Video.Error(ex, "Failed to stop _streamer");
        throw new VideoCaptureWorkerException(VideoCaptureWorkerException.VideoCaptureExceptionTypeEnum.Stop, ex,
          VideoSource, _instanceNumber);
      }
    }

    public async Task OpenAsync()
    {
      using ( await _syncRoot.LockAsync() )
        await _stateMachine.FireAsync(StreamerTrigger.Open);
    }

    public async Task<IVideoCaptureWorkerStartScope> StartAsync( TimeSpan bufferDuration,
      IMediaSinkConsumer sinkConsumer )
    {
      using ( await _syncRoot.LockAsync() )
      {
        await _stateMachine.FireAsync(_startTrigger, (bufferDuration, sinkConsumer));
        // Read while still holding the lock, so it is the scope set by this Start or, if Start was
        // ignored, the earlier one.
        return _acqScope;
      }
    }

    public async Task StopAsync()
    {
      using ( await _syncRoot.LockAsync() )
        await _stateMachine.FireAsync(StreamerTrigger.Stop);
    }

    /// <summary>
    /// Moves the machine straight to the streamer's reported state without going through triggers.
    /// Failures are only logged, so a bad sync never reaches the observable.
    /// </summary>
    private async Task HandleStreamerChangedStateAsync( StreamerState streamerState )
    {
      try
      {
        // Skipping the move when the states already match avoids re-entering the state and
        // rerunning entry handlers.
        if ( _stateMachine.CurrentState != streamerState )
          await _stateMachine.MoveToStateAsync(streamerState);
      }
      catch ( Exception ex )
      {
        Log.Video.Error(ex, "Unable to sync VideoCaptureWorker state with Streamer state");
      }
    }
  }

  /// <summary>
  /// Owns a list of frame references for one source and a helper built over them.
  /// </summary>
  public sealed class VideoFramesForInterval : IVideoFramesForInterval
  {
    private bool _isDisposed;

    public VideoFramesForInterval( System.Collections.Generic.List<IRef<IVideoFrame>> videoFrames,
      VideoSource videoSource )
    {
      if ( videoSource == null )
        throw new ArgumentNullException(nameof(videoSource));

      VideoFrames = videoFrames ?? throw new ArgumentNullException(nameof(videoFrames));
      VideoSource = videoSource;

      // Each frame is passed through Share() so the helper gets its own references, apart from
      // those in VideoFrames.
      VideoFramesHelper = new CapturedVideoFramesHelper(videoSource.ToString(),
        VideoFrames.Select(v => v.Share()).ToList(), false);
    }

    public MelraLin.Video.Core.ICapturedVideoFramesHelper VideoFramesHelper { get; }

    /// <summary>
    /// Releases the helper's references first and then each entry of VideoFrames; repeat calls do
    /// nothing.
    /// </summary>
    public void Dispose()
    {
      if ( _isDisposed )
        return;

      try
      {
        VideoFramesHelper.Dispose();
        foreach ( var f in VideoFrames )
          f.Dispose();
      }
      finally
      {
        _isDisposed = true;
      }
    }

    public System.Collections.Generic.IReadOnlyList<IRef<IVideoFrame>> VideoFrames { get; }
    public VideoSource VideoSource { get; }
  }
}
