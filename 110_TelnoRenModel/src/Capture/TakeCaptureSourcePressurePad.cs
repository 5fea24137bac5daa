/*
 * Turns the pressure samples collected in a ring buffer into a take's pressure record, then writes
 * it to a file and attaches it to the session. GatherDataAsync waits on a TaskCompletionSource
 * that the buffer's time trigger completes through OnSampleTimeReached, once samples reach the end
 * of the capture interval. The wait is bounded by the force-plate timeout plus the latest capture
 * duration. Any gather failure other than cancellation drops only this pad's series, posts a
 * localized notice on Info and returns empty capture data. SerializeDataAsync writes the record to
 * a temp file, and SaveDataAsync moves that file into the session path and adds an entity to the
 * hardware data under its write lock, so the expected order is gather, serialize, save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using PressureData = MelraLin.Collect.Core.PressurePad.PressureData;
using PressureDataEntity = MelraLin.MotionCatalyst.DomainModel.Entities.Forces.PressureData;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;
using IDataTriggerListener = MelraLin.Collect.Core.IDataTriggerListener;

namespace TelnoRen.Model.Capture;

internal sealed partial class TakeCaptureSourcePressurePad : TakeCaptureSourceBase, IDataTriggerListener
{
    /// <summary>
    /// Localization key for the notice pushed on Info when gathering fails; the English text below
    /// is the fallback format, with {0} filled by DetailedName.
    /// </summary>
    internal const string DataLostKey = "Capture.PressurePad.DataLost";
    internal const string DataLostEnglish = "Pressure pad data could not be recorded for {0}. The take will be saved without it.";

    private readonly CaptureModelSourcePressurePad _source;
    private readonly PressurePadVersion _pressurePadVersion;
    private readonly PressureDataRingBuffer _buffer;
    private readonly TimeInterval _captureInterval;
    private readonly ICaptureSettings _captureSettings;
    private readonly HardwareSettings _hardwareSettings;
    private readonly ITakeDataFilesService _takeDataFiles;
    private readonly DeviceLayoutSettings _deviceLayoutSettings;
    private readonly IFileStorageService _fileStorageService;

    // The LayoutDeviceId this channel's pressure pad is routed to, so the stored sample lands
    // under the routed device rather than the settings-lookup reconstruction.
    // Null while the plan does not assert a governing position for the source.
    private readonly Guid? _routeLayoutPositionId;
    /// <summary>
    /// Fixed at construction from routedByPlan; together with _routeLayoutPositionId it decides
    /// whether ResolveLayoutDeviceId returns the route value or looks the pad up in the active
    /// layout.
    /// </summary>
    private readonly bool _exactRoutingActive;

    public TakeCaptureSourcePressurePad(
        CaptureModelSourcePressurePad source,
        PressurePadVersion pressurePadVersion,
        PressureDataRingBuffer buffer,
        TimeInterval captureInterval,
        ICaptureSettings captureSettings,
        HardwareSettings hardwareSettings,
        ITakeDataFilesService takeDataFiles,
        DeviceLayoutSettings deviceLayoutSettings,
        IFileStorageService fileStorageService,
        ICurrentCaptureParametersModel currentCaptureParametersModel,
        Guid? routeLayoutPositionId,
        bool routedByPlan)
    {
        _source = source ?? throw new ArgumentNullException(nameof(source));
        _pressurePadVersion = pressurePadVersion ?? throw new ArgumentNullException(nameof(pressurePadVersion));
        _buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        _captureInterval = captureInterval;
        _captureSettings = captureSettings ?? throw new ArgumentNullException(nameof(captureSettings));
        _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        _takeDataFiles = takeDataFiles ?? throw new ArgumentNullException(nameof(takeDataFiles));
        _deviceLayoutSettings = deviceLayoutSettings ?? throw new ArgumentNullException(nameof(deviceLayoutSettings));
        _fileStorageService = fileStorageService ?? throw new ArgumentNullException(nameof(fileStorageService));
        _routeLayoutPositionId = routeLayoutPositionId;
        _exactRoutingActive = CaptureRoutingDecision.IsExactRoutingActive(routedByPlan);

        // _cds is already constructed here because field initializers run before the constructor
        // body; the subscription keeps _captureDuration current for the gather timeout and ends
        // when Dispose disposes _cds.
        ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);
        currentCaptureParametersModel.CurrentCaptureParameters
            .Subscribe(parameters => { _captureDuration = parameters.CaptureDuration; })
            .AddTo(_cds);
    }

    /// <summary>
    /// Picks the id in a fixed order: the route value when exact routing is active and a route is
    /// present, then the LayoutDeviceId of the first active-layout pad that Equals the identifier,
    /// else null. For example, exact routing off with a matching pad gives that pad's id, and no
    /// match gives null.
    /// </summary>
    internal static string? ResolveLayoutDeviceId(
        bool exactRoutingActive,
        Guid? routeLayoutPositionId,
        DeviceLayoutSettings deviceLayoutSettings,
        PressurePadIdentifier identifier)
    {
        // Under an active plan the forwarded route value is the whole story.
        if (exactRoutingActive && routeLayoutPositionId.HasValue)
        {
            return routeLayoutPositionId.Value.ToString();
        }

        // Persist the actual LayoutDeviceId of the pad so downstream views (Device Wells / Position Plot)
        // can apply isolation and select the correct panel when rendering the captured take.
        try
        {
            // GetActiveLayout can throw DeviceLayoutNotFoundException, which is handled below;
            // other exceptions reach the caller, which is the SaveDataAsync worker.
            var padSetting = deviceLayoutSettings
                .GetActiveLayout()
                .PressurePads
                .FirstOrDefault(f => f.Equals(identifier));

            if (padSetting is not null)
            {
                return padSetting.LayoutDeviceId.ToString();
            }
        }
        catch (DeviceLayoutNotFoundException)
        {
            // A missing active layout is treated the same as having no matching pad.
            Log.Model.Debug($"No active layout found for layout id '{deviceLayoutSettings.ActiveLayoutId}'");
        }

        return null;
    }

    private readonly DisposableGroup _cds = [];

    /// <summary>
    /// Starts empty and, as a BehaviorSubject, replays the latest notice to late subscribers.
    /// </summary>
    private readonly BehaviorSubject<string> _info = new(string.Empty);
    private PressureData? _data;
    private bool _isDisposed;
    private TimeSpan _captureDuration = TimeSpan.Zero;

    /// <summary>
    /// Replaced on each CaptureInternalAsync call and completed by the trigger callback; while it
    /// is null, a trigger has no effect.
    /// </summary>
    private TaskCompletionSource<PressureData>? _taskCompletionSource;

    /// <inheritdoc />
    public void OnSampleTimeReached(TimeSpan time, MelraLin.Collect.Core.DeviceType deviceType)
    {
        // deviceType is not used; any trigger from the buffer goes through the interval check.
        Log.Model.Debug($"Trigger time reached: {time}");
        OnSufficientPressurePadDataAvailable(time);
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        // Repeated calls do nothing; the finally marks the instance disposed even if disposing the
        // group or subject throws.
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
            _isDisposed = true;
        }
    }

    /// <inheritdoc />
    public override string Identifier => _source.Identifier.ToStringId();

    /// <inheritdoc />
    public override IObservable<string> Info => _info;

    /// <inheritdoc />
    public override async Task<ITakeCaptureData?> GatherDataAsync(IProgress<TimeSpan>? gatherProgressDuration, IProgress<double>? gatherProgress, CancellationToken cancellationToken)
    {
        // This pads data is accumulated in the ring buffer and attached during gather phase
        try
        {
            // The caller's token flows into cts.Token, so cancelling the take also ends the wait
            // in CaptureInternalAsync. Example limit: a 5 s force-plate timeout plus a 10 s
            // capture duration gives 15 s.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            _data = await CaptureInternalAsync(cts.Token)
                .WithTimeout(_captureSettings.ForceplateTimeout + _captureDuration, cts);

            // Null means no samples fell inside the interval; the exception thrown here is caught
            // by the filter below, so an empty pad is handled like any other pad failure.
            if (_data is null)
            {
                throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.FailedToGatherData);
            }
        }
        catch (Exception e) when (e is not OperationCanceledException && !cancellationToken.IsCancellationRequested)
        {
            // A pad failure is scoped to the pad, so the other data sources in the take are
            // unaffected; only this pad's pressure series is dropped. Cancellation is the user
            // stopping the take and is never swallowed.
            LoseData(e);
            // Buffering is stopped on both paths. Progress is reported as complete here because
            // the failure path has no other report.
            await StopBufferingWithoutFailingTheTakeAsync();
            gatherProgress?.Report(1);
            return new NoPressureData();
        }

        // The samples were already copied into a list in PreparePressureData, so stopping the
        // buffer does not affect _data.
        await StopBufferingWithoutFailingTheTakeAsync();

        return new TakeCaptureDataPressurePad(_data);
    }

    /// <summary>
    /// Tears the pad's buffering down without letting a failure there fail the take.
    /// </summary>
    private async Task StopBufferingWithoutFailingTheTakeAsync()
    {
        try
        {
            // A failure here is only logged as a warning, so it cannot turn a gathered take into a
            // failed one.
            await _source.StopBufferingAsync(_buffer);
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, $"Stopping {DetailedName} after its gather did not succeed; the take is kept");
        }
    }

    /// <summary>
    /// Loses this pad's pressure series and raises the take-space notice, so the take is still
    /// saved without it.
    /// </summary>
    private void LoseData(Exception e)
    {
        Log.Model.Error(e, $"Pressure pad gather failed for {DetailedName} ({Identifier}); the take is kept without pressure data");
        // Subscribers to Info receive the message formatted with this pad's manufacturer and
        // device name.
        _info.OnNext(Loc.Service.GetFormattedStringOrDefault(DataLostKey, DataLostEnglish, DetailedName));
    }

    public override Task SaveDataAsync(ITakeSerializedData serializedData, Func<TypedLock<HardwareData>> dataHolderWriteScope, Student student, ISession session, DateTime captureDate, IProgress<double>? progress, CancellationToken ct)
    {
        // The work runs on the thread pool; the token only stops it from starting.
        return Task.Run(() => {
            // Any non-file result, such as the empty result that SerializeDataAsync returns after
            // a failed gather, saves nothing and reports no progress.
            if (serializedData is not TakeSerializedDataFile df)
            {
                return;
            }

            var file = df.File;

            // send to session
            var pressureDataFileInfo = _takeDataFiles.GetPressureDataFilePath(_source.Identifier, session.Date, student, captureDate);
            // Directory is assumed non-null for a file path; creating an existing directory does
            // nothing.
            pressureDataFileInfo.Directory!.Create();

            //attachment is a move operation
            file.MoveAndFlushToDisk(pressureDataFileInfo);

            var pressureData = new PressureDataEntity
            {
                FilePathAbsolute = pressureDataFileInfo.FullName,
                PressurePadId = _source.Identifier.ToStringId()
            };

            // Only persist a LayoutDeviceId when one is known; otherwise the element is omitted.
            var layoutDeviceId = ResolveLayoutDeviceId(_exactRoutingActive, _routeLayoutPositionId, _deviceLayoutSettings, _source.Identifier);
            if (layoutDeviceId is not null)
            {
                pressureData.LayoutDeviceId = layoutDeviceId;
            }

            // The write lock is taken only after the file move, so disk I/O happens outside it;
            // disposing the scope at the end of the lambda releases it.
            using var d = dataHolderWriteScope();
            d.Resource.PressurePads.Add(pressureData);

            progress?.Report(1);
        }, ct);
    }

    /// <summary>
    /// Stand-in returned when this pad could not gather pressure. It has no record to replay
    /// and no duration to contribute.
    /// </summary>
    private sealed class NoPressureData : ITakeCaptureData
    {
        /// <summary>
        /// Zero resolution and duration, and no-op playback and disposal, so a failed pad adds
        /// nothing to the take's timeline.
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

    /// <inheritdoc />
    public override async Task<ITakeSerializedData> SerializeDataAsync(ITakeCaptureData capturedData, IProgress<double>? progress, DateTime captureStart, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Data from a failed gather yields an empty serialized result with progress reported as
        // complete, which SaveDataAsync then skips.
        if (capturedData is not TakeCaptureDataPressurePad pressureData)
        {
            progress?.Report(1);
            return new TakeSerializedDataEmpty();
        }

        //serialize pressure data to file and pass back the file path
        var tempFile = new FileInfo(_fileStorageService.GetNewTempFilePath());
        // Saving runs on the thread pool; the path it returns is carried to SaveDataAsync, which
        // moves that file into the session.
        var savedFilePath = await Task.Run(() => _takeDataFiles.SavePressureDataToFile(pressureData.Data, tempFile), ct);

        // Progress stops at 0.90 on this path.
        progress?.Report(0.90);

        return new TakeSerializedDataFile(savedFilePath);
    }

    /// <inheritdoc />
    public override bool SupportsProgress => false;

    /// <inheritdoc />
    public override string Name => "Pressure Pad";

    /// <inheritdoc />
    public override string DetailedName => $"{_pressurePadVersion.MeasurementDeviceManufacturer} {_pressurePadVersion.MeasurementDeviceName}";

    /// <summary>
    /// Keeps buffer samples whose times fall inclusively within the interval and shifts them to
    /// start at zero. For example, with an interval of 2 s to 5 s and samples at 1.9, 2.0, 3.5, 5.0
    /// and 5.1 s, it keeps 2.0, 3.5 and 5.0 and turns them into 0, 1.5 and 3.0. Returns null when
    /// nothing falls inside the interval.
    /// </summary>
    private static PressureData? PreparePressureData(PressureDataRingBuffer pressureDataBuffer, TimeInterval captureInterval, PressurePadDeviceSettings pressurePadSettings, PressurePadVersion pressurePadVersion)
    {
        ArgumentNullException.ThrowIfNull(pressureDataBuffer);
        // A default interval is rejected, since it would select no real capture window.
        if (captureInterval == default)
        {
            throw new ArgumentException(nameof(captureInterval));
        }

        ArgumentNullException.ThrowIfNull(pressurePadSettings);
        ArgumentNullException.ThrowIfNull(pressurePadVersion);

        PressureFilterConfig filterConfig;
        // Custom filter settings on the pad take priority over the version's default filter.
        if (pressurePadSettings.HasCustomFilterSettings())
        {
            filterConfig = pressurePadSettings.GetCustomFilterSettings();
        }
        else
        {
            filterConfig = pressurePadVersion.DefaultFilterConfig;
        }

        var pressureSamples = pressureDataBuffer.GetAllSamples()
            .Where(s => s.Time >= captureInterval.Start && s.Time <= captureInterval.End)
            .ToList();

        // Used only in the log line; it is zero to zero when no samples matched.
        var interval = new TimeInterval(pressureSamples.Count is not 0 ? pressureSamples.First().Time : TimeSpan.Zero, pressureSamples.Count is not 0 ? pressureSamples.Last().Time : TimeSpan.Zero);

        Log.Model.Debug($"Added [{pressureSamples.Count}] pressure data frames to take capture in progress, Interval [{interval}].");

        if (pressureSamples.Count <= 0)
        {
            return null;
        }

        // now we need to reset the timebase by subtracting the start time of the take capture
        var newSampes = ResetTimebaseToStartOfTake(pressureSamples, captureInterval.Start).ToList();

        // Safe to call First and Last here because the empty case returned above.
        Log.Collect.Debug($"Reset timebase of pressure data by subtracting [{captureInterval.Start}]. New start/end time is [{newSampes.First().Time}] to [{newSampes.Last().Time}].");

        return new PressureData(newSampes, filterConfig, pressurePadSettings.Flip, pressurePadSettings.Mirror);
    }

    /// <summary>
    /// Waits until the buffer reaches the end of the capture interval; the trigger then sets the
    /// prepared data (OnSufficientPressurePadDataAvailable). Cancelling the token cancels the wait.
    /// </summary>
    private async Task<PressureData> CaptureInternalAsync(CancellationToken ct)
    {
        // Continuations run asynchronously so the awaiting gather does not resume inline on the
        // buffer's trigger thread. The source is stored before the trigger is set, so a trigger
        // that fires at once still finds it.
        var tcs = new TaskCompletionSource<PressureData>(TaskCreationOptions.RunContinuationsAsynchronously);
        _taskCompletionSource = tcs;
        // Both the trigger and the cancellation registration are disposed when the wait ends,
        // whether it completes, is cancelled or is abandoned by the timeout.
        using var trigger = _buffer.SetTimeReachedTrigger(this, _captureInterval.End);
        using var registration = ct.Register(() => tcs.TrySetCanceled(ct));
        return await tcs.Task.ConfigureAwait(false);
    }

    private void OnSufficientPressurePadDataAvailable(TimeSpan time)
    {
        // Trigger times outside the capture interval are ignored, leaving the wait pending until a
        // later trigger, the timeout or cancellation.
        if (!_captureInterval.Spans(time))
        {
            return;
        }

        var pressureData = PreparePressureData(_buffer, _captureInterval, _hardwareSettings.GetPressurePadSettings(_source.Identifier), _pressurePadVersion);

        // TrySetResult makes repeated triggers harmless, because only the first result is kept; a
        // null result is possible and is rejected in GatherDataAsync.
        _ = _taskCompletionSource?.TrySetResult(pressureData);
    }

    private static IEnumerable<T> ResetTimebaseToStartOfTake<T>(IEnumerable<MelraLin.MotionCatalyst.DomainModel.Types.ITimeSample<T>> samples, TimeSpan startOfCaptureInterval) where T : MelraLin.MotionCatalyst.DomainModel.Types.ITimeSample
    {
        ArgumentNullException.ThrowIfNull(samples);
        // Lazily builds new samples with shifted times; a sample at 7 s with a start of 2 s
        // becomes 5 s.
        return samples.Select(s => s.WithTime(s.Time - startOfCaptureInterval));
    }
}
