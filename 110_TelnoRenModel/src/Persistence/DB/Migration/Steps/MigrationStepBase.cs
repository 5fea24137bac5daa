/*
 * Base for a single step that moves the database from FromVersion to FromVersion + 1. Migrate runs
 * the subclass's MigrationScript and the DatabaseInfo version update in one transaction, rolls
 * back on failure, and vacuums after commit. While a step runs, a timer fires every 100 ms,
 * computes the estimated remaining time and progress, and raises ProgressUpdated. Steps that
 * process items call StartSubstepProgressNotification and then NotifyProgressedOneItem, and the
 * estimate is then based on the mean interval between recent item completions. Otherwise the
 * estimate is EstimatedDuration minus the elapsed time.
 */
using MelraLin.Utils.Math;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
	public abstract class MigrationStepBase : IDisposable
	{
		private static readonly TimeSpan DefaultStepDuration = 500.ms();
		private static readonly TimeSpan TimeBetweenGUIUpdates = 100.ms();
		public readonly int FromVersion;
		public readonly int ToVersion;
		private readonly System.Timers.Timer _reportProgressTimer;
		private int _itemCount;
		private int _processedItemsCount;
		private DateTime? _stepStartTime;
		/// <summary>
		/// Written by NotifyProgressedOneItem on the migration thread and read on the timer thread,
		/// hence the locks around every access.
		/// </summary>
		private readonly List<DateTime> _slidingWindowOfSubstepCompletionUtcDateTimes = new();


		protected MigrationStepBase(NativeDB db, int fromVersion) : this(db, fromVersion, DefaultStepDuration)
		{
		}


		protected MigrationStepBase(NativeDB db, int fromVersion, TimeSpan guessedStepDuration)
		{
			DB = db;
			FromVersion = fromVersion;
			CurrentVersion = fromVersion;
			// Every step advances exactly one version.
			ToVersion = fromVersion + 1;
			EstimatedDuration = guessedStepDuration;
			ErrorMessage = "No error specified.";

			// Created disabled; Migrate starts it for the duration of the script only.
			_reportProgressTimer = new System.Timers.Timer(TimeBetweenGUIUpdates.TotalMilliseconds) {Enabled = false};
			_reportProgressTimer.Elapsed += ReportProgressTimerOnElapsed;
		}


		public event Action<MigrationStepBase> ProgressUpdated;
		protected NativeDB DB { get; }


		public virtual void Dispose()
		{
			_reportProgressTimer.Elapsed -= ReportProgressTimerOnElapsed;
			_reportProgressTimer.Dispose();
		}


		/// <summary>
		/// currVersion comes back as ToVersion on success and as FromVersion when the transaction
		/// fails, before the exception is rethrown.
		/// </summary>
		public void Migrate(out int currVersion)
		{
			Log.Model.Info($"Migrating DB from {FromVersion} to {ToVersion}.");
			using (var transaction = DB.GetTransaction())
			{
				try
				{
					_reportProgressTimer.Start();
					DateTime now = DateTime.UtcNow;
					_stepStartTime = now;
					// An initial report lets subscribers see the step begin before the first timer
					// tick 100 ms later.
					RaiseProgressUpdated();
					MigrationScript();
					// Written inside the same transaction, so the schema change and the stored
					// version are committed or rolled back together.
					DB.ExecuteNonQuery("UPDATE DatabaseInfo SET Version=" + ToVersion);

					// Database structure/semantics broken at this point until the migration complete
					transaction.Commit();

					Log.Model.Info($"Completed in {(DateTime.UtcNow - now).TotalSeconds:0.#} seconds.");
				}
				catch (Exception)
				{
					transaction.Rollback();
					currVersion = FromVersion;
					throw;
				}
				finally
				{
					// Stops timer reports on both success and failure.
					_reportProgressTimer.Stop();
				}
			}

			// Vacuum outside the transaction/using block:
			DB.Vacuum();
			Log.Model.Info($"Successfully updated DB from version {FromVersion} to {ToVersion}.");
			currVersion = ToVersion;
		}


		protected abstract void MigrationScript();


		/// <summary>
		/// Divides the span of the window by the number of intervals: five timestamps spanning 2 s
		/// give 2 s / 4 = 0.5 s. Fewer than two timestamps give null.
		/// </summary>
		private TimeSpan? GetMeanSubstepDuration()
		{
			lock (_slidingWindowOfSubstepCompletionUtcDateTimes) {
				var slidingWindowOfSubstepCompletionUtcDateTimes = _slidingWindowOfSubstepCompletionUtcDateTimes;
				if (slidingWindowOfSubstepCompletionUtcDateTimes.Count < 2) {
					return null;
				}
				var period = slidingWindowOfSubstepCompletionUtcDateTimes.Last() -
				             slidingWindowOfSubstepCompletionUtcDateTimes.First();
				return TimeSpan.FromTicks(period.Ticks / (slidingWindowOfSubstepCompletionUtcDateTimes.Count - 1));
			}
		}


		private double GetProgress(TimeSpan estimatedTimeRemaining)
		{
			// No item or a single item gives no useful count ratio, so progress is taken from elapsed
			// time against EstimatedDuration instead.
			if (_itemCount <= 1)
			{
				return MathUtils.InvLerp(estimatedTimeRemaining.TotalSeconds, EstimatedDuration.TotalSeconds, 0);
			}
			// With items, remaining count is compared against the total; 100 items with 25
			// processed leaves 75 remaining.
			return MathUtils.InvLerp(RemainingItemCount, _itemCount, 0);
		}


		private void RaiseProgressUpdated()
		{
			ProgressUpdated?.Invoke(this);
		}


		/// <summary>
		/// With a mean interval, remaining time is the remaining items times that mean; 40 items at
		/// 50 ms give 2 s. Otherwise it is EstimatedDuration minus elapsed time, so a 500 ms
		/// estimate after 700 ms elapsed is clamped to zero.
		/// </summary>
		private void ReportProgressTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs) {
			try {
				var elapsedTime = DateTime.UtcNow - (_stepStartTime ?? DateTime.UtcNow);
				var meanSubstepDuration = GetMeanSubstepDuration();
				var estimatedTimeRemaining = meanSubstepDuration.HasValue ?
					TimeSpan.FromTicks(RemainingItemCount * meanSubstepDuration.Value.Ticks)
					: EstimatedDuration - elapsedTime;
				if (estimatedTimeRemaining < TimeSpan.Zero) estimatedTimeRemaining = TimeSpan.Zero;
				EstimatedTimeRemaining = estimatedTimeRemaining;
				Progress = GetProgress(estimatedTimeRemaining);
				RaiseProgressUpdated();
			}
			catch (Exception ex) {
				Log.Model.Error(ex, "Error in event handler.");
			}
		}


		public TimeSpan EstimatedTimeRemaining { get; private set; }
		public double Progress { get; private set; }
		public string ErrorMessage { get; protected set; }
		public int CurrentVersion { get; protected set; }


		/// <summary>
		/// Call before reporting items; a count of 0 or 1 keeps progress time-based.
		/// </summary>
		protected internal void StartSubstepProgressNotification(int itemsCount)
		{
			_itemCount = itemsCount;
			_processedItemsCount = 0;
		}


		int RemainingItemCount => _itemCount - _processedItemsCount;
		public TimeSpan EstimatedDuration { get; }


		/// <summary>
		/// Ignored once all counted items are done, so the processed count never passes the total;
		/// without a prior StartSubstepProgressNotification the count is 0 and every call is
		/// ignored.
		/// </summary>
		protected internal void NotifyProgressedOneItem()
		{
			if (RemainingItemCount == 0) return;
			_processedItemsCount++;
			lock (_slidingWindowOfSubstepCompletionUtcDateTimes)
			{
				var p = _slidingWindowOfSubstepCompletionUtcDateTimes;
				p.Add(DateTime.UtcNow);
				// Drops the oldest entries only while the span exceeds 5 s and more than ten
				// remain, so the latest ten timestamps are always kept.
				while (p.Last() - p.First() > 5.s() && p.Count > 10)
				{
					p.RemoveAt(0);
				}
			}
		}


		protected internal void StopSubstepProgressNotification()
		{
		}
	}


	public sealed class MigrationStepException : Exception
	{
		public MigrationStepException(string message) : base(message)
		{
		}
	}
}
