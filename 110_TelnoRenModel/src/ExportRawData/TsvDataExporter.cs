/*
 * Exports raw take data to tab-separated files and tracks each export as a please-wait job.
 * ExportAsync splits a request into at most one combined key-metrics task plus one task per
 * distinct take. Each task gets its own Guid, under which _counters holds its count of finished
 * writes and _writeTasks holds its pending file writes. The per-take path loads the take and
 * builds its analysis in a snapshot read, and ExportInternal starts one writer per requested flag.
 * Each writer's continuation advances the progress bar, and the handler then awaits them all.
 * Clear drops the write lists and removes recorded jobs from the please-wait model.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Capture;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.ExportRawData.DataTypes;
using TelnoRen.Model.ExportRawData.FileWriters;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Data;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.Interfaces.Entities.Wrappers;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Persistence.FileStorage;
using Subjects = System.Reactive.Subjects;
using System.Reactive.Linq;
using MelraLin.Utils.Types.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using static System.FormattableString;
using Takes = System.Collections.Generic.IEnumerable<int>;
using static TelnoRen.Model.ModelResources;
using MelraLin.Extensions.String;
using FeatureFlags = TelnoRen.Model.Interfaces.FeatureFlags.IFeatureFlagsModel;
using TelnoRen.Model.Interfaces.Messages;
using System.Windows;
using MelraLin.Utils.Extensions;
using static TelnoRen.Utilities.Processes.ProcessExtensions;
using MotionCatalyst.Extensions.String;
using GalaSoft.MvvmLight.Messaging;


// ReSharper disable ObjectCreationAsStatement

namespace TelnoRen.Model.ExportRawData
{
	/// <summary>
	/// One instance can run several exports at once, because all per-export state is keyed by a
	/// fresh Guid in concurrent dictionaries.
	/// </summary>
	public sealed class TsvDataExporter
	{
		/// <summary>
		/// Asks a Yes/No question through the MVVM Light messenger and opens the folder from the
		/// answer callback, so this method returns before the user has chosen.
		/// </summary>
		public static void AskUserThenOpenExportFolderOnYes(DirectoryInfo outputDir, string dialogMessage = "Do you want to open the folder?")
		{
			var notifyUserAction = new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult>(
				null,
				result =>
				{
					try
					{
						// Any answer other than Yes does nothing; only the attempt to open the
						// folder is guarded by the catch below.
						if (result == MessageBoxResult.Yes)
						{
							Start(outputDir.FullName, "");
						}
					}
					catch (Exception x)
					{
						// A failure to open is logged and reported back to the user as a separate
						// OK dialog; it is not rethrown to whoever invoked the callback.
						Log.Model.Error(x, $"Error opening folder [{outputDir}].");
						Messenger.Default.Send(new TelnoRenDialogMessage(
									title: "Could not open folder",
									message: $"Could not open directory: {outputDir}",
									button: MessageBoxButton.OK,
									dialog: TelnoRenDialogsEnum.OpenFolderError,
									details: null
								));
					}
				});
			
			// The callback travels inside the message, so the folder opens only after the receiver
			// of this message passes the user's choice back through notifyUserAction.
			var message = new TelnoRenQuestionDialogMessage(
				title: "Open folder?",
				message: dialogMessage,
				button: MessageBoxButton.YesNo,
				notifyUserAction: notifyUserAction, false
				);
			Messenger.Default.Send(message);
		}

		public void Clear()
		{
			// Only the write lists are dropped; _counters keeps its entries.
			_writeTasks.Clear();
			lock (_pleaseWaitJobs)
			{
				foreach (var job in _pleaseWaitJobs)
				{
					try
					{
						// The loop runs under the same lock used when jobs are recorded, so a job
						// that finishes meanwhile cannot change the list during enumeration.
						_pleaseWaitModel.Remove(job);
					}
					catch (Exception x)
					{
						Log.Model.Error(x, "Failure trying to clean pleaseWaitModel");
						// Rethrowing ends the loop, so jobs after the failing one stay in the
						// please-wait model.
						throw;
					}
				}
			}
		}

        public TsvDataExporter(
            FeatureFlags featureFlagsModel,
            ISettingsModel settingsModel,
            ITakeDataFilesService takeDataFiles,
            ICaptureSettings captureSettings,
            IDbRepository repository,
            IPleaseWaitModel pleaseWaitModel,
            ISchedulers schedulers,
            IAnalysisFactory analysisFactory
        ) {
			if (null == captureSettings) throw new ArgumentNullException(nameof(captureSettings));

			_schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
			_featureFlagsModel = featureFlagsModel ?? throw new ArgumentNullException(nameof(featureFlagsModel));
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
			_takeDataFiles = takeDataFiles ?? throw new ArgumentNullException(nameof(takeDataFiles));
			_repository = repository ?? throw new ArgumentNullException(nameof(repository));
			_pleaseWaitModel = pleaseWaitModel ?? throw new ArgumentNullException(nameof(pleaseWaitModel));
			_analysisFactory = analysisFactory ?? throw new ArgumentNullException(nameof(analysisFactory));
        }

		readonly FeatureFlags _featureFlagsModel;
		private readonly ISchedulers _schedulers;
		private readonly ISettingsModel _settingsModel;
		private readonly IPleaseWaitModel _pleaseWaitModel;
		private readonly IDbRepository _repository;
		private readonly ITakeDataFilesService _takeDataFiles;
		private readonly IAnalysisFactory _analysisFactory;

		/// <summary>
		/// Maps each export's Guid to the writer tasks ExportInternal or the key-metrics handler
		/// starts; handlers await this list to know when every file is written.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, IList<Task>> _writeTasks = new ConcurrentDictionary<Guid, IList<Task>>();
		/// <summary>
		/// Per-export count of finished writes, used to turn completions into a fraction of the
		/// total.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, int> _counters = new ConcurrentDictionary<Guid, int>();
		/// <summary>
		/// Jobs whose task has completed without throwing; a plain List, so every access goes
		/// through lock (_pleaseWaitJobs).
		/// </summary>
		private readonly IList<IPleaseWaitJob> _pleaseWaitJobs = new List<IPleaseWaitJob>();
		/// <summary>
		/// Returns tasks that are already running; the caller only awaits them. Example: takeIds
		/// {3,3,5}, Force|KeyMetrics, the export flag on and exportSingleKeyMetricsFile true gives
		/// one key-metrics task for [3,5], then types become Force, so two take tasks follow: three
		/// in all.
		/// </summary>
		public IEnumerable<Task> ExportAsync(DirectoryInfo directory, IEnumerable<int> takeIds, TsvDataTypeEnum typesToExport,
			bool exportSingleKeyMetricsFile, CancellationToken ct = default)
		{
			ct.ThrowIfCancellationRequested();
			var takesIdsArr = takeIds.Distinct().ToArray();
			var exportTasks = new List<Task>();
			if (CheckForUniqueKeyMetricsFile(typesToExport, exportSingleKeyMetricsFile))
			{
				exportTasks.Add(ExportSingleKeyMetricsFileAsync(directory, takesIdsArr, ct));
				typesToExport ^= TsvDataTypeEnum.KeyMetrics; // as not to duplicate the work
			}

			// Reached when KeyMetrics was the only flag and has been handled by the combined file,
			// so no per-take folders are made.
			if (typesToExport == default)
				return exportTasks;

			foreach (var tid in takesIdsArr)
				exportTasks.Add(ExportTakeAsync(directory, tid, typesToExport, ct));
			return exportTasks;
		}

		private bool CheckForUniqueKeyMetricsFile(TsvDataTypeEnum typesToExport, bool exportSingleKeyMetricsFile)
		{
			// All three conditions must hold; otherwise KeyMetrics stays in the flags and
			// ExportInternal writes it per take, again subject to the feature flag.
			return typesToExport.HasFlag(TsvDataTypeEnum.KeyMetrics) && _featureFlagsModel.KeyMetrics.ExportKeyMetrics.Value && exportSingleKeyMetricsFile;
		}

		private async Task ExportSingleKeyMetricsFileAsync(DirectoryInfo directory, IEnumerable<int> takesId, CancellationToken ct = default)
		{
			ct.ThrowIfCancellationRequested();
			var exportProcessGuid = Guid.NewGuid();
			var progress = new Progress<double>();
			IProgress<double> progressReporter = progress;
			// The linked source is handed to the job, so cancelling from the please-wait UI or
			// through the caller's token both stop the export.
			var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
			_counters.TryAdd(exportProcessGuid, 0);
			_writeTasks.TryAdd(exportProcessGuid, new List<Task>());

			// Calling the handler here starts it before the job is registered, so progress may
			// already be reported when Add runs.
			IPleaseWaitJob job = _pleaseWaitModel.Add($"Export raw data","Key Metrics File " + exportProcessGuid, HandleExportSingleKeyMetricsFileAsync(exportProcessGuid, takesId, progressReporter, directory, cts.Token), progress, cts);
			
			// If the export throws, the exception propagates from this await and the job is never
			// recorded for Clear.
			await job.Task.ConfigureAwait(false);
			lock (_pleaseWaitJobs)
			{
				_pleaseWaitJobs.Add(job);
			}
		}

		private async Task ExportTakeAsync(DirectoryInfo directory, int takeId, TsvDataTypeEnum typesToExport, CancellationToken ct = default)
		{
			ct.ThrowIfCancellationRequested();
			var exportProcessGuid = Guid.NewGuid();
			var progress = new Progress<double>();
			IProgress<double> progressReporter = progress;
			var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
			_counters.TryAdd(exportProcessGuid, 0);
			_writeTasks.TryAdd(exportProcessGuid, new List<Task>());

			// The job label is the truncated student name, or "(no student)", followed by the take
			// date in the sortable "s" date-time pattern.
			var note = await _repository.DoReadOnlyAsync(ctx =>
			{
				var take = ctx.GetTake(takeId);
				var student = FileStorageService.TruncateFullStudentName(take.Session?.Student?.FullName) ?? "(no student)";
				return $"{student} {take.Date:s}";
			}, SqliteTransactionLevel.Snapshot).ConfigureAwait(false);
			IPleaseWaitJob job = _pleaseWaitModel.Add($"Export raw data", note, HandleExportAsync(takeId, exportProcessGuid, progressReporter, directory, typesToExport, cts, ct), progress, cts);
			
			await job.Task.ConfigureAwait(false);
			lock (_pleaseWaitJobs)
			{
				_pleaseWaitJobs.Add(job);
			}
		}
		/// <summary>
		/// Per-take subfolder name; the take id at the end keeps two takes from the same student
		/// and day in separate folders.
		/// </summary>
		private static string GetDirectoryNameByTake(Take take) => $"{FileStorageService.TruncateFullStudentName(take.Session?.Student?.FullName) ?? "(no student)"} - {take.Date:yyyy-MM-dd} - {take.id}";
		
		private async Task HandleExportAsync(int takeId, Guid exportProcessGuid, IProgress<double> progressReporter,
			DirectoryInfo directory, TsvDataTypeEnum typesToExport, CancellationTokenSource cts, CancellationToken ct)
		{
			// Loading the take data and building TakeAnalysis both happen inside one snapshot
			// read, so the analysis sees the same database state as the loaded take.
			var (takeWithData, takeAnalysis) = await _repository.DoReadOnlyAsync(ctx =>
			{
				ct.ThrowIfCancellationRequested();
				var selectedTake = ctx.GetTake(takeId);
				var loadTake = _takeDataFiles.GetTakeWithData(selectedTake);
				TakeAnalysis takeAnalysis = new TakeAnalysis(loadTake, _settingsModel, _schedulers, _repository, _analysisFactory);
				return (loadTake, takeAnalysis);
			}, SqliteTransactionLevel.Snapshot);
			progressReporter.Report(0.1);
			// Loading counts as the first tenth. Example: with 4 writers, the second completion
			// reports 0.5, shown as 0.1 + 0.9 × 0.5 = 0.55.
			var progress = progressReporter.CreateTransformProgress(p => 0.1 + 0.9 * p);
			ct.ThrowIfCancellationRequested();
			// ExportInternal only starts the writers and returns; this await on the list it filled
			// is what makes the job finish after the last file.
			ExportInternal(exportProcessGuid, directory, takeWithData, takeAnalysis, progress, typesToExport, cts.Token);
			await Task.WhenAll(_writeTasks[exportProcessGuid].ToArray());
		}
		
		private async Task HandleExportSingleKeyMetricsFileAsync(Guid exportProcessGuid, IEnumerable<int> takesId, IProgress<double> progressReporter, DirectoryInfo directory, CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();
			var takeWithAnalysisList = new List<(ITakeWithData, IAnalysisResults)>();
			
			foreach (var takeId in takesId)
			{
				var (takeWithData, takeAnalysis) = await _repository.DoReadOnlyAsync(ctx =>
				{
					ct.ThrowIfCancellationRequested();
					var selectedTake = ctx.GetTake(takeId);
					var loadTake = _takeDataFiles.GetTakeWithData(selectedTake);
					TakeAnalysis takeAnalysis = new TakeAnalysis(loadTake, _settingsModel, _schedulers, _repository, _analysisFactory);
					return (loadTake, takeAnalysis);
				}, SqliteTransactionLevel.Snapshot);
				// Waits for the first analysis result of each take, one take at a time; Rx Timeout
				// raises a TimeoutException after 30 seconds, failing the whole combined export.
				var results = await takeAnalysis.TorbetroKcsAnalysis.AnalysisResults.FirstAsync().Timeout(30.s());
				ct.ThrowIfCancellationRequested();
				takeWithAnalysisList.Add((takeWithData, results));
			}
			ct.ThrowIfCancellationRequested();
			directory.Create();
			// Only one file is written here, so its completion reports 1.0, which maps to 0.1 +
			// 0.9 × 1 = 1.0.
			const int totalJobs = 1;
			progressReporter.Report(0.1);
			var progress = progressReporter.CreateTransformProgress(p => 0.1 + 0.9 * p);
			Task keyMetricTask;
			// The continuation is scheduled with ct, so once ct is cancelled the continuation is
			// cancelled and the awaited WhenAll ends cancelled instead of reporting progress.
			keyMetricTask = KeyMetricsTsv.Write(takeWithAnalysisList, directory, ct).ContinueWith(task => HandleProgressUpdate(task, exportProcessGuid, progress, totalJobs), ct);
			_writeTasks[exportProcessGuid].Add(keyMetricTask);
			await Task.WhenAll(_writeTasks[exportProcessGuid].ToArray());
		}

        private void ExportInternal(
            Guid exportProcessGuid,
            DirectoryInfo rootDirectory, 
            ITakeWithData take,
            TakeAnalysis analysis,
            IProgress<double> progress,
            TsvDataTypeEnum typesToExport, CancellationToken ct = default)
        {
            // The per-take folder sits under the chosen root and is created before any writer
            // starts.
            var directory = new DirectoryInfo(Path.Combine(rootDirectory.FullName, GetDirectoryNameByTake(take.Entity)));
            directory.Create();
            ct.ThrowIfCancellationRequested();
            
            // The denominator counts every set flag, so each finished writer adds 1/totalJobs to
            // the fraction HandleProgressUpdate reports.
            var totalJobs = typesToExport.GetFlags().Count;
            ct.ThrowIfCancellationRequested();

            // Every block below starts its writer without awaiting it and stores the continuation,
            // not the writer, in the shared list, so the awaiting handler also sees failures
            // rethrown by HandleProgressUpdate.
            if (typesToExport.HasFlag(TsvDataTypeEnum.Force))
            {
                Task writeForceDataTsv;
                writeForceDataTsv = ForceDataTsv.Write(directory, analysis, ct).ContinueWith(task => HandleProgressUpdate(task, exportProcessGuid, progress, totalJobs), ct);
                _writeTasks[exportProcessGuid].Add(writeForceDataTsv);
            }
            ct.ThrowIfCancellationRequested();
            if (typesToExport.HasFlag(TsvDataTypeEnum.LaunchMonitor))
            {
                Task writeLaunchMonitorTsv;
                writeLaunchMonitorTsv = LaunchMonitorTsv.Write(directory, take, ct).ContinueWith(task => HandleProgressUpdate(task, exportProcessGuid, progress, totalJobs), ct);
                _writeTasks[exportProcessGuid].Add(writeLaunchMonitorTsv);
            }
            ct.ThrowIfCancellationRequested();
            if (typesToExport.HasFlag(TsvDataTypeEnum.Bookmarks))
            {
                Task writeBookmarksTsv;
                writeBookmarksTsv = BookmarksTsv.Write(directory, take, ct).ContinueWith(task => HandleProgressUpdate(task, exportProcessGuid, progress, totalJobs), ct);
                _writeTasks[exportProcessGuid].Add(writeBookmarksTsv);
            }
            ct.ThrowIfCancellationRequested();
            // GolfFacts is written only for golf takes, whatever the flags say.
            if (take.Entity.SportID == SportEnum.Golf && typesToExport.HasFlag(TsvDataTypeEnum.GolfFacts))
            {
                // The club comes from a blocking read on the calling thread, unlike the
                // asynchronous reads elsewhere.
                var club = _repository.DoReadOnly(ctx => ctx.GetClubForTake(take.Entity.id), SqliteTransactionLevel.Snapshot);
                Task writeGolfFactsTsv;
                writeGolfFactsTsv = GolfFactsTsv.Write(directory, take.Entity.GetBookmarks(), club.Name, analysis, ct).ContinueWith(task => HandleProgressUpdate(task, exportProcessGuid, progress, totalJobs), ct);
                _writeTasks[exportProcessGuid].Add(writeGolfFactsTsv);
            }
            ct.ThrowIfCancellationRequested();
			if (typesToExport.HasFlag(TsvDataTypeEnum.CoPDistribution))
			{
				Task writeCoPFactsTsv;
				writeCoPFactsTsv = CoPDistributionTsv.Write(directory, analysis, ct).ContinueWith(task => HandleProgressUpdate(task, exportProcessGuid, progress, totalJobs), ct);
				_writeTasks[exportProcessGuid].Add(writeCoPFactsTsv);
			}

			ct.ThrowIfCancellationRequested();
			if (typesToExport.HasFlag(TsvDataTypeEnum.PressureData))
			{
				Task writePressureDataTsv;
				writePressureDataTsv = PressureDataTsv.Write(directory, analysis, ct).ContinueWith(task => HandleProgressUpdate(task, exportProcessGuid, progress, totalJobs), ct);
				_writeTasks[exportProcessGuid].Add(writePressureDataTsv);
			}
            ct.ThrowIfCancellationRequested();
            // KeyMetrics is written per take only while the feature flag is on.
            if (typesToExport.HasFlag(TsvDataTypeEnum.KeyMetrics) && _featureFlagsModel.KeyMetrics.ExportKeyMetrics.Value)
            {
                Task writeKeyMetricsTsv;
                writeKeyMetricsTsv = KeyMetricsTsv.Write(analysis.TorbetroKcsAnalysis, directory, analysis.TakeId, ct).ContinueWith(task => HandleProgressUpdate(task, exportProcessGuid, progress, totalJobs), ct);
                _writeTasks[exportProcessGuid].Add(writeKeyMetricsTsv);
            }

			if (typesToExport.HasFlag(TsvDataTypeEnum.CoPVelocity))
			{
				Task writeCoPVelocityTsv;
				writeCoPVelocityTsv = CoPVelocityTsv.Write(directory, analysis, ct).ContinueWith(task => HandleProgressUpdate(task, exportProcessGuid, progress, totalJobs), ct);
				_writeTasks[exportProcessGuid].Add(writeCoPVelocityTsv);
			}
			
			if (typesToExport.HasFlag(TsvDataTypeEnum.VerticalForceByPressure))
			{
				Task writeVerticalForceByPressureTsv;
				writeVerticalForceByPressureTsv = VerticalForceByPressureTsv.Write(directory, analysis, _settingsModel.General, ct).ContinueWith(task => HandleProgressUpdate(task, exportProcessGuid, progress, totalJobs), ct);
				_writeTasks[exportProcessGuid].Add(writeVerticalForceByPressureTsv);
			}

        }

        /// <summary>
        /// Runs as each writer's continuation; it either rethrows the writer's failure or counts
        /// one more finished write for this export.
        /// </summary>
        private void HandleProgressUpdate(Task task, Guid guid, IProgress<double> progress, int totalJobs)
        {
	        if (task.IsFaulted && task.Exception != null)
	        {
		        // Throwing the writer's AggregateException faults the continuation task, and that
		        // fault reaches the Task.WhenAll that awaits the list.
		        throw task.Exception;
	        }
	        // Continuations can run at the same time on pool threads, so the count is bumped
	        // atomically. Example: the third of 4 writers reports 3 / 4.0 = 0.75.
	        var count = _counters.AddOrUpdate(guid, 1, (_, current) => current + 1);
	        progress.Report(count / (double)totalJobs);
        }
	}
}
