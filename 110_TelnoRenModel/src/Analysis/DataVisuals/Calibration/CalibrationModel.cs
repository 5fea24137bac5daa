/*
 * Keeps the calibration state of the two video view ports in one DynamicData source list of
 * ViewCalibrationProgress items, fed by manual clicks, automatic sensor plate detection or
 * persisted data. Capture calibrations are read and written through the serialization service,
 * Playback calibrations through the database repository, and the current system state decides
 * which store is used. Every state change, and every Initialize call, rebuilds the list from the
 * persisted data. A status subject moves through None, Manual, Automatic and Finished, and
 * reaching Finished writes any detection history collected during an automatic run. The last
 * update subject holds the newest calibration time, with DateTime.MinValue meaning nothing is
 * calibrated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using Humanizer;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PlateDetector;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Model.Interfaces.Entities.Wrappers;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MelraLin.Video.ML.Plate;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Analysis.DataVisuals.Calibration;

public sealed class CalibrationModel : ICalibrationModel
{
    private readonly ISystemStateModel _systemStateModel;
    private readonly IPlaybackModel _playbackModel;
    private readonly IDbRepository _repository;
    private readonly IVisualizationCalibrationSerializationService _visualizationCalibrationSerializationService;
    private readonly ICalibrationCurrentVideoFramesService _calibrationCurrentVideoFramesService;
    private readonly ISensorPlateInImageDetectionService _sensorPlateInImageDetectionService;
    private readonly TaskFactory _taskFactory;
    /// <summary>
    /// Detection history per view port, filled only by automatic runs in Playback and emptied again
    /// by PersistCalibrationHistory after the Finished status.
    /// </summary>
    private readonly Dictionary<ViewPort, DataVisualsCalibrationHistoryDto> _calibrationHistoryResults;
    /// <summary>
    /// Non-null while an automatic run is in progress, so a second StartAutomaticCalibration call
    /// returns at once.
    /// </summary>
    private Task? _autoCalibrationTask;
    private readonly DisposableGroup _cds = new();
    private readonly SourceList<ViewCalibrationProgress> _calibrationProgressList = new();
    /// <summary>
    /// DateTime.MinValue is the "nothing calibrated" value that IsSetUp tests against.
    /// </summary>
    private readonly BehaviorSubject<DateTime> _lastUpdate = new(DateTime.MinValue);
    private readonly BehaviorSubject<CalibrationStatusEnum> _calibrationStatusObs = new(CalibrationStatusEnum.None);
    private readonly IForceVectorSettingsModel _forceVectorSettingsModel;
    private readonly IPressureDistributionSettingsModel _pressureDistributionSettingsModel;

    public CalibrationModel(
        ISystemStateModel systemStateModel,
        IVisualizationCalibrationSerializationService visualizationCalibrationSerializationService,
        IPlaybackModel playbackModel,
        IDbRepository repository,
        ICalibrationCurrentVideoFramesService calibrationCurrentVideoFramesService,
        ISensorPlateInImageDetectionService sensorPlateInImageDetectionService,
        ISchedulers schedulers,
        IForceVectorSettingsModel forceVectorSettingsModel,
        IPressureDistributionSettingsModel pressureDistributionSettingsModel)
    {
        ArgumentNullException.ThrowIfNull(systemStateModel);
        ArgumentNullException.ThrowIfNull(playbackModel);
        ArgumentNullException.ThrowIfNull(repository);
        ArgumentNullException.ThrowIfNull(calibrationCurrentVideoFramesService);
        ArgumentNullException.ThrowIfNull(sensorPlateInImageDetectionService);

        _repository = repository;
        _calibrationCurrentVideoFramesService = calibrationCurrentVideoFramesService;
        _sensorPlateInImageDetectionService = sensorPlateInImageDetectionService;
        _visualizationCalibrationSerializationService = visualizationCalibrationSerializationService;
        _systemStateModel = systemStateModel;
        _playbackModel = playbackModel;
        _taskFactory = new TaskFactory(schedulers.TaskScheduler);
        _calibrationHistoryResults = new Dictionary<ViewPort, DataVisualsCalibrationHistoryDto>();
        _forceVectorSettingsModel = forceVectorSettingsModel;
        _pressureDistributionSettingsModel = pressureDistributionSettingsModel;

        // Create separate observable collections for each view port
        CalibrationProgressViewPortA = _calibrationProgressList.Connect().ObserveOn(schedulers.Default)
            .Filter(f => f.Identifier.ViewPort == ViewPort.A && systemStateModel.SystemState == f.Identifier.State)
            .Sort(SortExpressionComparer<ViewCalibrationProgress>.Ascending(t => t.SortIndex))
            .AsObservableList()
            .AddTo(_cds);

        // The A list keeps viewport A items of the current system state; the B list keeps viewport
        // B items of any state, but only while the system is in Playback.
        CalibrationProgressViewPortB = _calibrationProgressList.Connect().ObserveOn(schedulers.Default)
            .Filter(f => f.Identifier.ViewPort == ViewPort.B && systemStateModel.SystemState == SystemStateEnum.Playback)
            .Sort(SortExpressionComparer<ViewCalibrationProgress>.Ascending(t => t.SortIndex))
            .AsObservableList()
            .AddTo(_cds);

        // Subscribe to system state changes and reset progress when state changes
        systemStateModel.SystemStateObservable.ObserveOn(schedulers.UiDispatcher).Subscribe(_ =>
        {
            // Rebuilding every item here also re-runs the view port filters, which read
            // SystemState only as items are added to the list.
            ResetProgress();
        }).AddTo(_cds);

        // True as soon as any item in the whole list, of either view port or state, has exactly
        // ClicksNeededForCalibration points.
        CanSave = _calibrationProgressList.Connect().ObserveOn(schedulers.Default).ToCollection()
            .Select(w => w.Any(a => a.Points.Count == ClicksNeededForCalibration));

        IsSetUp = _lastUpdate.ObserveOn(schedulers.Default).Select(update => update != DateTime.MinValue);
        // Each Finished status writes the collected detection history; PersistCalibrationHistory
        // itself does nothing outside Playback or when there is no history.
        _calibrationStatusObs.ObserveOn(schedulers.Default).Where(state => state == CalibrationStatusEnum.Finished).Subscribe(_ => PersistCalibrationHistory()).AddTo(_cds);
    }

    /// <summary>
    /// Used as the point count that completes a calibration in UpdateProgress, CanSave and both
    /// Persist paths.
    /// </summary>
    public int ClicksNeededForCalibration => 4;

    // Main status observable
    public IObservable<CalibrationStatusEnum> CalibrationStatus => _calibrationStatusObs;

    // Observable collections for each view port
    public IObservableList<ViewCalibrationProgress> CalibrationProgressViewPortA { get; }

    public IObservableList<ViewCalibrationProgress> CalibrationProgressViewPortB { get; }

    public IObservable<bool> CanSave { get; }

    public IObservable<bool> IsSetUp { get; }

    public IObservable<DateTime> LastUpdate => _lastUpdate;

    public void Initialize(ViewPort viewPort, SystemStateEnum state, IEnumerable<ViewCalibrationProgress> calibration)
    {
        // Resetting to MinValue first lets SetCurrentCalibration recompute the newest time from
        // scratch, because it only ever raises the value.
        _lastUpdate.OnNext(DateTime.MinValue);
        _calibrationProgressList.Edit(items =>
        {
            // Only items of the given view port and state are swapped out; the other view port and
            // state keep their entries.
            var removeCollection = _calibrationProgressList.Items.Where(w => w.Identifier.ViewPort == viewPort && w.Identifier.State == state);
            items.RemoveMany(removeCollection);
            items.AddRange(calibration);
        });

        ResetProgress();
    }

    /// <summary>
    /// Rebuilds every list item from the persisted store for its identifier: items with a stored
    /// calibration get its points, origin and time, and the rest become empty identifier-only
    /// entries. The result is written back with Clear and AddRange inside one Edit, so subscribers
    /// get one change set.
    /// </summary>
    private void SetCurrentCalibration()
    {
        _calibrationProgressList.Edit(calibrations =>
        {
            var viewCalibrationsProgressCopy = new List<ViewCalibrationProgress>();
            foreach (var viewCalibrationProgress in calibrations)
            {
                var persistedCalibration = GetPersistedCalibration(viewCalibrationProgress.Identifier);
                var calibrationProgress = persistedCalibration != null
                    ? CreateCalibrationProgress(viewCalibrationProgress.Identifier, persistedCalibration)
                    : new ViewCalibrationProgress { Identifier = viewCalibrationProgress.Identifier };

                viewCalibrationsProgressCopy.Add(calibrationProgress);
                // Raises the last update to the newest stored time, e.g. stored times of 10:00 and
                // 11:00 leave 11:00; it never lowers the value.
                if (_lastUpdate.Value < calibrationProgress.LastUpdate)
                {
                    _lastUpdate.OnNext(calibrationProgress.LastUpdate);
                }
            }
            calibrations.Clear();
            calibrations.AddRange(viewCalibrationsProgressCopy);
        });
    }

    /// <summary>
    /// Only one automatic run can be in progress at a time.
    /// </summary>
    public void StartAutomaticCalibration()
    {
        if (_autoCalibrationTask != null)
        {
            return;
        }

        _calibrationStatusObs.OnNext(CalibrationStatusEnum.Automatic);
        // The completed placeholder occupies the field before AutoCalibrateInternal starts, so a
        // call made while its synchronous part runs returns early. CompareExchange then stores the
        // real task only if the field still holds the placeholder; if the run already ended and
        // its finally set the field to null, the field stays null.
        var placeholder = Task.CompletedTask;
        _autoCalibrationTask = placeholder;
        var task = AutoCalibrateInternal();
        Interlocked.CompareExchange(ref _autoCalibrationTask, task, placeholder);
    }

    private async Task AutoCalibrateInternal()
    {
        List<CalibrationVideoFrames> framesCollection;
        bool isCalibrated;
        DateTime itemLastUpdate;
        TimeLinePlayerStateCallbackType? originalState = null;
        try
        {
            isCalibrated = false;

            //Stop play while doing automatic calibration and set it back to play if it was playing before
            originalState = _playbackModel.State.Value.State;
            // The player state is read before pausing so the catch and success paths can restart
            // playback only if it was playing.
            _playbackModel.Player.Pause();
            // Clearing the list drops items of every view port and state, and the history is
            // cleared so a new run starts from an empty record.
            _calibrationProgressList.Clear();
            _calibrationHistoryResults.Clear();

            switch (_systemStateModel.SystemState)
            {
                case SystemStateEnum.Playback:
                    framesCollection = await _calibrationCurrentVideoFramesService.GetImagesFromPlaybackAsync();
                    break;
                case SystemStateEnum.Capture:
                    framesCollection = await _calibrationCurrentVideoFramesService.GetImagesFromCaptureAsync();
                    break;
                // Outside Playback and Capture there are no frames to calibrate, so the run ends
                // with the status still set to Automatic.
                default:
                    _autoCalibrationTask = null;
                    return;
            }

            itemLastUpdate = DateTime.Now;
            // Detection runs on the task scheduler from the injected ISchedulers, and the run
            // awaits it before playback resumes or the status changes.
            await _taskFactory.StartNew(() =>
            {
                try
                {
                    foreach (var collection in framesCollection)
                    {
                        // DetectBest picks one frame of the collection; its frameIndex chooses the
                        // frame whose size sets the origin.
                        var bestDetection = _sensorPlateInImageDetectionService.DetectBest(
                            collection.VideoFrames.Select(v => v.Value.ShareImage()).ToArray()
                        );

                        // The origin is the centre of the chosen frame, e.g. a 1920x1080 frame
                        // gives (960, 540); with no detection the size is 0x0 and the origin is
                        // (0, 0).
                        var imageSize = !bestDetection.HasValue
                            ? new Size(0, 0)
                            : collection.VideoFrames[bestDetection.Value.frameIndex].Value.Image.Size.Size;
                        // isCalibrated is overwritten for each collection, so after the loop it
                        // holds the result of the last collection, and that value decides
                        // SetForceVectorsAndPressureBars.
                        isCalibrated = bestDetection is { Corners.Count: > 0 };
                        var origin = new PointF(imageSize.Width / 2f, imageSize.Height / 2f);
                        var corners = bestDetection?.Corners ?? [];
                        // A local copy is captured by the Edit lambda, so the value passed for
                        // this collection is fixed when the item is built.
                        var calibrated = isCalibrated;
                        // A collection without detected corners still gets an entry, with no
                        // points and IsCalibrated false, so its view keeps a slot for manual
                        // clicks.
                        _calibrationProgressList.Edit(l => l.Add(CreateCalibrationProgress(collection.Identifier, corners, origin, itemLastUpdate, calibrated, collection.Identifier.VideoRotation)));
                        SaveCalibrationHistory(isCalibrated, collection, bestDetection);
                    }
                }
                finally
                {
                    // The frames are disposed even when detection throws, before the exception
                    // reaches the outer catch.
                    foreach (var frame in framesCollection)
                    {
                        frame.Dispose();
                    }
                }
            });

            if (originalState == TimeLinePlayerStateCallbackType.Playing)
                _playbackModel.Player.Start();
            // Finished triggers the history write subscribed in the constructor.
            _calibrationStatusObs.OnNext(CalibrationStatusEnum.Finished);
            if (isCalibrated)
                SetForceVectorsAndPressureBars();
        }
        catch (Exception ex)
        {
            // A failed run is logged, resumes playback if it was playing and leaves the Automatic
            // status.
            Log.Model.Error(ex, "Automatic calibration failed");
            if (originalState == TimeLinePlayerStateCallbackType.Playing)
                _playbackModel.Player.Start();
            _calibrationStatusObs.OnNext(CalibrationStatusEnum.None);
        }
        finally
        {
            // Clearing the field here, on every path, allows the next StartAutomaticCalibration
            // call to start a run.
            _autoCalibrationTask = null;
        }
    }

    /// <summary>
    /// Turns a stored ViewCalibration into a list item with the same points, origin, time, state
    /// and rotation.
    /// </summary>
    private static ViewCalibrationProgress CreateCalibrationProgress(DataVisualViewIdentifier identifier, ViewCalibration calibration)
    {
        return CreateCalibrationProgress(identifier, calibration.Points, calibration.Origin, calibration.LastUpdate, calibration.IsCalibrated, calibration.VideoRotation);
    }

    /// <summary>
    /// Every item gets SortIndex -1, and CanDelete always equals IsCalibrated, so only calibrated
    /// views offer deletion.
    /// </summary>
    private static ViewCalibrationProgress CreateCalibrationProgress(DataVisualViewIdentifier identifier, List<PointF> points, PointF origin, DateTime itemLastUpdate, bool isCalibrated, int videoRotation = 0)
    {
        var viewCalibrationProgress = new ViewCalibrationProgress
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
        return viewCalibrationProgress;
    }

    public void StartManualCalibration()
    {
        // Only the status changes here; points arrive later through UpdateProgress.
        _calibrationStatusObs.OnNext(CalibrationStatusEnum.Manual);
    }

    public void Finish()
    {
        // Persist throws for a system state other than Playback or Capture, and then the status is
        // not set back to None.
        Persist();
        _calibrationStatusObs.OnNext(CalibrationStatusEnum.None);
    }

    public void ResetProgress()
    {
        //Reset calibration with the persisted calibration session for SystemState
        SetCurrentCalibration();
        // Rebuilding from the store drops any unsaved clicks for every view.
        _calibrationStatusObs.OnNext(CalibrationStatusEnum.None);
    }

    public void Delete(DataVisualViewIdentifier identifier)
    {
        // The state stored in the identifier decides the store, not the current system state; an
        // unknown state throws before the list is touched.
        switch (identifier.State)
        {
            case SystemStateEnum.Playback:
                DeletePlayback(identifier);
                break;
            case SystemStateEnum.Capture:
                DeleteCapture(identifier);
                break;
            default:
                throw new IndexOutOfRangeException();
        }

        RemoveCalibration(identifier);
    }

    /// <summary>
    /// The removed item is replaced by an empty entry with the same identifier, so the view keeps
    /// its slot and UpdateProgress can still find it for new clicks.
    /// </summary>
    private void RemoveCalibration(DataVisualViewIdentifier identifier)
    {
        _calibrationProgressList.Edit(calibration =>
        {
            var calibrationToRemove = calibration.FirstOrDefault(f => f.Identifier == identifier);
            if (calibrationToRemove == null)
            {
                return;
            }
            calibration.Remove(calibrationToRemove);
            calibration.Add(new ViewCalibrationProgress { Identifier = calibrationToRemove.Identifier });
        });

        //If there are no more calibrations - clean last updated date
        if (_calibrationProgressList.Items.All(calibration => !calibration.IsCalibrated))
        {
            _lastUpdate.OnNext(DateTime.MinValue);
        }
    }

    private void DeletePlayback(DataVisualViewIdentifier identifier)
    {
        _repository.Do(db => { db.DeleteForceVectorCalibration(identifier); });
    }

    private void DeleteCapture(DataVisualViewIdentifier identifier)
    {
        _visualizationCalibrationSerializationService.DeleteCalibration(identifier);
    }

    /// <summary>
    /// Saves the calibration history.
    /// </summary>
    /// <param name="isCalibrated">This is set to true when calibrated successfully through the plate detection</param>
    /// <param name="calibrationFrames">This is used to add the video clip id to a collection</param>
    /// <param name="bestDetection">This is the calibration info</param>
    private void SaveCalibrationHistory(bool isCalibrated, CalibrationVideoFrames calibrationFrames, ISensorPlateInImageDetectionService.DetectionResult? bestDetection)
    {
        // History is kept only for Playback runs with a detection whose corners were found;
        // Capture runs and failed detections add nothing.
        if (!isCalibrated || _systemStateModel.SystemState != SystemStateEnum.Playback
                          || bestDetection == null) return;

        // A clip without an id is recorded with VideoClipID -1.
        var calibrationResult = new CalibrationResultDto
        {
            VideoClipID = calibrationFrames.VideoClipId ?? -1,
            Points = bestDetection.Value.Corners,
            CalibrationElapsedTimes = bestDetection.Value.CalibrationElapsedTimes
        };
        // The first result for a view port creates its DTO together with the detection models
        // metadata; later results of the same run are appended to that DTO.
        if (!_calibrationHistoryResults.TryGetValue(calibrationFrames.Identifier.ViewPort, out var result))
        {
            _calibrationHistoryResults.Add(calibrationFrames.Identifier.ViewPort,
                new DataVisualsCalibrationHistoryDto
                {
                    Models = _sensorPlateInImageDetectionService.GetModelsMetadata().ToList(),
                    Calibrations = new List<CalibrationResultDto> { calibrationResult }
                }
            );
        }
        else
        {
            result.Calibrations.Add(calibrationResult);
            // Remove and Add put the same DTO object back under the same key.
            _calibrationHistoryResults.Remove(calibrationFrames.Identifier.ViewPort);
            _calibrationHistoryResults.Add(calibrationFrames.Identifier.ViewPort, result);
        }
    }

    private void Persist()
    {
        // One timestamp is shared by every saved calibration and the last update value.
        var lastUpdate = DateTime.Now;
        switch (_systemStateModel.SystemState)
        {
            case SystemStateEnum.Playback:
                PersistPlayback(lastUpdate);
                break;
            case SystemStateEnum.Capture:
                PersistCapture(lastUpdate);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // IsSetUp becomes true after the first successful save.
        _lastUpdate.OnNext(lastUpdate);
    }

    private void PersistCapture(DateTime lastUpdate)
    {
        // Only complete calibrations of the matching state are saved; with creates copies, so the
        // list items keep their previous LastUpdate.
        var updatedCalibrations = _calibrationProgressList.Items
            .Where(w => w.Identifier.State == SystemStateEnum.Capture && w.Points.Count == ClicksNeededForCalibration)
            .Select(progress => progress with { LastUpdate = lastUpdate })
            .ToList();
        _visualizationCalibrationSerializationService.UpdateCalibration(updatedCalibrations);
    }

    private void PersistPlayback(DateTime lastUpdate)
    {
        var updatedCalibrations = _calibrationProgressList.Items
            .Where(w => w.Identifier.State == SystemStateEnum.Playback && w.Points.Count == ClicksNeededForCalibration)
            .Select(progress => progress with { LastUpdate = lastUpdate })
            .ToList();
        // Each record is matched by the view's video source identifier, and its stored points are
        // replaced as a whole rather than merged.
        _repository.Do(db =>
        {
            foreach (var calibration in updatedCalibrations)
            {
                db.UpdateForceVectorCalibration(calibration.Identifier.VideoSourceIdentifier,
                    item =>
                    {
                        item.OriginX = calibration.Origin.X;
                        item.OriginY = calibration.Origin.Y;
                        item.LastUpdate = lastUpdate;
                        item.VideoRotation = calibration.VideoRotation;
                        item.Points.Clear();
                        item.Points.AddAll(calibration.Points.Select(point => new ForceVectorCalibrationPoint(point)).ToList());
                    });
            }
        });
    }

    /// <summary>
    /// Persists calibration history to database while in Playback mode
    /// </summary>
    private void PersistCalibrationHistory()
    {
        // Nothing is written outside Playback, and the history stays in memory until a later
        // Finished status in Playback.
        if (_calibrationHistoryResults.IsEmpty() || _systemStateModel.SystemState != SystemStateEnum.Playback)
            return;

        foreach (var (viewPort, result) in _calibrationHistoryResults)
        {
            // Only A and B are mapped; another view port throws.
            ITakeWithData? take = viewPort switch
            {
                ViewPort.A => _playbackModel.ActivePlaybackTakeA.Value.Take,
                ViewPort.B => _playbackModel.ActivePlaybackTakeB.Value.Take,
                _ => throw new ArgumentOutOfRangeException()
            };
            // History of a view port with no active take is not written, but the Clear below still
            // drops it.
            if (take != null) _repository.Do(db => { db.AddNewDataVisualsCalibrationHistory(take.Entity, result); });
        }
        // Clearing afterwards keeps the next Finished status from writing the same results again.
        _calibrationHistoryResults.Clear();
    }

    /// <summary>
    ///     Update calibration with new point and origin and mark as calibrated if it was the 4th click
    /// </summary>
    /// <param name="identifier">Identifier to know in which view the click was made</param>
    /// <param name="point">couple of <see cref="PointF"/> floats with the coordinates of the click</param>
    /// <param name="origin">couple of <see cref="PointF"/> floats for the origin point.</param>
    public void UpdateProgress(DataVisualViewIdentifier identifier, PointF point, PointF origin)
    {
        // Clicks for an identifier that has no list entry are ignored.
        var existing = _calibrationProgressList.Items.FirstOrDefault(w => w.Identifier == identifier);
        if (existing == null) return;
        // A fifth click starts a new set: with 4 points the click begins a fresh list of one, so
        // the view counts as uncalibrated again; with fewer points the click is added to the
        // existing list object, e.g. 3 points plus a click gives 4 and the view is finished.
        var points = existing.Points.Count == ClicksNeededForCalibration ? new List<PointF>() : existing.Points;
        points.Add(point);
        var isFinished = points.Count == ClicksNeededForCalibration;
        _calibrationProgressList.Edit(calibration =>
        {
            calibration.Remove(existing);
            // The replaced item carries the origin passed with the latest click, whether or not
            // the set is complete.
            calibration.Add(existing with { Points = points, Origin = origin, CanDelete = isFinished, IsCalibrated = isFinished});
        });

        if (!isFinished) return;
        // A completed manual calibration switches on force vectors and pressure distribution
        // display.
        SetForceVectorsAndPressureBars();
    }

    /// <summary>
    /// Gets persisted calibration for view port from db or from local file depending on state
    /// </summary>
    private ViewCalibration? GetPersistedCalibration(DataVisualViewIdentifier identifier)
    {
        // States other than Playback and Capture have no store and yield null, so their items are
        // rebuilt empty.
        return identifier.State switch
        {
            SystemStateEnum.Playback =>
                GetCalibrationFromDb(identifier),
            SystemStateEnum.Capture =>
                GetCalibrationFromSettings(identifier),
            _ => null
        };
    }

    private ViewCalibration? GetCalibrationFromSettings(DataVisualViewIdentifier identifier)
    {
        return _visualizationCalibrationSerializationService.GetCalibrationForCamera(identifier.VideoSourceIdentifier);
    }

    /// <summary>
    /// Gets <see cref="ViewCalibration"/> from database
    /// </summary>
    /// <exception cref="NotImplementedException">Thrown for an unknown view port</exception>
    private ViewCalibration? GetCalibrationFromDb(DataVisualViewIdentifier identifier)
    {
        // The clips come from the active take of the identifier's view port; a view port with no
        // take yields null and then a null calibration.
        var videoClips = identifier.ViewPort switch
        {
            ViewPort.A =>
                _playbackModel.ActivePlaybackTakeA.Value.Take?.Entity.Data.Video,
            ViewPort.B =>
                _playbackModel.ActivePlaybackTakeB.Value.Take?.Entity.Data.Video,
            _ => throw new NotImplementedException(),
        };
        // The clip is found by comparing its file path with the view's video source identifier.
        var videoClip = videoClips?.FirstOrDefault(f => f.VideoFilePath == identifier.VideoSourceIdentifier);
        if (videoClip == null)
        {
            return null;
        }
        var forceVectorCalibration = _repository.Do(ctx => ctx.GetForceVectorCalibration(videoClip.id));
        if (forceVectorCalibration == null)
        {
            return null;
        }
        // A stored database record always counts as calibrated, whatever its number of points.
        return new ViewCalibration
        {
            Origin = new PointF(forceVectorCalibration.OriginX, forceVectorCalibration.OriginY),
            Points = forceVectorCalibration.Points.Select(point => new PointF(point.PointX, point.PointY)).ToList(),
            LastUpdate = forceVectorCalibration.LastUpdate,
            IsCalibrated = true,
            VideoRotation = forceVectorCalibration.VideoRotation,
        };
    }

    /// <summary>
    /// Only switches these displays on; nothing in this model switches them off.
    /// </summary>
    private void SetForceVectorsAndPressureBars()
    {
        _forceVectorSettingsModel.SetShowForceVectors(true);
        _pressureDistributionSettingsModel.SetShowPressureDistribution(true);
    }

    #region Dispose
    /// <summary>
    /// Disposing the subscriptions group also ends the filtered view port lists and the state
    /// subscription created in the constructor.
    /// </summary>
    public void Dispose()
    {
        _calibrationProgressList?.Dispose();
        _calibrationStatusObs?.Dispose();
        _cds?.Dispose();
        _lastUpdate?.Dispose();
    }
    #endregion
}
