/*
 * Provides the common frame for one database schema migration step. Migrate runs the subclass's
 * MigrationScript and the version update inside one transaction. It commits both together, or
 * rolls back and returns false with an error message, and can VACUUM after a commit. Steps that
 * loop over many items call StartSubstepProgressNotification, then NotifyProgressedOneItem once
 * per item, then StopSubstepProgressNotification. These calls keep Progress and
 * EstimatedTimeRemaining current and raise ProgressUpdated at most once per 100 ms.
 */
using System;
using System.Diagnostics;
using TelnoRen.Model.Persistence.DB.NativeSQL;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    abstract class MigrationStepBase
    {
        /// <summary>
        /// This fixed amount is always added on top of the per-item estimate.
        /// </summary>
        private static readonly TimeSpan DefaultBaseDuration = 500.ms();
        private static readonly TimeSpan TimeBetweenGUIUpdates = 100.ms();

        public readonly int FromVersion;
        public readonly int ToVersion;
        private readonly TimeSpan _estBaseDuration;
        /// <summary>
        /// The field starts at DateTime.MinValue, so the first processed item always notifies
        /// listeners.
        /// </summary>
        private DateTime _lastNotifiedListener;
        private Stopwatch _sw;
        private int _remainingItemCount;
        private int _processedItemsCount;
        private TimeSpan _meanTimePerItem;
        private int _itemCount;

        public event Action<MigrationStepBase> ProgressUpdated;

        /// <summary>
        /// The target version defaults to one above the source version.
        /// </summary>
        protected MigrationStepBase(NativeDB db, int fromVersion)
            : this(db, fromVersion, fromVersion + 1, DefaultBaseDuration)
        {
        }

        protected MigrationStepBase(NativeDB db, int fromVersion, int toVersion)
            : this(db, fromVersion, toVersion, DefaultBaseDuration)
        {
        }

        protected MigrationStepBase(NativeDB db, int fromVersion, int toVersion, TimeSpan estBaseDuration)
        {
            DB = db;
            FromVersion = fromVersion;
            CurrentVersion = fromVersion;
            ToVersion = toVersion;
            _estBaseDuration = estBaseDuration;
            ErrorMessage = "No error specified.";
        }

        protected abstract void MigrationScript();

        protected bool VacuumAfterStep { get; set; }

        protected NativeDB DB { get; private set; }

        public TimeSpan EstimatedTimeRemaining { get; private set; }

        public double Progress { get; private set; }

        public string ErrorMessage { get; protected set; }

        public int CurrentVersion { get; protected set; }

        private void NotifyProgressListener()
        {
            var handler = ProgressUpdated;
            if (handler != null)
                handler(this);
        }

        /// <summary>
        /// currVersion is ToVersion on success and FromVersion on failure. Listeners are notified
        /// once before the script starts.
        /// </summary>
        public bool Migrate(out int currVersion)
        {
            Log.Model.InfoFormat("Migrating DB from {0} to {1}.", FromVersion, ToVersion);

            using (var transaction = DB.GetTransaction())
            {
                try
                {
                    NotifyProgressListener();
                    MigrationScript();
                    // The new version is written inside the same transaction, so the data change
                    // and the version number commit or roll back together.
                    DB.ExecuteNonQuery("UPDATE DatabaseInfo SET Version=" + ToVersion);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    currVersion = FromVersion;
                    ErrorMessage = string.Format("Failed migrating from {0} to {1}. Exception: {2}", FromVersion, ToVersion, e);
                    return false;
                }
            }

            // This runs after the transaction block because VACUUM cannot run inside a
            // transaction. An exception here is outside the try and propagates to the caller after
            // the version has been committed.
            if (VacuumAfterStep)
                DB.ExecuteNonQuery("VACUUM;");

            Log.Model.InfoFormat("Successfully updated DB from version {0} to {1}.", FromVersion, ToVersion);
            currVersion = ToVersion;
            return true;
        }

        /// <summary>
        /// For example, 0.2 s per item with 10 items left gives 0.5 s + 2 s = 2.5 s.
        /// </summary>
        protected void UpdateEstimatedTimeRemaining(TimeSpan timePerItem, int itemsLeft)
        {
            EstimatedTimeRemaining = _estBaseDuration + TimeSpan.FromSeconds(timePerItem.TotalSeconds * itemsLeft);
        }

        /// <summary>
        /// This must be called before NotifyProgressedOneItem, which reads the stopwatch created
        /// here.
        /// </summary>
        protected internal void StartSubstepProgressNotification(int itemCount)
        {
            _itemCount = itemCount;
            _remainingItemCount = itemCount;
            _processedItemsCount = 0;
            _sw = new Stopwatch();
            _sw.Start();
        }

        /// <summary>
        /// The mean time is elapsed time divided by items done. With 10 items and 3 done, Progress
        /// is 1 - 7/10 = 0.3. Reporting more items than announced drives the value above 1, which
        /// the clamp caps. A zero item count makes the double division infinite rather than
        /// throwing, and the clamp turns the result into 1.
        /// </summary>
        protected internal void NotifyProgressedOneItem()
        {
            _remainingItemCount--;
            _processedItemsCount++;
            if (_processedItemsCount == 0)
                return;

            _meanTimePerItem = TimeSpan.FromSeconds(_sw.Elapsed.TotalSeconds / _processedItemsCount);
            UpdateEstimatedTimeRemaining(_meanTimePerItem, _remainingItemCount);

            Progress = 1d - (double)_remainingItemCount / _itemCount;
            Progress = Math.Max(0d, Math.Min(1d, Progress));

            var now = DateTime.Now;
            // Updates arriving within 100 ms of the last notification are not sent, so the final
            // item may not raise ProgressUpdated.
            if (now - _lastNotifiedListener >= TimeBetweenGUIUpdates)
            {
                NotifyProgressListener();
                _lastNotifiedListener = now;
            }
        }

        /// <summary>
        /// This only stops the stopwatch; counters and Progress keep their last values.
        /// </summary>
        protected internal void StopSubstepProgressNotification()
        {
            _sw.Stop();
        }
    }
}
