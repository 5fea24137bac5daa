/*
 * Captures one take's force plate samples from a shared buffer, writes them to a temporary file,
 * then moves that file into the take's storage and records it in the hardware data.
 * GatherDataAsync arms a time-reached trigger on the buffer and awaits a completion source.
 * OnSampleTimeReached completes that source with the samples inside the capture interval, rebased
 * to the interval start. A failed or timed-out gather is logged, published on Info and replaced by
 * NoForcePlateData, so the take goes on without force data; buffering is stopped on both paths.
 * SerializeDataAsync produces the file that SaveDataAsync then consumes, so they run in that
 * order.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Platform;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Program;
using TelnoRen.Utilities;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;
using IDataTriggerListener = MelraLin.Collect.Core.IDataTriggerListener;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Implementation of a capturing process that is implemented using a <see cref="CaptureModelSourceForcePlate"/>.
/// </summary>
internal sealed partial class TakeCaptureSourceForcePlate : TakeCaptureSourceBase, IDataTriggerListener
{
    /// <summary>
    /// Localization key for the message LoseData publishes on Info; DataLostEnglish is the fallback
    /// text, with {0} filled by DetailedName.
    /// </summary>
    internal const string DataLostKey = "Capture.ForcePlate.DataLost";

    internal const string DataLostEnglish =
        "Force plate data could not be recorded for {0}. The take will be saved without it.";

    private readonly IForcePlateDataBuffer _buffer;
    private readonly ICaptureSettings _captureSettings;
    private readonly TimeInterval _captureTimeInterval;
    private readonly DisposableGroup _cds = new();
    private readonly CaptureModelSourceForcePlate _source;
    /// <summary>
    /// A BehaviorSubject holds the latest message, so a late subscriber still sees a data-lost
    /// notice; it starts empty.
    /// </summary>
    private readonly BehaviorSubject<string> _info = new(string.Empty);
    private readonly IForcePlateVersion _forcePlateVersion;
    private readonly DeviceLayoutSettings _deviceLayoutSettings;
    private readonly ITakeDataFilesService _takeDataFiles;
    private readonly IFileStorageService _fileStorageService;
    private readonly Guid? _routeLayoutPositionId;
    /// <summary>
    /// Computed once from routedByPlan; together with _routeLayoutPositionId it decides which
    /// layout id SaveDataAsync stores.
    /// </summary>
    private readonly bool _exactRoutingActive;

    private bool _isDisposed;
    /// <summary>
    /// Kept current by the subscription in the constructor. It stays zero until parameters arrive,
    /// and then the gather timeout is ForceplateTimeout alone.
    /// </summary>
    private TimeSpan _captureDuration = TimeSpan.Zero;
    /// <summary>
    /// Replaced on each CaptureInternalAsync call and read by the trigger callback; the
    /// null-conditional there ignores a trigger that fires before any gather.
    /// </summary>
    private TaskCompletionSource<ForceData>? _taskCompletionSource;

    public TakeCaptureSourceForcePlate(CaptureModelSourceForcePlate source,
        IForcePlateVersion forcePlateVersion,
        IForcePlateDataBuffer buffer,
        TimeInterval captureTimeInterval,
        ICaptureSettings captureSettings,
        ITakeDataFilesService takeDataFiles,
        DeviceLayoutSettings deviceLayoutSettings,
        IFileStorageService fileStorageService,
        ICurrentCaptureParametersModel currentCaptureParametersModel, Guid? routeLayoutPositionId,
        bool routedByPlan)
    {
        _source = source;
        _forcePlateVersion = forcePlateVersion ?? throw new ArgumentNullException(nameof(forcePlateVersion));
        _buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        _captureTimeInterval = captureTimeInterval;
        _captureSettings = captureSettings ?? throw new ArgumentNullException(nameof(captureSettings));
        _takeDataFiles = takeDataFiles ?? throw new ArgumentNullException(nameof(takeDataFiles));
        _fileStorageService = fileStorageService ?? throw new ArgumentNullException(nameof(fileStorageService));
        _deviceLayoutSettings = deviceLayoutSettings ?? throw new ArgumentNullException(nameof(deviceLayoutSettings));
        _routeLayoutPositionId = routeLayoutPositionId;
        _exactRoutingActive = CaptureRoutingDecision.IsExactRoutingActive(routedByPlan);
        ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);

        // The subscription is added to _cds so that Dispose ends it.
        currentCaptureParametersModel.CurrentCaptureParameters
            .Subscribe(parameters => _captureDuration = parameters.CaptureDuration)
            .AddTo(_cds);
    }

    public override string DetailedName =>
        _forcePlateVersion.MeasurementDeviceManufacturer + " " + _forcePlateVersion.MeasurementDeviceName;

    public override string Identifier => _source.Identifier.ToStringId();

    public override string Name => "Force Plate";
    public override bool SupportsProgress => false;

    public override void Dispose()
    {
        // Repeated calls return here, so disposing twice is harmless.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _cds.Dispose();
            _info.Dispose();
        }
        finally
        {
            // Set in finally, so a throwing Dispose of _cds or _info is not retried on a later
            // call.
            _isDisposed = true;
        }
    }

    public override IObservable<string> Info => _info;

    /// <inheritdoc />
    public override async Task<ITakeCaptureData> GatherDataAsync(IProgress<TimeSpan>? gatherProgressDuration,
        IProgress<double>? gatherProgress,
        CancellationToken cancellationToken)
    {
        ForceData data;
        try
        {
            // The linked source is handed to WithTimeout along with the wait. Example: a 5 s
            // capture duration plus a 2 s ForceplateTimeout gives 7 s.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            data = await CaptureInternalAsync(cts.Token)
                .WithTimeout(_captureDuration + _captureSettings.ForceplateTimeout, cts);

            if (data == null)
            {
                throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.FailedToGatherData);
            }
        }
        catch (Exception e) when (e is not OperationCanceledException && !cancellationToken.IsCancellationRequested)
        {
            // Only failures not caused by the caller's cancellation reach here. The caller's
            // cancellation and OperationCanceledException propagate instead of being turned into
            // missing data.
            LoseData(e);

            await StopBufferingWithoutFailingTheTakeAsync();

            // If the caller cancelled while buffering was being stopped, this throws instead of
            // returning empty data.
            cancellationToken.ThrowIfCancellationRequested();

            // No samples will follow, so progress jumps straight to complete.
            gatherProgress?.Report(1);
            return new NoForcePlateData();
        }

        // The success path also stops buffering, so the buffer is stopped whether or not data was
        // gathered.
        await StopBufferingWithoutFailingTheTakeAsync();

        cancellationToken.ThrowIfCancellationRequested();

        return new TakeCaptureDataForcePlate(data);
    }

    private async Task StopBufferingWithoutFailingTheTakeAsync()
    {
        // There are two guards: the first catches a synchronous throw from StopBufferingAsync, and
        // the second handles the returned task failing or running long.
        Task stopped;
        try
        {
            stopped = _source.StopBufferingAsync(_buffer);
        }
        catch (Exception e)
        {
            Log.Model.Warn(e, $"Stopping {DetailedName} after its gather failed; the take is kept");
            return;
        }

        try
        {
            // WaitAsync throws TimeoutException when the limit passes, but the stop task itself
            // keeps running.
            await stopped.WaitAsync(_captureSettings.ForceplateTimeout);
        }
        catch (TimeoutException)
        {
            Log.Model.Warn(
                $"{DetailedName} did not stop within {_captureSettings.ForceplateTimeout} after its gather; the take is kept and the stop goes on without it");

            // Observes a later fault of the abandoned stop task so that it is logged; a successful
            // finish triggers nothing.
            stopped.ContinueWith(
                t => Log.Model.Warn(t.Exception!, $"Stopping {DetailedName} after its gather failed"),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }
        catch (Exception e)
        {
            Log.Model.Warn(e, $"Stopping {DetailedName} after its gather failed; the take is kept");
        }
    }

    private void LoseData(Exception e)
    {
        Log.Model.Error(e,
            $"Force plate gather failed for {DetailedName} ({Identifier}); the take is kept without force plate data");

        _info.OnNext(Loc.Service.GetFormattedStringOrDefault(DataLostKey, DataLostEnglish, DetailedName));
    }

    /// <summary>
    /// Trigger callback armed in CaptureInternalAsync; deviceType is not used.
    /// </summary>
    public void OnSampleTimeReached(TimeSpan time, MelraLin.Collect.Core.DeviceType deviceType)
    {
        Log.Model.Debug("Trigger time reached: " + time.ToString());
        OnSufficientForcePlateDataAvailable(time);
    }

    public override async Task<ITakeSerializedData> SerializeDataAsync(ITakeCaptureData capturedData,
        IProgress<double>? progress, DateTime captureStart, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // NoForcePlateData or any other data type serializes to an empty result, and SaveDataAsync
        // then adds nothing.
        if (capturedData is not TakeCaptureDataForcePlate forceData)
        {
            progress?.Report(1);
            return new TakeSerializedDataEmpty();
        }

        var file = new FileInfo(_fileStorageService.GetNewTempFilePath(null, 10));

        // The token only keeps the file write from starting; once the write runs, it is not
        // cancelled.
        var forceDataFile = await Task.Run(() => _takeDataFiles.SaveForcePlateDataToFile(forceData.Data, file), ct);

        // Reports 0.9 rather than 1 after the file is written.
        progress?.Report(0.9);

        return new TakeSerializedDataFile(forceDataFile);
    }

    public override Task SaveDataAsync(ITakeSerializedData serializedData,
        Func<TypedLock<HardwareData>> dataHolderWriteScope,
        Student student,
        ISession session,
        DateTime captureDate,
        IProgress<double>? progress,
        CancellationToken ct)
    {
        return Task.Run(() =>
        {
            // Empty serialized data saves nothing and reports no progress.
            if (serializedData is not TakeSerializedDataFile forceDataFile)
            {
                return;
            }

            var tempFile = forceDataFile.File;
            var takeForceDataFile =
                _takeDataFiles.GetForceDataFilePath(_source.Identifier, session.Date, student, captureDate);
            // The target directory is created before the move, which needs it to exist.
            takeForceDataFile.Directory!.Create();
            StreamDurability.MoveAndFlushToDisk(tempFile, takeForceDataFile);

            var forceData = new MelraLin.MotionCatalyst.DomainModel.Entities.Forces.ForceData
            {
                FilePathAbsolute = takeForceDataFile.FullName, ForcePlateId = _source.Identifier.ToStringId(),
            };

            // LayoutDeviceId stays unset when no id resolves.
            var layoutDeviceId = ResolveLayoutDeviceId(_exactRoutingActive, _routeLayoutPositionId,
                _deviceLayoutSettings, _source.Identifier);
            if (layoutDeviceId != null)
            {
                forceData.LayoutDeviceId = layoutDeviceId;
            }

            // The write scope is held only for the Add; disposing it releases the hardware data.
            using (var scope = dataHolderWriteScope())
            {
                scope.Resource.ForcePlates.Add(forceData);
            }

            progress?.Report(1);
        }, ct);
    }

    /// <summary>
    /// Tries three sources in order: the routed position id when exact routing is active and an id
    /// exists, then the matching plate in the active layout, then null. Example: routing inactive
    /// and the plate absent from the layout gives null.
    /// </summary>
    internal static string? ResolveLayoutDeviceId(bool exactRoutingActive, Guid? routeLayoutPositionId,
        DeviceLayoutSettings deviceLayoutSettings, ForcePlateIdentifier identifier)
    {
        // When routing is active, the trigger-snapshotted position id is authoritative - no active-layout fallback.
        if (exactRoutingActive && routeLayoutPositionId.HasValue)
        {
            return routeLayoutPositionId.Value.ToString();
        }

        try
        {
            // Compares each layout force plate entry with the identifier; the first match supplies
            // the layout device id.
            var device = deviceLayoutSettings.GetActiveLayout().ForcePlates.Where(f => f.Equals(identifier));

            if (device.Any())
            {
                return device.First().LayoutDeviceId.ToString();
            }
        }
        catch (DeviceLayoutNotFoundException)
        {
            // A missing active layout counts as no match and falls through to null.
            Log.Model.Debug($"No active layout found for layout id '{deviceLayoutSettings.ActiveLayoutId}'");
        }

        return null;
    }

    private static RawForceSample[] AdjustDataTimeInterval(
        ReadOnlyCollection<RawForceSample>? forcePlateData, TimeInterval captureTimeInterval)
    {
        // Null or empty input gives an empty array. This also keeps the First/Last calls in the
        // log below from failing on no samples.
        if (forcePlateData is null || forcePlateData.Count <= 0)
        {
            return [];
        }

        //
        // Adjust time reference of all data samples to be relative to beginning of capture
        //

        var reduceToInterval = forcePlateData.Select(s => s.WithTime(s.Time - captureTimeInterval.Start)).ToArray();

        // Each sample time becomes an offset from the interval start. Example: start 10 s and
        // sample 12.5 s give 2.5 s.
        Log.Collect.Debug(
            $"Reset timebase of force data to start of capture interval [{captureTimeInterval.Start}]. New start/end time is [{reduceToInterval.First().Time}] to [{reduceToInterval.Last().Time}].");

        return reduceToInterval;
    }

    /// <summary>
    /// Waits until the buffer reaches the end of the capture interval; the trigger then sets the
    /// trimmed data (OnSufficientForcePlateDataAvailable). Cancelling the token cancels the wait.
    /// </summary>
    private async Task<ForceData> CaptureInternalAsync(CancellationToken ct)
    {
        // RunContinuationsAsynchronously keeps the awaiting gather code from running inline inside
        // the trigger callback.
        var tcs = new TaskCompletionSource<ForceData>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Published so that OnSufficientForcePlateDataAvailable can complete this wait.
        _taskCompletionSource = tcs;
        // The trigger fires at the interval end and is disposed when the wait finishes, disarming
        // it.
        using var trigger = _buffer.SetTimeReachedTrigger(this, _captureTimeInterval.End);
        // Cancelling the token cancels the task, so the await throws OperationCanceledException.
        using var registration = ct.Register(() => tcs.TrySetCanceled(ct));
        return await tcs.Task.ConfigureAwait(false);
    }

    private void OnSufficientForcePlateDataAvailable(TimeSpan time)
    {
        // Trigger times outside the capture interval are ignored, and the wait continues.
        if (!_captureTimeInterval.Spans(time))
        {
            return;
        }

        // Snapshots the buffer, keeping only samples whose times the capture interval spans.
        var forcePlateData = _buffer.GetAllSamples().Where(s => _captureTimeInterval.Spans(s.Time)).ToList().AsReadOnly();

        Log.Model.Debug(
            $"Added [{forcePlateData.Count}] force data frames to take capture in progress, start/end time [{(forcePlateData.Count != 0 ? forcePlateData.First().Time : TimeSpan.Zero)}]/[{(forcePlateData.Count != 0 ? forcePlateData.Last().Time : TimeSpan.Zero)}].");

        var adjustedData = AdjustDataTimeInterval(forcePlateData, _captureTimeInterval);

        // The result carries the buffer's data version, device type and rotation with the rebased
        // samples.
        var serialiserClone = new ForceData(_buffer.ForcePlateVersion.DataVersion,
            _buffer.ForcePlateVersion.MeasurementDeviceType,
            _buffer.RotateCcw, adjustedData);

        // TrySetResult lets only the first qualifying trigger set the result; later calls are
        // ignored.
        _taskCompletionSource?.TrySetResult(serialiserClone);
    }

    /// <summary>
    /// Display-only data: the force plate did not report and no data item is created for it.
    /// </summary>
    private sealed class NoForcePlateData : ITakeCaptureData
    {
        /// <summary>
        /// Zero resolution and duration stand for the missing data.
        /// </summary>
        public TimeSpan Resolution => TimeSpan.Zero;
        public TimeSpan Duration => TimeSpan.Zero;
        public void OnPlaybackStateChange(TimeLineState state)
        {
        }

        public void Dispose()
        {
        }
    }
}
