/*
 * Downloads one content blob from Azure Blob Storage into the application's temp directory, passes
 * it to the subclass through PostDownloadAsync, then raises TaskCompleted with the file path.
 * StartAsync and RetryAsync both run DownloadContentAsync, which resets state, reads the blob's
 * properties for its size, and streams the blob into a newly created file while a progress handler
 * updates percentage, speed and remaining time. On an authorization failure the blob client is
 * rebuilt once from a refreshed SAS URI and the request is repeated. Pause and cancel flags are
 * shared between the public controls and the download path.
 */
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Content;
using MotionCatalyst.Logging;
using MelraLin.MotionCatalyst.DomainModel.Content;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Azure.Core.Pipeline;
using System.Diagnostics;
using System.Net.Http;
using System.Security.Authentication;

namespace TelnoRen.Model.Tasks.Contents
{
	public abstract class DownloadableContentBaseTask : ITask, IDisposable
	{
		private readonly DownloadableContentItem _content;
		private readonly IDownloadableContentService _downloadableContentService;
		/// <summary>
		/// Not readonly because RefreshSasUriAndRecreateBlobClient replaces it with a client for
		/// the new SAS URI.
		/// </summary>
		private BlobClient _blobClient;

		private readonly CancellationTokenSource _cts;
		/// <summary>
		/// Replaced on each start and resume, because a cancelled token source cannot be reused.
		/// </summary>
		private CancellationTokenSource _pauseCts;
		private bool _isDisposed;

		private int _progress;
		private TimeSpan _remainingTime;
		private bool _canCancel;
		private bool _isPaused;
		/// <summary>
		/// Created by PauseAsync and completed by ResumeAsync; CheckForPauseAsync waits on its
		/// task.
		/// </summary>
		private TaskCompletionSource<bool>? _pauseTaskCompletionSource;
		private bool _canPause;
		/// <summary>
		/// Zero means the size is unknown; the public property reports it as null.
		/// </summary>
		private long _totalSizeInBytes;
		private long _downloadedBytes;
		private bool _isCancelled;

		/// <summary>
		/// One static transport is shared by every task that has no injected handler, so HTTP
		/// connections are pooled across downloads. Pooled connections are replaced after five
		/// minutes.
		/// </summary>
		private static readonly HttpClientTransport SharedTransport = CreateTransport(new SocketsHttpHandler
		{
			AllowAutoRedirect = false,
			UseCookies = false,
			PooledConnectionLifetime = TimeSpan.FromMinutes(5)
		});

		public abstract TaskType Type { get; }
		protected abstract Task PostDownloadAsync();

		protected DownloadableContentBaseTask(
			DownloadableContentItem content,
			IApplicationPaths applicationPaths, 
			IDownloadableContentService downloadableContentService)
		{
			_content = content;
			_downloadableContentService = downloadableContentService;
			// Built from the content's current SAS URI; it may be swapped out later if
			// authorization fails.
			_blobClient = CreateBlobClient(_content.SasUri, _content.BlobName);
			_cts = new CancellationTokenSource();
			_pauseCts = new CancellationTokenSource();
			_canCancel = true;
			_canPause = true;

			// The file is named after the blob inside the temp directory, so downloads of the same
			// blob reuse one path.
			DownloadFilePath = Path.Combine(applicationPaths.TempDir.FullName, _content.BlobName);

			// No-op handlers give these events a subscriber even before anyone attaches.
			TaskFailed = delegate { };
			TaskCancelled = delegate { };
			TaskCompleted = delegate { };
			ProgressChanged = delegate { };
			StatusChanged = delegate { };
			IsIndeterminateChanged = delegate { };
			CanCancelChanged = delegate { };
			CanPauseChanged = delegate { };
			TimeRemainingChanged = delegate { };
			UploadSpeedChanged = delegate { };
			TotalSizeChanged = delegate { };
		}

		protected string DownloadFilePath { get; }

		public event Action<ITask, string, string> TaskFailed;
		public event Action TaskRetrying;
		public event Action<ITask> TaskCancelled;
		public event Action<ITask, string> TaskCompleted;

		public event Action<int> ProgressChanged;
		public event Action<ITask, string> StatusChanged;
		public event Action<bool> IsIndeterminateChanged;

		public event Action<bool> CanCancelChanged;
		public event Action<bool> CanPauseChanged;
		public event Action<TimeSpan> TimeRemainingChanged;

		public event Action<int> UploadSpeedChanged;
		public event Action<long> TotalSizeChanged;

		/// <summary>
		/// The setter raises ProgressChanged on every assignment, even when the value has not
		/// changed.
		/// </summary>
		public int Progress { get => _progress;
			set
			{
				_progress = value;
				ProgressChanged?.Invoke(Progress);
			}
		}

