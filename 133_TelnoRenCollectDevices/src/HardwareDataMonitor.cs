/*
 * Tracks the rate and size of incoming timestamp batches and flags repeated timestamps. OnStarted
 * only arms a reset, so the counters and start time are cleared by the first non-null batch that
 * arrives after it. Each batch adds to the running batch and sample counts and is checked for
 * repeated timestamps. It then updates the three averages before SampleBatchReceived is raised.
 * Exceptions on that path are logged, not passed to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Collect.Devices
{
  public class HardwareDataMonitor
  {
    #region Public Events

    public event EventHandler SampleBatchReceived;
    public event EventHandler DuplicateTimestampsDetected;

    #endregion Public Events

    public HardwareDataMonitor()
    {
      _prevBatchTimestamps = new List<TimeSpan>();
    }

    #region Public Members

    public uint AverageSamplesPerSecond { get; private set; }
    public uint AverageSamplesPerBatch { get; private set; }
    public uint AverageBatchesPerSecond { get; private set; }

    #endregion Public Members

    public void OnStarted()
    {
      _resetStatsOnBatchReceived = true;
    }

    public void OnBatchReceived(List<TimeSpan> timestamps)
    {
      try
      {
        if (timestamps == null)
          return;

        if (_resetStatsOnBatchReceived)
        {
          ResetStats();
          _resetStatsOnBatchReceived = false;
        }

        _batchCounter++;
        _sampleCounter += timestamps.Count;

        // Two cases count as duplicates: the batch holds the same TimeSpan twice, or any of its
        // timestamps appeared in the previous batch. An empty batch passes both tests.
        bool isDupTimestampsDetected = timestamps.Distinct().Count() != timestamps.Count ||
                                       timestamps.Intersect(_prevBatchTimestamps).Any();
        if (isDupTimestampsDetected)
        {
          RaiseDuplicateTimestampsDetected();
        }
        // The list itself is kept, not copied, so the next batch is compared with whatever this
        // list holds by then.
        _prevBatchTimestamps = timestamps;
        
        TimeSpan tickCount = TimeUtils.SafeTickCount;
        TimeSpan timeElapsed = tickCount - _startTime;
        if (timeElapsed > TimeSpan.Zero)
        {
          // The averages cover the whole run since the reset, not one batch. For example, 300
          // samples in 3 batches, 1.5 s after the reset, give 200 samples/s and 2 batches/s.
          AverageSamplesPerSecond = Convert.ToUInt32(_sampleCounter / timeElapsed.TotalSeconds);
          AverageBatchesPerSecond = Convert.ToUInt32(_batchCounter / timeElapsed.TotalSeconds);
        }
        // Long division truncates before the conversion, so 301 samples in 3 batches give 100.
        // _batchCounter is at least 1 by this point, so the division is safe from zero.
        AverageSamplesPerBatch = Convert.ToUInt32(_sampleCounter / _batchCounter);

        var handler = SampleBatchReceived;
        if (handler != null)
          handler(this, null);
      }
      catch (Exception ex)
      {
        Log.Collect.Error("HardwareDataMonitor.PressurePadModelOnDataReceived(): " + ex);
      }
    }

    private void RaiseDuplicateTimestampsDetected()
    {
      EventHandler handler = DuplicateTimestampsDetected;
      if (handler != null)
        handler(this, null);
    }

    public void OnStopped()
    {
    }

    #region private

    private void ResetStats()
    {
      _startTime = TimeUtils.SafeTickCount;
      _batchCounter = 0;
      _sampleCounter = 0;
    }

    private long _batchCounter;
    private long _sampleCounter;
    private List<TimeSpan> _prevBatchTimestamps;
    private bool _resetStatsOnBatchReceived;
    private TimeSpan _startTime = TimeSpan.Zero;

    #endregion private
  }
}
