/*
 * Wraps a GigE camera stream as a video capture device. The outer control owns the logger, the
 * source and every public event, while the inner class owns the streamer, the encoder, the
 * renderers and the buffering and capture flags. The constructor queues Create through
 * BeginInvoke, and the BufferingCapture and CaptureWindow properties hand out ThreadSafeWrapper
 * wrappers around the inner object. Create must run before any buffering call, because it sets
 * _gigeStreamer and _logger. A 100 ms recurring timer raises ReadyToCaptureChanged(true) once per
 * buffering run, after 3 seconds of buffering.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace TelnoRen.Video.Prosilica.GigE
{
  using TelnoRen.Common;
  using TelnoRen.Services.Logging;
  using TelnoRen.Utilities.Threads;
  using TelnoRen.Utilities.Threads.CustomDispatcher;
  using TelnoRen.Utilities.Time;
  using TelnoRen.Video.Common;
  using TelnoRen.Video.DirectShow.Graph.Encoding;
  using TelnoRen.Video.Interfaces;

  public class VideoCaptureGigEControl : CustomDispatcher, IVideoCapture, IVideoErrorOwner
  {
    /// <summary>
    /// Inner object holding the streamer, encoder and capture state; both wrapper interfaces are
    /// built around it, and it raises this control's events directly.
    /// </summary>
    private readonly VideoCaptureGigEInternal _controlWrapper;

    private readonly ISCLogger _logger;

    private readonly IVideoSource _videoSource;

    private IBufferingCapture _bufferingCapture;
    
    private ICaptureWindow _captureWindow;

    private readonly LoggingService _loggingService;

    public VideoCaptureGigEControl(IVideoSource videoSource, LoggingService loggingService, IPrecisionClock clock)
    {
      this._videoSource = videoSource;

      // A null logging service is replaced by a new one, so CreateLogger is never called on null.
      this._loggingService = loggingService ?? new LoggingService();
      this._logger = this._loggingService.CreateLogger("GigE");

      this._controlWrapper = new VideoCaptureGigEInternal(this, clock);
      // Create is queued rather than called here, so the streamer and the inner logger only exist
      // once it has run; inner members that touch _gigeStreamer or _logger depend on that order.
      this.BeginInvoke(new Action<ISCLogger, IVideoSource>(this._controlWrapper.Create), this._logger, this._videoSource);
    }

    private void InternalDispose()
    {
      // The inner object is torn down first, including removing its timer through the owner, and
      // only then is the dispatcher base disposed.
      this._controlWrapper.Dispose();
      base.Dispose();
    }

    /// <summary>
    /// Each event starts with an empty delegate, so the inner class can invoke them without a null
    /// check.
    /// </summary>
    public event Action<IVideoError> Error = delegate { };

    public event Action<IVideoCapture, bool> ReadyToCaptureChanged = delegate { };

    public event Action<IVideoCapture> EncodingStarting = delegate { };

    public event Action<IVideoCapture, double> EncodingProgress = delegate { };

    public event Action<IVideoCapture, IVideoSource> EncodingComplete = delegate { };

    public event Action<IVideoCapture, IVideoSource, string> EncodingSaved = delegate { };

    public event Action<IVideoSource> DeviceLost = delegate { };

    public event Action<IVideoSource> DeviceFoundAgain = delegate { };

    public void Dispose()
    {
      this.Invoke(new Action(this.InternalDispose));
    }

    public IVideoSource VideoSource
    {
      get
      {
        return this._videoSource;
      }
    }

    public IBufferingCapture BufferingCapture
    {
      get
      {
        // Created on first access and cached; later reads return the same wrapper.
        return this._bufferingCapture ?? (this._bufferingCapture = ThreadSafeWrapper.Wrapper.Create<IBufferingCapture>(this._controlWrapper, this));
      }
    }

    public ICaptureWindow CaptureWindow
    {
      get
      {
        return this._captureWindow ?? (this._captureWindow = ThreadSafeWrapper.Wrapper.Create<ICaptureWindow>(this._controlWrapper, this));
      }
    }

    public bool Prioritized { get; set; }

    public event Action<IVideoCapture, bool> BufferingChanged = delegate { };

    /// <summary>
    /// Every inner catch block reports its failure this way, passing the error to Error through
    /// BeginInvoke.
    /// </summary>
    public void FireError(IVideoError parseException)
    {
      this.BeginInvoke(this.Error, parseException);
    }

    public class VideoCaptureGigEInternal : IGraphCaptureToFile, IBufferingCapture, IDisposable, ICaptureWindow
    {
      private const bool PauseBufferingWhenDoingCapture = true;

      private readonly object _alertThreadLock = new object();

      private readonly IPrecisionClock _clock;

      private readonly VideoCaptureGigEControl _owner;

      /// <summary>
      /// Reset whenever buffering starts, stops or resumes; the alert timer compares DateTime.Now
      /// against it to decide when 3 seconds have passed.
      /// </summary>
      private DateTime _bufferingStartedTime;

      private bool _bufferingPausedForCapture;

      private bool _created;

      private bool _disposing;

      private DSGraphEncodeFrames _encoder;

      private IList<MediaSamplePsGigE> _encodingFrames;

      private GigEStreamer _gigeStreamer;

      /// <summary>
      /// Keeps ReadyToCaptureChanged(true) to one firing per buffering run; cleared on each start,
      /// stop and resume.
      /// </summary>
      private bool _hasFiredReadyToCapture;

      private ISCLogger _logger;

      /// <summary>
      /// Read and written under _alertThreadLock; Destroy clears it, so a timer tick that takes the
      /// lock afterwards does nothing.
      /// </summary>
      private bool _runAlertThread;

      private readonly object _releaseThreadLock = new object();

      private DateTime _capturingStartedTime;

      private IVideoRendererFramePtr _videoRendererEncoding;

      private IVideoRendererFramePtr _videoRendererBuffering;

      private bool _bufferingFrameHandlerAdded;

      /// <summary>
      /// Value returned by AddRecurringTimer in Create, handed back to RemoveRecurringTimer in
      /// Destroy.
      /// </summary>
      private int _readyToCaptureAlertTimerCookie;

      public VideoCaptureGigEInternal(VideoCaptureGigEControl owner, IPrecisionClock clock)
      {
        this._owner = owner;
        this._clock = clock;
      }

      public void Dispose()
      {
        this._logger.Debug("VideoCaptureGigEControl.Dispose()");

        this._disposing = true;

        this.Destroy();
      }

      #region IBufferingCapture Members

      public bool IsBuffering { get; private set; }

      public bool IsCapturing { get; private set; }

      [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Synchronous)]
      public void StartBuffering()
      {
        // A second call while buffering returns early, with no second Start and no repeated
        // events.
        if (this.IsBuffering)
        {
          return;
        }

        this._logger.Debug("VideoCaptureGigEControl.StartBuffering()");

        try
        {
          this._gigeStreamer.Start();
          this._bufferingStartedTime = DateTime.Now;
          this._bufferingPausedForCapture = false;
          this._hasFiredReadyToCapture = false;
          // The flags change only after Start returns; if Start throws, state stays as it was and
          // the error is only logged and reported.
          this.IsBuffering = true;

          this._owner.BufferingChanged(this._owner, true);
          // Readiness is reported false at once; the alert timer switches it to true later.
          this._owner.ReadyToCaptureChanged(this._owner, false);
        }
        catch (Exception e)
        {
          this._logger.Error("VideoCaptureGigEControl.StartBuffering: failed to start buffering: {0}", e);
          this._owner.FireError(new VideoError(e));
        }
      }

      [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Synchronous)]
      public void StopBuffering()
      {
        if (!this.IsBuffering)
        {
          return;
        }

        // A running capture is aborted first, which deletes its destination file, before the
        // stream is stopped.
        if (this.IsCapturing)
        {
          this.AbortCapture();
        }

        this._logger.Debug("VideoCaptureGigEControl.StopBuffering()");

        try
        {
          // Cleared first, so the alert timer, which checks IsBuffering, no longer considers this
          // run.
          this.IsBuffering = false;

          this._bufferingStartedTime = DateTime.Now;
          this._hasFiredReadyToCapture = false;

          if (this._videoRendererEncoding != null)
          {
            this._videoRendererEncoding.NewFrame(null);
          }
          if (this._videoRendererBuffering != null)
          {
            this._videoRendererBuffering.NewFrame(null);
          }

          this._gigeStreamer.Stop();

          this._owner.ReadyToCaptureChanged(this._owner, false);
          this._owner.BufferingChanged(this._owner, false);
        }
        catch (Exception e)
        {
          this._logger.Error("VideoCaptureGigEControl.StopBuffering: Failed to stop buffering: {0}", e);
          this._owner.FireError(new VideoError(e));
        }
      }

      [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Synchronous)]
      public void AbortCapture()
      {
        // Calling this when not capturing is not an error: a warning is logged and nothing
        // changes.
        if (!this.IsCapturing)
        {
          this._logger.Warn("VideoCAptureGigEControl.AbortCapture: tried to AbortCapture when not capturing");
          return;
        }

        this._logger.Debug("VideoCaptureGigEControl.AbortCapture()");

        try
        {
          if (this._encoder != null)
          {
            this._encoder.Stop();
            // The encoder is stopped before it is disposed, and the dispose happens under
            // _releaseThreadLock.
            lock (this._releaseThreadLock)
            {
              DisposeUtils.Dispose(ref this._encoder);
            }
          }

          // Passing false skips EncodingComplete and EncodingSaved, but still resumes paused
          // buffering and returns the encoding frames to the streamer.
          this.HandlePostCapture(false);

          // The partial output file is removed; if DestinationFileName is null or the delete
          // fails, the exception goes to the catch below and is reported through FireError.
          File.Delete(this.DestinationFileName);
          this.IsCapturing = false;

          // While the stream is still running, listeners hear that buffering is on but capture is
          // not yet ready.
          if (this.IsBuffering)
          {
            this._owner.BufferingChanged(this._owner, true);
            this._owner.ReadyToCaptureChanged(this._owner, false);
          }
        }
        catch (Exception e)
        {
          this._logger.Error("VideoCaptureGigEControl.AbortCapture: Failed to abort capture: {0}", e);
          this._owner.FireError(new VideoError(e));
        }
      }

      public double FrameRate
      {
        get
        {
          // Reports 0 when not buffering instead of asking the streamer.
          if (!this.IsBuffering)
          {
            return 0.0;
          }

          return this._gigeStreamer.FramesPerSecond;
        }
      }

      [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Synchronous)]
      public string DestinationFileName { get; set; }

      /// <summary>Shared code that handles reenabling buffering after capture is done.</summary>
      private void HandlePostCapture(bool succesfull)
      {
        this._logger.Debug("VideoCaptureGigEControl.HandlePostCapture()");
        if (this._videoRendererEncoding != null)
        {
          this._videoRendererEncoding.NewFrame(null);
        }

        // Cleared before the events fire, so handlers see the capture as finished.
        this.IsCapturing = false;

        if (succesfull)
        {
          // Raised only on success, EncodingComplete first and then EncodingSaved with
          // DestinationFileName.
          this._owner.EncodingComplete(this._owner, this._owner._videoSource);
          this._owner.EncodingSaved(this._owner, this._owner._videoSource, this.DestinationFileName);
        }

        // Buffering resumes only if it was paused for this capture, and resuming restarts the
        // ready countdown and reports not ready.
        if (this._bufferingPausedForCapture)
        {
          Log.Video.Info("VideoCaptureGigEControl.StartCapture: resuming buffering after encoding");
          this._gigeStreamer.Start();

          this._owner.ReadyToCaptureChanged(this._owner, false);

          this._bufferingStartedTime = DateTime.Now;
          this._bufferingPausedForCapture = false;
          this._hasFiredReadyToCapture = false;
        }
        // Frames held for encoding go back to the streamer, and the list is dropped.
        this._gigeStreamer.ReleaseFrames(this._encodingFrames);
        this._encodingFrames = null;

        DisposeUtils.Dispose(ref this._encoder);
        // Elapsed time since _capturingStartedTime, logged as a TimeSpan.
        var captureSeconds = DateTime.Now - this._capturingStartedTime;
        this._logger.Info("GigeStreamerCapture: Capture complete, processing time: " + captureSeconds);
      }

      public void Create(ISCLogger logger, IVideoSource videoSource)
      {
        // Repeated calls after the first do nothing.
        if (this._created)
        {
          return;
        }
        this._logger = logger;
        // Ticks every 100 ms into HandleReadyToCaptureAlertTimer; the returned cookie is kept for
        // removal in Destroy.
        this._readyToCaptureAlertTimerCookie = this._owner.AddRecurringTimer(TimeSpan.FromMilliseconds(100), this.HandleReadyToCaptureAlertTimer);

        this._runAlertThread = true;
        this._gigeStreamer = new GigEStreamer(TimeSpan.FromSeconds(7), logger, this._owner, videoSource, this._clock);
        this._bufferingFrameHandlerAdded = false;
        // Device loss and recovery from the streamer are re-raised as this control's events.
        this._gigeStreamer.DeviceLost += this.HandleGigEStreamerDeviceLost;
        this._gigeStreamer.DeviceFoundAgain += this.HandleGigEStreamerDeviceFoundAgain;
        this._created = true;
      }

      private void HandleGigEStreamerDeviceFoundAgain()
      {
        this._owner.DeviceFoundAgain(this._owner.VideoSource);
      }

      private void HandleGigEStreamerDeviceLost()
      {
        // Loss also reports not ready before DeviceLost fires; DeviceFoundAgain does not report
        // readiness again.
        this._owner.ReadyToCaptureChanged(this._owner, false);
        this._owner.DeviceLost(this._owner.VideoSource);
      }

      private void Destroy()
      {
        // Teardown runs only after Create, which also makes a second Dispose do nothing.
        if (!this._created)
        {
          return;
        }

        // Stopping buffering first also aborts any capture, while the streamer still exists.
        this.StopBuffering();

        this._logger.Debug("VideoCaptureGigEControl.Destroy()");

        this._owner.RemoveRecurringTimer(this._readyToCaptureAlertTimerCookie);
        // Uses the same lock as the timer handler, so a tick already running finishes before the
        // flag changes.
        lock (this._alertThreadLock)
        {
          this._runAlertThread = false;
        }

        // Frames held for encoding are handed back before the streamer is disposed.
        this._gigeStreamer.ReleaseFrames(this._encodingFrames);

        // The handlers are detached before disposal, so the streamer holds no delegates pointing
        // at this object.
        this._gigeStreamer.DeviceLost -= this.HandleGigEStreamerDeviceLost;
        this._gigeStreamer.DeviceFoundAgain -= this.HandleGigEStreamerDeviceFoundAgain;

        DisposeUtils.Dispose(ref this._gigeStreamer);
        DisposeUtils.Dispose(ref this._encoder);

        this._created = false;
      }

      #endregion

      [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Synchronous)]
      public void SetVideoElementBuffering(IVideoEndPoint videoEndPoint)
      {
        // Only endpoints exposing a frame-pointer renderer are accepted; any other type throws
        // ArgumentException.
        IVideoEndPointFramePtr videoEndPointFramePtr = videoEndPoint as IVideoEndPointFramePtr;
        if (videoEndPointFramePtr == null)
        {
          throw new ArgumentException("videoEndPoint is not IVideoEndPointFramePtr");
        }

        // Replaced on every call, even with null; the frame handler reads this field when each
        // frame arrives, so later frames go to the newest renderer.
        this._videoRendererBuffering = videoEndPointFramePtr.GetVideoRendererFramePtr();

        // The handler is added at most once; a call that yields null adds none, and a later call
        // that yields a renderer can still add it.
        if (this._videoRendererBuffering != null && !this._bufferingFrameHandlerAdded)
        {
          // One handler is added per streamer and feeds the current renderer; frames are re-queued
          // onto the dispatcher so the renderer is fed on that thread.
          this._gigeStreamer.NewFrame += f => this._owner.BeginInvoke(new Action(() => this._videoRendererBuffering.NewFrame(f)));
          this._bufferingFrameHandlerAdded = true;
        }
      }

      [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Synchronous)]
      public void SetVideoElementEncoding(IVideoEndPoint videoEndPoint)
      {
        IVideoEndPointFramePtr videoEndPointFramePtr = videoEndPoint as IVideoEndPointFramePtr;
        if (videoEndPointFramePtr == null)
        {
          throw new ArgumentException("videoEndPoint is not IVideoEndPointFramePtr");
        }

        IVideoRendererFramePtr videoRendererFramePtr = videoEndPointFramePtr.GetVideoRendererFramePtr();

        // Unlike the buffering renderer, a null result keeps the previous encoding renderer in
        // place.
        if (videoRendererFramePtr != null)
        {
          this._videoRendererEncoding = videoRendererFramePtr;
        }
      }

      private void HandleReadyToCaptureAlertTimer()
      {
        lock (this._alertThreadLock)
        {
          // Fires once per run when buffering has lasted over 3 seconds. Example: buffering starts
          // at t=0 and ticks come every 100 ms, so the first tick past 3.0 s, about t=3.1 s,
          // fires.
          if (this._runAlertThread && this.IsBuffering && !this._hasFiredReadyToCapture && DateTime.Now - this._bufferingStartedTime > TimeSpan.FromSeconds(3))
          {
            this._logger.Debug("VideoCaptureGigEControl: ReadyToCaptureChanged");
            // The event goes through the owner's BeginInvoke, while the flag is set inside the
            // lock so the next tick skips it.
            this._owner.BeginInvoke(this._owner.ReadyToCaptureChanged, this._owner, true);
            this._hasFiredReadyToCapture = true;
          }
        }
      }
    }
  }
}
