/*
 * Drives the screen for one take while it is captured, saved and replayed. It turns the
 * TakeCaptureModel's state stream into a State string, IsFailed and CanPlayback, and its progress
 * stream into SavingProgress and IsSavingComplete. Commands let the user keep, open or delete the
 * take, cancel the capture or stop further arming. Open or delete requested before the captured
 * Take exists is recorded in _takeAction and carried out by CompleteCaptureAsync once the
 * CaptureCompleted state arrives. Dispose releases the property helpers, the state subscription,
 * the playback view model and every data-source view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Capture;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Helpers;

namespace TelnoRen.ViewModel.Analysis
{
	public sealed class TakeCaptureVM : ReactiveObject, ITakeCaptureVM, IDisposable
	{
		private readonly IDbRepository _dbRepository;
		private readonly IActiveCaptureModel _activeCaptureModel;
		private readonly ISettingsModel _settingsModel;
		private readonly TakeCaptureModel _takeCaptureModel;
		private readonly IWorkModel _workModel;
		private bool _cancelCaptureButtonIsEnabled;
		private ICommand _cancelCommand;
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
		private readonly ObservableAsPropertyHelper<bool> _canPlaybackProp;
		private ICommand _deleteTakeCommand;
		/// <summary>
		/// Set by DisableArm and read in CompleteCaptureAsync, where it stops capture once the take
		/// is complete.
		/// </summary>
		private bool _disableArm;
		private bool _disableArmButtonIsEnabled;
		private ICommand _disableArmCommand;
		private bool _isDisposed;
		private bool _isFailed;
		private readonly ObservableAsPropertyHelper<bool> _isSavingCompleteProp;
		private ICommand _keepTakeCommand;
		private ICommand _openTakeCommand;
		private readonly IPlaybackVM _playbackVM;
		private string _polaroidImageSource;
		private RatingEnum _rating;
		/// <summary>
		/// Held only by DeleteTake, so concurrent DeleteTake calls run one after another.
		/// </summary>
		private readonly object _syncRoot = new object();
		private readonly ObservableAsPropertyHelper<double> _savingProgress;
		private string _state;
		/// <summary>
		/// Stays null until CompleteCaptureAsync stores the first captured take. Open and delete
		/// use it to choose between acting now and deferring.
		/// </summary>
		private Take _take;
		/// <summary>
		/// Remembers an open or delete requested while _take was still null. It defaults to None.
		/// </summary>
		private TakeCaptureVM.TakeActionEnum _takeAction;
		private readonly IReadOnlyList<TakeDataSourceCaptureVM> _captureSourcesVMs;
		private readonly ReadOnlyObservableCollection<ITakeDataSourceCaptureVM> _captureSourcesVMsReadonly;
		private readonly ISystemStateModel _systemStateModel;
		private readonly IActiveStudentService _activeStudentService;

		public TakeCaptureVM(
			TakeCaptureModel takeCaptureModel,
			IActiveCaptureModel activeCaptureModel,
			IWorkModel workModel,
			IActiveStudentService activeStudentService,
			ISettingsModel settingsModel,
			IDbRepository dbRepository,
			ISystemStateModel systemStateModel,
			InstantReplaySettings instantReplaySettings)
		{
			_dbRepository = dbRepository ?? throw new ArgumentNullException("dbRepository");
			_systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
			_takeCaptureModel = takeCaptureModel ?? throw new ArgumentNullException("takeCaptureModel");
			_activeCaptureModel = activeCaptureModel ?? throw new ArgumentNullException("activeCaptureModel");
			_workModel = workModel ?? throw new ArgumentNullException("workModel");
			_activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
			_settingsModel = settingsModel ?? throw new ArgumentNullException("settingsModel");
			_savingProgress = takeCaptureModel.Progress.ToProperty(this, x => x.SavingProgress);
			// IsSavingComplete becomes true once progress reaches 1 or more. For example, 0.5
			// gives false and 1.0 gives true.
			_isSavingCompleteProp = takeCaptureModel.Progress
                .Select(v => v >= 1).ToProperty(this, x => x.IsSavingComplete);
			// ToList builds the wrappers once, so the collection exposed through DataSources holds
			// the same instances that Dispose later disposes.
			_captureSourcesVMs = takeCaptureModel.DataSources.Select(v => new TakeDataSourceCaptureVM(v)).ToList();
			_captureSourcesVMsReadonly = new ReadOnlyObservableCollection<ITakeDataSourceCaptureVM>(new ObservableCollection<ITakeDataSourceCaptureVM>(_captureSourcesVMs));
			_subscriptions.Add(_takeCaptureModel.State.SubCatchLog(OnCaptureStateChanged, ".ctor", 100, "C:\\BuildAgent\\work\\Desktop\\build\\src\\motioncatalyst\\ViewModel\\TelnoRen.ViewModel\\Analysis\\TakeCaptureVM.cs"));
			_playbackVM = new PlaybackVM(_takeCaptureModel.ReplayPlayer.PlaybackService, instantReplaySettings, settingsModel);
			// Playback is allowed while idle, armed, recording or after saving. It is blocked
			// right after capture and in every failure or cancel state. An unlisted value throws
			// inside the stream.
			_canPlaybackProp = takeCaptureModel.State.Select(v => v switch
			{
				TakeCaptureModelStateEnum.Idle => true, TakeCaptureModelStateEnum.Armed => true,
				TakeCaptureModelStateEnum.Recording => true, TakeCaptureModelStateEnum.SavingCompleted => true,
				TakeCaptureModelStateEnum.CaptureCompleted => false, TakeCaptureModelStateEnum.CaptureFailed => false,
				TakeCaptureModelStateEnum.SavingFailed => false, TakeCaptureModelStateEnum.TakeFailed => false,
				TakeCaptureModelStateEnum.TakeCaptureCancelled => false, TakeCaptureModelStateEnum.DeviceError => false,
				_ => throw new ArgumentOutOfRangeException("v", v,
					null) }).ToProperty(this, vm => vm.CanPlayback);
			// Both buttons start enabled. Only CaptureCompleted disables cancel, and only
			// DisableArm disables the arm button.
			CancelCaptureButtonIsEnabled = true;
			DisableArmButtonIsEnabled = true;
		}

		public bool IsSavingComplete => _isSavingCompleteProp.Value;

		public bool CanPlayback => _canPlaybackProp.Value;

		public bool ShowVideoImage => _settingsModel.General.UseVideoReplay;

		public string PolaroidImageSource
		{
			get
			{
				return _polaroidImageSource;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _polaroidImageSource, value, "PolaroidImageSource");
			}
		}

		public bool CancelCaptureButtonIsEnabled
		{
			get
			{
				return _cancelCaptureButtonIsEnabled;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _cancelCaptureButtonIsEnabled, value, "CancelCaptureButtonIsEnabled");
			}
		}

		public bool DisableArmButtonIsEnabled
		{
			get
			{
				return _disableArmButtonIsEnabled;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _disableArmButtonIsEnabled, value, "DisableArmButtonIsEnabled");
			}
		}

		public RatingEnum Rating
		{
			get
			{
				return _rating;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _rating, value, "Rating");
				// The model receives the rating on every set, even when the value did not change.
				_takeCaptureModel.Rating = _rating;
			}
		}

		public ICommand FinishInstantReplay
		{
			get
			{
				// The command is created on first access and cached. Keeping the take only tells
				// the model how to finish the replay.
				return _keepTakeCommand ?? (_keepTakeCommand = new DelegateCommand(delegate()
				{
					_takeCaptureModel.CompleteReplay(ActionToPerformWithTake.Keep);
				}));
			}
		}

		public ICommand DeleteTakeCommand
		{
			get
			{
				return _deleteTakeCommand ?? (_deleteTakeCommand = new DelegateCommand(new Action(DeleteTake)));
			}
		}

		public string State
		{
			get
			{
				return _state;
			}
			private set
			{
				// Every assignment is logged, including ones that RaiseAndSetIfChanged then
				// ignores.
				Log.VM.Info($" = {value}", 190, "State", "C:\\BuildAgent\\work\\Desktop\\build\\src\\motioncatalyst\\ViewModel\\TelnoRen.ViewModel\\Analysis\\TakeCaptureVM.cs");
				this.RaiseAndSetIfChanged(ref _state, value, "State");
			}
		}

		public ICommand CancelCommand
		{
			get
			{
				return this._cancelCommand ?? (this._cancelCommand = new DelegateCommand(new Action(this.Cancel)));
			}
		}

		public ICommand OpenTakeCommand
		{
			get
			{
				return this._openTakeCommand ?? (this._openTakeCommand = new DelegateCommand(async delegate()
				{
                    try
                    {
                        await OpenTakeAsync();
                    }
                    catch (Exception)
                    {
                        // The user sees a dialog, and the exception is still rethrown to the
                        // command.
                        MessageDialog.Current.ShowErrorDialog(
                            "Open take failed",
                            "Opening take failed due to an unknown error.");
                        throw;
                    }
                }));
			}
		}

		public ICommand DisableArmCommand
		{
			get
			{
				return this._disableArmCommand ?? (this._disableArmCommand = new DelegateCommand(new Action(this.DisableArm)));
			}
		}

		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}
			// The finally marks the object disposed even if one Dispose call throws, so a later
			// call will not retry the remaining disposals.
			try
			{
				this._isSavingCompleteProp.Dispose();
				this._savingProgress.Dispose();
				this._canPlaybackProp.Dispose();
				this._subscriptions.Dispose();
				this._playbackVM.Dispose();
				foreach (TakeDataSourceCaptureVM takeDataSourceCaptureVM in this._captureSourcesVMs)
				{
					takeDataSourceCaptureVM.Dispose();
				}
			}
			finally
			{
				_isDisposed = true;
			}
		}

		public ReadOnlyObservableCollection<ITakeDataSourceCaptureVM> DataSources
		{
			get
			{
				return _captureSourcesVMsReadonly;
			}
		}

		public double SavingProgress
		{
			get
			{
				return _savingProgress.Value;
			}
		}

		public async Task OpenTakeAsync()
		{
			// The replay is completed with Open first. If the take already exists it is opened
			// through the work model; otherwise Open is recorded for CompleteCaptureAsync, which
			// calls this method again once _take is set.
			_takeCaptureModel.CompleteReplay(ActionToPerformWithTake.Open);
			try
			{
				if (_take != null)
				{
					await _workModel.OpenTakeAsync(ViewPort.Current, _take.id, true);
				}
				else
				{
					_takeAction = TakeCaptureVM.TakeActionEnum.Open;
				}
			}
			catch (Exception ex)
			{
				Log.VM.Info(ex, "Failed to open take", 264, "OpenTakeAsync", "C:\\BuildAgent\\work\\Desktop\\build\\src\\motioncatalyst\\ViewModel\\TelnoRen.ViewModel\\Analysis\\TakeCaptureVM.cs");
				throw;
			}
		}

		public void DeleteTake()
		{
			lock (_syncRoot)
			{
				// As with open, the replay is completed first. The database delete happens now
				// only if the take is known; otherwise Delete is deferred.
				_takeCaptureModel.CompleteReplay(ActionToPerformWithTake.Delete);
				if (_take != null)
				{
					_dbRepository.Do(delegate(IDbContext ctx)
					{
						// Deleting the take and then removing sessions left empty run inside one
						// repository call.
						ctx.DeleteTake(_take.id, true);
						ctx.DeleteEmptySessions();
					}, SessionFlushAction.FlushPendingSaveOrDelete, SqliteTransactionLevel.Unspecified);
				}
				else
				{
					_takeAction = TakeCaptureVM.TakeActionEnum.Delete;
				}
			}
		}

		public IPlaybackVM PlaybackVM
		{
			get
			{
				return _playbackVM;
			}
		}

		public bool IsFailed
		{
			get
			{
				return _isFailed;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _isFailed, value, "IsFailed");
			}
		}

		private void DisableArm()
		{
			// Nothing stops here. The flag takes effect when the next captured take completes.
			_disableArm = true;
			DisableArmButtonIsEnabled = false;
		}

		private void Cancel()
		{
			try
			{
				// Cancel failures are logged and not rethrown, so the command never faults.
				_activeCaptureModel.CancelCaptureInProgress();
			}
			catch (Exception e)
			{
				Log.VM.Error(e, 312, "Cancel", "C:\\BuildAgent\\work\\Desktop\\build\\src\\motioncatalyst\\ViewModel\\TelnoRen.ViewModel\\Analysis\\TakeCaptureVM.cs");
			}
		}

		/// <summary>
		/// This method is async void and runs from the state subscription, so each awaited step
		/// guards its own errors.
		/// </summary>
		private async void OnCaptureStateChanged(TakeCaptureModelStateEnum state)
		{
			switch (state)
			{
				case TakeCaptureModelStateEnum.CaptureCompleted:
					try
					{
						// Cancel is disabled and State updated only after capture handling
						// finishes. If it throws, break skips those updates.
						await CompleteCaptureAsync(_takeCaptureModel.CapturedTake);
					}
					catch (Exception ex)
					{
						Log.VM.Error(ex, $"{"OnCaptureStateChanged"}:{"CompleteCaptureAsync"} failed", 328, "OnCaptureStateChanged", "C:\\BuildAgent\\work\\Desktop\\build\\src\\motioncatalyst\\ViewModel\\TelnoRen.ViewModel\\Analysis\\TakeCaptureVM.cs");
						break;
					}
					CancelCaptureButtonIsEnabled = false;
					State = state.ToString();
					IsFailed = false;
					break;
				case TakeCaptureModelStateEnum.Recording:
					IsFailed = false;
					break;
				case TakeCaptureModelStateEnum.SavingCompleted:
					// Freehand recordings report a state that hides the take actions. Scoresync
					// and Sbox recordings report one that shows them.
					switch (_takeCaptureModel.CaptureMode)
					{
						case CaptureModeEnum.FreehandRecording:
							State = "SavingFinishedHideActions";
							break;
						case CaptureModeEnum.ScoresyncRecording:
						case CaptureModeEnum.SboxRecording:
							State = "SavingFinishedShowActions";
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
					IsFailed = false;
					break;
				case TakeCaptureModelStateEnum.Idle:
				case TakeCaptureModelStateEnum.Armed:
				case TakeCaptureModelStateEnum.TakeCaptureCancelled:
					State = state.ToString();
					IsFailed = false;
					break;
				case TakeCaptureModelStateEnum.SavingFailed:
				case TakeCaptureModelStateEnum.CaptureFailed:
				case TakeCaptureModelStateEnum.TakeFailed:
				case TakeCaptureModelStateEnum.DeviceError:
					// All four failure states collapse into the single string "Failed" with
					// IsFailed true.
					State = "Failed";
					IsFailed = true;
					break;
				default:
					throw new ArgumentOutOfRangeException("state", state, null);
			}
		}

		private async Task CompleteCaptureAsync(Take capturedTake)
		{
			try
			{
				// Only the first captured take is processed; later CaptureCompleted notifications
				// leave _take unchanged.
				if (_take == null)
				{
					_take = capturedTake;
					var studentEntity = capturedTake.Session?.Student;
					// The session's student is preferred over the active student. If both are
					// missing, _take is still set, but no thumbnail, stop or deferred action
					// follows.
					var student = studentEntity ?? _activeStudentService.ActiveStudent;
					if (student == null)
					{
						Log.VM.Error("Bug? Not student assigned to recording and no active student.", 390, "CompleteCaptureAsync", "C:\\BuildAgent\\work\\Desktop\\build\\src\\motioncatalyst\\ViewModel\\TelnoRen.ViewModel\\Analysis\\TakeCaptureVM.cs");
						return;
					}
					var studentIsLeftHanded = await _dbRepository.DoReadOnlyAsync(
						c => c.GetStudent(student.id));
                    // Handedness is re-read from the database. For a left-handed student the angle
                    // order is FaceLeft then FaceBack; otherwise it is FaceRight then FaceBack.
                    var cameraAngleEnum =
						studentIsLeftHanded.IsLeftHanded ? CameraAngleEnum.FaceLeft : CameraAngleEnum.FaceRight;
					var sortedClips =
						CameraAngleSorter.SortObjectsByAngleOrder(_take.Data.Video,
							a => a.AngleOrName.ParseCameraAngle(), cameraAngleEnum,
							CameraAngleEnum.FaceBack);
					if (sortedClips.Count > 0)
					{
						// The first clip in that order supplies the thumbnail. With no video
						// clips, PolaroidImageSource stays unchanged.
						PolaroidImageSource = sortedClips.First().ThumbnailFilePath;
					}
					if (_disableArm)
					{
						_systemStateModel.StopCapture();
					}
					// Runs the open or delete the user asked for before the take existed.
					switch (_takeAction)
					{
						case TakeActionEnum.Open:
							await OpenTakeAsync();
							break;
						case TakeActionEnum.Delete:
							await _dbRepository.DoAsync(delegate(IDbContext ctx)
							{
								ctx.DeleteTake(_take.id, true);
								ctx.DeleteEmptySessions();
							}, SessionFlushAction.FlushPendingSaveOrDelete, SqliteTransactionLevel.Unspecified);
							break;
						case TakeActionEnum.None:
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are logged here and not rethrown, so OnCaptureStateChanged goes on to
				// update its state.
				Log.VM.Error(ex, 435, "CompleteCaptureAsync", "C:\\BuildAgent\\work\\Desktop\\build\\src\\motioncatalyst\\ViewModel\\TelnoRen.ViewModel\\Analysis\\TakeCaptureVM.cs");
			}
		}

		/// <summary>
		/// Holds the action deferred until a captured take is available.
		/// </summary>
		private enum TakeActionEnum
		{
			None,
			Open,
			Delete
		}
	}
}
