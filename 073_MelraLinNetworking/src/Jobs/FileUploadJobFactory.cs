/*
 * Creates upload jobs that call the injected upload service with the URL, source file, optional
 * headers and HTTP method. Unlike downloads, the progress sink comes from the caller and may be
 * null. The job exposes its source file and URL, and FileUploadJobUtilities uses the file's length
 * to total several uploads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.FileSystem;
using MelraLin.Job.BaseJob;

namespace MelraLin.Networking.Jobs {
	public sealed class FileUploadJobFactory : IFileUploadJobFactory {
		private readonly IFileUploadService _fileUploadService;

		public FileUploadJobFactory(IFileUploadService fileUploadService) {
			_fileUploadService = fileUploadService;
		}

		public IFileUploadJob UploadFile(Uri uploadUrl, IFile srcFile, string httpMethod = null,
			IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default) {
			// Omitting headers forwards null as the header set. The method and progress are passed
			// through unchanged.
			return UploadFile(uploadUrl, srcFile, null, httpMethod, progress, cancellationToken);
		}

		public IFileUploadJob UploadFile(Uri uploadUrl, IFile srcFile, Dictionary<string, string> customHeaders, string httpMethod = null,
			IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default) {
			// A null httpMethod or progress is passed on as is. The job base class and the service
			// decide how to handle those nulls.
			return new FileUploadJob(uploadUrl, srcFile, customHeaders, httpMethod, progress, _fileUploadService, cancellationToken);
		}

		private class FileUploadJob : BaseProgressJob<IDataSendProgress>, IFileUploadJob {
			private readonly Dictionary<string, string> _customHeaders;
			private readonly IFileUploadService _fileUploadService;
			private readonly string _httpMethod;

			public FileUploadJob(Uri uploadUrl, IFile sourceFile, Dictionary<string, string> customHeaders, string httpMethod,
				IProgress<IDataSendProgress> progress, IFileUploadService fileUploadService, CancellationToken cancellationToken) : base(progress, cancellationToken) {
				SourceFile = sourceFile;
				UploadUrl = uploadUrl;
				_customHeaders = customHeaders;
				_httpMethod = httpMethod;
				_fileUploadService = fileUploadService;
			}

			/// <summary>
			/// Kept public so sequential upload helpers can sum source file lengths before any job
			/// starts.
			/// </summary>
			public IFile SourceFile { get; }
			public Uri UploadUrl { get; }

			protected override async Task<object> DoWork(CancellationToken cancellationToken = default) {
				// Awaiting the service call means the job ends only when the upload finishes or
				// throws. The null return is the job result.
				await _fileUploadService.UploadFileAsync(UploadUrl, SourceFile, _customHeaders, _httpMethod, Progress, cancellationToken);
				return null;
			}
		}
	}
}