		public TimeSpan RemainingTime { get => _remainingTime;
			private set
			{
				_remainingTime = value;
				TimeRemainingChanged?.Invoke(RemainingTime);
			}
		}

		public bool CanCancel { get => _canCancel;
			private set
			{
				_canCancel = value;
				CanCancelChanged?.Invoke(_canCancel);
			}
		}

		public bool CanPause { get => _canPause;
			private set
			{
				_canPause = value;
				CanPauseChanged?.Invoke(_canPause);
			}
		}

		/// <summary>
		/// For example, setting 500 raises TotalSizeChanged(500); setting 500 again raises nothing;
		/// setting null stores 0, so the getter returns null and no event fires.
		/// </summary>
		public long? TotalSizeInBytes { get => _totalSizeInBytes > 0 ? _totalSizeInBytes : null;
			private set
			{
				// Treat null as 0 for this value - never set it back to null once it has been set
				var sizeInBytes = value ?? 0;

				if(_totalSizeInBytes != sizeInBytes)
				{
					_totalSizeInBytes = sizeInBytes;

					if(sizeInBytes > 0)
					{
						TotalSizeChanged?.Invoke(_totalSizeInBytes);
					}
				}
			}
		}

		public int TransferSpeedInKilobytesPrSecond { get; private set; }

		/// <summary>
		/// For example, a Type named DownloadVideo with title Intro gives "Video: Intro".
		/// </summary>
		public string TaskName => $"{Type.ToString().Replace("Download", "")}: {_content.Title}";

		public string Recipient { get; private set; }

		public bool IsIndeterminate { get; private set; }
		public bool HasIssue { get; private set; }

		public Task StartAsync()
		{
			return DownloadContentAsync();
		}

		public Task RetryAsync()
		{
			return DownloadContentAsync();
		}

		/// <summary>
		/// Does nothing unless paused. Completing the TCS releases a waiting CheckForPauseAsync,
		/// which then continues the download.
		/// </summary>
		public Task ResumeAsync()
		{
			if (!_isPaused)
			{
				return Task.CompletedTask;
			}

			Log.Model.Info($"Resuming download of {_content.BlobName}");

			_isPaused = false;
			_pauseCts = new CancellationTokenSource();

			_pauseTaskCompletionSource?.TrySetResult(true);

			ChangeStatus("Downloading");

			return Task.CompletedTask;
		}

		/// <summary>
		/// The TCS is created after the flag is set; CheckForPauseAsync waits only when both are
		/// present.
		/// </summary>
		public async Task PauseAsync()
		{
			if (_isPaused)
			{
				return;
			}

			Log.Model.Info($"Pausing download of {_content.BlobName}");

			_isPaused = true;

			await _pauseCts.CancelAsync().ConfigureAwait(false);
			_pauseTaskCompletionSource = new TaskCompletionSource<bool>();

			ChangeStatus("Paused");
		}

		/// <summary>
		/// Ignored after dispose or an earlier cancel. A task that has failed (HasIssue) only
		/// raises TaskCancelled and leaves its tokens alone, so it can be dismissed.
		/// </summary>
		public async Task CancelAsync()
		{
			if (_isDisposed || _isCancelled)
			{
				return;
			}

			Log.Model.Info($"Cancelling download of {_content.BlobName}");

			if (HasIssue)
			{
				TaskCancelled?.Invoke(this);

				return;
			}

			CanCancel = false;
			CanPause = false;
			// Set before cancelling, so DownloadContentAsync skips completion even if the transfer
			// ends without throwing.
			_isCancelled = true;

			// Cancel the main operation first to stop active downloads
			await _cts.CancelAsync().ConfigureAwait(false);

			// Then cancel the pause CTS to unblock any pause waits
			try
			{
				await _pauseCts.CancelAsync().ConfigureAwait(false);
			}
			catch (ObjectDisposedException)
			{
				// Already disposed, nothing to cancel
			}

			ChangeStatus("Cancelled");

			TaskCancelled?.Invoke(this);
		}

