/*
 * Creates download jobs that run through an injected download service. Each job gets a new
 * Progress<IDataReceiveProgress>, which is passed to the job base class. When the base class runs
 * DoWork, its Progress property goes to the service, so the service's reports reach that object.
 * The job completes with a null result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.FileSystem;
using MelraLin.Job.BaseJob;

namespace MelraLin.Networking.Jobs {
	public sealed class FileDownloadJobFactory : IFileDownloadJobFactory {
		private readonly IFileDownloadService _fileDownloadService;

		public FileDownloadJobFactory(IFileDownloadService fileDownloadService) {
			_fileDownloadService = fileDownloadService;
		}

		public IFileDownloadJob DownloadFile(Uri uri, IFile dstFile, CancellationToken cancellationToken = default) {
			// Without custom headers, null is passed on as the header set.
			return DownloadFile(uri, dstFile, null, cancellationToken);
		}

		public IFileDownloadJob DownloadFile(Uri uri, IFile dstFile, Dictionary<string, string> customHeaders,
			CancellationToken cancellationToken = default) {
			// Progress<T> captures the synchronization context current at this call. Its handlers
			// are posted there, not run on the downloading thread.
			var progress = new Progress<IDataReceiveProgress>();
			return new FileDownloadJob(uri, dstFile, customHeaders, _fileDownloadService, progress, cancellationToken);
		}

		private class FileDownloadJob : BaseProgressJob<IDataReceiveProgress>, IFileDownloadJob {
			private readonly Dictionary<string, string> _customHeaders;
			private readonly Uri _downloadUrl;
			private readonly IFile _dstFile;
			private readonly IFileDownloadService _fileDownloadService;

			public FileDownloadJob(Uri downloadUrl, IFile dstFile, Dictionary<string, string> customHeaders,
				IFileDownloadService fileDownloadService,
				Progress<IDataReceiveProgress> progress, CancellationToken cancellationToken) : base(progress, cancellationToken) {
				_downloadUrl = downloadUrl;
				_dstFile = dstFile;
				_customHeaders = customHeaders;
				_fileDownloadService = fileDownloadService;
			}

			/// <summary>
			/// The token used is the one the base class passes in. The null return is the job
			/// result, since a download produces no value.
			/// </summary>
			protected override async Task<object> DoWork(CancellationToken cancellationToken = default) {
				await _fileDownloadService.DownloadFileAsync(_downloadUrl, _dstFile, _customHeaders, Progress, cancellationToken);
				return null;
			}
		}
	}
}
