/*
 * Wraps one capture source and walks it through gather, serialize and save while recording the
 * phase in State. Progress that the source reports is pushed into behavior subjects, and those are
 * exposed as change-notifying properties. Gathering also builds a TimeLine from the capture's
 * resolution and duration, and that is what lets a take player pick the entry up. Each phase
 * checks the previous one finished, and every failure sets State (and Error for unexpected faults)
 * before rethrowing.
 */
using MotionCatalyst.Logging;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using MelraLin.TimeLine;
using MelraLin.Utils;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;

namespace TelnoRen.Model.Capture;
public sealed class TakeCaptureSourceEntry : ReactiveObject, ITakeCaptureSourceEntry
{
    /// <summary>
    /// The subjects start at zero, so the properties have a value before any phase runs.
    /// </summary>
    private readonly BehaviorSubject<double> _gatherProgress = new(0);
    private readonly BehaviorSubject<double> _serializeProgress = new(0);
    private readonly ObservableAsPropertyHelper<double> _gatherProgressProp;
    private readonly ObservableAsPropertyHelper<double> _serializeProgressProp;
    private ITakeCaptureData? _capturedData;
    private bool _isDisposed;
    private TakeCaptureSourceEntryState _state;
    private ITimeLine? _timeLine;
    private ITakeSerializedData? _serializedData;
    private Exception? _error;
    private readonly BehaviorSubject<TimeSpan> _gatherBufferDurationRemaining = new(TimeSpan.Zero);
    private readonly ObservableAsPropertyHelper<TimeSpan> _gatherBufferDurationRemainingProp;
    private readonly ObservableAsPropertyHelper<string> _infoProp;
    private readonly DisposableGroup _subscriptions = new();

    public TakeCaptureSourceEntry(ITakeDataCaptureSource source)
    {
        Source = source ?? throw new ArgumentNullException(nameof(source));
        // ToProperty keeps each property in step with its subject and raises change notification
        // for it.
        _gatherProgressProp = _gatherProgress.ToProperty(this, v => v.GatherProgress);
        _gatherBufferDurationRemainingProp = _gatherBufferDurationRemaining.ToProperty(this, v => v.GatherBufferDurationRemaining);
        _serializeProgressProp = _serializeProgress.ToProperty(this, v => v.SerializeProgress);
        _infoProp = source.Info.ToProperty(this, v => v.Info);
    }

    public override string ToString() => $"{nameof(TakeCaptureSourceEntry)} {Source})";

    public ITakeCaptureData? CapturedData
    {
        get => _capturedData;
        private set => this.RaiseAndSetIfChanged(ref _capturedData, value);
    }

    public ITakeSerializedData? SerializedData
    {
        get => _serializedData;
        private set => this.RaiseAndSetIfChanged(ref _serializedData, value);
    }

    public string Name => Source.Name;
    public string Identifier => Source.Identifier;

    public double SerializeProgress => _serializeProgressProp.Value;
    public ITakeDataCaptureSource Source { get; }
    public TakeCaptureSourceEntryState State
    {
        get => _state;
        set => this.RaiseAndSetIfChanged(ref _state, value);
    }
    public ITimeLine? TimeLine
    {
        get => _timeLine;
        private set => this.RaiseAndSetIfChanged(ref _timeLine, value);
    }

    /// <summary>
    /// The property helpers and subscriptions are released before the subjects they read from. The
    /// entry owns its captured data and its source and disposes both. The flag is set in finally,
    /// so a failing step still stops a second run.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            _infoProp.Dispose();
            _gatherBufferDurationRemainingProp.Dispose();

            _gatherProgressProp.Dispose();
            _serializeProgressProp.Dispose();

            _subscriptions.Dispose();

            _gatherBufferDurationRemaining.Dispose();
            _gatherProgress.Dispose();
            _serializeProgress.Dispose();

