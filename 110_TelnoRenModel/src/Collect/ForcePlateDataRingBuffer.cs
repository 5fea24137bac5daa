/*
 * Each data batch goes through OnDataReceived. The batch is zero-corrected, stored in the
 * duration-bounded queue, converted and rotated for DataReceived subscribers, and then used to
 * dispatch time triggers with its newest timestamp. Triggers are added through
 * SetTimeReachedTrigger and removed by disposing the returned handle. The trigger list is locked
 * on itself, so registration, removal and dispatch can happen on different threads.
 */
namespace TelnoRen.Model.Collect;

using MelraLin.Collect;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using System.Reactive.Disposables;
using UnitsNet;
using DeviceType = MelraLin.Collect.Core.DeviceType;
using IDataTriggerListener = MelraLin.Collect.Core.IDataTriggerListener;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;

/// <summary>
/// Keeps the recent zero-corrected force samples of one plate for a fixed duration, raises the
/// converted (rotated) samples as they arrive and fires time triggers as new data comes in.
/// </summary>
public sealed class ForcePlateDataRingBuffer : IForcePlateDataBuffer
{
    private readonly List<DataTriggerListenerInfo> _dataTriggerListeners = [];
    private readonly ThreadSafeDurationRingQueue<RawForceSample> _ringBuffer;

    public ForcePlateDataRingBuffer(TimeSpan ringBufferDuration, ForcePlateDeviceSettings forcePlateSettings, IForcePlateVersion forcePlateVersion)
    {
        ForcePlateVersion = forcePlateVersion ?? throw new ArgumentNullException(nameof(forcePlateVersion));
        ArgumentNullException.ThrowIfNull(forcePlateSettings);
        RotateCcw = Angle.FromDegrees(forcePlateSettings.RotateCcw);
        _ringBuffer = new(ringBufferDuration);
    }

    public event Action<IReadOnlyList<ForceSample>> DataReceived;

    public IForcePlateVersion ForcePlateVersion { get; }

    public Angle RotateCcw { get; }

    public IReadOnlyCollection<RawForceSample> GetAllSamples() => _ringBuffer.PeekAll();

    public TimeInterval GetAvailableDataInterval()
    {
        var first = _ringBuffer.PeekFirst();
        var last = _ringBuffer.PeekLast();
        // An empty buffer reports a zero interval.
        return first is null || last is null ? TimeInterval.Zero : new TimeInterval(first.Time, last.Time);
    }

    public void OnMeasureStart()
    {
        // A new measurement starts with an empty buffer so old samples do not fall into its interval.
        _ringBuffer.DequeueAll();
    }

    public void OnMeasureStop()
    {
    }

    public void OnDataReceived(RawForceSampleList data, RawForceSample zeroSample)
    {
        ArgumentNullException.ThrowIfNull(data);
        // An empty batch returns before anything is stored, raised or triggered.
        var frames = data.Frames;
        if (frames.Count == 0)
        {
            return;
        }

        if (zeroSample is not null)
        {
            // The zero correction comes before the frames are stored or raised; a null zero sample
            // leaves them uncorrected.
            data.SubtractZeroFrame(zeroSample);
        }

        try
        {
            _ringBuffer.EnqueueRange(frames);

            // Copying the handler keeps an unsubscribe between the check and the call from leaving
            // it null. With no subscribers, conversion is skipped entirely.
            var handler = DataReceived;
            if (handler != null)
            {
                var samples = frames.TryGetForceSamples(ForcePlateVersion);
                // A null conversion result skips only the event; the frames stay stored and
                // triggers still run.
                if (samples != null)
                {
                    handler(samples.Rotate(RotateCcw));
                }
            }

            // The batch's newest time is read from its last frame, which is the time the due
            // triggers are checked against.
            NotifyTriggerListeners(frames[^1].Time);
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Error processing force plate data samples");
            // The error is logged and rethrown, so the caller still sees it; triggers are not
            // dispatched for a batch that failed.
            throw;
        }
    }

    public IDisposable SetTimeReachedTrigger(IDataTriggerListener triggerListener, TimeSpan end)
    {
        var info = new DataTriggerListenerInfo(triggerListener, DeviceType.ForcePlate, end);
        lock (_dataTriggerListeners)
            _dataTriggerListeners.Add(info);
        // Disposing the handle more than once is harmless, because List.Remove only returns false
        // when the entry is already gone.
        return Disposable.Create(() =>
        {
            lock (_dataTriggerListeners)
                _dataTriggerListeners.Remove(info);
        });
    }

    private void NotifyTriggerListeners(TimeSpan latestTimestamp)
    {
        lock (_dataTriggerListeners)
        {
            // Listener callbacks run while the lock is held, so a registration on another thread
            // waits until dispatch ends.
            DataTriggerHelper.DispatchDueTriggers(_dataTriggerListeners, latestTimestamp);
        }
    }
}
