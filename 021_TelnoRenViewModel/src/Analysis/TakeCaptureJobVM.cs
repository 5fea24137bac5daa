/*
 * Shows one take's capture job to the UI. It turns the job's state stream and its gather and
 * serialize progress into bindable properties, and it wraps each data source in a child view
 * model. When the state reaches Saved, CompleteCapture keeps the take, picks a thumbnail from its
 * videos sorted by angle, and carries out any open or delete request that was made earlier. The
 * open and delete commands first end the replay on the serialize model. If the take is not saved
 * yet, they store the request in _takeAction for CompleteCapture to perform. Dispose releases the
 * property helpers, subscriptions, the playback VM and the child VMs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Capture;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Helpers;
using TelnoRen.ViewModel.Interfaces;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;

namespace TelnoRen.ViewModel.Analysis
{
	public sealed class TakeCaptureJobVM : ReactiveObject, ITakeCaptureVM, IDisposable
	{
		/// <summary>
		/// Lock taken by DeleteTake around its check and its delete or deferral.
		/// </summary>
		private readonly System.Threading.Lock _syncRoot = new();
		private readonly IDbRepository _dbRepository;
		private readonly IActiveCaptureModel _activeCaptureModel;
		private readonly ISettingsModel _settingsModel;
		private readonly ITakeCaptureJob _takeCaptureJob;
		private readonly IWorkModel _workModel;
		private bool _cancelCaptureButtonIsEnabled;
		private ICommand? _cancelCommand;
		private readonly ObservableAsPropertyHelper<bool> _canPlaybackProp;
		private ICommand? _deleteTakeCommand;
		private bool _isDisposed;
		private bool _isFailed;
		private readonly ObservableAsPropertyHelper<bool> _isSavingCompleteProp;
		/// <summary>
		/// Action requested before the take is saved; CompleteCapture performs it once _take is
		/// set.
		/// </summary>
		enum TakeActionEnum
		{
			None,
			Open,
			Delete
		}

		/// <summary>
		/// Stays None unless OpenTake or DeleteTake runs while _take is still null.
		/// </summary>
		private TakeActionEnum _takeAction = TakeActionEnum.None;

		private ICommand? _keepTakeCommand;
		private ICommand? _openTakeCommand;
		private readonly PlaybackVM _playbackVM;
		private string? _polaroidImageSource;
		private RatingEnum _rating;
		/// <summary>
		/// Starts empty; the constructor adds the state and session-mode subscriptions, and Dispose
		/// releases them together.
		/// </summary>
		private readonly TelnoRen.Utilities.DisposableGroup _subscriptions = new(System.Array.Empty<IDisposable>());
		private readonly ReactiveUI.ObservableAsPropertyHelper<double> _serializeProgress;

		private readonly ObservableAsPropertyHelper<double> _gatherProgress;

		private readonly ObservableAsPropertyHelper<bool> _showPlaybackProp;
		private string _state;
		private Take? _take;
		/// <summary>
		/// Latest session mode from the work model, read when SaveScoFinished decides whether
		/// actions are shown; null until the first value arrives.
		/// </summary>
		private SessionModeEnum? _sessionMode;
		private readonly ReadOnlyObservableCollection<ITakeDataSourceCaptureVM> _captureSourcesVMsReadonly;
		private readonly IActiveStudentService _activeStudentService;
		private readonly IReadOnlyList<TakeDataSourceCaptureVM> _captureSourcesVMs;
		private readonly ObservableAsPropertyHelper<string> _infoMessagesProp;
		private readonly ObservableAsPropertyHelper<bool> _hasInfoMessagesProp;

		public TakeCaptureJobVM(
			ITakeCaptureJob takeCaptureJob,
			IActiveCaptureModel activeCaptureModel,
			IWorkModel workModel,
			IActiveStudentService activeStudentService,
			ISettingsModel settingsModel,
			IDbRepository dbRepository,
			InstantReplaySettings instantReplaySettings)
		{
			_dbRepository = dbRepository ?? throw new ArgumentNullException(nameof(dbRepository));
			_takeCaptureJob = takeCaptureJob ?? throw new ArgumentNullException(nameof(takeCaptureJob));
			_activeCaptureModel = activeCaptureModel ?? throw new ArgumentNullException(nameof(activeCaptureModel));
			_workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
			_activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
			_settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));

			_gatherProgress =
				takeCaptureJob
					.TakeGatherModel
					.GatherProgress
					.ToProperty(this, x => x.GatherBufferProgress);
			_serializeProgress = takeCaptureJob.TakeGatherModel.SerializeProgress.ToProperty(this, x => x.SerializeProgress);
			// Saving counts as complete once serialize progress reaches 1.0: for example 0.99
			// gives false and 1.0 gives true.
			_isSavingCompleteProp =
				takeCaptureJob
					.TakeGatherModel
					.SerializeProgress
					.Select(v => v >= 1.0)
					.ToProperty(this, x => x.IsSavingComplete);
			// One child VM per data source, built once; the wrapped ObservableCollection is held
			// nowhere else, so its contents stay as built.
			_captureSourcesVMs =
				takeCaptureJob
					.TakeGatherModel
					.DataSources
					.Select(v => new TakeDataSourceCaptureVM(v))
					.ToList();
			_captureSourcesVMsReadonly = new(new ObservableCollection<ITakeDataSourceCaptureVM>(_captureSourcesVMs));

			// Routes each capture state into OnCaptureStateChanged.
			_subscriptions
				.Add(
					takeCaptureJob
						.TakeCaptureStateModel
						.State
						.SubCatchLog(OnCaptureStateChanged));
			_workModel
				.SessionMode
				.Select(mode => mode)
				.Subscribe(mode => _sessionMode = mode)
				.AddTo(_subscriptions);
			// Playback runs on the playback service of the gather model's replay player.
			_playbackVM = new(_takeCaptureJob.TakeGatherModel.ReplayPlayer.PlaybackService, instantReplaySettings, settingsModel);

			// Playback is allowed only while gathering or saving and after SaveScoFinished; a
			// state missing from this list throws inside the selector.
			this._canPlaybackProp = takeCaptureJob.TakeCaptureStateModel.State.Select(v => v switch
			{
				TakeCaptureModelStateEnum.SaveScoFinished => true,
				TakeCaptureModelStateEnum.GatheringStaticPhases => true,
				TakeCaptureModelStateEnum.Gathering => true,
				TakeCaptureModelStateEnum.Saving => true,
				TakeCaptureModelStateEnum.GatherFinished => false,
				TakeCaptureModelStateEnum.Idle => false,
				TakeCaptureModelStateEnum.Started => false,
				TakeCaptureModelStateEnum.Saved => false,
				TakeCaptureModelStateEnum.Failed => false,
				TakeCaptureModelStateEnum.GatherFailed => false,
				TakeCaptureModelStateEnum.SaveScoFailed => false,
				TakeCaptureModelStateEnum.SavingFailed => false,
				TakeCaptureModelStateEnum.DataSourceStarted => false,
				TakeCaptureModelStateEnum.Cancelled => false,
				_ => throw new ArgumentOutOfRangeException(nameof(v), v, null)
			})
				.ToProperty(this, vm => vm.CanPlayback);

			// Both conditions must hold: CanPlayback true with gather progress 0.8 stays hidden
			// until progress reaches 1.0.
			this._showPlaybackProp = this.WhenAnyValue(vm => vm.CanPlayback)
				.CombineLatest(
					this.WhenAnyValue(vm => vm.GatherBufferProgress),
					(canPlayback, gatherProgress) => canPlayback && gatherProgress >= 1.0)
				.ToProperty(this, vm => vm.ShowPlayback);

			// Enabled at start; only a completed Saved state turns it off.
			CancelCaptureButtonIsEnabled = true;

			// CombineLatest emits a list with one message per source, but only after every source
			// has produced a value.
			var infoValuesObservable = _captureSourcesVMs
				.Select(v => v.WhenAnyValue(x => x.InfoMessage))
				.CombineLatest();

			// This is the Rx Any operator. It emits a single true the first time a list holds a
			// non-blank message, or false if the stream completes without one. After that,
			// HasInfoMessages does not return to false when the messages clear.
			_hasInfoMessagesProp = infoValuesObservable
				.Any(values => values.Any(v => !string.IsNullOrWhiteSpace(v)))
				.ToProperty(this, vm => vm.HasInfoMessages);

			// Messages are joined with newlines, blanks included: ["", "Low light"] gives "\nLow
			// light".
			_infoMessagesProp = infoValuesObservable
				.Select(v => string.Join('\n', v))
				.ToProperty(this, vm => vm.InfoMessages);
		}

		public bool HasInfoMessages => _hasInfoMessagesProp.Value;
		public string InfoMessages => _infoMessagesProp.Value;
		public bool IsSavingComplete => _isSavingCompleteProp.Value;
		public bool CanPlayback => _canPlaybackProp.Value;

		/// <summary>
		/// Read from settings on each get; no change notification is raised for it.
		/// </summary>
		public bool ShowVideoImage => _settingsModel.General.UseVideoReplay;


		public string? PolaroidImageSource
		{
			get => _polaroidImageSource;
			private set => this.RaiseAndSetIfChanged(ref _polaroidImageSource, value);
		}

		public bool CancelCaptureButtonIsEnabled
		{
			get => _cancelCaptureButtonIsEnabled;
			private set => this.RaiseAndSetIfChanged(ref _cancelCaptureButtonIsEnabled, value);
		}

		public RatingEnum Rating
		{
			get => _rating;
			// The value reaches the serialize model only if one exists when it is set; otherwise
			// it is kept only in this VM.
			set
			{
				this.RaiseAndSetIfChanged(ref _rating, value);

				if (_takeCaptureJob.TakeSerializeModel is { } takeSerializeModel)
				{
					takeSerializeModel.Rating = _rating;
				}
			}
		}

		/// <summary>
		/// Keeps the take by ending the replay with Keep; does nothing when there is no serialize
		/// model.
		/// </summary>
		public ICommand FinishInstantReplay => _keepTakeCommand ??= new DelegateCommand(() =>
		{
			_takeCaptureJob.TakeSerializeModel?.CompleteReplay(ActionToPerformWithTake.Keep);
		});

		public ICommand DeleteTakeCommand => _deleteTakeCommand ??= new DelegateCommand(DeleteTake);


		public double GatherBufferProgress => _gatherProgress.Value;

		public bool ShowPlayback => _showPlaybackProp.Value;

		public string State
		{
			get => _state;
			private set
			{
				Log.VM.Info($" = {value}");
				this.RaiseAndSetIfChanged(ref _state, value);
			}
		}

		public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand(Cancel);

		/// <summary>
		/// Shows an error dialog and then rethrows, so the failure still reaches the command's
		/// caller.
		/// </summary>
		public ICommand OpenTakeCommand => _openTakeCommand ??= new DelegateCommand(() =>
		{
			try
			{
				OpenTake();
			}
			catch (Exception)
			{
				MessageDialog.Current.ShowErrorDialog("Open take failed", "Opening take failed due to an unknown error.");
				throw;
			}
		});

		/// <summary>
		/// Guarded by _isDisposed. The flag is set in finally even when a disposal throws, so a
		/// later call does not retry the disposals that were left.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			try
			{
				this._hasInfoMessagesProp.Dispose();
				this._infoMessagesProp.Dispose();
				this._showPlaybackProp.Dispose();
				this._isSavingCompleteProp.Dispose();
				this._gatherProgress.Dispose();
				this._serializeProgress.Dispose();
				this._canPlaybackProp.Dispose();
				this._subscriptions.Dispose();
				this._playbackVM.Dispose();
				foreach (var i in _captureSourcesVMs)
				{
					i.Dispose();
				}
			}
			finally
			{
				_isDisposed = true;
			}
		}

		public ReadOnlyObservableCollection<ITakeDataSourceCaptureVM> DataSources => _captureSourcesVMsReadonly;


		public double SerializeProgress => _serializeProgress.Value;

		/// <summary>
		/// Ends the replay with Open and then opens the saved take in the left viewport, blocking
		/// on the task with Wait. If the take is not saved yet, it stores Open for CompleteCapture
		/// instead. It returns at once when there is no serialize model.
		/// </summary>
		private void OpenTake()
		{
			if (_takeCaptureJob.TakeSerializeModel is not { } takeSerializeModel)
			{
				return;
			}

			takeSerializeModel.CompleteReplay(ActionToPerformWithTake.Open);

			try
			{
				if (_take is { } take)
				{
					_workModel.OpenTakeAsync(ViewPort.Left, take.id, true).Wait();
				}
				else
				{
					this._takeAction = TakeActionEnum.Open;
				}
			}
			catch (Exception e)
			{
				Log.VM.Info(e, "Failed to open take");
				throw;
			}
		}

		/// <summary>
		/// Ends the replay with Delete. It then deletes the take and any empty sessions in one
		/// repository call, or stores Delete for CompleteCapture if the take is not saved yet.
		/// </summary>
		public void DeleteTake()
		{
			using var ___ = _syncRoot.EnterScope();
			if (_takeCaptureJob.TakeSerializeModel is not { } takeSerializeModel)
			{
				return;
			}

			takeSerializeModel.CompleteReplay(ActionToPerformWithTake.Delete);
			if (_take != null)
			{
				_dbRepository.Do(ctx =>
				{
					ctx.DeleteTake(_take.id, true);
					ctx.DeleteEmptySessions();
				});
			}
			else
			{
				this._takeAction = TakeActionEnum.Delete;
			}
		}

		public IPlaybackVM PlaybackVM => _playbackVM;

		public bool IsFailed
		{
			get => _isFailed;
			private set => this.RaiseAndSetIfChanged(ref _isFailed, value);
		}

		/// <summary>
		/// Errors from cancelling are logged and swallowed, so the command itself does not throw.
		/// </summary>
		private void Cancel()
		{
			try
			{
				_activeCaptureModel.CancelCaptureInProgress();
			}
			catch (Exception e)
			{
				Log.VM.Error(e);
			}
		}

		/// <summary>
		/// Maps each capture state onto State and IsFailed; a state not listed here throws.
		/// </summary>
		private void OnCaptureStateChanged(TakeCaptureModelStateEnum state)
		{
			switch (state)
			{
				// If the call throws, break skips the updates below, so the cancel button, State
				// and IsFailed stay as they were.
				case TakeCaptureModelStateEnum.Saved:
					{
						try
						{
							CompleteCapture(_takeCaptureJob.CapturedTake);
						}
						catch (Exception e)
						{
							Log.VM.Error(e, $"{nameof(OnCaptureStateChanged)}:{nameof(CompleteCapture)} failed");
							break;
						}

						CancelCaptureButtonIsEnabled = false;
						State = state.ToString();
						IsFailed = false;
						break;
					}
				// These states clear IsFailed but leave State unchanged.
				case TakeCaptureModelStateEnum.Saving:
				case TakeCaptureModelStateEnum.Gathering:
				case TakeCaptureModelStateEnum.GatheringStaticPhases:
				case TakeCaptureModelStateEnum.Cancelled:
				// A data source starting is part of a normal capture: nothing failed.
				case TakeCaptureModelStateEnum.DataSourceStarted:
					IsFailed = false;
					break;
				// In InstantReplay or RecordToReview, actions are shown only in a
				// TeeOnlineSession. ImmediateAnalysis always hides them, and any other mode
				// throws.
				case TakeCaptureModelStateEnum.SaveScoFinished:
					switch (_settingsModel.Capture.CaptureMode)
					{
						case CaptureModeEnum.InstantReplay:
						case CaptureModeEnum.RecordToReview:
							this.State = _sessionMode == SessionModeEnum.TeeOnlineSession
								? "SavingFinishedShowActions"
								: "SavingFinishedHideActions";
							break;
						case CaptureModeEnum.ImmediateAnalysis:
							State = "SavingFinishedHideActions";
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}

					IsFailed = false;
					break;
				case TakeCaptureModelStateEnum.Idle:
				case TakeCaptureModelStateEnum.GatherFinished:
				case TakeCaptureModelStateEnum.Started:
					State = state.ToString();
					IsFailed = false;
					break;
				// Every failure state becomes the single "Failed" state with IsFailed set.
				case TakeCaptureModelStateEnum.Failed:
				case TakeCaptureModelStateEnum.SavingFailed:
				case TakeCaptureModelStateEnum.SaveScoFailed:
				case TakeCaptureModelStateEnum.GatherFailed:
					State = "Failed";
					IsFailed = true;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(state), state, null);
			}
		}

		/// <summary>
		/// Runs its work once: a later Saved state returns early because _take is already set.
		/// Errors are logged and not rethrown.
		/// </summary>
		void CompleteCapture(Take capturedTake)
		{
			try
			{
				if (_take is { } x)
				{
					return;
				}

				// _take is set before the student check. A missing student therefore still blocks
				// later calls, but leaves the thumbnail unset and any pending action not
				// performed.
				_take = capturedTake;

				CameraAngleEnum defaultAngle;
				IStudentInfo student;
				{
					// determine if active hand is right or left
					var activeStudent = capturedTake.Session?.Student ?? _activeStudentService.ActiveStudent;
					if (activeStudent is null)
					{
						Log.VM.Error("Bug? Not student assigned to recording and no active student.");
						return;
					}
					student = activeStudent;

					// The default angle comes from the stored student record: left-handed gives
					// AngleD, otherwise AngleC. AngleA is passed to the sorter as well.
					defaultAngle = _dbRepository
							.DoReadOnly(ctx => ctx.GetStudent(activeStudent.id))
							.IsLeftHanded
						? CameraAngleEnum.AngleD
						: CameraAngleEnum.AngleC;
				}

				// determine which angles we found, sort, and set thumbnail image accordingly.
				var capturedVideos = CameraAngleSorter.SortObjectsByAngleOrder(
					_take.Data.Video,
					a => CameraAngleNameParseHelper
						.ParseCameraAngle(a.AngleOrName),
					defaultAngle,
					CameraAngleEnum.AngleA);

				// The thumbnail is that of the first video after sorting; with no videos it stays
				// null.
				if (capturedVideos.Count > 0)
				{
					PolaroidImageSource = capturedVideos.First().ThumbnailFilePath;
				}

				// do what we were asked to do once saving is finished.
				switch (_takeAction)
				{
					// OpenTake ends the replay with Open again, and now opens the take because
					// _take is set.
					case TakeActionEnum.Open:
						OpenTake();
						break;
					// Same delete as DeleteTake, run now that the take has an id.
					case TakeActionEnum.Delete:
						_dbRepository.Do(ctx =>
						{
							ctx.DeleteTake(_take.id, true);
							ctx.DeleteEmptySessions();
						});
						break;
					case TakeActionEnum.None:
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch (Exception e)
			{
				Log.VM.Error(e);
			}
		}
	}
}
