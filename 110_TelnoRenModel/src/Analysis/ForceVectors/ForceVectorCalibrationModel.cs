/*
 * Keeps force-vector calibration progress for two viewports, shows each viewport only the records
 * that fit the current system state and view mode, and saves the complete records. Saved records
 * go to the database during Playback or through the video source service during Capture. All
 * records live in one SourceList, and every change swaps a record for an edited copy instead of
 * changing it in place. Callers load records with Initialize, call Start, send clicks through
 * UpdateProgress, then call Finish to save or Cancel to drop out. GetCurrent reads the stored
 * calibration and refreshes the record's delete flag, and LastUpdate goes back to
 * DateTime.MinValue on every state change and on Initialize.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ForceVectors;
using MelraLin.Utils;
using MelraLin.Utils.Types;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Collect.Video;
using TelnoRen.Model.Commands.Persistence.DB;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.ForceVectors;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using MelraLin.Utils.Extensions;
using ForceVectorCalibration = MelraLin.MotionCatalyst.DomainModel.Analysis.ForceVectors.ForceVectorCalibration;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.Model.Analysis.ForceVectors
{
    public class ForceVectorCalibrationModel : IForceVectorCalibrationModel, IDisposable
    {
        private readonly ISystemStateModel _systemStateModel;
        private readonly VideoSourceManagementService _videoSourceService;
        private readonly IPlaybackModel _playbackModel;
        private readonly IDbRepository _repository; 
        /// <summary>
        /// Holds the subscriptions and the two viewport lists, so Dispose tears them all down
        /// together.
        /// </summary>
        private readonly CompositeDisposable _cds = new();
        /// <summary>
        /// Single store for every record of both viewports and both states; the viewport lists and
        /// CanSave are derived from it.
        /// </summary>
        private readonly SourceList<ForceVectorCalibrationProgress> _calibrationProgressList = new();
        /// <summary>
        /// DateTime.MinValue stands for "not set up"; IsSetUp is true for any other value.
        /// </summary>
        private readonly BehaviorSubject<DateTime> _lastUpdate = new(DateTime.MinValue);
        private readonly BehaviorSubject<CalibrationStatusEnum> _calibrationStatusObs = new(CalibrationStatusEnum.Idle);
        /// <summary>
        /// Starts as null and emits an identifier after each delete that gets past the state check.
        /// </summary>
        private readonly BehaviorSubject<ForceVectorIdentifier?> _lastCalibrationDeletedObs = new(null);

        public ForceVectorCalibrationModel(ISystemStateModel systemStateModel, IAnalysisViewModeModel analysisViewModeModel, VideoSourceManagementService videoSourceService,
           IPlaybackModel playbackModel, IDbRepository repository)
        {
            _repository = repository;
            _systemStateModel = systemStateModel;
            _videoSourceService = videoSourceService;
            _playbackModel = playbackModel;
            // A record shows in viewport A only while its identifier's State equals the current
            // system state. FilterOnObservableCopy checks each record again whenever the state
            // emits.
            CalibrationProgressViewPortA = _calibrationProgressList.Connect()
                .Filter(f => f.Identifier.ViewPort is ViewPort.A)
                .FilterOnObservableCopy(
                    calibration => systemStateModel.SystemStateObservable
                        .Select(state => state == calibration.Identifier.State))
                .Sort(SortExpressionComparer<ForceVectorCalibrationProgress>.Ascending(static t => t.SortIndex))
                .AsObservableList().AddTo(_cds);
            // The per-record predicate ignores the record itself, so B shows all its records only
            // in TwoAngle view during Playback; for example, the list is empty in Capture even in
            // TwoAngle view.
            CalibrationProgressViewPortB = _calibrationProgressList.Connect()
                 .Filter(f => f.Identifier.ViewPort is ViewPort.B)
                 .FilterOnObservableCopy((_) => analysisViewModeModel.AnalysisViewMode
                     .CombineLatest(systemStateModel.SystemStateObservable,
                         (viewMode, state) => viewMode == ViewMode.TwoAngle && state is SystemStateEnum.Playback))
                 .Sort(SortExpressionComparer<ForceVectorCalibrationProgress>.Ascending(static t => t.SortIndex))
                 .AsObservableList().AddTo(_cds);
            // Looks at every record in the store, whatever its viewport or state: three points
            // give false, and exactly four give true.
            CanSave = _calibrationProgressList.Connect().ToCollection().Select(w =>
                 w.Any(a => a.Points.Count == ClicksNeededForCalibration));

            IsSetUp = _lastUpdate.Select(update => update != DateTime.MinValue);

            // Going to Idle only resets the status and saves nothing.
            systemStateModel.SystemStateObservable.Where(state => state == SystemStateEnum.Idle)
                .Subscribe(_ => Cancel()).AddTo(_cds);
            systemStateModel.SystemStateObservable.Subscribe(_ => _lastUpdate.OnNext(DateTime.MinValue)).AddTo(_cds);
        }

        /// <summary>
        /// The point count must match exactly; records with fewer or more points are neither
        /// saveable nor saved.
        /// </summary>
        public int ClicksNeededForCalibration => 4;
        public IObservable<CalibrationStatusEnum> CalibrationStatus => _calibrationStatusObs;
        public IObservableList<ForceVectorCalibrationProgress> CalibrationProgressViewPortA { get; }
        public IObservableList<ForceVectorCalibrationProgress> CalibrationProgressViewPortB { get; }
        public IObservable<bool> CanSave { get; }
        public IObservable<bool> IsSetUp { get; }
        public IObservable<DateTime> LastUpdate => _lastUpdate;
        public IObservable<ForceVectorIdentifier?> LastCalibrationDeleted => _lastCalibrationDeletedObs;

        public void Initialize(ViewPort viewPort, SystemStateEnum state, IEnumerable<ForceVectorCalibrationProgress> calibration)
        {
            // Reset first so IsSetUp stays false until a save or a stored calibration sets a newer
            // time.
            _lastUpdate.OnNext(DateTime.MinValue);
            _calibrationProgressList.Edit(items =>
            {
                // Only records for this viewport and state are removed, and the others are kept;
                // incoming records are added as they come, without checking for duplicates.
                var toRemove = _calibrationProgressList.Items.Where(w => w.Identifier.ViewPort == viewPort && w.Identifier.State == state);
                items.RemoveMany(toRemove);
                items.AddRange(calibration);
            });
        }

        public void Start()
        {
            _calibrationStatusObs.OnNext(CalibrationStatusEnum.Running);
        }

        public void Finish()
        {
            // Saving comes first; in any state other than Playback or Capture, Persist throws and
            // the status is not set to Idle.
            Persist();
            _calibrationStatusObs.OnNext(CalibrationStatusEnum.Idle);
        }

        public void Cancel()
        {
            _calibrationStatusObs.OnNext(CalibrationStatusEnum.Idle);
        }

        public void Delete(ForceVectorIdentifier identifier)
        {
            // Branches on the current system state; in any other state it returns before touching
            // the list or emitting.
            switch (_systemStateModel.SystemState)
            {
                case SystemStateEnum.Playback:
                    DeletePlayback(identifier);
                    break;
                case SystemStateEnum.Capture:
                    DeleteCapture(identifier);
                    break;
                default:
                    return;
            }

            // If the identifier is not in the list, the stored data is still deleted and the
            // identifier is still emitted.
            _calibrationProgressList.Edit(calibration =>
            {
                var item = calibration.FirstOrDefault(f => f.Identifier == identifier);
                if (item == null)
                {
                    return;
                }

                calibration.Remove(item);
                // The replacement goes to the end of the list; the viewport lists re-sort by
                // SortIndex.
                calibration.Add(item with { CanDelete = false });
            });

            _lastCalibrationDeletedObs.OnNext(identifier);
        }

        private void DeletePlayback(ForceVectorIdentifier identifier)
        {
            _repository.Do(db =>
            {
                db.DeleteForceVectorCalibration(identifier);
            }, SessionFlushAction.Flush, SqliteTransactionLevel.Deferred);
        }

        private void DeleteCapture(ForceVectorIdentifier identifier)
        {
            _videoSourceService.DeleteForceVectorsCalibration(identifier);
        }

        private void Persist()
        {
            // Chosen by the current system state, not by each record's state.
            var (update, lastUpdate) = _systemStateModel.SystemState switch
            {
                SystemStateEnum.Playback => PersistPlayback(),
                SystemStateEnum.Capture => PersistCapture(),
                _ => throw new NotImplementedException()
            };
            
            // This sequence is lazy, so it is only enumerated inside UpdateDeleteStatus.
            var updatedIdentifiers = update.Select(s => s.Identifier);
            UpdateDeleteStatus(updatedIdentifiers);

            _lastUpdate.OnNext(lastUpdate);
        }

        private (List<ForceVectorCalibrationProgress> queued, DateTime lastUpdate) PersistCapture()
        {
            // One timestamp is shared by every saved record and by the emitted LastUpdate.
            var lastUpdate = DateTime.Now;
            // Draws from the whole store, both viewports, whether visible or not; the stamped
            // copies go to the service, and the list keeps the unstamped originals.
            var queued = _calibrationProgressList.Items
                .Where(w => w.Identifier.State == SystemStateEnum.Capture && w.Points.Count == ClicksNeededForCalibration)
                .Select(progress => progress with { LastUpdate = lastUpdate }).ToList();
            _videoSourceService.UpdateForceVectorsCalibration(queued);
            return (queued, lastUpdate);
        }

        private (List<ForceVectorCalibrationProgress>? queued, DateTime lastUpdate) PersistPlayback()
        {
            var lastUpdate = DateTime.Now;
            List<ForceVectorCalibrationProgress>? updatedCalibrations = null;
            _repository.Do(db =>
            {
                // Draws only from the two viewport lists, so only records visible right now are
                // saved; Union drops a record that appears in both lists.
                updatedCalibrations = CalibrationProgressViewPortA.Items.Union(CalibrationProgressViewPortB.Items)
                    .Where(w => w.Identifier.State == SystemStateEnum.Playback &&
                                w.Points.Count == ClicksNeededForCalibration).ToList();
                foreach (var calibration in updatedCalibrations)
                {
                    // Entries are matched by video source identifier, and their stored points are
                    // cleared and replaced rather than merged.
                    db.UpdateForceVectorCalibration(calibration.Identifier.VideoSourceIdentifier, item =>
                    {
                        item.OriginX = calibration.Origin.X;
                        item.OriginY = calibration.Origin.Y;
                        item.LastUpdate = lastUpdate;
                        item.Points.Clear();
                        item.Points.AddAll(calibration.Points.Select(point => new ForceVectorCalibrationPoint(point)).ToList());
                    });
                }
            }, SessionFlushAction.Flush, SqliteTransactionLevel.Deferred);
            return (updatedCalibrations, lastUpdate);
        }

        /// <summary>
        /// Marks each saved record as deletable; identifiers no longer in the list are skipped.
        /// </summary>
        private void UpdateDeleteStatus(IEnumerable<ForceVectorIdentifier> identifiers)
        {
            _calibrationProgressList.Edit(calibration =>
            {
                foreach (var identifier in identifiers)
                {
                    var queued = _calibrationProgressList.Items.FirstOrDefault(w =>
                        w.Identifier == identifier);
                    if (queued != null)
                    {
                        calibration.Remove(queued);
                        calibration.Add(queued with { CanDelete = true });
                    }
                }
            });
        }

        /// <summary>
        /// CanDelete becomes true only when a stored calibration exists with exactly four points;
        /// null gives false, and an unknown identifier changes nothing.
        /// </summary>
        private void UpdateDeleteStatus(ForceVectorIdentifier identifier, ForceVectorCalibration? current)
        {
            _calibrationProgressList.Edit(calibration =>
            {
                var existing = _calibrationProgressList.Items.FirstOrDefault(w => w.Identifier == identifier);
                if (existing == null)
                {
                    return;
                }

                calibration.Remove(existing);
                calibration.Add(existing with
                {
                    CanDelete = current is not null && current.Points.Count == ClicksNeededForCalibration
                });
            });
        }

        /// <summary>
        /// An unknown identifier is ignored. The point count is not checked here, so a fifth click
        /// is stored but leaves the record unsaveable.
        /// </summary>
        public void UpdateProgress(ForceVectorIdentifier identifier, IEnumerable<PointF> points, PointF origin)
        {
            var existing =
                _calibrationProgressList.Items.FirstOrDefault(w => w.Identifier == identifier);
            if (existing == null)
            {
                return;
            }

            _calibrationProgressList.Edit(calibration =>
            {
                calibration.Remove(existing);
                calibration.Add(existing with { Points = points.ToList(), Origin = origin });
            });
        }

        /// <summary>
        /// Branches on the identifier's own state, unlike Persist; any other state yields null,
        /// which also sets CanDelete to false.
        /// </summary>
        public ForceVectorCalibration? GetCurrent(ForceVectorIdentifier identifier)
        {
            var current = identifier.State switch
            {
                SystemStateEnum.Capture => GetCurrentCapture(identifier),
                SystemStateEnum.Playback => GetCurrentPlayback(identifier),
                _ => null
            };

            UpdateDeleteStatus(identifier, current);

            return current;
        }

        private ForceVectorCalibration? GetCurrentCapture(ForceVectorIdentifier identifier)
        {
            var video = _videoSourceService.VideoSources.Items.FirstOrDefault(f =>
                f.Identifier == identifier.VideoSourceIdentifier);
            var calibration = video?.ForceVectorCalibration;

            if (calibration == null)
            {
                return null;
            }

            // Only moves LastUpdate forward. After a reset to MinValue, the first stored
            // calibration found sets it and makes IsSetUp true, while an older one leaves it as it
            // is.
            if (_lastUpdate.Value < calibration.LastUpdate)
            {
                _lastUpdate.OnNext(calibration.LastUpdate);
            }

            return calibration;
        }

        private ForceVectorCalibration? GetCurrentPlayback(ForceVectorIdentifier identifier)
        {
            // Uses the active take for the viewport; with no take, the result is null and the
            // method returns null.
            var fullVideoClips = identifier.ViewPort switch
            {
                ViewPort.A => _playbackModel.ActivePlaybackTakeA.Value.Take?.Entity.Data.Video,
                ViewPort.B => _playbackModel.ActivePlaybackTakeB.Value.Take?.Entity.Data.Video,
                _ => throw new NotImplementedException()
            };
            // The clip is matched by comparing its VideoFilePath with the identifier's
            // VideoSourceIdentifier.
            var calibration = fullVideoClips
                ?.FirstOrDefault(f => f.VideoFilePath == identifier.VideoSourceIdentifier)
                ?.ForceVectorCalibration;

            if (calibration == null)
            {
                return null;
            }

            if (_lastUpdate.Value < calibration.LastUpdate)
            {
                _lastUpdate.OnNext(calibration.LastUpdate);
            }

            // Turns the stored entity into the domain type; IsCalibrated is set to true whatever
            // the number of points.
            return new ()
            {
                Origin = new(calibration.OriginX, calibration.OriginY),
                Points = calibration.Points.Select(point => new PointF(point.PointX, point.PointY)).ToList(),
                LastUpdate = calibration.LastUpdate,
                IsCalibrated = true
            };
        }


        /// <summary>
        /// Disposing _cds also disposes the two viewport lists and the state subscriptions.
        /// </summary>
        public void Dispose()
        {
            _calibrationProgressList?.Dispose();
            _calibrationStatusObs?.Dispose();
            _lastCalibrationDeletedObs?.Dispose();
            _cds?.Dispose();
            _lastUpdate?.Dispose();
        }
    }
}
