/*
 * Keeps a DirectShow source graph buffering video all the time. On request, it bridges a fresh
 * render graph to that buffer through the GMF bridge controller and releases a chosen time window
 * of frames into a file. The outer class is a delegate queue: it runs wrapper creation and
 * disposal through Invoke, and it hands out the nested wrapper behind thread-safe proxies for
 * IBufferingCapture and ICaptureWindow. The wrapper builds the bridge and source graph once in
 * Create. StartBuffering runs the source graph, and StartCapture starts a release thread that
 * measures the buffer, bridges, triggers the release and then runs completion. Completion
 * unbridges, raises the encoding events and deletes the output when the capture was aborted.
 * Progress and end-of-segment notifications arrive as window messages on the owner's handle, and a
 * shared lock keeps a release from overlapping Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;
using DirectX.Capture;
using TelnoRen.Common;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities.Threads.DelegateQueue;
using TelnoRen.Utilities.Threads.ThreadSafeWrapper;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Error;
using TelnoRen.Video.DirectShow.GraphClasses;
using TelnoRen.Video.Interfaces;


namespace TelnoRen.Video.DirectShow.ControlClasses
{
  public class DSGraphCaptureGMF : SuperDelegateQueue, IVideoCapture
  {
    /// <summary>
    /// VideoSource is assigned before the wrapper is built because the wrapper reads VideoDelay
    /// here and CreateSourceGraph reads VideoSource later; Create is then run through Invoke so the
    /// graphs are built on the queue's thread.
    /// </summary>
    public DSGraphCaptureGMF(IVideoSource videoSourceFilter, IReferenceClock clock)
    {
      VideoSource = videoSourceFilter;
      _clock = clock;
      _wrapper = new DSGraphCaptureGMFControlWrapper(this, VideoSource.VideoDelay);
      Invoke(new Action(_wrapper.Create), new object[0]);
    }

    public void Dispose()
    {
      Invoke(new Action(Internal_Dispose), new object[0]);
    }

    /// <summary>
    /// The wrapper is torn down first, while the owner is still whole, because its Destroy calls
    /// back into the owner to remove the window message callback.
    /// </summary>
    private void Internal_Dispose()
    {
      _wrapper.Dispose();
      _clock = null;
      VideoSource = null;
      _videoSourceFile = null;
      base.Dispose();
    }

    public IVideoSource VideoSource { get; private set; }

    #region Event helper functions

    /// <summary>
    /// BeginInvoke queues the handlers and returns at once, so a graph error is reported without
    /// blocking the thread that hit it.
    /// </summary>
    private void FireError(IVideoError parseException)
    {
      BeginInvoke(_error, new object[] { parseException });
    }
    #endregion

    #region Event members
    public event Action<IVideoError> Error
    {
      // Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe calls
      // on any of these events are serialized.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        _error += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        _error -= value;
      }
    }

    public event Action<IVideoCapture> ReadyToCapture
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        _readyToCapture += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        _readyToCapture -= value;
      }
    }

    public event Action<IVideoCapture> PreparingForCapture
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        _preparingForCapture += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        _preparingForCapture -= value;
      }
    }

    public event Action<IVideoCapture> EncodingStarting
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        _encodingStarting += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        _encodingStarting -= value;
      }
    }

    public event Action<IVideoCapture, IVideoSource, string> EncodingSaved
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        _encodingSaved += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        _encodingSaved -= value;
      }
    }

    public event Action<IVideoCapture, IVideoSource> EncodingComplete
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        _encodingComplete += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        _encodingComplete -= value;
      }
    }

    public event Action<IVideoCapture, double> EncodingProgress
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        _encodingProgress += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        _encodingProgress -= value;
      }
    }

    public event Action<IVideoSource> DeviceLost
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        _deviceLost += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        _deviceLost -= value;
      }
    }

    public event Action<IVideoSource> DeviceFoundAgain
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        _deviceFoundAgain += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        _deviceFoundAgain -= value;
      }
    }

    /// <summary>
    /// Each backing delegate starts as a private no-op lambda that no caller can pass to remove, so
    /// the fields stay non-null and the wrapper can invoke them without a null check.
    /// </summary>
    private Action<IVideoError> _error = (a =>
      {
      });

    private Action<IVideoCapture> _readyToCapture = (a =>
      {
      });

    private Action<IVideoCapture> _preparingForCapture = (a =>
      {
      });

    private Action<IVideoCapture> _encodingStarting = (a =>
      {
      });

    private Action<IVideoCapture, IVideoSource, string> _encodingSaved = ((a, b, e) =>
      {
      });

    private Action<IVideoCapture, IVideoSource> _encodingComplete = ((a, b) =>
      {
      });

    private Action<IVideoCapture, double> _encodingProgress = ((a, b) =>
      {
      });

    private Action<IVideoSource> _deviceLost = (a =>
      {
      });

    private Action<IVideoSource> _deviceFoundAgain = (a =>
      {
      });
    #endregion

    #region message constants

    /// <summary>
    /// Works out to 0x8000 + 100 = 32868 and is handed to the bridge controller's SetNotify in
    /// Create; a const may refer to one declared after it.
    /// </summary>
    private const int MSG_ENDOFSEGMENT = WM_USER + 100;
    private const int WM_USER = 0x8000;

    #endregion
    #region members

    private readonly DSGraphCaptureGMFControlWrapper _wrapper;
    private IBufferingCapture _bufferingCapture;
    private ICaptureWindow _captureWindow;

    #endregion

    public IBufferingCapture BufferingCapture
    {
      // The proxy is made on first access and forwards IBufferingCapture calls to the wrapper,
      // with this queue passed as the dispatcher.
      get { return _bufferingCapture ?? (_bufferingCapture = ThreadSafeWrapper.Wrapper.Create(typeof(IBufferingCapture), _wrapper, this) as IBufferingCapture); }
    }

    public ICaptureWindow CaptureWindow
    {
      get { return _captureWindow ?? (_captureWindow = ThreadSafeWrapper.Wrapper.Create(typeof(ICaptureWindow), _wrapper, this) as ICaptureWindow); }
    }

    private IReferenceClock _clock;
    private string _videoSourceFile;

    /// <summary>
    /// Does all graph work for the owner and reaches the owner's private event fields directly to
    /// raise its events; its public members are meant to be called through the owner's proxies.
    /// </summary>
    public class DSGraphCaptureGMFControlWrapper : IGraphCaptureToFile, IBufferingCapture, IDisposable, ICaptureWindow
    {
      /// <summary>
      /// Serves as both the window-filter key registered in Create and the message id handed to the
      /// buffer trigger for progress, so HandleWindowMessage can tell progress messages apart.
      /// </summary>
      private const int GMF_MESSAGE_CONST = 7964375;
      private readonly DSGraphCaptureGMF _owner;
      /// <summary>
      /// Set by AbortCapture and read at completion to skip EncodingSaved and delete the partly
      /// written file.
      /// </summary>
      private bool _abortCapture;
      private bool _bufferingPausedForCapture;
      private bool _buffering;
      private string _destinationFileName;
      private bool _disposing;
      private string _sharedFileName;
      private bool _created;
      private bool _capturing;

      public DSGraphCaptureGMFControlWrapper(DSGraphCaptureGMF owner, TimeSpan videoDelay)
      {
        _owner = owner;
        DVDelay = videoDelay; // Timespan
        Log.Debug("Using a DV delay of " + DVDelay + "ms.");
      }

      /// <summary>
      /// Holding the release lock stops Destroy from running while a release thread is bridging.
      /// _disposing is set first so that a release thread which has not yet taken the lock skips
      /// its work. Finalizers are then run so objects dropped by Destroy are finalized before
      /// Dispose returns.
      /// </summary>
      public void Dispose()
      {
        lock (_releaseThreadLock)
        {
          _disposing = true;
          Destroy();

          GC.Collect();
          GC.WaitForPendingFinalizers();
        }
      }

      public bool IsBuffering { get { return _buffering; } }
      public bool IsCapturing { get { return _capturing; } }

      [Synchronization(SynchronizationType.BLOCKSOURCE)]
      public void StartBuffering()
      {
        // Create does nothing once it has succeeded, so repeated calls only run the existing
        // source graph again. A missing source graph is thrown and reported through Error like any
        // other failure, and DirectShow failures go through the DirectShow-specific parser.
        try
        {
          Create();

          if (_sourceGraph != null)
          {
            _sourceGraph.Run();
            _buffering = true;

            // PreparingForCapture and then ReadyToCapture, 3 s apart, are raised on a new thread
            // so the queue thread is not held during the wait.
            new Thread(() =>
              {
                _owner._preparingForCapture(_owner);
                Thread.Sleep(3000);
                _owner._readyToCapture(_owner);
              }).Start();
          }
          else
            throw new Exception("SourceGraph null");
        }
        catch (DirectShowException e)
        {
          Log.Debug("Failed to start buffering");
          _owner.FireError(VideoErrorDS.ParseException(e));
        }
        catch (Exception e)
        {
          Log.Debug("Failed to start buffering");
          _owner.FireError(VideoError.ParseException(e));
        }
      }

      [Synchronization(SynchronizationType.BLOCKSOURCE)]
      public void PauseBuffering()
      {
        // Unlike StartBuffering, pause and stop failures are only logged and never raised as
        // Error; _buffering is cleared even when there is no source graph.
        try
        {
          Create();

          if (_sourceGraph != null)
            _sourceGraph.Pause();

          _buffering = false;
        }
        catch (Exception e)
        {
          Log.Debug("Failed to stop buffering: {0}", e);
        }
      }

      [Synchronization(SynchronizationType.BLOCKSOURCE)]
      public void StopBuffering()
      {
        try
        {
          Create();

          if (_sourceGraph != null)
            _sourceGraph.Stop();

          _buffering = false;
        }
        catch (Exception e)
        {
          Log.Debug("Failed to stop buffering: {0}", e);
        }
      }

      [Synchronization(SynchronizationType.BLOCKSOURCE)]
      public void StartCapture(TimeSpan timeStart, TimeSpan timeEnd)
      {
        // Any previous render graph is disposed and a new one built, so each capture writes
        // through a fresh graph. The release runs on its own thread because it may sleep for
        // seconds while the buffer fills.
        _capturing = true;
        _abortCapture = false;

        DisposeUtils.Dispose(ref _renderGraph);

        CreateRenderGraph();

        _owner._preparingForCapture(_owner);

        _releaseThread = new Thread(() => ReleaseFromBuffer(timeStart, timeEnd));
        _releaseThread.Start();
      }

      [Synchronization(SynchronizationType.BLOCKSOURCE)]
      public void AbortCapture()
      {
        // The flag is set before waiting so the completion below deletes the output. The release
        // thread is given a chance to finish, or is aborted, before completion runs here on the
        // caller's thread.
        _abortCapture = true;
        ThreadHelper.TryWaitThenAbortThread(_releaseThread);

        RenderGraphGraphComplete();
      }

      /// <summary>
      /// The getter reads the live render graph, so it returns null once completion has destroyed
      /// it. The setter only stores the name, which CreateRenderGraph applies to the next capture.
      /// </summary>
      [Synchronization(SynchronizationType.BLOCKSOURCE)]
      public string DestinationFileName
      {
        get { return _renderGraph == null ? (null) : _renderGraph.DestinationFileName; }
        set { _destinationFileName = value; }
      }

      private void ReleaseFromBuffer(TimeSpan timeStart, TimeSpan timeEnd)
      {
        try
        {
          bool shouldFireGraphComplete = false;

          // Skips all graph work once Dispose has begun, yet still raises ReadyToCapture below.
          if (!_disposing) // Don't enter for Dispose
          {
            lock (_releaseThreadLock)
            {
              // The render graph is started before it is bridged to the source graph's sink; a
              // negative HRESULT from the bridge is raised as an exception.
              _renderGraph.Run();

              int hr = _gmfController.BridgeGraphs(_sourceGraph.SinkFilter, _renderGraph.SourceFilter);
              if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);

              var bufferTrigger = _sourceGraph.SinkFilter as IBufferTrigger;
              if (bufferTrigger != null)
              {
                // From here until the release, progress messages are posted to the owner's window
                // and turned into EncodingProgress by HandleWindowMessage.
                bufferTrigger.SetProgressNotify(_owner.WindowHandle, GMF_MESSAGE_CONST);

                TimeSpan graphStartTime = TimeSpan.FromTicks(_sourceGraph.StartTime);

                Log.Debug("Graph start time: " + graphStartTime);

                // Converts the caller's times into positions relative to the source graph's start
                // time and adds the DV delay. For example, timeStart 65 s, graph start 60 s and a
                // 0.2 s delay give captureStart 5.2 s.
                TimeSpan captureStart = timeStart - graphStartTime + DVDelay;
                TimeSpan captureEnd = timeEnd - graphStartTime + DVDelay;

                TimeSpan bufferStart = TimeSpan.Zero;
                TimeSpan bufferEnd = TimeSpan.Zero;
                TimeSpan bufferDuration = TimeSpan.Zero;
                long bufferStartTicks;
                long bufferEndTicks;

                hr = bufferTrigger.GetBufferedTime(out bufferStartTicks, out bufferEndTicks);
                DsError.ThrowExceptionForHR(hr);
                // The buffered range is shifted back by the delay. For example, 1 s to 9 s with a
                // 0.2 s delay becomes 0.8 s to 8.8 s, a duration of 8 s.
                bufferStart = TimeSpan.FromTicks(bufferStartTicks) - DVDelay; // negative time
                bufferEnd = TimeSpan.FromTicks(bufferEndTicks) - DVDelay;
                bufferDuration = bufferEnd - bufferStart;

                Log.Debug("Video buffer duration: {0}", bufferDuration);
                Log.Debug("Video buffer start/end: {0} {1}", bufferStart, bufferEnd);
                Log.Debug("Video trigger start/end: {0} {1}", captureStart, captureEnd);

                // Only one branch runs. A buffer holding less than 5 s sleeps for its current
                // duration (3 s buffered sleeps 3 s) and releases without checking again. A
                // trigger earlier than the buffer only logs. Otherwise, if the end is not buffered
                // yet, it sleeps for the gap, for example captureEnd 10 s and bufferEnd 8.8 s
                // sleeps 1.2 s.
                if (bufferDuration < 5.s() && bufferDuration > TimeSpan.Zero)
                {
                  Log.Debug("Sleeping for {0} to let buffer fill to 5s duration", bufferEnd - bufferStart);
                  Thread.Sleep(bufferEnd - bufferStart);
                }
                else if (captureStart < bufferStart)
                {
                  Log.Debug("Triggered too early, buffer is missing {0} time at start", bufferStart - captureStart);
                }
                else if (bufferEnd < captureEnd)
                {
                  Log.Debug("Sleeping for {0} to let end of buffer fill", captureEnd - bufferEnd);
                  Thread.Sleep(captureEnd - bufferEnd);
                }

                if (_owner._encodingStarting != null)
                  _owner._encodingStarting(_owner);

                // The priority is raised for the release call and the 500 ms that follow it, then
                // put back to normal.
                Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                hr = bufferTrigger.ReleaseFromBufferPosition(captureStart.Ticks, captureEnd.Ticks);
                if (hr < 0)
                  DsError.ThrowExceptionForHR(hr);
                Thread.Sleep(500);
                Thread.CurrentThread.Priority = ThreadPriority.Normal;

                // Re-registers the window with message id 0, which HandleWindowMessage never
                // matches, so later progress messages are not turned into EncodingProgress.
                bufferTrigger.SetProgressNotify(_owner.WindowHandle, 0);

                shouldFireGraphComplete = true;
              }
            }
          }

          // Completion runs after the lock is released. If the sink filter has no buffer trigger,
          // the graphs stay bridged and completion is not run here.
          if (shouldFireGraphComplete)
            RenderGraphGraphComplete();

          if (_bufferingPausedForCapture)
          {
            _bufferingPausedForCapture = false;
            StartBuffering();
          }


          // Ready is raised after every release, including one that did nothing. The catch below
          // raises it too, after reporting the error.
          _owner._readyToCapture(_owner);
        }
        catch (ThreadAbortException)
        {
          // Caught on its own so that an abort from AbortCapture bypasses the error path below: no
          // Error event, no unbridging and no ReadyToCapture from this handler.
          throw;
        }
        catch (Exception e)
        {
          Log.Debug("Failed to release frames from buffer: {0}", e);
          _owner.FireError(VideoError.ParseException(e));
          // Cleanup runs under the lock and is skipped during Dispose, because Destroy already
          // unbridges and disposes the graphs; a cleanup failure is only logged.
          lock (_releaseThreadLock)
          {
            if (!_disposing)
            {
              try
              {
                _gmfController.BridgeGraphs(null, null);
                DestroyRenderGraph();
              }
              catch (Exception ex)
              {
                Log.Debug("Failed to unbridge graphs after release failure: {0}", ex);
              }
            }
          }
          _capturing = false;
          _owner._readyToCapture(_owner);
        }
      }

      public void Create()
      {
        // _created is set only after every step succeeds, so if any step throws, a later call
        // starts over from the callback registration.
        if (_created)
          return;

        _owner.AddWindowMessageFilterCallback(GMF_MESSAGE_CONST, HandleWindowMessage);

        try
        {
          // Any failure creating the bridge COM object is turned into MissingDShowFilterException.
          _gmfController = new DShowStreamGMFBridgeController() as IDShowStreamGMFBridgeController;
        }
        catch
        {
          throw new MissingDShowFilterException("Failed to create GMFBridge filter");
        }

        if (_gmfController != null)
        {
          // End-of-segment notifications from the bridge go to the owner's window as
          // MSG_ENDOFSEGMENT; a negative HRESULT throws.
          int hr = _gmfController.SetNotify(_owner.WindowHandle, MSG_ENDOFSEGMENT);
          if (hr < 0)
            Marshal.ThrowExceptionForHR(hr);

          _gmfController.AddStream(false, eFormatType.Any, true);
        }

        CreateSourceGraph();

        _created = true;
      }

      private void Destroy()
      {
        // Undoes Create in reverse. If unbridging fails, it throws before the graphs or the
        // controller are released and leaves _created set.
        if (_created)
        {
          _owner.RemoveWindowMessageFilterCallback(GMF_MESSAGE_CONST, HandleWindowMessage);

          int hr = _gmfController.BridgeGraphs(null, null);
          if (hr < 0)
            Marshal.ThrowExceptionForHR(hr);

          DisposeUtils.Dispose(ref _renderGraph);
          DisposeUtils.Dispose(ref _sourceGraph);

          Marshal.ReleaseComObject(_gmfController);
          _gmfController = null;

          _created = false;
        }
      }

      private void CreateSourceGraph()
      {
        // Create the source graph
        if (_owner._videoSourceFile == null && _owner.VideoSource != null)
          _sourceGraph = new DSGraphGMFSource(_owner, _owner, _gmfController, _owner.VideoSource, _owner._clock);
        else
          _sourceGraph = new DSGraphGMFSource(_owner, _owner, _gmfController, _owner._videoSourceFile, _owner._clock);
        // When the device comes back, everything is destroyed so that the next Create rebuilds the
        // bridge and both graphs.
        _sourceGraph.DeviceFoundAgain += sourceDevice =>
          {
            Destroy();
            if (_owner._deviceFoundAgain != null)
              _owner._deviceFoundAgain(sourceDevice);
          };
        _sourceGraph.DeviceLost += sourceDevice =>
          {
            // A lost device blanks every buffering window by passing a null frame, then raises
            // DeviceLost.
            foreach (var vw in _videoWindowsBuffer)
            {
              // At this point we don't care about getting a new bitmap
              vw.UpdateFrame(null);
            }
            if (_owner._deviceLost != null)
              _owner._deviceLost(sourceDevice);
          };
        _sourceGraph.GraphComplete += SourceGraphGraphComplete;

        // Windows registered before the graph existed are attached here, so elements set earlier
        // still receive frames after a rebuild.
        foreach (var vw in _videoWindowsBuffer)
          _sourceGraph.AddVideoWindow(vw);
      }

      private void CreateRenderGraph()
      {
        // Create the render graph
        DisposeUtils.Dispose(ref _renderGraph);
        // The render graph reads from the source graph's sink filter, so Create must have run
        // first; the pending destination name and the encoding window are applied to it.
        _renderGraph = new DSGraphGMFRender(_owner, _owner, _gmfController, _sourceGraph.SinkFilter, _owner._clock, _sharedFileName)
        {
          DestinationFileName = _destinationFileName
        };

        if (_videoWindowCapture != null)
          _renderGraph.AddVideoWindow(_videoWindowCapture);
      }

      private void DestroyRenderGraph()
      {
        DisposeUtils.Dispose(ref _renderGraph);
      }

      /// <summary>
      /// The file name is read before unbridging and disposal clear it. EncodingComplete always
      /// fires, EncodingSaved fires only for a capture that was not aborted and has a name, and an
      /// aborted capture's file is deleted. Both flags are reset at the end so a new capture can
      /// start.
      /// </summary>
      private void RenderGraphGraphComplete()
      {
        string outputFile = null;

        if (_renderGraph != null)
          outputFile = _renderGraph.DestinationFileName;


        _owner._encodingComplete(_owner, _owner.VideoSource);

        int hr = _gmfController.BridgeGraphs(null, null);
        if (hr < 0)
          Marshal.ThrowExceptionForHR(hr);

        if (_renderGraph != null)
          _renderGraph.DestinationFileName = null;

        if (!_abortCapture && _owner._encodingSaved != null && outputFile != null)
          _owner._encodingSaved(_owner, _owner.VideoSource, outputFile);

        DestroyRenderGraph();

        if (_abortCapture) // If the capture was aborted
        {
          try
          {
            if (outputFile != null && File.Exists(outputFile))
              File.Delete(outputFile);
          }
          catch
          {
            Log.Debug("After aborting capture, could not delete file: " + DestinationFileName);
            // Don't really care if we can't delete it
          }
        }

        _abortCapture = false;
        _capturing = false;
      }

      /// <summary>
      /// Rewinds only when the sender is the current source graph, which keeps a finished source
      /// from bridging from its end.
      /// </summary>
      private void SourceGraphGraphComplete(IGraph sender, EventArgs e)
      {
        if (sender == _sourceGraph)
          _sourceGraph.CurrentPosition = 0; // Need to set this to 0 so the bridging of the graph isn't started at the end!
      }

      /// <summary>
      /// Progress is WParam divided by LParam as doubles. For example, 30 / 120 gives 0.25, and an
      /// LParam of zero yields infinity or NaN rather than an exception.
      /// </summary>
      private void HandleWindowMessage(Message m)
      {
        if (m.Msg == GMF_MESSAGE_CONST)
          _owner._encodingProgress(_owner, (double) m.WParam.ToInt32()/(double) m.LParam.ToInt32()); // wp/lp
      }

      /// <summary>
      /// The same element is never added twice. When a new one is added to an existing graph, every
      /// stored element is passed to AddVideoWindow again, not only the new one.
      /// </summary>
      [Synchronization(SynchronizationType.BLOCKSOURCE)]
      public void SetVideoElementBuffering(IVideoElement videoElement)
      {
        // Store the image, the buffering source graph will always render the most current frame
        if (!_videoWindowsBuffer.Contains(videoElement))
        {
          _videoWindowsBuffer.Add(videoElement);
          // If the source graph has been created we add the video window
          if (_sourceGraph != null)
          {
            foreach (var vw in _videoWindowsBuffer)
              _sourceGraph.AddVideoWindow(vw);
          }
        }
      }

      [Synchronization(SynchronizationType.BLOCKSOURCE)]
      public void SetVideoElementEncoding(IVideoElement videoElement)
      {
        // Only one encoding element is kept. It is added to the current render graph, if there is
        // one, and to each render graph built later.
        _videoWindowCapture = videoElement;
        if (_renderGraph != null)
          _renderGraph.AddVideoWindow(videoElement);
      }

      /// <summary>
      /// Reads through the source graph, so it is only usable after Create has succeeded.
      /// </summary>
      public DirectX.Capture.Filter VideoDevice { get { return _sourceGraph.VideoDevice; } }
      private IDShowStreamGMFBridgeController _gmfController;
      /// <summary>
      /// Comes from the video source; it is added to trigger times and subtracted from buffered
      /// times so both use the same timeline.
      /// </summary>
      private TimeSpan DVDelay { get; set; }

      private DSGraphGMFRender _renderGraph; // Time to release to a file
      private DSGraphGMFSource _sourceGraph; // Continuous loop buffer,  has the sink filter and video renderer

      private IVideoElement _videoWindowCapture;
      private readonly List<IVideoElement> _videoWindowsBuffer = new List<IVideoElement>();

      private Thread _releaseThread;
      /// <summary>
      /// Serializes the release work against Dispose and the release error cleanup.
      /// </summary>
      private readonly object _releaseThreadLock = new object();
    }
  }
}
