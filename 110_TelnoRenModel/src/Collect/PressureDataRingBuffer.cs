/*
 * Turns batches of raw pressure-pad samples into pooled PressureSample objects, optionally scales
 * them with pad multipliers and stores them in a queue bounded by a time span. After each batch it
 * raises LastDataSample with the newest sample and dispatches time-reached triggers at that
 * sample's time. The trigger list is shared by the data path and by callers that add or remove
 * triggers, so every access locks it.
 */
namespace TelnoRen.Model.Collect;

using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using System.Reactive.Disposables;
using IDataTriggerListener = MelraLin.Collect.Core.IDataTriggerListener;
using DeviceType = MelraLin.Collect.Core.DeviceType;

public sealed class PressureDataRingBuffer : IPressureDataBuffer, IBufferingDataIntervalDevice
{
    private readonly List<DataTriggerListenerInfo> _dataTriggerListeners = [];
    private readonly PressurePadMultiplierSettings _pressurePadMultiplierSettings;
    private readonly IPressurePadLayout _pressurePadLayout;
    private readonly PressureSampleDurationRingQueue _ringBuffer;

    public PressureDataRingBuffer(IPressurePadLayout pressurePadLayout, TimeSpan ringBufferDuration, PressurePadMultiplierSettings pressurePadMultiplierSettings)
    {
        _pressurePadMultiplierSettings = pressurePadMultiplierSettings;
        _pressurePadLayout = pressurePadLayout ?? throw new ArgumentNullException(nameof(pressurePadLayout));
        _ringBuffer = new(ringBufferDuration);
    }

    public event Action<PressureSample> LastDataSample;

    private void NotifyTriggerListeners(TimeSpan latestTimestamp)
    {
        lock (_dataTriggerListeners)
        {
            // Runs under the lock, so listeners cannot be added or removed while due triggers are
            // dispatched.
            DataTriggerHelper.DispatchDueTriggers(_dataTriggerListeners, latestTimestamp);
        }
    }

    public List<PressureSample> GetAllSamples() => _ringBuffer.PeekAll();

    public TimeInterval GetAvailableDataInterval()
    {
        // An empty buffer reports TimeInterval.Zero instead of indexing into an empty list.
        if (_ringBuffer.Count == 0)
        {
            return TimeInterval.Zero;
        }

        var samples = GetAllSamples();
        var firstSample = samples[0]; 
        var lastSample = samples[^1];
        // Spans from the oldest to the newest buffered sample; for example, samples at 2.0 s, 3.1
        // s and 5.5 s give 2.0 s to 5.5 s.
        return new TimeInterval(firstSample.Time, lastSample.Time);
    }

    public void OnDataReceived(IReadOnlyList<RawPressureSample> samplesRaw)
    {
        ArgumentNullException.ThrowIfNull(samplesRaw, nameof(samplesRaw));
        // An empty batch changes nothing: no sample is stored and no event or trigger fires.
        if (samplesRaw.IsNullOrEmpty())
        {
            return;
        }

        PressureSample[] samples = null;
        bool handedToBuffer = false;

        try
        {
            samples = new PressureSample[samplesRaw.Count];
            for (int i = 0; i < samplesRaw.Count; i++)
            {
                // Each raw sample is converted into a pooled sample using the pad's cell spacing.
                samples[i] = PressureSamplePool.Get(samplesRaw[i], _pressurePadLayout.CellSpacing);
            }

            var padMultipliers = _pressurePadMultiplierSettings;
            // Multipliers are applied only when settings were supplied and their flag is on; a
            // null settings object skips them.
            if (padMultipliers is { UsePressurePadMultipliers: true })
            {
                samples.ApplyPressurePadMultipliers(_pressurePadLayout, _pressurePadMultiplierSettings);
            }

            // Set before Enqueue, so an exception thrown inside Enqueue is also treated as
            // ownership having passed to the buffer.
            handedToBuffer = true;
            _ringBuffer.Enqueue(samples);

            var lastSample = samples[^1];
            // Events and triggers use only the newest sample of the batch.
            if (lastSample is not null)
            {
                LastDataSample?.Invoke(lastSample);
                NotifyTriggerListeners(lastSample.Time);
            }
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Error processing pressure data samples");
            if (samples != null && !handedToBuffer)
            {
                // On failure before Enqueue the converted samples are given back to the pool; once
                // handed to the buffer they stay there and are not returned here.
                PressureSamplePool.ReturnAll(samples);
            }

            // Rethrown after logging, so the caller still sees the failure.
            throw;
        }
        finally
        {
            // The raw samples go back to their pool on success and failure alike, so the caller
            // must not use samplesRaw after this call.
            RawPressureSamplePool.ReturnAll(samplesRaw);
        }
    }

    public void OnStarted()
    {
        // Drops samples left from a previous acquisition when a new one starts.
        _ringBuffer.Clear();
    }

    public IDisposable SetTimeReachedTrigger(IDataTriggerListener listener, TimeSpan time)
    {
        var info = new DataTriggerListenerInfo(listener, DeviceType.PressureSensorPlate, time);
        lock (_dataTriggerListeners)
            _dataTriggerListeners.Add(info);
        // Disposing the returned handle removes the listener; disposing it again is harmless,
        // because List.Remove then finds nothing.
        return Disposable.Create(() =>
        {
            lock (_dataTriggerListeners)
                _dataTriggerListeners.Remove(info);
        });
    }
}
