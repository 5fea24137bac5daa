/*
 * Runs acquisition for one force plate device. The constructor starts the streamer and a data
 * worker that keeps calling ReadFromDevice on the open scope's scheduler, and each batch the
 * worker yields goes to OnDataReceived. OnDataReceived filters pre-V2 batches to rising
 * timestamps, reports sample times to the data monitor, and hands the batch to the optional raw
 * observer and to the buffer with zero-level data. It then keeps the batch in _prevData.
 * ReadFromDevice and Dispose take the same lock on the streamer, so a read cannot overlap
 * teardown, and Dispose cancels and waits for the observer chain before stopping the worker, the
 * streamer scope and the buffer.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;

using CsvHelper;
using CsvHelper.Configuration;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.IO;
using MelraLin.Utils.Threads;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads.DataWorker;
using UnitsNet.Units;
using static MotionCatalyst.Logging.StringIfNotFormattableStringAdapter;
using static MotionCatalyst.Settings.Hardware.ForcePlateDeviceSettings;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;

namespace MelraLin.Collect.ForcePlate;

/// <summary>
/// Acquisition scope for a single force plate device. 
/// </summary>
public sealed class ForcePlateDeviceAcquisitionScope : IDisposable
{
    /// <summary>
    /// Disposal stage, changed only through ThreadSafeDisposeHelper; the read and receive paths
    /// check it so they stop doing work once disposal has begun.
    /// </summary>
    int _disposeStage;

    readonly CancellationTokenSource _cancellationToken = new();
    readonly DisposeSynchronizer _disposeSynchronizer = new();

    readonly IForcePlateDataBuffer _buffer;

    readonly HardwareDataMonitor _dataMonitor;

    readonly IForcePlateStreamer _streamer;
    readonly GenericDataWorker<RawForceSampleList> _worker;
    readonly ForcePlateZeroLevelSerializer _zeroLevelSerializer;

    /// <summary>
    /// Last batch passed to the buffer; its final sample time is the lower bound when filtering the
    /// next pre-V2 batch.
    /// </summary>
    RawForceSampleList? _prevData;
    readonly IDisposable _streamerScope;
    readonly Action<RawForceSampleList>? _rawSamplesObserver;

    /// <summary>
    /// True if the data worker encountered an unhandled exception and stopped.
    /// Check this after the scope is disposed to detect a crashed acquisition.
    /// </summary>
    public bool HasError { get; private set; }

    public ForcePlateDeviceAcquisitionScope(ForcePlateDeviceOpenScope openScope, IForcePlateStreamer streamer, IForcePlateDataBuffer buffer,
        HardwareDataMonitor dataMonitor, ForcePlateZeroLevelSerializer zeroLevelSerializer, Action<RawForceSampleList>? rawSamplesObserver = null)
    {
        ArgumentNullException.ThrowIfNull(openScope);

        _streamer = streamer ?? throw new ArgumentNullException(nameof(streamer));
        _buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        _dataMonitor = dataMonitor ?? throw new ArgumentNullException(nameof(dataMonitor));
        _zeroLevelSerializer = zeroLevelSerializer ?? throw new ArgumentNullException(nameof(zeroLevelSerializer));
        _rawSamplesObserver = rawSamplesObserver;

        // The buffer is told the measurement starts before the streamer and worker are started, so
        // it is ready for the first batch.
        _buffer?.OnMeasureStart();
        _prevData = null;

        // The zero level is refreshed before any batch arrives, so CurrentZeroLevel is set when
        // OnDataReceived reads it.
        _zeroLevelSerializer.UpdateCurrent();

        var threadIdentifier = $"{nameof(ForcePlateDeviceAcquisitionScope)}{streamer.Identifier}";
        _worker = new GenericDataWorker<RawForceSampleList>(threadIdentifier, ReadFromDevice, openScope.WorkerScheduler);
        _streamerScope = _streamer.Start();

        // Registers the observer chain with the synchronizer so Dispose can wait for it to finish.
        _disposeSynchronizer.Add(out var observerDisposeSynchronizerIdentifier, "Process received Force data");

        // A worker exception does not propagate: HasError is set, the error is logged and the
        // sequence ends empty, so OnDataReceived gets no more batches.
        _worker.Start()
            .Catch((Func<Exception, IObservable<RawForceSampleList>>)(e =>
            {
                HasError = true;
                Log.Collect.Error(e, "Data worker failed");
                return Observable.Empty<RawForceSampleList>();
            }))
            .Subscribe<RawForceSampleList>(OnDataReceived, _disposeSynchronizer, observerDisposeSynchronizerIdentifier, _cancellationToken.Token);

        dataMonitor.OnStarted();
    }

    RawForceSampleList? ReadFromDevice()
    {
        if (ThreadSafeDisposeHelper.IsDisposedOrDisposing(ref _disposeStage))
            return null;

        // Same lock as Dispose: a read, which can wait up to one second, delays teardown, and once
        // Dispose holds the lock no new read starts on a streamer being stopped.
        lock (_streamer)
        {
            // A null result is passed on as is and dropped by OnDataReceived.
            RawForceSampleList? data = _streamer.Read(TimeSpan.FromSeconds(1));
            data?.Validate();
            return data;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Returns at once when the helper reports that disposal is already under way.
        if (ThreadSafeDisposeHelper.StartDisposeCheck(ref _disposeStage)) return;

        lock (_streamer)
        {
            try
            {
                // Cancelling first ends the subscription, so the wait below only covers a batch
                // already being processed.
                _cancellationToken.Cancel();

                // If the wait times out, disposal still goes on after logging which chains were
                // still running.
                if (!_disposeSynchronizer.Wait())
                {
                    Log.VM.Warn($"Timed out while waiting for RX chains to finish:\n{_disposeSynchronizer.GetErrorDescriptions()}");
                }
                _cancellationToken.Dispose();
                _disposeSynchronizer.Dispose();

                // The worker and the streamer scope are stopped only after the observer chain has
                // been cancelled and waited for.
                _worker.Dispose();
                _streamerScope.Dispose();
                _buffer?.OnMeasureStop();
            }
            finally
            {
                /* Move to next stage. */
                ThreadSafeDisposeHelper.MarkAsDisposed(ref _disposeStage);
            }
        }
    }

    /// <summary>
    /// Keeps only the samples of the batch whose timestamps are later than the last sample
    /// of the previous batch, dropping repeated timestamps.
    /// </summary>
    RawForceSampleList GetStrictlyIncreasingTimestamps(RawForceSampleList batch)
    {
        // With no previous batch, or an empty one, MinValue lets every sample pass the ordering
        // check.
        TimeSpan lastTime = _prevData is { Frames.Count: > 0 }
            ? _prevData.Frames[^1].Time
            : TimeSpan.MinValue;

        IReadOnlyList<RawForceSample> measurements = batch.Frames;
        List<RawForceSample> keep = new(measurements.Count);
        // Dedup on top of the ordering check.
        HashSet<long> seenTicks = new();

        for (int i = 0; i < measurements.Count; i++)
        {
            var m = measurements[i];
            // Example: the previous batch ended at 10 ms and this batch has 9, 12, 11, 12 ms. The
            // 9 ms sample is dropped here and the second 12 ms sample by the tick set, which keeps
            // 12 and 11 ms in that order.
            if (m.Time <= lastTime)
                continue;
            if (seenTicks.Add(m.Time.Ticks))
                keep.Add(m);
        }

        // The filtered list keeps the batch's data version and identifier.
        return new RawForceSampleList(batch.ForcePlateDataVersion, batch.Identifier, keep);
    }

    void OnDataReceived(RawForceSampleList data)
    {
        try
        {
            // Checked again because the worker can deliver a batch after disposal has started.
            if (ThreadSafeDisposeHelper.IsDisposedOrDisposing(ref _disposeStage))
                return;
            if (data == null)
                return;

            // Only batches older than V2 (firmware timestamps) are filtered; newer firmware batches
            // pass through unchanged.
            if (data.ForcePlateDataVersion < ForcePlateDataVersion.V2)
                data = GetStrictlyIncreasingTimestamps(data);

            // A batch that is empty after filtering is skipped and does not replace _prevData.
            if (data.Frames.Count == 0)
                return;

            // With FrameBeforeLaunch no zero data is passed, so the buffer gets null zero data for
            // every batch.
            ForcePlateZeroLevelInfo? zeroLevelInfo =
                _streamer.ZeroLevelMethod == ZeroLevelMethod.FrameBeforeLaunch
                    ? null
                    : _zeroLevelSerializer.CurrentZeroLevel;

            IReadOnlyList<RawForceSample> measurements = data.Frames;
            List<TimeSpan> timeWatch = new List<TimeSpan>(measurements.Count);

            for (int i = 0; i < measurements.Count; i++)
                timeWatch.Add(measurements[i].Time);

            _dataMonitor.OnBatchReceived(timeWatch);

            _rawSamplesObserver?.Invoke(data);
            _buffer?.OnDataReceived(data, zeroLevelInfo?.ZeroData);
            // Stored only after the observer and the buffer have taken the batch, so a batch that
            // throws never becomes the filter's lower bound.
            _prevData = data;
        }
        catch (Exception e)
        {
            Log.Collect.Error(e);
            // Any failure while processing a batch disposes the whole scope, which ends
            // acquisition.
            Dispose();
        }
    }
}