            CapturedData?.Dispose();
            Source.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// No state precondition is checked, unlike the later phases.
    /// </summary>
    public async Task GatherDataAsync(CancellationToken cancellationToken)
    {
        try
        {
            State = TakeCaptureSourceEntryState.Gathering;
            // The source reports remaining buffer time and a progress fraction through IProgress
            // wrappers over the two subjects.
            var capture = await Source.GatherDataAsync(_gatherBufferDurationRemaining.ToProgress(), _gatherProgress.ToProgress(), cancellationToken);
            // TimeLine is set before CapturedData. A player watching this entry therefore adds the
            // timeline first, and data still null at that moment simply gets no state forwarded
            // until it is set.
            TimeLine = new TimeLine($"{nameof(TakeCaptureSourceEntry)}_{Source.GetType().Name}_{Source.Identifier}")
            {
                Resolution = capture.Resolution,
                Duration = capture.Duration,
            };
            CapturedData = capture;
            State = TakeCaptureSourceEntryState.Gathered;
        }
        catch (TimeoutException)
        {
            Log.Model.Warn($"Timeout occured while gathering data from: {Name} with identifier: {Identifier}");
            State = TakeCaptureSourceEntryState.Timeout;
            throw;
        }
        catch (OperationCanceledException)
        {
            State = TakeCaptureSourceEntryState.Cancelled;
            throw;
        }
        catch (Exception ex)
        {
            Log.Model.Warn($"Unknown failure while gathering data from: {Name} with identifier: {Identifier}");
            Log.Model.Debug(ex, "Error");
            State = TakeCaptureSourceEntryState.Error;
            Error = ex;
            throw;
        }
    }

    public async Task<ITakeSerializedData> SerializeDataAsync(ITakeCaptureData capturedData, DateTime captureStart, CancellationToken cancellationToken)
    {
        // Serialize only runs after a successful gather. An entry left in Timeout, Cancelled or
        // Error throws here.
        if (State != TakeCaptureSourceEntryState.Gathered)
            throw new InvalidOperationException("Must have finished gathering");
        try
        {
            var progress = _serializeProgress.ToProgress();
            State = TakeCaptureSourceEntryState.Serializing;
            SerializedData = await Source.SerializeDataAsync(capturedData, progress, captureStart, cancellationToken);
            // Progress is forced to 1 on success, whatever fraction the source last reported.
            _serializeProgress.OnNext(1);
            State = TakeCaptureSourceEntryState.Serialized;
            return SerializedData;
        }
        catch (TimeoutException)
        {
            Log.Model.Warn($"Timeout occured while serializing data from: {Name} with identifier: {Identifier}");
            State = TakeCaptureSourceEntryState.Timeout;
            throw;
        }
        catch (OperationCanceledException)
        {
            State = TakeCaptureSourceEntryState.Cancelled;
            throw;
        }
        catch (Exception ex)
        {
            // DiskFull picks the log message; the state and rethrow are the same either way.
            Log.Model.Warn(DiskFull.IsDiskFull(ex)
                ? $"Failed to serialize data from: {Name} with identifier: {Identifier}: the disk is full"
                : $"Unknown failure while serializing data from: {Name} with identifier: {Identifier}");
            Log.Model.Debug(ex, "Error");
            State = TakeCaptureSourceEntryState.Error;
            Error = ex;
            throw;
        }
    }

    public Exception? Error
    {
        get => _error;
        private set => this.RaiseAndSetIfChanged(ref _error, value);
    }

    public string? Info => _infoProp.Value;

    public double GatherProgress => _gatherProgressProp.Value;
    /// <summary>
    /// Read straight from the subject rather than from the property helper, while notification
    /// still comes through the helper.
    /// </summary>
    public TimeSpan GatherBufferDurationRemaining => _gatherBufferDurationRemaining.Value;

    /// <summary>
    /// Requires Serialized, so the order must be gather, then serialize, then save. No progress
    /// reporter is passed to the source.
    /// </summary>
    public async Task SaveDataAsync(ITakeSerializedData serializedData, Func<TypedLock<HardwareData>> dataHolderWriteScope, Student student, ISession session, DateTime captureDate, CancellationToken cancellationToken)
    {
        if (State != TakeCaptureSourceEntryState.Serialized)
            throw new InvalidOperationException("Must have finished serializing");

        try
        {
            State = TakeCaptureSourceEntryState.Saving;
            await Source.SaveDataAsync(serializedData, dataHolderWriteScope, student, session, captureDate, null, cancellationToken);
            State = TakeCaptureSourceEntryState.Saved;
        }
        catch (TimeoutException)
        {
            // Timeout and cancellation here update State without logging, unlike the earlier
            // phases.
            State = TakeCaptureSourceEntryState.Timeout;
            throw;
        }
        catch (OperationCanceledException)
        {
            State = TakeCaptureSourceEntryState.Cancelled;
            throw;
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, $"Failed to save data from {Source.Name} with id {Source.Identifier}");
            State = TakeCaptureSourceEntryState.Error;
            Error = ex;
            throw;
        }
    }

    /// <summary>
    /// Explicit interface members forward to ReactiveObject's notification-control methods.
    /// </summary>
    bool ITakeCaptureSourceEntry.AreChangeNotificationsEnabled() => AreChangeNotificationsEnabled();

    IDisposable ITakeCaptureSourceEntry.DelayChangeNotifications() => DelayChangeNotifications();
}
