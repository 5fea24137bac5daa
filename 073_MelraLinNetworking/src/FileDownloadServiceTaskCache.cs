/*
 * Lets concurrent callers asking for the same URL and destination path share one download task
 * from the wrapped service. A lock on the dictionary guards the lookup-or-start step. Every caller
 * awaits the shared task and removes the entry when it ends, so a call made after completion
 * starts a new download.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.FileSystem;

namespace MelraLin.Networking {
	public class FileDownloadServiceTaskCache : IFileDownloadService {
		private readonly IFileDownloadService _fileDownloadService;
		private readonly Dictionary<string, Task> _tasks = new Dictionary<string, Task>();

		public FileDownloadServiceTaskCache(IFileDownloadService fileDownloadService) {
			_fileDownloadService = fileDownloadService;
		}

		public async Task DownloadFileAsync(Uri downloadUrl, IFile dstFile, Dictionary<string, string> customHeaders,
			IProgress<IDataReceiveProgress> progress, CancellationToken cancellationToken = default) {
			// The key is the URL text joined with the destination path. A second caller that
			// matches an entry gets the first caller's task, and its own headers, progress and
			// token are not used.
			string resourceId = downloadUrl + dstFile.Path;

			Task task;
			lock (_tasks) {
				if (!_tasks.TryGetValue(resourceId, out task)) {
					task = _tasks[resourceId] = _fileDownloadService.DownloadFileAsync(downloadUrl, dstFile, customHeaders,
						progress, cancellationToken);
				}
			}

			try {
				await task;
			}
			finally {
				lock (_tasks) {
					_tasks.Remove(resourceId);
				}
			}
		}
	}
}
