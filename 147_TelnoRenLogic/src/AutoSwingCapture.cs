/*
 * Turns an audio trigger or a manual call into a capture of the moments around a swing impact, and
 * passes video, audio and take progress on to listeners as AutoSwingCaptureEvents. The constructor
 * subscribes nine handlers to the video capture and audio trigger managers, and Dispose removes
 * the same nine. A trigger goes through HandleSwingTriggered, which checks readiness under the
 * instance lock and starts a CaptureWorker thread. The worker waits out the post-impact duration,
 * builds the time window, hands a new CaptureProgressManager to TakeFactory and asks the video
 * capture for the buffered frames. The progress manager calls CaptureComplete when the take
 * finishes, while a video error or CancelCaptureInProgress aborts the take instead. StartBuffering
 * and StopBuffering switch the enabled devices on and off together.
 */
using System;
using System.Threading;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common;
using TelnoRen.Common.Units;
using TelnoRen.Logic.Interfaces;
using TelnoRen.Model;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.State;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Interfaces;

// ReSharper disable CheckNamespace
namespace TelnoRen.Logic
  // ReSharper restore CheckNamespace
{
  /// <summary>
  /// The instance lock guards listening, trigger acceptance, event raising and buffering start and
  /// stop, while readiness is read under the video capture and capture model SyncRoots.
  /// </summary>
  public class AutoSwingCapture : IAutoSwingCapture, IDisposable
  {
    #region Fields

    private readonly DataModel _dataModel;
    private readonly HardwareDataModel _hardwareData;
    private readonly SettingsModel _settingsModel;
    private readonly CaptureModel _captureModel;
    private readonly HardwareDeviceModel _hardwareDeviceModel;
    
    /// <summary>
    /// Set when an audio trigger is accepted and cleared only by HandleAudioUnTriggered, so one
    /// sustained sound yields at most one swing until the level drops.
    /// </summary>
    private bool _audioIsTriggered;
    /// <summary>
    /// Written by the worker thread outside the lock and read by trigger handlers on other threads,
    /// hence volatile.
    /// </summary>
    private volatile bool _captureWorkerActive;
    /// <summary>
    /// Holds the current take's progress manager; each worker replaces it, CaptureComplete disposes
    /// it through DisposeUtils, and CancelCaptureInProgress cancels it.
    /// </summary>
    private CaptureProgressManager _captureInProgressManager;
    /// <summary>
    /// Starts as DateTime.MinValue, so the first trigger sees a huge elapsed time and always passes
    /// the cool-down check.
    /// </summary>
    private DateTime _lastTriggerTime;
    private bool _listening;
    private readonly WorkModel _workModel;

    #endregion

    #region Events

    /// <summary>
    /// Starts with an empty delegate so raising it with no subscribers does not throw; handlers run
    /// on whichever thread raises the event.
    /// </summary>
    public event AutoSwingCaptureEventDelegate AutoSwingCaptureEvents = delegate { };

    #endregion

    #region Properties

    /// <summary>
    /// True only when a video capture device exists, is buffering, reports itself ready, and the
    /// capture model is not capturing.
    /// </summary>
    public bool IsReadyToCapture
    {
      get
      {
        if (_hardwareDeviceModel == null || _captureModel == null)
        {
          return false;
        }
        var videoCapture = _hardwareDeviceModel.VideoCapture;
        if (videoCapture == null)
        {
          return false;
        }

        // Takes the video capture lock before the capture model lock; code that needs both locks
        // should keep this order.
        lock (videoCapture.SyncRoot)
        {
          lock (_captureModel.SyncRoot)
          {
            var isBufferingCanCapture = videoCapture.IsBuffering && videoCapture.IsReadyToCapture;
            return isBufferingCanCapture && !_captureModel.IsCapturing;
          }
        }
      }
    }

    public bool Listening
    {
      get
      {
        lock (this)
        {
          return _listening;
        }
      }
      // Only the audio trigger device is started or stopped here; video buffering is left as it
      // is.
      set
      {
        lock (this)
        {
          _listening = value;
          if (_listening)
          {
            if (_hardwareDeviceModel.AudioTrigger != null)
            {
              _hardwareDeviceModel.AudioTrigger.Start();
            }
          }
          else
          {
            if (_hardwareDeviceModel.AudioTrigger != null)
            {
              _hardwareDeviceModel.AudioTrigger.Stop();
            }
          }
        }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Subscribes at once, so dataModel.HardwareData.Managers must already be populated, and the
    /// instance stays subscribed until Dispose.
    /// </summary>
    public AutoSwingCapture(DataModel dataModel, SettingsModel settingsModel, WorkModel workModel, CaptureModel captureModel, HardwareDeviceModel hardwareDeviceModel)
    {
      if (dataModel == null)
      {
        throw new ArgumentNullException("dataModel");
      }

      if (workModel == null)
      {
        throw new ArgumentNullException("workModel");
      }

      if (captureModel == null)
      {
        throw new ArgumentNullException("captureModel");
      }

      if (hardwareDeviceModel == null)
      {
        throw new ArgumentNullException("hardwareDeviceModel");
      }

      if (dataModel.HardwareData == null)
      {
        throw new ArgumentNullException("dataModel");
      };

      _dataModel = dataModel;
      _settingsModel = settingsModel;
      _captureModel = captureModel;
      _hardwareDeviceModel = hardwareDeviceModel;
      _workModel = workModel;
      _hardwareData = _dataModel.HardwareData;
      _hardwareData.Managers.VideoCapture.CaptureStarting += HandleVideoCaptureStarting;
      _hardwareData.Managers.VideoCapture.ReadyToCaptureChanged += HandleReadyToCaptureChanged;
      _hardwareData.Managers.VideoCapture.CaptureProgressChanged += HandleCaptureProgressChanged;
      _hardwareData.Managers.VideoCapture.CaptureComplete += HandleCaptureComplete;
      _hardwareData.Managers.VideoCapture.BufferingChanged += HandleBufferingChanged;
      _hardwareData.Managers.VideoCapture.Error += HandleVideoError;
      _hardwareData.Managers.AudioTriggerDevice.AudioTriggered += HandleAudioTriggered;
      _hardwareData.Managers.AudioTriggerDevice.AudioUnTriggered += HandleAudioUnTriggered;
      _hardwareData.Managers.AudioTriggerDevice.AudioValueChanged += HandleAudioValueChanged;
    }

    /// <summary>
    /// Reports the error and then cancels with false, so buffering is not restarted from here.
    /// </summary>
    private void HandleVideoError(IVideoError obj)
    {
      AutoSwingCaptureEvents(AutoSwingCaptureEventType.InstantReplayError, null);
      CancelCaptureInProgress(false);
    }

    /// <summary>
    /// Only detaches handlers; devices are not stopped and a capture in progress is not cancelled.
    /// </summary>
    public void Dispose()
    {
      _hardwareData.Managers.VideoCapture.CaptureStarting -= HandleVideoCaptureStarting;
      _hardwareData.Managers.VideoCapture.ReadyToCaptureChanged -= HandleReadyToCaptureChanged;
      _hardwareData.Managers.VideoCapture.CaptureProgressChanged -= HandleCaptureProgressChanged;
      _hardwareData.Managers.VideoCapture.CaptureComplete -= HandleCaptureComplete;
      _hardwareData.Managers.VideoCapture.BufferingChanged -= HandleBufferingChanged;
      _hardwareData.Managers.VideoCapture.Error -= HandleVideoError;
      _hardwareData.Managers.AudioTriggerDevice.AudioTriggered -= HandleAudioTriggered;
      _hardwareData.Managers.AudioTriggerDevice.AudioUnTriggered -= HandleAudioUnTriggered;
      _hardwareData.Managers.AudioTriggerDevice.AudioValueChanged -= HandleAudioValueChanged;
    }

    private void HandleBufferingChanged(bool obj)
    {
      if (obj)
      {
        AutoSwingCaptureEvents(AutoSwingCaptureEventType.BufferingStarted, null);
      }
      else
      {
        AutoSwingCaptureEvents(AutoSwingCaptureEventType.BufferingExited, null);
      }
    }

    private void HandleAudioValueChanged(double audioValue)
    {
      AutoSwingCaptureEvents(AutoSwingCaptureEventType.AudioTriggerChanged, audioValue);
    }

    /// <summary>
    /// The wall clock is used only for the cool-down, while the device time goes on as the impact
    /// time. With a 2 s cool-down, a trigger at 10.0 s is accepted; after the sound drops, a
    /// trigger at 11.5 s is ignored (1.5 s) and one at 12.5 s is accepted. The cool-down restarts
    /// even if HandleSwingTriggered then refuses because the system is not ready.
    /// </summary>
    private void HandleAudioTriggered(double audioValue, TimeSpan time)
    {
      if (!_audioIsTriggered && TimeSinceLastTrigger() > _settingsModel.Capture.CaptureCoolDown)
      {
        _audioIsTriggered = true;
        _lastTriggerTime = DateTime.Now;
        HandleSwingTriggered(time);
      }
    }

    private void HandleVideoCaptureStarting()
    {
      lock (this)
      {
        AutoSwingCaptureEvents(AutoSwingCaptureEventType.CaptureStarted, null);
      }
    }

    /// <summary>
    /// Buffering restarts before the completion is announced, so the next swing can be buffered
    /// while listeners handle the sources.
    /// </summary>
    private void HandleCaptureComplete(System.Collections.Generic.IList<VideoSource> value)
    {
      _hardwareDeviceModel.VideoCapture.StartBuffering();

      lock (this)
      {
        AutoSwingCaptureEvents(AutoSwingCaptureEventType.CaptureCompleted, value);
      }
    }

    /// <summary>
    /// The cast truncates: 0.004 gives 0, raising Begin then Changed; 0.5 gives 50, raising only
    /// Changed; 1.0 gives 100, raising Completed then Changed; 0.999 gives 99 and never raises
    /// Completed.
    /// </summary>
    private void HandleCaptureProgressChanged(double value)
    {
      lock (this)
      {
        var percentage = (int)(value * 100);
        if (percentage <= 0)
        {
          AutoSwingCaptureEvents(AutoSwingCaptureEventType.CaptureProgressBegin, null);
        }
        else if (percentage >= 100)
        {
          AutoSwingCaptureEvents(AutoSwingCaptureEventType.CaptureProgressCompleted, null);
        }

        AutoSwingCaptureEvents(AutoSwingCaptureEventType.CaptureProgressChanged, value);
      }
    }

    /// <summary>
    /// Ignores the flag it receives and sends the recomputed IsReadyToCapture as the
    /// BufferingEntered payload.
    /// </summary>
    private void HandleReadyToCaptureChanged(bool obj)
    {
      lock (this)
      {
        AutoSwingCaptureEvents(AutoSwingCaptureEventType.BufferingEntered, IsReadyToCapture);
      }
    }

    private void HandleAudioUnTriggered()
    {
      _audioIsTriggered = false;
    }

    /// <summary>
    /// Reads as 1 when there is no audio trigger device, and a value set then is dropped.
    /// </summary>
    public double AudioTriggerPercent
    {
      get
      {
        if (_hardwareDeviceModel.AudioTrigger != null)
        {
          return _hardwareDeviceModel.AudioTrigger.AudioTriggerPercent;
        }
        return 1;
      }
      set
      {
        if (_hardwareDeviceModel.AudioTrigger != null)
        {
          _hardwareDeviceModel.AudioTrigger.AudioTriggerPercent = value;
        }
      }
    }

    /// <summary>
    /// A manual trigger that skips the audio cool-down and the _audioIsTriggered flag, using the
    /// current safe tick count as the impact time.
    /// </summary>
    public void InvokeSwingTrigger()
    {
      HandleSwingTriggered(TimeUtils.SafeTickCount);
    }

    private TimeSpan TimeSinceLastTrigger()
    {
      return DateTime.Now - _lastTriggerTime;
    }

    /// <summary>
    /// Readiness is checked under the lock, but IsCapturing only becomes true once the take reports
    /// Started, so a worker flag also blocks triggers until the worker has started its take.
    /// </summary>
    private void HandleSwingTriggered(TimeSpan triggerTime)
    {
      lock (this)
      {
        if (IsReadyToCapture && !_captureWorkerActive)
        {
          _captureWorkerActive = true;
          // A separate thread is needed because the worker sleeps for TakeDurationAfterImpact,
          // which would otherwise block the thread that raised the trigger.
          var workerThread = new Thread(CaptureWorker) { Name = "AutoSwingCapture worker" };
          workerThread.Start(triggerTime);
          // Still inside the lock, right after the worker starts, so the ball hit is recorded only
          // for accepted triggers.
          _workModel.TriggerBallHit();
        }
        else
        {
          Log.Model.Info("Swing triggered but system was not ready to capture yet.");
        }
      }
    }

    /// <summary>
    /// Runs once per accepted trigger; triggerTimeSpan is the boxed TimeSpan passed to
    /// Thread.Start.
    /// </summary>
    private void CaptureWorker(object triggerTimeSpan)
    {
      Log.Model.Info("CaptureWorker started");

      AutoSwingCaptureEvents(AutoSwingCaptureEventType.CaptureFinalizing, null);

      // Waits so the buffer already holds the frames after impact before they are requested.
      Thread.Sleep(_settingsModel.Capture.TakeDurationAfterImpact);

      AutoSwingCaptureEvents(AutoSwingCaptureEventType.CaptureCreatingTake, null);

      var triggerTime = (TimeSpan)triggerTimeSpan;
      // With an impact at 100.000 s, 1.5 s before and 0.5 s after, the window runs from 98.5 s to
      // 100.52 s, with an extra 20 ms margin at the end.
      var interval = new TimeInterval(
        triggerTime - _settingsModel.Capture.TakeDurationBeforeImpact, 
        triggerTime + _settingsModel.Capture.TakeDurationAfterImpact + 20.ms());

      // Stored in the field so CancelCaptureInProgress can reach it; its completion callback is
      // CaptureComplete.
      _captureInProgressManager = new CaptureProgressManager(_captureModel, CaptureComplete);
      TakeFactory.CreateTakeAsync(_hardwareData, interval, _hardwareDeviceModel.EnabledDevices, _captureInProgressManager);

      // The take workers are registered first, and the video capture is asked for frames only if
      // it is still buffering at this point.
      if (_hardwareDeviceModel.VideoCapture != null && _hardwareDeviceModel.VideoCapture.IsBuffering)
      {
        _hardwareDeviceModel.VideoCapture.CaptureFromBuffer(interval);
      }

      // From here IsCapturing blocks further triggers until the take completes or is cancelled.
      _captureWorkerActive = false;
    }

    /// <summary>
    /// Expects a video capture device to be present. It aborts the video, force-closes every take
    /// worker, then cancels the manager so later progress is discarded and IsCapturing clears, and
    /// only then announces the cancellation with a null BufferingEntered payload.
    /// </summary>
    public void CancelCaptureInProgress(bool restartBuffering)
    {
      _hardwareDeviceModel.VideoCapture.AbortCapture();
      
      TakeFactory.CloseAllTakeFactoryWorkers();
      if (_captureInProgressManager != null)
      {
        _captureInProgressManager.Cancel();
      }
      AutoSwingCaptureEvents(AutoSwingCaptureEventType.CaptureCanceled, null);
      AutoSwingCaptureEvents(AutoSwingCaptureEventType.BufferingEntered, null);

      if (restartBuffering)
      {
        _hardwareDeviceModel.VideoCapture.StartBuffering();
      }
    }

    /// <summary>
    /// Called from the progress manager's Completed branch while that manager holds its own lock;
    /// the Dispose below re-enters that lock, which Monitor allows on the same thread.
    /// </summary>
    private void CaptureComplete(Model.Interfaces.ITake capturedTake)
    {
      if (capturedTake == null)
      {
        throw new ArgumentNullException("capturedTake");
      }

      // The take is tagged with whichever club is active when it completes, not when it was
      // triggered.
      capturedTake.Club = _workModel.ActiveClub;

      DisposeUtils.Dispose(ref _captureInProgressManager);

      AutoSwingCaptureEvents(AutoSwingCaptureEventType.CaptureResultReady, capturedTake);
      AutoSwingCaptureEvents(AutoSwingCaptureEventType.BufferingEntered, null);
    }

    public void AddVideoSource(VideoSource videoSource)
    {
      if (videoSource != null && _hardwareDeviceModel.VideoCapture != null)
      {
        _hardwareDeviceModel.VideoCapture.AddVideoSource(videoSource);
      }
    }

    public void RemoveAllVideoSources()
    {
      if (_dataModel != null && _hardwareDeviceModel != null && _hardwareDeviceModel.VideoCapture != null)
      {
        _hardwareDeviceModel.VideoCapture.RemoveAllVideoSources();
      }
    }

    /// <summary>
    /// The audio trigger starts only if both the device and the settings enable it; the force plate
    /// and pressure pad also need the configured motion plate version to have those sensors.
    /// </summary>
    public void StartBuffering()
    {
      lock (this)
      {
        var audioTriggerDevice = _hardwareDeviceModel.AudioTrigger;
        var videoCapture = _hardwareDeviceModel.VideoCapture;
        var forcePlateDevice = _hardwareDeviceModel.ForcePlate;
        var pressurePadDevice = _hardwareDeviceModel.PressurePad;

        if (audioTriggerDevice != null && audioTriggerDevice.IsEnabled && _settingsModel.Hardware.AudioTriggerDevice.IsEnabled)
        {
          audioTriggerDevice.Start();
        }
        if (videoCapture != null && videoCapture.IsEnabled)
        {
          videoCapture.StartBuffering();
        }

        if (forcePlateDevice != null && forcePlateDevice.IsEnabled && IsForcePlateInCurrentSensorPlateVersion)
        {
          forcePlateDevice.Start();
        }

        if (pressurePadDevice != null && pressurePadDevice.IsEnabled && IsPressurePadInCurrentSensorPlateVersion)
        {
          pressurePadDevice.Start();
        }
      }
    }

    /// <summary>
    /// Looks up the plate specification from settings on every read, so a changed
    /// MotionPlateVersion takes effect at the next start or stop.
    /// </summary>
    bool IsForcePlateInCurrentSensorPlateVersion
    {
      get
      {
        return MotionPlateSpecifications.GetFromVersionNumber(_settingsModel.Hardware.MotionPlateVersion).HasForceSensors;
      }
    }

    bool IsPressurePadInCurrentSensorPlateVersion
    {
      get
      {
        return MotionPlateSpecifications.GetFromVersionNumber(_settingsModel.Hardware.MotionPlateVersion).HasPressureSensors;
      }
    }

    /// <summary>
    /// Unlike StartBuffering, stopping the audio trigger ignores the settings flag, so an enabled
    /// device is stopped either way.
    /// </summary>
    public void StopBuffering()
    {
      lock (this)
      {
        var audioTriggerDevice = _hardwareDeviceModel.AudioTrigger;
        var videoCapture = _hardwareDeviceModel.VideoCapture;
        var forcePlateDevice = _hardwareDeviceModel.ForcePlate;
        var pressurePadDevice = _hardwareDeviceModel.PressurePad;

        if (audioTriggerDevice != null && audioTriggerDevice.IsEnabled)
        {
          audioTriggerDevice.Stop();
        }
        if (videoCapture != null && videoCapture.IsEnabled)
        {
          videoCapture.StopBuffering();
        }
        if (forcePlateDevice != null && forcePlateDevice.IsEnabled && IsForcePlateInCurrentSensorPlateVersion)
        {
          forcePlateDevice.Stop();
        }
        if (pressurePadDevice != null && pressurePadDevice.IsEnabled && IsPressurePadInCurrentSensorPlateVersion)
        {
          pressurePadDevice.Stop();
        }
      }
    }

    public void SetPreviewWindowBuffer(VideoSource videoSource, IVideoEndpoint videoEndpoint)
    {
      if (_hardwareDeviceModel.VideoCapture != null)
      {
        _hardwareDeviceModel.VideoCapture.SetVideoWindowBuffering(videoSource, videoEndpoint);
      }
    }

    /// <summary>
    /// The encoding preview is set only when video replay is turned on in the general settings.
    /// </summary>
    public void SetPreviewWindowCapture(VideoSource videoSource, IVideoEndpoint videoEndpoint)
    {
      if (_hardwareDeviceModel.VideoCapture != null && _settingsModel.General.UseVideoReplay)
      {
        _hardwareDeviceModel.VideoCapture.SetVideoWindowEncoding(videoSource, videoEndpoint);
      }
    }

    public void SetPrioritizedVideoSource(VideoSource videoSourcePrioritized)
    {
      _hardwareDeviceModel.VideoCapture.SetPrioritizedVideoSource(videoSourcePrioritized);
    }

    #endregion
  }
}
