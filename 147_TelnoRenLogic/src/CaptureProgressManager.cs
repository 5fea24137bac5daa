/*
 * Follows the progress reports of one take and copies them onto the shared CaptureModel, then
 * hands the finished take to a completion callback. Started resets the model and sets IsCapturing,
 * the device stages set their flags, and Completed clears IsCapturing and invokes the callback.
 * Cancel, or an Error report, sets a discard flag that drops every later report except Started,
 * and clears the callback. All of this runs under the instance lock, so the callback runs while
 * that lock is held.
 */
using System;
using TelnoRen.Model.State;
using TelnoRen.Model.Persistence.DB.Entities.LaunchMonitor;
using TelnoRen.Model.Interfaces;

// ReSharper disable CheckNamespace
    
namespace TelnoRen.Logic
  // ReSharper restore CheckNamespace
{
  public class CaptureProgressManager : IDisposable
  {
    private readonly CaptureModel _captureModel;
    /// <summary>
    /// Volatile and also read and written under the lock; it is set by Cancel and cleared only when
    /// a Started report arrives.
    /// </summary>
    private volatile bool _discardCurrentTake;
    /// <summary>
    /// Backing delegate for the CaptureComplete event; Dispose and Cancel set it to null under the
    /// lock rather than through the swap loop.
    /// </summary>
    CaptureCompleteHandler m_CaptureCompleteCallback;

    public CaptureProgressManager(CaptureModel captureModel, CaptureCompleteHandler captureCompleteCallback)
    {
      if (captureModel == null)
      {
        throw new ArgumentNullException("captureModel");
      }
      _captureModel = captureModel;
      CaptureComplete += captureCompleteCallback;
    }

    private object SyncRoot
    {
      get
      {
        return this;
      }
    }

    private bool DiscardCurrentTake
    {
      get
      {
        lock (SyncRoot)
        {
          return _discardCurrentTake;
        }
      }
      set
      {
        lock (SyncRoot)
        {
          _discardCurrentTake = value;
        }
      }
    }

    private bool IsCompleted { get; set; }

    public void Dispose()
    {
      lock (SyncRoot)
      {
        m_CaptureCompleteCallback = null;
      }
    }

    /// <summary>
    /// Adds and removes without a lock: each pass builds the new delegate from a snapshot and
    /// stores it only if the field still holds that snapshot. If two adds race, the loser sees
    /// replaced differ from current and retries on the new value, so neither handler is lost.
    /// </summary>
    public event CaptureCompleteHandler CaptureComplete
    {
      add
      {
        CaptureCompleteHandler current;
        do
        {
          current = m_CaptureCompleteCallback;
          var newCallback = (CaptureCompleteHandler)Delegate.Combine(current, value);
          var replaced = System.Threading.Interlocked.CompareExchange(ref m_CaptureCompleteCallback, newCallback, current);
          if (replaced == current)
          {
            break;
          }
        }
        while (true);
      }
      remove
      {
        CaptureCompleteHandler current;
        do
        {
          current = m_CaptureCompleteCallback;
          var newCallback = (CaptureCompleteHandler) Delegate.Remove(current, value);
          var replaced = System.Threading.Interlocked.CompareExchange(ref m_CaptureCompleteCallback, newCallback, current);
          if (replaced == current)
          {
            break;
          }
        }
        while (true);
      }
    }

    /// <summary>
    /// After Cancel, a Completed report is ignored, but a new Started clears the discard flag and
    /// tracking resumes.
    /// </summary>
    public void CaptureProgressUpdated(TakeProgression progress, ITake recordedTake, object info)
    {
      lock (SyncRoot)
      {
        if (DiscardCurrentTake && progress != TakeProgression.Started)
        {
          return;
        }

        switch (progress)
        {
          case TakeProgression.Started:
            DiscardCurrentTake = false;
            IsCompleted = false;
            _captureModel.Reset(); //reset all other model properties
            _captureModel.IsCapturing = true;
            break;
          case TakeProgression.BalancePlateReady:
            _captureModel.BalancePlateDone = true;
            break;
          case TakeProgression.ForcePlateReady:
            _captureModel.ForcePlateDone = true;
            break;
          case TakeProgression.LaunchMonitorTimedout:
            _captureModel.LaunchMonitorTimedOut = true;
            break;
          case TakeProgression.LaunchMonitorReady:
            _captureModel.LaunchMonitorDone = true;
            break;
          case TakeProgression.LaunchMonitorNoStrokeDetected:
            _captureModel.LaunchMonitorNoStrokeDetected = true;
            break;
          case TakeProgression.LaunchMonitorDataUpdated:
            // The info object must be LaunchMonitorData here and a double for VideoProgress, or
            // the cast throws InvalidCastException.
            _captureModel.LaunchMonitorDataUpdated = (LaunchMonitorData)info;
            break;
          case TakeProgression.VideoProgress:
            _captureModel.VideoProgress = (double)info;
            break;
          case TakeProgression.VideoTimedout:
            _captureModel.VideoTimedout = true;
            break;
          case TakeProgression.VideoReady:
            _captureModel.VideoDone = true;
            break;
          case TakeProgression.Error:
            Cancel();
            break;
          case TakeProgression.Completed:
            if (recordedTake == null)
            {
              throw new ArgumentNullException("recordedTake");
            }
            IsCompleted = true;
            _captureModel.IsCapturing = false;
            if (m_CaptureCompleteCallback != null)
            {
              m_CaptureCompleteCallback(recordedTake);
            }
            break;
          default:
            // Any TakeProgression value not listed above throws, so a new enum member needs a case
            // here.
            throw new Exception("Unknown case: " + Enum.GetName(typeof(TakeProgression), progress));
        }
      }
    }

    /// <summary>
    /// Clearing the callback means a take that completes after cancellation never reaches the
    /// owner.
    /// </summary>
    public void Cancel()
    {
      lock (SyncRoot)
      {
        DiscardCurrentTake = true;
        _captureModel.IsCapturing = false;
        IsCompleted = true; //allows capture completion to run on subsequent takes
        m_CaptureCompleteCallback = null;
        _captureModel.SilentReset();
      }
    }
  }
}
