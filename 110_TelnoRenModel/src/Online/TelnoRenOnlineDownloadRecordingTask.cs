/*
 * Downloads one remote recording and imports it locally as a task with progress and status events.
 * The first downloadable video of the first clip is fetched into a randomly named temp file. For a
 * lesson, that file is moved into the lessons directory, given a thumbnail and recorded in the
 * database. Otherwise it is imported as a take through DatabaseImportWorker. Progress runs 0–95
 * during the download and 95–100 during a take import. Failures set HasIssue and CanCancel so that
 * CancelAsync can later just report the cancellation.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Networking;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.ObvaNex.Dto;
using MelraLin.Video.FFmpeg;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TelnoRen.Model.Online
{
	public sealed class TelnoRenOnlineDownloadRecordingTask : ITask, IDisposable
	{
		private readonly IApplicationPaths _applicationPaths;
		private readonly RecordingDto _recordingDto;
		private readonly Student _student;
		private readonly IActiveStudentService _activeStudentService;
		private readonly PersistenceModel _persistenceModel;
		private readonly IObvaNexRepository _obvaNexRepository;
		private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
		private bool _isIndeterminate;
		private int _progress;
		private bool _canCancel;
		private bool _canPause;
		private bool _isDisposed;
		private readonly IDbRepository _repository;
		private readonly ISportActivityModel _sportActivityModel;
		private long _totalSizeInBytes;

		/// <summary>
		/// Events start with empty handlers, so the code can invoke them directly, as with
		/// TaskCompleted(this, ...), without a null check.
		/// </summary>
		public event Action<ITask, string, string> TaskFailed = (a, b, c) => { };
		public event Action<ITask> TaskCancelled = a => { };
		public event Action<ITask, string> TaskCompleted = (a, b) => { };
		public event Action<int> ProgressChanged = a => { };
		public event Action<ITask, string> StatusChanged = (a, b) => { };
		public event Action<bool> IsIndeterminateChanged = a => { };
		public event Action<bool> CanCancelChanged = a => { };
		public event Action<TimeSpan> TimeRemainingChanged = a => { };
		public event Action<int> UploadSpeedChanged = a => { };
		public event Action<long> TotalSizeChanged = a => { };

		/// <summary>
		/// When student is null, CreateTakeAsync creates no session and passes null to the import
		/// worker.
		/// </summary>
		public TelnoRenOnlineDownloadRecordingTask(IActiveStudentService activeStudentService, PersistenceModel persistenceModel, IObvaNexRepository obvaNexRepository, IApplicationPaths applicationPaths, RecordingDto recordingDto, IDbRepository repository, ISportActivityModel sportActivityModel, Student? student = null)
		{
			_activeStudentService = activeStudentService;
			_persistenceModel = persistenceModel;
			_obvaNexRepository = obvaNexRepository;
			_applicationPaths = applicationPaths;
			_recordingDto = recordingDto;
			_repository = repository ?? throw new ArgumentNullException(nameof(repository));
			_sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(_sportActivityModel));
			_student = student;

			// These events fire inside the constructor, so only the default empty handlers see
			// them; StartAsync raises IsIndeterminateChanged again for real subscribers.
			this.IsIndeterminate = true;
			this.Id = _recordingDto.Id;
			this.CanCancel = false;
			this.CanPause = false;
			this.TaskName = $"Downloading recording ({_recordingDto.Title})";
			StatusChanged(this, "Downloading recording");
		}

		public void Dispose()
		{
			// A second call returns early, and the finally block marks the object disposed even if
			// disposing the token source throws.
			if (_isDisposed)
			{
				return;
			}

			try
			{
				_cancellationTokenSource.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		public int Id
		{
			get;
		}

		public int Progress
		{
			get => _progress;
			set
			{
				_progress = value;
				ProgressChanged?.Invoke(Progress);
			}
		}

		public TimeSpan RemainingTime { get; private set; }
		public int TransferSpeedInKilobytesPrSecond { get; private set; }

		public string TaskName
		{
			get;
		}
		public string Recipient
		{
			get; private set;
		}

		public bool IsIndeterminate
		{
			get => _isIndeterminate;
			private set
			{
				if (value != _isIndeterminate)
				{
					_isIndeterminate = value;
					IsIndeterminateChanged?.Invoke(_isIndeterminate);
				}

			}
		}
		public bool HasIssue { get; private set; }
		public bool CanCancel
		{
			get => _canCancel;
			private set
			{
				_canCancel = value;
				CanCancelChanged?.Invoke(_canCancel);
			}
		}

		public event Action<bool> CanPauseChanged;

		public bool CanPause
		{
			get => _canPause;
			private set
			{
				_canPause = value;
				CanPauseChanged?.Invoke(_canPause);
			}
		}

		public TaskType Type => TaskType.OnlineDownload;

		public long? TotalSizeInBytes
		{
			// Zero or a negative size means unknown and is reported as null.
			get => _totalSizeInBytes <= 0 ? null : this._totalSizeInBytes;
			private set
			{
				// Null is stored as 0. The event fires only when the value changes to a positive
				// size, so clearing the size raises nothing.
				var newValue = value ?? 0;
				if (this._totalSizeInBytes != newValue)
				{
					_totalSizeInBytes = newValue;
					if (newValue > 0)
					{
						this.TotalSizeChanged?.Invoke(this._totalSizeInBytes);
					}
				}
			}
		}

		public event Action TaskRetrying;

		/// <summary>
		/// A retry runs the whole download again from the start, into a new temp file.
		/// </summary>
		public Task RetryAsync()
		{
			TaskRetrying?.Invoke();
			return CreateAndStartAsync();
		}

		public Task CancelAsync()
		{
			// After a failure no run is active, so cancelling only reports it. Otherwise the token
			// source is signalled.
			if (this.HasIssue)
			{
				TaskCancelled?.Invoke(this);
			}
			else
			{
				_cancellationTokenSource.Cancel();
			}
			return Task.CompletedTask;
		}

		public Task ResumeAsync()
		{
			return Task.CompletedTask;
		}

		public Task PauseAsync()
		{
			return Task.CompletedTask;
		}

		public Task StartAsync()
		{
			IsIndeterminateChanged?.Invoke(IsIndeterminate);
			return CreateAndStartAsync();
		}

		private async Task CreateAndStartAsync()
		{
			try
			{
				IsIndeterminate = true;

				var downloadInfo = await _obvaNexRepository.GetRecordingDownloadInfo(_recordingDto.Id);

				// Only the first clip and its first downloadable video are used; any others are
				// ignored.
				var videoClip = downloadInfo.VideoClips.FirstOrDefault();

				if (videoClip == null)
				{
					// These early returns raise neither TaskCompleted nor TaskFailed, only a
					// status message.
					StatusChanged.Invoke(this, "No video clips in recording");
					return;
				}

				var dVideo = videoClip.DownloadableVideos.FirstOrDefault();

				if (dVideo == null)
				{
					StatusChanged.Invoke(this, "No downloadable videos in recording");
					return;
				}

				var downloadUrl = dVideo.DownloadUrl;

				var tempDownloadedFilePath = Path.Combine(_applicationPaths.TempDir.FullName, Path.GetRandomFileName());

				// The size is recorded only when the server reports a positive value.
				if (dVideo.FileSizeBytes > 0)
				{
					TotalSizeInBytes = dVideo.FileSizeBytes;
				}

				var httpClient = new FileDownloadServiceHttpClientWin32(null, null);

				var dataReceiveProgress = new Progress<IDataReceiveProgress>(progress =>
				{
					// The download fills 0–95 of the bar. For example, a progress of 0.5 gives 0.5
					// × 100 × 0.95 = 47.5, which truncates to 47.
					Progress = (int)(progress.Progress() * 100 * 0.95);
				});

				// The bar switches to determinate only after the download info has been fetched
				// and a video has been found.
				this.IsIndeterminate = false;

				await httpClient
					.DownloadFileAsync(
					uri: new Uri(downloadUrl),
					destFileInfo: new FileInfo(tempDownloadedFilePath),
					headers: new Dictionary<string, string>(),
					fileMode: FileMode.Create,
					progress: dataReceiveProgress
				);


				// The category decides the destination: lessons are stored as video files, and
				// everything else is imported as a take.
				if (_recordingDto.Category == RecordingDtoCategoryEnum.Lesson)
				{
					await CreateLessonAsync(tempDownloadedFilePath, _recordingDto.RecordedDateTime);
				}
				else
				{
					await CreateTakeAsync(tempDownloadedFilePath);
				}

				this.Progress = 100;
				this.HasIssue = false;

				TaskCompleted(this, string.Empty);

				Log.Model.Info("Success");
			}
			catch (OperationCanceledException)
			{
				TaskCancelled(this);
				Log.Model.Info("Canceled task");
			}
			catch (System.Net.WebException webException)
			{
				var errorText = "Unable to communicate with server. Please try again later";
				this.HasIssue = true;
				// CanCancel becomes true, so the user can dismiss the failed task through
				// CancelAsync, which then raises TaskCancelled.
				this.CanCancel = true;
				TaskFailed(this, errorText, string.Empty);
				Log.Model.Warn(webException, "Failed");
			}
			catch (Exception ex)
			{
				this.HasIssue = true;
				this.CanCancel = true;
				TaskFailed(this, $"Download failed", string.Empty);
				Log.Model.Error(ex, "Failed");
			}
		}

		private async Task CreateTakeAsync(string tempDownloadedFilePath)
		{
			if (_student != null)
			{
				// When a student is given, a new session of type Other is created for them before
				// the import runs.
				await _repository.DoAsync((db) =>
				{
					return db.CreateSessionForStudent(_student.id, MelraLin.DomainModel.Session.SessionTypeEnum.Other);
				})
				.ConfigureAwait(false);
			}

			using (var worker = new DatabaseImportWorker(
				_persistenceModel,
				_repository,
				_activeStudentService.ActiveInstructorId,
				_student,
				_sportActivityModel.Sport.Value,
				new[] { tempDownloadedFilePath }))
			{
				worker.ItemProgressChanged += d =>
				{
					// The import fills the last 5 points. For example, d = 0.4 gives 95 + 0.4 ×
					// 100 × 0.05 = 97.
					this.Progress = (int)((95) + d * 100 * 0.05);
					Log.Model.Debug($"ItemProgress: {Progress}");
				};

				await worker.RunAsync();
			}
		}

		private async Task CreateLessonAsync(string tempDownloadedFilePath, DateTime creationDate)
		{
			// The name combines the product name with the recording time down to milliseconds. A
			// second download of the same recording gets the same name.
			var filename = $"{ProductInformation.ProductName} Lesson {_recordingDto.RecordedDateTime:yyyy-MM-dd hh-mm-ss-fff}.mp4";

			var destFilePath = Path.Combine(_applicationPaths.LessonsDir.FullName, filename);

			var destFileInfo = new FileInfo(destFilePath);

			// An existing file is deleted first because File.Move with two arguments throws if the
			// destination exists. If the delete fails, the move throws and the task reports a
			// failure.
			if (destFileInfo.Exists)
			{
				try
				{
					destFileInfo.Delete();
				}
				catch (Exception ex)
				{
					Log.Model.Warn(ex, "Lesson video file already exists but was unable to delete it");
				}
			}

			File.Move(tempDownloadedFilePath, destFileInfo.FullName); //move the video recording to its destination path

			//create thumbnail
			var lessonThumbnail = new FileInfo(Path.ChangeExtension(destFileInfo.FullName, ".jpg"));

			if (lessonThumbnail.Exists)
			{
				try
				{
					lessonThumbnail.Delete();
				}
				catch (Exception ex)
				{
					Log.Model.Warn(ex, "Lesson thumbnail already exists but was unable to delete it");
				}
			}

			using (var thumbnailGenerator = new FFThumbnailGenerator())
			{
				// The thumbnail is taken from second 1 of the moved video and cannot be cancelled.
				await thumbnailGenerator.CreateThumbnailAsync(destFileInfo, lessonThumbnail, requestedSecond: 1, CancellationToken.None); //create thumbnail of the saved video 
			}

			// The database import comes last, so it runs only after the video and thumbnail files
			// exist.
			_persistenceModel.ImportLessonToDatabaseFromRecordingDto(_activeStudentService.ActiveInstructorId, _recordingDto, destFileInfo, lessonThumbnail, creationDate); //send the information to the database
		}
	}
}
