/*
 * Keeps per-view calibration state for data visuals in a reactive list, and exposes filtered
 * views, status and save-readiness as observables. That state is the four corner points and the
 * origin that map a sensor plate onto a camera view. Entries come from Initialize, from clicked
 * points via UpdateProgress, or from an automatic run that detects the plate in current video
 * frames. In Playback, stored values live in the database per video clip; in Capture, they live in
 * settings per camera and active station. ResetProgress reloads stored values and Finish writes
 * them, while a status of On triggers the write of pending detection history.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PlateDetector;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.ML.Plate;
using MotionCatalyst.Logging;
using TelnoRen.Model.Entities.DataVisuals;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using SystemStateEnum = MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum;
namespace TelnoRen.Model.Analysis.DataVisuals.Calibration;

public sealed class CalibrationModel : ICalibrationModel, IDisposable
{
    /// <summary>
    /// Holds the subscriptions and derived lists created in the constructor so Dispose can release
    /// them together.
    /// </summary>
    private readonly DisposableGroup cds = new([ ]);
    private readonly ISystemStateModel _systemStateModel;
    private readonly IPlaybackModel _playbackModel;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IVisualizationCalibrationSerializationService _visualizationCalibrationSerializationService;
    private readonly ICalibrationCurrentVideoFramesService _calibrationCurrentVideoFramesService;
    private readonly ISensorPlateInImageDetectionService _sensorPlateInImageDetectionService;
    private readonly IStationModel _stationModel;
    private readonly TaskFactory _taskFactory;
    /// <summary>
    /// Holds every calibration entry across view ports and system states; the view port lists,
    /// CanSave and every load and save path read or replace entries here. Entries are replaced
    /// rather than mutated, so subscribers see each change.
    /// </summary>
    private readonly SourceList<ViewCalibrationProgress> _calibrationProgressList = new();
    /// <summary>
    /// Detection history gathered during an automatic run in Playback, one entry per view port,
    /// kept until the status reaches On and it is written to the database, then cleared.
    /// </summary>
    private readonly ConcurrentDictionary<ViewPort, DataVisualsCalibrationHistoryDto> _calibrationHistoryResults;
    /// <summary>
    /// DateTime.MinValue means no calibration is known; otherwise it holds the newest LastUpdate
    /// seen, which IsSetUp turns into a flag.
    /// </summary>
    private readonly BehaviorSubject<DateTime> _lastUpdate = new(DateTime.MinValue);
    private readonly BehaviorSubject<CalibrationStatusEnum> _calibrationStatusObs = new(CalibrationStatusEnum.Off);
    /// <summary>
    /// Set only by SetCurrentCalibration; true when, in Playback, settings hold a newer calibration
    /// for a camera than the database holds for its clip.
    /// </summary>
    private readonly BehaviorSubject<bool> _calibrationChangedSinceCapture = new(false);

    /// <summary>
    /// Non-null while an automatic run is in progress; StartAutomaticCalibration uses it to ignore
    /// a second start.
    /// </summary>
    private Task? _autoCalibrationTask;
    private readonly IForceVectorSettingsModel _forceVectorSettingsModel;
    private readonly IPressureDistributionSettingsModel _pressureDistributionSettingsModel;
    private readonly ICalibrationEventMediator _calibrationEventMediator;

    public CalibrationModel(
        ISystemStateModel systemStateModel,
        IVisualizationCalibrationSerializationService visualizationCalibrationSerializationService,
        IPlaybackModel playbackModel,
        IUnitOfWork unitOfWork,
        ICalibrationCurrentVideoFramesService calibrationCurrentVideoFramesService,
        ISensorPlateInImageDetectionService sensorPlateInImageDetectionService,
        ISchedulers schedulers,
        IForceVectorSettingsModel forceVectorSettingsModel,
        IPressureDistributionSettingsModel pressureDistributionSettingsModel,
        IStationModel stationModel,
        ICalibrationEventMediator calibrationEventMediator
    )
    {
        ArgumentNullException.ThrowIfNull(systemStateModel);
        ArgumentNullException.ThrowIfNull(playbackModel);
        ArgumentNullException.ThrowIfNull(unitOfWork);
        ArgumentNullException.ThrowIfNull(calibrationCurrentVideoFramesService);
        ArgumentNullException.ThrowIfNull(sensorPlateInImageDetectionService);
        ArgumentNullException.ThrowIfNull(stationModel);
        ArgumentNullException.ThrowIfNull(calibrationEventMediator);

        _unitOfWork = unitOfWork;
        _calibrationCurrentVideoFramesService = calibrationCurrentVideoFramesService;
        _sensorPlateInImageDetectionService = sensorPlateInImageDetectionService;
        _visualizationCalibrationSerializationService = visualizationCalibrationSerializationService;
        _systemStateModel = systemStateModel;
        _playbackModel = playbackModel;
        _stationModel = stationModel;
        // Frame detection in automatic calibration runs through this factory, so it executes on
        // the scheduler supplied by schedulers.TaskScheduler.
        _taskFactory = new TaskFactory(schedulers.TaskScheduler);
        _calibrationHistoryResults = [ ];

        // The filter predicate reads the current system state when an item is evaluated. Because
        // SetCurrentCalibration replaces every entry on each state change, the list is re-filtered
        // then. View port A shows entries whose own state matches the system state.
        CalibrationProgressViewPortA = _calibrationProgressList.Connect()
            .ObserveOn(schedulers.Default)
            .Filter(f => f.Identifier.ViewPort == ViewPort.A && (SystemStateEnum)systemStateModel.SystemState == f.Identifier.State)
            .Sort(SortExpressionComparer<ViewCalibrationProgress>.Ascending(t => t.SortIndex))
            .AsObservableList()
            .AddTo(cds);

        // View port B shows its entries only while the system is in Playback, whatever state the
        // entry carries, so this list is empty during Capture.
        CalibrationProgressViewPortB = _calibrationProgressList.Connect()
            .ObserveOn(schedulers.Default)
            .Filter(f => f.Identifier.ViewPort == ViewPort.B && (SystemStateEnum)systemStateModel.SystemState == SystemStateEnum.Playback)
            .Sort(SortExpressionComparer<ViewCalibrationProgress>.Ascending(t => t.SortIndex))
            .AsObservableList()
            .AddTo(cds);

        _forceVectorSettingsModel = forceVectorSettingsModel;
        _pressureDistributionSettingsModel = pressureDistributionSettingsModel;
        _calibrationEventMediator = calibrationEventMediator;

        // Every system state change reloads stored calibrations and turns the status Off, dropping
        // points not yet saved.
        systemStateModel.SystemStateObservable
            .ObserveOn(schedulers.UiDispatcher)
            .Subscribe(_ => ResetProgress())
            .AddTo(cds);

        // Reset calibration when the active station changes — MOTION-465.
        stationModel.ActiveStation
            .ObserveOn(schedulers.UiDispatcher)
            .Where(_ => (SystemStateEnum)systemStateModel.SystemState == SystemStateEnum.Capture)
            .Subscribe(_ => ResetProgress())
            .AddTo(cds);

        // True when any entry, in any view port or state, has exactly ClicksNeededForCalibration
        // points; Persist saves only such entries.
        CanSave = _calibrationProgressList.Connect()
            .ObserveOn(schedulers.Default)
            .ToCollection()
            .Select(w => w.Any(a => a.Points.Count == ClicksNeededForCalibration));

        IsSetUp = _lastUpdate
            .ObserveOn(schedulers.Default)
            .Select(update => update != DateTime.MinValue);

        // Reaching On, as a successful automatic run does, writes the collected detection history;
        // the other statuses do nothing here.
        _calibrationStatusObs
            .ObserveOn(schedulers.Default)
            .Where(state => state == CalibrationStatusEnum.On)
            .Subscribe(_ => PersistCalibrationHistory())
            .AddTo(cds);
    }

    /// <summary>
    /// Number of corner points a calibration needs; UpdateProgress restarts after this count, and
    /// saving keeps only entries with exactly this many.
    /// </summary>
    public int ClicksNeededForCalibration => 4;
    public IObservable<CalibrationStatusEnum> CalibrationStatus => _calibrationStatusObs;
    public IObservableList<ViewCalibrationProgress> CalibrationProgressViewPortA { get; }
    public IObservableList<ViewCalibrationProgress> CalibrationProgressViewPortB { get; }
    public IObservable<bool> CanSave { get; }
    public IObservable<bool> IsSetUp { get; }

    public IObservable<DateTime> LastUpdate => _lastUpdate;
    public IObservable<bool> CalibrationChangedSinceCapture => _calibrationChangedSinceCapture;

    /// <summary>
    /// Replaces the entries for one view port and state with the given ones, then reloads stored
    /// values for every entry. Resetting LastUpdate first lets SetCurrentCalibration rebuild it as
    /// the maximum of the loaded values rather than keep an older value.
    /// </summary>
    public void Initialize(ViewPort viewPort, SystemStateEnum state, IEnumerable<ViewCalibrationProgress> calibration)
    {
        _lastUpdate.OnNext(DateTime.MinValue);

        _calibrationProgressList.Edit(items =>
        {
            var existingCalibrations =
                _calibrationProgressList.Items.Where(w =>
                                                         w.Identifier.ViewPort == viewPort &&
                                                         w.Identifier.State == state
                );

            // existingCalibrations is a deferred query, so it is evaluated here inside the edit,
            // before the new items are added.
            items.RemoveMany(existingCalibrations);
            items.AddRange(calibration);
        });

        ResetProgress();
    }

    /// <summary>
    /// Rebuilds each entry from storage, keyed by its identifier. A stored calibration becomes a
    /// full entry; otherwise an empty entry keeps the identifier so the view still has a slot.
    /// Points in memory that were not saved are discarded.
    /// </summary>
    private void SetCurrentCalibration()
    {
        var hasCalibrationChanged = false;
        // Reflect saved calibrations
        _calibrationProgressList.Edit(calibrations =>
        {
            List<ViewCalibrationProgress> newCalibrations = [ ];
            foreach (var c in calibrations)
            {
                var calibration = GetPersistedCalibration(c.Identifier);

                var viewCalibrationProgress = calibration is not null
                                                  ? CreateCalibrationProgress(c.Identifier, calibration)
                                                  : new ViewCalibrationProgress { Identifier = c.Identifier };

                newCalibrations.Add(viewCalibrationProgress);

                // LastUpdate only moves forward here; stored times of 09:00 and 10:00 leave it at
                // 10:00 whatever their order.
                if (_lastUpdate.Value < viewCalibrationProgress.LastUpdate)
                    _lastUpdate.OnNext(viewCalibrationProgress.LastUpdate);
            }

            // Check if calibration changed while being on playback
            if ((SystemStateEnum)_systemStateModel.SystemState == SystemStateEnum.Playback)
                hasCalibrationChanged = CheckCalibrationChangedSinceCapture(calibrations);

            // Clear and AddRange run in the same edit, so subscribers get one change set and every
            // filter re-runs on the new items.
            calibrations.Clear();
            calibrations.AddRange(newCalibrations);
        });
        // Outside Playback this publishes false.
        _calibrationChangedSinceCapture.OnNext(hasCalibrationChanged);
    }

    /// <summary>
    /// For each Playback entry, compares the clip's database calibration with the settings
    /// calibration for the same camera source. Example: a database save at 10:00 and a settings
    /// save at 10:05 gives true. A missing or uncalibrated record on either side is skipped.
    /// </summary>
    private bool CheckCalibrationChangedSinceCapture(IList<ViewCalibrationProgress> calibrations)
    {
        foreach (var calibrationInMemory in calibrations)
            if (calibrationInMemory.Identifier.State == SystemStateEnum.Playback)
            {
                var calibrationInDb = GetCalibrationFromDb(calibrationInMemory.Identifier);
                if (calibrationInDb is not null && calibrationInDb.IsCalibrated)
                    {
                    var calibrationInSettings = GetCalibrationFromSettings(calibrationInMemory.Identifier);
                    if (calibrationInSettings is not null && calibrationInSettings.IsCalibrated && calibrationInSettings.LastUpdate > calibrationInDb.LastUpdate)
                        return true;
                }
            }

        return false;
    }

    /// <summary>
    /// Starts at most one automatic run; a call while one is running returns without effect.
    /// </summary>
    public void StartAutomaticCalibration()
    {
        if (_autoCalibrationTask is not null)
            return;

        _calibrationStatusObs.OnNext(CalibrationStatusEnum.Automatic);
        // The placeholder marks the run as started before AutoCalibrateInternal runs synchronously
        // up to its first await. The run may end without awaiting, for example in a state other
        // than Playback or Capture. Its finally has then already set the field to null, so the
        // compare fails and the finished task is not stored, leaving later starts unblocked.
        var placeholder = Task.CompletedTask;
        _autoCalibrationTask = placeholder;
        var task = AutoCalibrateInternal();
        Interlocked.CompareExchange(ref _autoCalibrationTask, task, placeholder);
    }

    /// <summary>
    /// Pauses playback, clears all entries and pending history, and grabs frames for the current
    /// state. It detects the plate per collection on the task factory and adds one entry per
    /// collection, then sets the status On and announces completion. Any failure sets Off, and the
    /// player is restarted if it was running.
    /// </summary>
    private async Task AutoCalibrateInternal()
    {
        // Captured before pausing so the finally can resume playback only if it was playing.
        var originalState = _playbackModel.State.Value.State;

        try
        {
            var isCalibrated = false;
            _playbackModel.Player.Pause();
            // All entries are dropped, not just those of the current state; only the collections
            // returned below are added back.
            _calibrationProgressList.Clear();
            _calibrationHistoryResults.Clear();

            List<CalibrationVideoFrames> framesCollection;
            switch ((SystemStateEnum)_systemStateModel.SystemState)
            {
                case SystemStateEnum.Playback:
                {
                    framesCollection = await _calibrationCurrentVideoFramesService.GetImagesFromPlaybackAsync();
                    break;
                }

                case SystemStateEnum.Capture:
                {
                    framesCollection = await _calibrationCurrentVideoFramesService.GetImagesFromCaptureAsync();
                    break;
                }

                default:
                {
                    // Other states are not calibrated; the status stays Automatic here, and the
                    // finally still restores playback.
                    _autoCalibrationTask = null;
                    return;
                }
            }

            // One timestamp is shared by every entry created in this run.
            var itemLastUpdate = DateTime.Now;

            await _taskFactory.StartNew(() =>
            {
                try
                {
                    foreach (var collection in framesCollection)
                    {
                        // Each frame image is shared for detection; the collections themselves are
                        // disposed in the finally below even if detection throws.
                        var frames = collection.VideoFrames.Select(v => v.Value.ShareImage()).ToArray();
                        // detect carries the index of the chosen frame, which selects the frame
                        // size used for the origin.
                        var detect = _sensorPlateInImageDetectionService.DetectBest(frames);

                        // Handle case where collection.VideoFrames is empty or detect.frameIndex is invalid
                        var frameSize = detect is not null
                                            ? collection.VideoFrames[detect.Value.frameIndex].Value.Image.Size.Size
                                            : default;

                        // Calibrated only when corners were found. This flag is overwritten for
                        // each collection, so after the loop it reflects the last collection.
                        isCalibrated = detect?.Corners is { Count: > 0 };

                        // Simple case of always using the center point as the Origin
                        var origin = new PointF(frameSize.Width / 2f, frameSize.Height / 2f);
                        // The origin is the frame centre: a 1920 x 1080 frame gives (960, 540),
                        // while no detection leaves the size at default and gives (0, 0) with an
                        // empty corner list.
                        var corners = detect?.Corners ?? [ ];
                        // A per-iteration copy, so the edit lambda captures a value that later
                        // iterations cannot change.
                        var calibrated = isCalibrated;
                        _calibrationProgressList.Edit(l => l.Add(CreateCalibrationProgress(collection.Identifier, corners, origin, itemLastUpdate, calibrated, collection.Identifier.VideoRotation)));
                        // Records history only for calibrated results in Playback; it is written
                        // once the status becomes On.
                        SaveCalibrationHistory(isCalibrated, collection, detect);
                    }
                }
                finally
                {
                    foreach (var collection in framesCollection)
                        collection.Dispose();
                }
            });

            // Setting On triggers PersistCalibrationHistory through the constructor subscription;
            // the entries themselves are saved only when Finish runs.
            _calibrationStatusObs.OnNext(CalibrationStatusEnum.On);
            // Without an active station, no completion event is published.
            var station = _stationModel.ActiveStation.Latest();
            if (station != null)
            {
                _calibrationEventMediator.PublishCalibrationCompleted(station.Id);
            }

            // Turns on force vectors and pressure distribution when the last collection processed
            // was calibrated.
            if (isCalibrated)
                SetForceVectorsAndPressureBars();
        }
        catch (Exception ex) when (DeviceLost.IsDeviceLost(ex))
        {
            // A lost GPU device is logged as a warning rather than an error; both failure paths
            // leave the status Off.
            Log.Model.Warn(ex, "Automatic calibration stopped because the GPU device was lost");
            _calibrationStatusObs.OnNext(CalibrationStatusEnum.Off);
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Automatic calibration failed");
            _calibrationStatusObs.OnNext(CalibrationStatusEnum.Off);
        }
        finally
        {
            // Playback resumes only if it was running before the run. The task field is cleared
            // last so that a new run can start.
            if (originalState == MelraLin.TimeLine.TimeLinePlayerStateCallbackType.Start)
                _playbackModel.Player.Start();
            _autoCalibrationTask = null;
        }
    }

    /// <summary>
    /// Builds a full entry from a stored calibration, keeping its timestamp, flag and rotation.
    /// </summary>
    private static ViewCalibrationProgress CreateCalibrationProgress(DataVisualViewIdentifier identifier, ViewCalibration calibration) =>
        CreateCalibrationProgress(identifier, calibration.Points, calibration.Origin, calibration.LastUpdate, calibration.IsCalibrated, calibration.VideoRotation);

    /// <summary>
    /// Every entry gets SortIndex -1, so the sort in the view port lists does not distinguish
    /// between them. Only calibrated entries are marked as deletable.
    /// </summary>
    private static ViewCalibrationProgress CreateCalibrationProgress(DataVisualViewIdentifier identifier, List<PointF> points, PointF origin, DateTime itemLastUpdate, bool isCalibrated, int videoRotation = 0) =>
        new()
        {
            Identifier = identifier,
            Origin = origin,
            Points = points,
            LastUpdate = itemLastUpdate,
            SortIndex = -1,
            CanDelete = isCalibrated,
            IsCalibrated = isCalibrated,
            VideoRotation = videoRotation
        };

    /// <summary>
    /// Only changes the status; points arrive through UpdateProgress.
    /// </summary>
    public void StartManualCalibration() => _calibrationStatusObs.OnNext(CalibrationStatusEnum.Manual);

    /// <summary>
    /// Saves complete entries for the current state, then turns the status Off. In any other state
    /// Persist throws first, and the status is left as it was.
    /// </summary>
    public void Finish()
    {
        Persist();
        _calibrationStatusObs.OnNext(CalibrationStatusEnum.Off);
    }

    /// <summary>
    /// Called on state and station changes: discards progress not yet saved and shows what is
    /// stored.
    /// </summary>
    public void ResetProgress()
    {
        // Update the current Calibration with the previously saved ones
        SetCurrentCalibration();

        _calibrationStatusObs.OnNext(CalibrationStatusEnum.Off);
    }

    /// <summary>
    /// Removes the stored calibration for the identifier's state, then resets the entry in memory.
    /// A state other than Playback or Capture throws before anything changes.
    /// </summary>
    public void Delete(DataVisualViewIdentifier identifier)
    {
        switch (identifier.State)
        {
            case SystemStateEnum.Playback:
            {
                DeletePlayback(identifier);
                break;
            }

            case SystemStateEnum.Capture:
            {
                DeleteCapture(identifier);
                break;
            }

            default: throw new IndexOutOfRangeException();
        }

        // Runs even when DeletePlayback found no clip, so memory is cleared although nothing was
        // deleted from the database.
        RemoveCalibration(identifier);
    }

    /// <summary>
    /// Swaps the entry for an empty one with the same identifier, so the view keeps its slot. When
    /// no entry is calibrated any more, LastUpdate returns to MinValue and IsSetUp turns false.
    /// </summary>
    private void RemoveCalibration(DataVisualViewIdentifier identifier)
    {
        _calibrationProgressList.Edit(calibration =>
        {
            var existing = calibration.FirstOrDefault(f => f.Identifier == identifier);

            if (existing is null)
                return;

            calibration.Remove(existing);
            calibration.Add(new ViewCalibrationProgress { Identifier = existing.Identifier });
        });

        if (_calibrationProgressList.Items.All(calibration => !calibration.IsCalibrated))
            _lastUpdate.OnNext(DateTime.MinValue);
    }

    /// <summary>
    /// The database record is keyed by the clip found in the open take for the view port.
    /// </summary>
    private void DeletePlayback(DataVisualViewIdentifier identifier)
    {
        var videoClip = GetPlaybackVideoClip(identifier);
        if (videoClip is null)
        {
            Log.Model.Warn("Cannot delete the data visuals calibration: the video is not in the open take");
            return;
        }
        _unitOfWork
            .Do(
                db => db.DeleteForceVectorCalibration(videoClip.Id)
            );
    }

    /// <summary>
    /// Settings calibrations are addressed per active station when one exists, and without a
    /// station otherwise.
    /// </summary>
    private void DeleteCapture(DataVisualViewIdentifier identifier)
    {
        Guid? activeStationId = null;

        // Reads the current station synchronously. If ActiveStation emits on subscription the id
        // is set; otherwise it stays null and the overload without a station is used.
        _stationModel.ActiveStation
            .Take(1)
            .Subscribe(s => activeStationId = s?.Id)
            .Dispose();

        if (activeStationId.HasValue)
            _visualizationCalibrationSerializationService.DeleteCalibration(identifier, activeStationId.Value);
        else
            _visualizationCalibrationSerializationService.DeleteCalibration(identifier);
    }

    /// <summary>
    /// Adds one detection result to the pending history of the frames' view port. It is ignored
    /// outside Playback, when the result is not calibrated, or when there is no detection.
    /// </summary>
    private void SaveCalibrationHistory(bool isCalibrated, CalibrationVideoFrames calibrationFrames, ISensorPlateInImageDetectionService.DetectionResult? bestDetection)
    {
        if (!isCalibrated || (SystemStateEnum)_systemStateModel.SystemState is not SystemStateEnum.Playback)
            return;

        if (bestDetection is null)
            return;

        // --- HISTORY NEEDS TO BE SAVED LAST as this is from When Calibration was APPLIED

        // Create calibration result from detection result
        var currentCalibration = new CalibrationResultDto
        {
            VideoClipID = calibrationFrames.VideoClipId ?? -1,
            Points = bestDetection.Value.Corners,
            CalibrationElapsedTimes = bestDetection.Value.CalibrationElapsedTimes
        };

        // First operation: Store the calibration result for this view port
        _calibrationHistoryResults.AddOrUpdate(
                                               calibrationFrames.Identifier.ViewPort,
                                               _ => new DataVisualsCalibrationHistoryDto
                                               {
                                                   Models = _sensorPlateInImageDetectionService.GetModelsMetadata().ToList(),
                                                   Calibrations = [currentCalibration]
                                               },
                                               (_, existing) =>
                                               {
                                                   // A new list and DTO are built instead of appending
                                                   // to the existing one, so the stored value is
                                                   // replaced as a whole. The model metadata is
                                                   // captured only when the view port's first result is
                                                   // stored.
                                                   var calibrations = new List<CalibrationResultDto>(existing.Calibrations) { currentCalibration };
                                                   return new DataVisualsCalibrationHistoryDto
                                                   {
                                                       Models = existing.Models,
                                                       Calibrations = calibrations
                                                   };
                                               });
    }

    /// <summary>
    /// One timestamp is written to every saved entry and then published as LastUpdate, so times in
    /// memory and in storage match.
    /// </summary>
    private void Persist()
    {
        var now = DateTime.Now;
        switch ((SystemStateEnum)_systemStateModel.SystemState)
        {
            case SystemStateEnum.Playback: PersistPlayback(now); break;
            case SystemStateEnum.Capture: PersistCapture(now); break;
            default: throw new ArgumentOutOfRangeException();
        }

        _lastUpdate.OnNext(now);
    }

    /// <summary>
    /// Saves only Capture entries with all four points, stamped with the shared time. The stamped
    /// copies go to storage, while entries in the list keep their old LastUpdate.
    /// </summary>
    private void PersistCapture(DateTime lastUpdate)
    {
        var calibrations = _calibrationProgressList.Items
            .Where(w => w.Identifier.State == SystemStateEnum.Capture && w.Points.Count == ClicksNeededForCalibration)
            .Select(progress => progress with { LastUpdate = lastUpdate })
            .ToList();

        Guid? activeStationId = null;
        // Reads the active station synchronously in the same way as DeleteCapture.
        _stationModel.ActiveStation
            .Take(1)
            .Subscribe(s => activeStationId = s?.Id)
            .Dispose();

        if (activeStationId.HasValue)
            _visualizationCalibrationSerializationService.UpdateCalibration(calibrations, activeStationId.Value);
        else
            _visualizationCalibrationSerializationService.UpdateCalibration(calibrations);
    }

    /// <summary>
    /// Saves complete Playback entries into the database per video clip. Clips are resolved before
    /// the unit of work, and entries whose clip is not in the open take are skipped with a warning.
    /// If none remain, no database call is made.
    /// </summary>
    private void PersistPlayback(DateTime lastUpdate)
    {
        var calibrations = _calibrationProgressList.Items
            .Where(w => w.Identifier.State == SystemStateEnum.Playback && w.Points.Count == ClicksNeededForCalibration)
            .Select(progress => progress with { LastUpdate = lastUpdate })
            .ToList();

        // Store calibrations by video clip ID so it can be accessed asynchronously
        var calibrationsByClip = new List<(int clipId, ViewCalibrationProgress calibration)>();
        foreach (var calibration in calibrations)
        {
            var videoClip = GetPlaybackVideoClip(calibration.Identifier);
            if (videoClip is null)
            {
                Log.Model.Warn("Cannot save the data visuals calibration: the video is not in the open take");
                continue;
            }
            calibrationsByClip.Add((videoClip.Id, calibration));
        }

        if (calibrationsByClip.Count == 0)
            return;

        _unitOfWork
            .Do(
                db =>
                {
                    foreach (var (clipId, calibration) in calibrationsByClip)
                    {
                        // Overwrites the origin, time, rotation and points of the clip's record;
                        // the points are cleared first so the stored list equals the entry's four
                        // points.
                        db.UpdateForceVectorCalibration(clipId, item =>
                        {
                            item.OriginX = calibration.Origin.X;
                            item.OriginY = calibration.Origin.Y;
                            item.LastUpdate = lastUpdate; // Make sure it has the same time as in memory!
                            item.VideoRotation = calibration.VideoRotation;

                            item.Points.Clear();
                            item.Points.AddAll(calibration.Points.Select(point => new ForceVectorCalibrationPoint(point)).ToList());
                        });
                    }
                }
            );
    }

    /// <summary>
    /// Writes pending detection history to the take of each view port, then clears it. It runs only
    /// in Playback; results for a view port without an active take are dropped by the clear.
    /// </summary>
    private void PersistCalibrationHistory()
    {
        if (_calibrationHistoryResults.IsEmpty || (SystemStateEnum)_systemStateModel.SystemState is not SystemStateEnum.Playback)
            return;

        foreach (var result in _calibrationHistoryResults)
        {
            // Only view ports A and B have takes; any other key throws.
            var take = result.Key switch
            {
                ViewPort.A => _playbackModel.ActivePlaybackTakeA.Value?.Take,
                ViewPort.B => _playbackModel.ActivePlaybackTakeB.Value?.Take,
                _ => throw new ArgumentOutOfRangeException()
            };

            if (take is not null)
            {
                _unitOfWork.Do(
                               db => db.AddNewDataVisualsCalibrationHistory(take.Entity.Id, result.Value)
                              );
            }
        }

        _calibrationHistoryResults.Clear();
    }

    /// <summary>
    /// Adds one clicked point to the entry for the identifier and ignores unknown identifiers.
    /// Below four points the point is appended; at four the list restarts with this point. Example:
    /// 3 points plus a click gives 4 and finishes, and the next click gives 1 point and is
    /// unfinished. The origin is replaced on every click.
    /// </summary>
    public void UpdateProgress(DataVisualViewIdentifier identifier, PointF point, PointF origin)
    {
        var existing = _calibrationProgressList.Items.FirstOrDefault(w => w.Identifier == identifier);
        if (existing is null)
            return;

        var points = existing.Points.Count != ClicksNeededForCalibration
                         ? new List<PointF>(existing.Points) { point }
                         : [ point ];

        var isFinished = points.Count == ClicksNeededForCalibration;

        // The entry is replaced rather than mutated, so the list raises a change for subscribers.
        _calibrationProgressList.Edit(calibration =>
        {
            calibration.Remove(existing);
            calibration.Add(existing with { Points = points, Origin = origin , CanDelete = isFinished, IsCalibrated = isFinished});
        });

        // Completing a calibration turns on force vectors and pressure distribution.
        if (isFinished)
            SetForceVectorsAndPressureBars();
    }

    /// <summary>
    /// Playback calibrations come from the database and Capture ones from settings; other states
    /// have none.
    /// </summary>
    private ViewCalibration? GetPersistedCalibration(DataVisualViewIdentifier identifier) =>
        identifier.State switch
        {
            SystemStateEnum.Playback => GetCalibrationFromDb(identifier),
            SystemStateEnum.Capture => GetCalibrationFromSettings(identifier),
            _ => null
        };

    /// <summary>
    /// Looks up the settings calibration for the camera source, per active station when one is
    /// known.
    /// </summary>
    private ViewCalibration? GetCalibrationFromSettings(DataVisualViewIdentifier identifier)
    {
        Guid? activeStationId = null;
        _stationModel.ActiveStation
            .Take(1)
            .Subscribe(s => activeStationId = s?.Id)
            .Dispose();

        if (activeStationId.HasValue)
            return _visualizationCalibrationSerializationService.GetCalibrationForCamera(identifier.VideoSourceIdentifier, activeStationId.Value);
        else
            return _visualizationCalibrationSerializationService.GetCalibrationForCamera(identifier.VideoSourceIdentifier);
    }

    /// <summary>
    /// Finds the clip in the view port's active take whose absolute file path equals the
    /// identifier's video source. Returns null when no take is open or no clip matches; other view
    /// ports throw.
    /// </summary>
    private VideoClip? GetPlaybackVideoClip(DataVisualViewIdentifier identifier)
    {
        var videos = identifier.ViewPort switch
                     {
                         ViewPort.A => _playbackModel.ActivePlaybackTakeA.Value?.Take?.Entity.Data.Videos,
                         ViewPort.B => _playbackModel.ActivePlaybackTakeB.Value?.Take?.Entity.Data.Videos,
                         _ => throw new ArgumentOutOfRangeException()
                     };
        return videos?.FirstOrDefault(f => f.VideoFilePathAbsolute == identifier.VideoSourceIdentifier);
    }

    /// <summary>
    /// Reads the clip's calibration record and maps it to a ViewCalibration, where a stored record
    /// always counts as calibrated. Returns null when the clip or the record is missing.
    /// </summary>
    private ViewCalibration? GetCalibrationFromDb(DataVisualViewIdentifier identifier)
    {
        var videoClip = GetPlaybackVideoClip(identifier);
        if (videoClip is null)
            return null;
        var result = _unitOfWork
            .DoReadOnly(ctx =>
                        {
                            var calibration = ctx.GetForceVectorCalibration(videoClip.Id);
                            if (calibration is null)
                                return null;
                            return new ViewCalibration
                            {
                                Origin = new PointF(calibration.OriginX, calibration.OriginY),
                                Points = calibration
                                         .Points
                                         .Select(point => new PointF(point.PointX, point.PointY))
                                         .ToList(),
                                LastUpdate = calibration.LastUpdate,
                                IsCalibrated = true,
                                VideoRotation = calibration.VideoRotation
                            };
                        });
        return result;
    }

    /// <summary>
    /// Switches on both overlays that depend on a calibration.
    /// </summary>
    private void SetForceVectorsAndPressureBars()
    {
        _forceVectorSettingsModel.SetShowForceVectors(true);
        _pressureDistributionSettingsModel.SetShowPressureDistribution(true);
    }

    /// <summary>
    /// Releases the source list, the subjects and the constructor subscriptions held in cds.
    /// </summary>
    public void Dispose()
    {
        _calibrationProgressList.Dispose();
        _calibrationStatusObs.Dispose();
        cds.Dispose();
        _lastUpdate.Dispose();
        _calibrationChangedSinceCapture.Dispose();
    }
}
