/*
 * Composite job that runs a set of file upload jobs as its children and feeds their progress into
 * its own reporter. AddJob hands the builder a progress reporter transformed through SumProgress
 * and records the job it builds, and GenerateChildJobs then returns the recorded jobs.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using MelraLin.Azure.Core;
using MelraLin.FileSystem;
using MelraLin.Job;
using MelraLin.Job.CompositeJob;
using MelraLin.Networking.Extensions;
using MelraLin.Networking.Http;
using MelraLin.Utils.Extensions;

namespace MelraLin.Networking.Jobs
{
	public partial class MultiFileUploadCompositeJob : BaseCompositeProgressJob<IDataSendProgress>
	{
		/// <summary>
		/// Keys are the child jobs, and each value starts as a zeroed DataSendProgress.
		/// </summary>
		private readonly Dictionary<IFileUploadJob, IDataSendProgress> _fileUploadJobs = new Dictionary<IFileUploadJob, IDataSendProgress>();

		public MultiFileUploadCompositeJob(IProgress<IDataSendProgress> progress, JobsExecutionStrategyBase executionStrategy = null, CancellationToken cancellationToken = default(CancellationToken)) : base(progress, executionStrategy, cancellationToken) { }

		public void AddJob(Func<IProgress<IDataSendProgress>, IFileUploadJob> buildJobFunc)
		{
			var progress = Progress.CreateTransformProgress<IDataSendProgress, IDataSendProgress>(SumProgress);
			var job = buildJobFunc(progress);
			// This uses indexer assignment, so adding the same job twice keeps one entry and
			// resets its value.
			_fileUploadJobs[job] = new DataSendProgress();
		}

		protected override IEnumerable<IJob> GenerateChildJobs(CancellationToken cancellationToken = default(CancellationToken))
		{
			return _fileUploadJobs.Keys;
		}

		private struct DataSendProgress : IDataSendProgress
		{
			public long TotalBytesExpectedToSend { get; internal set; }
			public long BytesSent { get; internal set; }
			public long TotalBytesSent { get; internal set; }
		}
    }
}
