/*
 * View model behind the motion capture settings panel: it shows per-camera motion capture video
 * sources, reports loading and initialization-error state, and runs motion capture processing for
 * the take open in a chosen viewport. Live capture sources and the playback take's sources are
 * each bound to their own read-only collection, and the system state decides which one is exposed
 * as VideoSources. Per-camera flags are merged by combining the latest value of every camera's
 * observable. UpdateMocapStatus sets _mocapStage, which ProcessMotionCapture reads. _cts is shared
 * between the process and cancel commands, so cancelling affects only the most recent run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.WPF.VM;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Entities.Wrappers;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using MelraLin.Video.ML.Helpers;
using MelraLin.Video.ML.Model.Parameters;
using MelraLin.Video.ML.MotionCapture;
using MelraLin.Video.ML.MotionCapture.Model;
using MelraLin.Video.ML.PersonPose.DetectSkippingStrategies;
using MelraLin.Video.ML.PersonPose;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture
{
	#region Class Definition

	public sealed class MotionCaptureSettingsVM : ReactiveUI.ReactiveObject, IMotionCaptureSettingsVM
	{
		#region Constants

		/// <summary>
		/// Title and message for the blocking task registered with the work model while processing
		/// runs.
		/// </summary>
		private const string ProcessingTitle = "Motion Capture in progress";

		private const string ProcessingMessage =
			"Motion Capture is still being processed for this recording. Do you want to abort the process and continue?";

		#endregion // Constants


		#region Attributes

		/// <summary>
		/// Makes Dispose run only once; later calls return immediately.
		/// </summary>
		private bool _isDisposed;

		private readonly IMotionCaptureSettingsModel _motionCaptureSettingsModel;
		private readonly IPlaybackModel _playbackModel;
		private readonly IWorkModel _workModel;
		private readonly IDbRepository _dbRepository;
		private readonly ICollectAnalyticsFactory _collectAnalyticsFactory;

		/// <summary>
		/// Collects the constructor's subscriptions; Dispose releases them before the individual
		/// property helpers.
		/// </summary>
		private readonly DisposableGroup _cds = new();

		private readonly ObservableAsPropertyHelper<bool> _isMocapButtonEnabledProp;
		private readonly ObservableAsPropertyHelper<bool> _isMocapButtonVisibleProp;
		private readonly ObservableAsPropertyHelper<bool> _isMotionCaptureToggleCheckedProp;
		private readonly ObservableAsPropertyHelper<double> _progressProp;
		private readonly ObservableAsPropertyHelper<bool> _hasTakeOpenInViewPortBProp;
		private readonly ObservableAsPropertyHelper<bool> _isMotionCaptureToggleEnabledProp;
		private readonly DelegateCommand _processMotionCaptureCommand;
		private readonly DelegateCommand _cancelMocapProcessingCommand;
		private readonly DelegateCommand _closePopupCommand;
		/// <summary>
		/// Starts at 0 and holds the last progress value reported by the processing call through
		/// ToProgress; Progress reads it.
		/// </summary>
		private readonly BehaviorSubject<double> _progress = new BehaviorSubject<double>(0);
		/// <summary>
		/// Replaced on every processing run; the previous source is disposed first, so
		/// CancelMocapProcessing always targets the latest run.
		/// </summary>
		CancellationTokenSource? _cts;
		/// <summary>
		/// Written by UpdateMocapStatus from the take in ViewPortToProcess and read once at the
		/// start of ProcessMotionCapture for analytics; it stays ProcessedMocap until a take with
		/// mocap data is seen.
		/// </summary>
		private MotionCaptureStageEnum _mocapStage = MotionCaptureStageEnum.ProcessedMocap;

		private readonly IMotionCaptureTakeCaptureModel _motionCaptureTakeCaptureModel;
		
		private readonly ObservableAsPropertyHelper<bool> _isLoadingObs;
		private readonly ObservableAsPropertyHelper<bool> _isLongLoadingObs;
		private readonly ObservableAsPropertyHelper<bool> _isTakeModelLoadingObs;
		private readonly ObservableAsPropertyHelper<IList < string >> _initializationErrorObs;
		private readonly ObservableAsPropertyHelper<bool> _hasInitializationErrorObs;
		
		/// <summary>
		/// Playback camera view models, replaced wholesale by UpdateVideoSourcesPlayback each time
		/// the active takes or the target viewport change.
		/// </summary>
		private readonly SourceList<IMotionCaptureVideoSourceVM> _videoSourcesPlaybackSourceList = new();

		#endregion // Attributes


		#region Properties & Indexers

		public bool IsLoading => _isLoadingObs.Value;
		public bool IsLongLoading => _isLongLoadingObs.Value;
		public bool IsTakeModelLoading => _isTakeModelLoadingObs.Value;
		public IList<string> InitializationErrors => _initializationErrorObs.Value;
		public bool HasInitializationError => _hasInitializationErrorObs.Value;

		/// <summary>
		/// Points to either the live or the playback bound collection; because it is not
		/// [Reactive], the state subscription raises PropertyChanged itself after swapping it.
		/// </summary>
		public ReadOnlyObservableCollection<IMotionCaptureVideoSourceVM> VideoSources
		{
			get;
			private set;
		}

		[Reactive]
		public bool IsInPlayback
		{
			get;
			private set;
		}

		/// <summary>
		/// Indicates if the motion capture process is currently running.
		/// </summary>
		[Reactive]
		public bool IsProcessing
		{
			get;
			private set;
		}

		/// <summary>
		/// Text displayed on the mocap button, e.g. "Process Mocap" or "Reprocess Mocap".
		/// </summary>
		[Reactive]
		public string MocapStatusText
		{
			get;
			private set;
		}

		/// <summary>
		/// Indicates if at least one camera in the current take is missing lens intrinsics calibration.
		/// </summary>
		[Reactive]
		public bool IsMissingCameraCalibration
		{
			get;
			private set;
		}

		/// <summary>
		/// Drives both the status shown (via UpdateMocapStatus) and which take is processed; values
		/// other than A or B make processing throw ArgumentOutOfRangeException.
		/// </summary>
		[Reactive]
		public ViewPort ViewPortToProcess
		{
			get;
			set;
		}

		[Reactive]
		public bool IsErrorPopupToggleChecked
		{
			get;
			set;
		}

		[Reactive]
		public bool IsCameraListVisiblePlayback
		{
			get;
			set;
		}

		public ICommand ProcessMocapCommand => _processMotionCaptureCommand;
		public ICommand CancelMocapProcessingCommand => _cancelMocapProcessingCommand;
		public ICommand ClosePopupCommand => _closePopupCommand;

		public bool IsMocapButtonEnabled => _isMocapButtonEnabledProp.Value;

		public bool IsMocapButtonVisible => _isMocapButtonVisibleProp.Value;

		public double Progress => _progressProp.Value;

		public bool HasTakeOpenInViewPortB => _hasTakeOpenInViewPortBProp.Value;

		public bool IsMotionCaptureToggleEnabled => _isMotionCaptureToggleEnabledProp.Value;

		/// <summary>
		/// The setter stores nothing locally: it forwards the choice to the model, and the getter
		/// reflects it back through IsMocapAvailableAndChecked, so the value shown is whatever the
		/// model then reports.
		/// </summary>
		public bool IsMotionCaptureToggleChecked
		{
			get => _isMotionCaptureToggleCheckedProp.Value;
			set
			{
				_motionCaptureSettingsModel.SetShowMotionCaptureInSettings(value, IsInPlayback);
				this.RaisePropertyChanged();
			}
		}

		#endregion


		#region Constructor, Destructor

		public MotionCaptureSettingsVM(
			IMotionCaptureSettingsModel motionCaptureSettingsModel,
			IMotionCaptureTakeCaptureModel motionCaptureTakeCaptureModel,
			ISystemStateModel systemStateModel,
			IPlaybackModel playbackModel,
			IToastVM toastVm,
			IWorkModel workModel,
			ICaptureModel captureModel,
			ISchedulers schedulers,
			IDbRepository dbRepository,
			ICollectAnalyticsFactory collectAnalyticsFactory)
		{
			_motionCaptureSettingsModel = motionCaptureSettingsModel;
			_motionCaptureTakeCaptureModel = motionCaptureTakeCaptureModel;
			_playbackModel = playbackModel;
			_workModel = workModel;
			_dbRepository = dbRepository;
			_collectAnalyticsFactory = collectAnalyticsFactory;
			// Initial label, kept until an active take is seen in the target viewport.
			MocapStatusText = "Process Mocap";
			_progressProp = _progress.ToProperty(this, v => v.Progress);
			// IsProcessing is set inside the try and cleared in finally, so it resets after
			// success, cancellation or failure; cancellation is caught first so it gets its own
			// toast instead of the failure one.
			_processMotionCaptureCommand = new DelegateCommand(async () =>
			{
				try
				{
					IsProcessing = true;
					await ProcessMotionCapture().ConfigureAwait(false);
					toastVm.ShowToast("Motion Capture processing complete");
				}
				catch (OperationCanceledException)
				{
					MotionCatalyst.Logging.Log.VM.Debug("Motion capture processing canceled");
					toastVm.ShowToast("Motion Capture processing canceled");
				}
				catch (Exception ex)
				{
					MotionCatalyst.Logging.Log.VM.Error(ex, "Failed to process motion capture");
					toastVm.ShowToast("Motion Capture processing failed");
				}
				finally
				{
					IsProcessing = false;
				}
			});
			_cancelMocapProcessingCommand = new DelegateCommand(CancelMocapProcessing);
			_closePopupCommand = new DelegateCommand(ClosePopup);

			_isMocapButtonEnabledProp = motionCaptureSettingsModel.IsMocapButtonEnabled.ToProperty(
					this, vm => vm.IsMocapButtonEnabled);

			_isMocapButtonVisibleProp = motionCaptureSettingsModel.IsFeatureFlagEnabled.ToProperty(
					this, vm => vm.IsMocapButtonVisible);

			_hasTakeOpenInViewPortBProp = playbackModel.ActivePlaybackTakeB
				.Select(v => v.Take != null)
				.ToProperty(this, vm => vm.HasTakeOpenInViewPortB);
			// Re-evaluates status whenever the active takes or the target viewport change; it runs
			// on the UI dispatcher because UpdateMocapStatus sets bound properties and edits the
			// playback source list.
			playbackModel.ActivePlaybackTakes
				.CombineLatest(this.WhenAnyValue(vm => vm.ViewPortToProcess), (takes, viewPort) => (takes, viewPort))
				.ObserveOn(schedulers.UiDispatcher)
				.SubCatchLog(res => UpdateMocapStatus(res.takes, res.viewPort))
				.AddTo(_cds);
			// Only video capture sources pass this filter, which is what makes the casts in the
			// Transforms below valid.
			var video = captureModel.CaptureSources.Connect()
				.Filter(v => v is ICaptureModelSourceVideo);
			
			// Each camera's IsLoading stream is gathered into a collection and combined; Switch
			// drops the old combination when cameras are added or removed. The result is true if
			// any camera is loading, e.g. values (false, true) give true. CombineLatest emits only
			// after every camera has produced a value.
			_isLoadingObs = video
				.Transform(v => ((ICaptureModelSourceVideo)v).MotionCaptureLiveModel.IsLoading)
				.ToCollection()
				.Select(observables => observables.CombineLatest())
				.Switch()
				.Select(values => values.Any(v => v))
				.ToProperty(this, vm => vm.IsLoading)
				.AddTo(_cds);
			
			// Same combination as IsLoading but for the long-loading flag, with change sets
			// observed on the default scheduler first.
			_isLongLoadingObs = video
				.ObserveOn(schedulers.Default)
				.Transform(v => ((ICaptureModelSourceVideo)v).MotionCaptureLiveModel.IsLongLoading)
				.ToCollection()
				.Select(observables => observables.CombineLatest())
				.Switch()
				.Select(values => values.Any(v => v))
				.ToProperty(this, vm => vm.IsLongLoading)
				.AddTo(_cds);

			// Null entries mean a camera has no error; messages are de-duplicated, so two cameras
			// failing with the same message yield one list entry.
			_initializationErrorObs = video
				.Transform(v => ((ICaptureModelSourceVideo)v).MotionCaptureLiveModel.InitializationError)
				.ToCollection()
				.Select(observables => observables.CombineLatest())
				.Switch()
				.Select(
					list => list
						.Where(ex => ex != null)
						.Select(ex => ex!.Message)
						.Distinct()
						.ToList()
				)
				.ToProperty(this, vm => vm.InitializationErrors)
				.AddTo(_cds);

			// Pushes a has-errors flag to the model, with WhereNotNull skipping the helper's
			// initial null; HasInitializationError is then read back from the model rather than
			// derived here.
			this.WhenAnyValue(vm => vm.InitializationErrors)
				.WhereNotNull()
				.Select(exceptions => exceptions.Any())
			.SubCatchLog(motionCaptureSettingsModel.SetHasInitializationError)
				.AddTo(_cds);

			_hasInitializationErrorObs = motionCaptureSettingsModel.HasInitializationError
				.ToProperty(this, vm => vm.HasInitializationError);

			_isTakeModelLoadingObs = motionCaptureTakeCaptureModel.IsLoading
				.ToProperty(this, vm => vm.IsTakeModelLoading)
				.AddTo(_cds);

			// Each live camera VM is rebuilt when its lens-correction Enabled setting or camera
			// angle changes (the true flag on Transform).
			video
				.ObserveOn(schedulers.UiDispatcher)
				.Transform(v => ((ICaptureModelSourceVideo)v).VideoDevice.VideoSource)
				.AutoRefresh(v => v.SettingsCommon.LensIntrinsicsCorrectFilterSettings.Enabled)
				.AutoRefresh(v => v.CameraAngle)
				.Transform(v => (IMotionCaptureVideoSourceVM)new MotionCaptureVideoSourceVM(v, dbRepository), true)
				.Bind(out var videoSourcesLive)
				.SubCatchLog()
				.AddTo(_cds);

			// Exposes the playback list as a bound read-only collection for the state switch
			// below.
			_videoSourcesPlaybackSourceList.Connect()
				.Bind(out var videoSourcesPlayback)
				.SubCatchLog()
				.AddTo(_cds);

			// Playback state selects the playback collection; every other state selects the live
			// one.
			systemStateModel.SystemStateObservable.Subscribe(v =>
				{
					var inPlayback = v == SystemStateEnum.Playback;
					IsInPlayback = inPlayback;
					VideoSources = inPlayback ? videoSourcesPlayback : videoSourcesLive;
					this.RaisePropertyChanged(nameof(VideoSources));
				})
				.AddTo(_cds);

			_isMotionCaptureToggleEnabledProp = motionCaptureSettingsModel.IsMocapAvailable.ToProperty(
					this, vm => vm.IsMotionCaptureToggleEnabled);

			_isMotionCaptureToggleCheckedProp = motionCaptureSettingsModel.IsMocapAvailableAndChecked.ToProperty(
					this, x => x.IsMotionCaptureToggleChecked);
		}

		/// <summary>
		/// Closes the error popup by unchecking its toggle.
		/// </summary>
		private void ClosePopup()
		{
			IsErrorPopupToggleChecked = false;
		}

		/// <summary>
		/// The first flag looks at active takes in every viewport; the rest concerns only the take
		/// in the given viewport. Example: a take with 2 mocap entries yields "Reprocess Mocap",
		/// stage ReprocessMocap, camera list shown and calibration warning off. With no take in the
		/// viewport the playback list is cleared and text, stage and flags keep their previous
		/// values.
		/// </summary>
		private void UpdateMocapStatus(
			IList<PlaybackModelTakeEntry> activeTakes,
			ViewPort viewPort)
		{
			_motionCaptureSettingsModel.SetHasOpenTakeWithMocap(
				activeTakes.Any(take => take.Take?.DataFromFiles.MotionCaptureDataList?.Count > 0));

			PlaybackModelTakeEntry? take = activeTakes.FirstOrDefault(take => take.ViewPort == viewPort);
			UpdateVideoSourcesPlayback(take?.Take, viewPort);

			if (take?.Take == null)
			{
				return;
			}

			var hasMocapData = take.Value.Take.DataFromFiles.MotionCaptureDataList?.Count > 0;
			MocapStatusText = hasMocapData ? "Reprocess Mocap" : "Process Mocap";
			_mocapStage = hasMocapData ? MotionCaptureStageEnum.ReprocessMocap : MotionCaptureStageEnum.ProcessedMocap;
			IsCameraListVisiblePlayback = hasMocapData;

			// A missing-calibration warning is raised only when the take has no mocap data yet and
			// at least one clip lacks lens intrinsics correction.
			var missingCal = take?.Take?.Entity.Data.Video.Any(clip => clip.LensIntrinsicsCorrection == null) ?? true;
			IsMissingCameraCalibration = !hasMocapData && missingCal;
		}

		/// <summary>
		/// Clears the list when no take is open; otherwise builds one view model per playback
		/// source of the viewport. Edit applies the clear and add as a single batch, so bound views
		/// see one change.
		/// </summary>
		private void UpdateVideoSourcesPlayback(ITakeWithData? take, ViewPort viewPort)
		{
			if (take == null)
			{
				_videoSourcesPlaybackSourceList.Clear();
				return;
			}

			var sources = _playbackModel.GetVideoSources(viewPort).Values.Select(source =>
				new MotionCaptureVideoSourceVM(source, _dbRepository) as IMotionCaptureVideoSourceVM).ToList();
			_videoSourcesPlaybackSourceList.Edit(list =>
			{
				list.Clear();
				list.AddRange(sources);
			});
		}

		#endregion

		#region Private Methods

#nullable enable
		/// <summary>
		/// Registering the blocking task with _cts lets the work model abort the run through the
		/// same token. If the viewport has no take, the method returns without work and the command
		/// still reports completion.
		/// </summary>
		private async Task ProcessMotionCapture()
        {
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            var analytics = _collectAnalyticsFactory.CreateForAnalysis();
            using (_workModel.RegisterBlockingTask(ProcessingTitle, ProcessingMessage, _cts))
            {
                PlaybackModelTakeEntry? takeToProcess = ViewPortToProcess switch
                {
                    ViewPort.A => _playbackModel.ActivePlaybackTakeA.Value,
                    ViewPort.B => _playbackModel.ActivePlaybackTakeB.Value,
                    _ => throw new ArgumentOutOfRangeException()
                };

                if (takeToProcess?.Take == null)
                {
                    return;
                }

                // Copied before any await because reopening the take triggers UpdateMocapStatus,
                // which would switch the stage to ReprocessMocap once new data exists.
                var mocapStage = _mocapStage;

                try
                {
					// Detection runs on every frame, person selection follows the take's activity,
					// and both confidence thresholds are the model's current values at the moment
					// processing starts.
					var detectionStrategy = new EveryFrameDetectionStrategy();
					var config = new PersonPoseDetectConfig(
						detectionSkippingStrategy: detectionStrategy,
						personSelectionStrategy: takeToProcess.Value.Take.Entity.Activity.ToSelectionStrategy(),
						_motionCaptureSettingsModel.DetectionConfidenceThreshold.Value,
						_motionCaptureSettingsModel.JointConfidenceThreshold.Value);

                    await _motionCaptureTakeCaptureModel.ProcessMotionCapture(
                            take: takeToProcess.Value.Take,
							config,
							_progress.ToProgress(),
							_cts.Token)
                        .ConfigureAwait(false);
                        // Close and reopen take to reload video sources, producing new `DataFromFiles`
                    await _workModel.OpenTakeAsync(ViewPortToProcess, takeToProcess.Value.Take.id, closeIfOpen: true);
                    
					// After the reopen, turns mocap display on in playback only if the model now
					// reports an open take with mocap data.
					if (_motionCaptureSettingsModel.HasOpenTakeWithMocapData.Value)
					{
						_motionCaptureSettingsModel.SetShowMotionCaptureInSettings(true, true);
					}

					// mocapStage was taken before processing started, so a take that
					// already had mocap data is reported as a reprocess.
					await analytics.CollectMocapAsync(takeToProcess.Value.Take.Entity, mocapStage,
						CollectStatusEnum.Success).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation and failure are recorded with their own status and then
                    // rethrown so the command can show the matching toast.
                    await analytics.CollectMocapAsync(takeToProcess.Value.Take.Entity, mocapStage,
                        CollectStatusEnum.Canceled).ConfigureAwait(false);
                    throw;
                }
                catch (Exception)
                {
                    await analytics.CollectMocapAsync(takeToProcess.Value.Take.Entity, mocapStage,
                        CollectStatusEnum.Failure).ConfigureAwait(false);
                    throw;
                }
            }
        }

		/// <summary>
		/// Does nothing before the first run; otherwise it signals the token of the latest run.
		/// </summary>
		private void CancelMocapProcessing()
		{
			_cts?.Cancel();
		}

#nullable disable

		#endregion // Private Methods


		#region IDisposable Support

		/// <summary>
		/// _isDisposed is set in finally, so even if one disposal throws, the instance counts as
		/// disposed and a second call returns early.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed) return;

			try
			{
				_cds.Dispose();
				_cts?.Dispose();
				_isMocapButtonEnabledProp.Dispose();
				_isMocapButtonVisibleProp.Dispose();
				_isMotionCaptureToggleCheckedProp.Dispose();
				_progress.Dispose();
				_progressProp.Dispose();
				_hasTakeOpenInViewPortBProp.Dispose();
				_isMotionCaptureToggleEnabledProp.Dispose();
				_isLoadingObs.Dispose();
				_isLongLoadingObs.Dispose();
				_isTakeModelLoadingObs.Dispose();
				_initializationErrorObs.Dispose();
				_hasInitializationErrorObs.Dispose();
				_videoSourcesPlaybackSourceList.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		#endregion
	}

	#endregion // Class Definition
}