		/// <summary>
		/// Resets per-attempt state first so a retry starts from zero progress with the controls
		/// enabled again.
		/// </summary>
		private async Task DownloadContentAsync()
		{
			try
			{
				ChangeStatus("Preparing");
				_cts.TryReset();
				_pauseCts = new CancellationTokenSource();
				_downloadedBytes = 0;
				_isPaused = false;
				_isCancelled = false;
				HasIssue = false;
				CanCancel = true;
				CanPause = true;

				var blobPropertiesResponse = await TryGetBlobPropertiesAsync().ConfigureAwait(false);

				// Null means the properties could not be read even after any SAS refresh. HasIssue
				// and CanCancel let the user dismiss the failed task through CancelAsync.
				if (blobPropertiesResponse is null)
				{
					HasIssue = true;
					CanCancel = true;

					TaskFailed?.Invoke(this, "Download failed - Could not access blob", string.Empty);

					return;
				}

				var blobSize = blobPropertiesResponse.Value.ContentLength;

				TotalSizeInBytes = blobSize;

				var stopwatch = new Stopwatch();
				var progressHandler = new Progress<long>();

				// Example: 52,428,800 of 104,857,600 bytes after 10 s gives Progress 50, speed
				// 52428800 / 10 / 1024 = 5120 KB/s, and remaining (104857600 − 52428800) / 5242880
				// = 10 s. Math.Max keeps the rate divisor at least 1 byte per second.
				progressHandler.ProgressChanged += (_, bytesReceived) =>
				{
					_downloadedBytes = bytesReceived;
					Progress = (int)(((double)bytesReceived / blobSize) * 100);

					// Skips the rate math while no time has elapsed, which would otherwise divide
					// by zero.
					if (stopwatch.Elapsed.TotalSeconds > 0)
					{
						TransferSpeedInKilobytesPrSecond = (int)(bytesReceived / stopwatch.Elapsed.TotalSeconds / 1024);
						RemainingTime = TimeSpan.FromSeconds((blobSize - bytesReceived) / Math.Max(1, bytesReceived / stopwatch.Elapsed.TotalSeconds));
					}
				};

				var blobClientOptions = new BlobDownloadToOptions
				{
					ProgressHandler = progressHandler
				};

				// Create truncates an existing file, so no old bytes are left at the end of the
				// file.
				await using (var fileStream = File.Create(DownloadFilePath))
				{
					stopwatch.Start();
					ChangeStatus("Downloading");

					// If a pause was requested before this point, the method waits here until
					// ResumeAsync completes the TCS.
					await CheckForPauseAsync().ConfigureAwait(false);
					// The main token is passed in, so CancelAsync makes the transfer throw and the
					// catch below stays silent.
					await TryDownloadToAsync(fileStream, blobClientOptions, _cts.Token)
						.ConfigureAwait(false);
				}

				// Completion is skipped when the task was cancelled; otherwise progress is forced
				// to 100 before the subclass step.
				if (!_isCancelled)
				{
					Progress = 100;
					ChangeStatus("Downloaded");

					await PostDownloadAsync().ConfigureAwait(false);

					TaskCompleted?.Invoke(this, DownloadFilePath);
				}
			}
			catch (Exception exception)
			{
				// Don't report failures if the task was cancelled
				if (_cts.IsCancellationRequested)
				{
					return;
				}

				// The failure is reported to listeners first, then logged at debug level with the
				// exception.
				HasIssue = true;
				CanCancel = true;

				TaskFailed?.Invoke(this, "Download failed", string.Empty);

				Log.Model.Debug(exception, $"Failure | Blob {_content.BlobName}");
			}
		}

		/// <summary>
		/// Returns null on any failure. An authorization error gets one SAS refresh and retry; an
		/// exception from that retry is thrown out of the catch clause, so it reaches
		/// DownloadContentAsync and is reported as "Download failed".
		/// </summary>
		private async Task<Response<BlobProperties>?> TryGetBlobPropertiesAsync()
		{
			try
			{
				return await _blobClient.GetPropertiesAsync(cancellationToken: _cts.Token)
					.ConfigureAwait(false);
			}
			catch (RequestFailedException requestFailedException) when (IsAuthorizationError(requestFailedException))
			{
				Log.Model.Info($"Authorization error getting blob properties for {_content.BlobName} - attempting to refresh SAS URI");

				if (await RefreshSasUriAndRecreateBlobClient().ConfigureAwait(false))
				{
					Log.Model.Info("Retrying GetPropertiesAsync with refreshed SAS URI");
					return await _blobClient.GetPropertiesAsync(cancellationToken: _cts.Token)
						.ConfigureAwait(false);
				}

				Log.Model.Warn("Could not refresh SAS URI - download will likely fail");
				return null;
			}
			catch (Exception getPropertiesError)
			{
				Log.Model.Debug(getPropertiesError, "Failure getting properties");
				return null;
			}
		}

