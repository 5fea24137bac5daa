/*
 * Starts upload jobs one at a time and merges their separate progress into a single report against
 * the combined file size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelraLin.Job;

namespace MelraLin.Networking.Jobs {
	public static class FileUploadJobUtilities {
		public static async Task UploadJobsSequentially(Dictionary<IFileUploadJob, Progress<IDataSendProgress>> fileUploadJobs,
			IProgress<IDataSendProgress> progress) {
			var totalBytes = fileUploadJobs.Keys.Sum(fileUploadJob => fileUploadJob.SourceFile.Length);

			var bytesSentPreviousJobs = 0L;
			foreach (var pair in fileUploadJobs) {
				// The handler reads bytesSentPreviousJobs when it runs. With files of 100 and 300
				// bytes, a report of 50 bytes sent during the second job becomes 150 of 400.
				pair.Value.ProgressChanged += (s, p) => {
					var partialDataSendProgress = new PartialDataSendProgress(p, bytesSentPreviousJobs, totalBytes);

					progress.Report(partialDataSendProgress);
				};

				// Each job is awaited before the next one starts. A failing job therefore stops
				// the loop, and later jobs never start.
				await pair.Key.Start();

				bytesSentPreviousJobs += pair.Key.SourceFile.Length;
			}
		}

		/// <summary>
		/// Offsets one job's totals by the bytes of earlier jobs, while keeping its per-report
		/// BytesSent.
		/// </summary>
		private struct PartialDataSendProgress : IDataSendProgress {
			public PartialDataSendProgress(IDataSendProgress progress, long bytesSentPreviousJobs, long totalBytesExpected) {
				BytesSent = progress.BytesSent;
				TotalBytesSent = bytesSentPreviousJobs + progress.TotalBytesSent;
				TotalBytesExpectedToSend = totalBytesExpected;
			}

			public long BytesSent { get; }
			public long TotalBytesSent { get; }
			public long TotalBytesExpectedToSend { get; }
		}
	}
}
