using System.Linq;
using System.Threading;

namespace MelraLin.Networking.Jobs
{
	public partial class MultiFileUploadCompositeJob
	{
		private long _totalBytesSent;

		/// <summary>
		/// Turns one child's report into the progress of the whole upload: the bytes of every
		/// report so far are added up, and the expected total is the size of all added files. A
		/// report carries no sign of its job, so the sum is kept over the chunk sizes.
		/// </summary>
		private IDataSendProgress SumProgress(IDataSendProgress childProgress)
		{
			var totalBytesSent = Interlocked.Add(ref _totalBytesSent, childProgress.BytesSent);

			return new DataSendProgress
			{
				BytesSent = childProgress.BytesSent,
				TotalBytesSent = totalBytesSent,
				TotalBytesExpectedToSend = _fileUploadJobs.Keys.Sum(job => job.SourceFile.Length)
			};
		}
	}
}