		/// <summary>
		/// Exceptions that are not authorization errors propagate unchanged to
		/// DownloadContentAsync.
		/// </summary>
		private async Task TryDownloadToAsync(FileStream stream, BlobDownloadToOptions options, CancellationToken token)
		{
			try
			{
				await _blobClient.DownloadToAsync(
					stream,
					options: options,
					cancellationToken: token
				).ConfigureAwait(false);
			}
			catch (RequestFailedException requestFailedException) when (IsAuthorizationError(requestFailedException))
			{
				Log.Model.Info($"Authorization error during download of {_content.BlobName} - attempting to refresh SAS URI");

				// Try to refresh the SAS URI and recreate the blob client
				if (await RefreshSasUriAndRecreateBlobClient().ConfigureAwait(false))
				{
					Log.Model.Info("Retrying download with refreshed SAS URI");

					// Reset the stream position for retry
					stream.Position = 0;
					// Truncating drops bytes written by the failed attempt, so the retry writes
					// the file from the start.
					stream.SetLength(0);

					// Retry with the new blob client
					await _blobClient.DownloadToAsync(
						stream,
						options: options,
						cancellationToken: token
					).ConfigureAwait(false);
				}
				else
				{
					Log.Model.Error("Could not refresh SAS URI - download failed");
					// Rethrows the original authorization exception with its stack trace.
					throw;
				}
			}
		}

		private async Task CheckForPauseAsync()
		{
			if (!_isPaused || _pauseTaskCompletionSource == null)
			{
				return;
			}

			ChangeStatus("Paused");
			await _pauseTaskCompletionSource.Task.ConfigureAwait(false);
			ChangeStatus("Downloading");
		}

		/// <summary>
		/// Exceptions are turned into false. Both the client and _content.SasUri are updated, so a
		/// later refresh starts from the newest URI.
		/// </summary>
		private async Task<bool> RefreshSasUriAndRecreateBlobClient()
		{
			try
			{
				Log.Model.Info($"Attempting to refresh SAS URI for blob {_content.BlobName}");
				ChangeStatus("Refreshing authorization");

				var newSasUri = await _downloadableContentService
					.RefreshSasUri(_content.SasUri)
					.ConfigureAwait(false);

				// A null or empty URI from the service counts as failure, and the old client is
				// kept.
				if (string.IsNullOrEmpty(newSasUri))
				{
					Log.Model.Warn("Failed to refresh SAS URI - no new URI returned");
					return false;
				}

				// Recreate the blob client with the new SAS URI
				_blobClient = CreateBlobClient(newSasUri, _content.BlobName);
				_content.SasUri = newSasUri;

				Log.Model.Info("Successfully refreshed SAS URI");
				return true;
			}
			catch (Exception exception)
			{
				Log.Model.Error(exception, "Failed to refresh SAS URI");
				return false;
			}
		}

		/// <summary>
		/// For example, a 403 matches whatever its error code is, and a 400 with code
		/// AuthenticationFailed also matches.
		/// </summary>
		private static bool IsAuthorizationError(RequestFailedException exception)
		{
			return exception.Status is 401 or 403 ||
				exception.ErrorCode == "AuthorizationFailure" ||
				exception.ErrorCode == "AuthenticationFailed";
		}

		/// <summary>
		/// Builds a container client from the SAS URI, then a blob client for the blob name.
		/// Without an injected handler it uses SharedTransport; with one it builds a separate
		/// transport. The SDK retries with exponential backoff, up to 3 times, starting at 10 s and
		/// capped at 90 s.
		/// </summary>
		internal static BlobClient CreateBlobClient(
			string sasUri,
			string blobName,
			HttpMessageHandler? transportHandler = null)
		{
			var containerClient = new BlobContainerClient(
				new Uri(sasUri),
				new BlobClientOptions(version: (BlobClientOptions.ServiceVersion)30)
				{
					Transport = transportHandler is null
						? SharedTransport
						: CreateTransport(transportHandler),
					Retry =
					{
						Mode = Azure.Core.RetryMode.Exponential,
						MaxRetries = 3,
						Delay = TimeSpan.FromSeconds(10),
						MaxDelay = TimeSpan.FromSeconds(90)
					}
				});

			return containerClient.GetBlobClient(blobName);
		}

		private static HttpClientTransport CreateTransport(HttpMessageHandler handler)
		{
			// The infinite HttpClient timeout keeps large downloads from being cut off by
			// HttpClient's default 100-second limit.
			var httpClient = new HttpClient(new CachedClientRequestIdHandler(handler))
			{
				Timeout = Timeout.InfiniteTimeSpan
			};

			return new HttpClientTransport(httpClient);
		}

		protected void ChangeStatus(string status)
		{
			StatusChanged?.Invoke(this, status);
		}

		/// <summary>
		/// Safe to call more than once; the finally block marks the task disposed even if a Dispose
		/// call throws, so CancelAsync returns early afterwards.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			try
			{
				_cts.Dispose();
				_pauseCts.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}
	}
}
