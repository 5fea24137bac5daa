/*
 * Base for a migration that moves the database exactly one version forward. Migrate runs the
 * subclass's MigrationScript inside a transaction, commits, then vacuums. Meanwhile a 100 ms timer
 * estimates remaining time and progress and raises ProgressUpdated. Steps that loop over items
 * call StartSubstepProgressNotification with the count and NotifyProgressedOneItem for each item,
 * which fills a sliding window of completion times for the estimate. Otherwise the estimate counts
 * down from EstimatedDuration.
 */
using System;
using MelraLin.Utils.Types.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;
using MelraLin.Utils.Math;
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

public abstract class MigrationStepBase : IDisposable
{
    public readonly int FromVersion;
    public readonly int ToVersion;
    /// <summary>
    /// Used when a subclass gives no estimate; the time-based progress counts down from it.
    /// </summary>
    static readonly TimeSpan DefaultStepDuration = 500.ms();
    private static readonly TimeSpan TimeBetweenGUIUpdates = 100.ms();
    /// <summary>
    /// Created disabled and running only during Migrate; System.Timers.Timer raises Elapsed on
    /// thread-pool threads, so ProgressUpdated handlers run alongside MigrationScript.
    /// </summary>
    private readonly Timer _reportProgressTimer;

    /// <summary>
    /// Total number of items being processed in an subprogression.
    /// </summary>
    private int _itemCount;

    /// <summary>
    /// Total number of items in a substep already processed.
    /// </summary>
    private int _processedItemsCount;

    DateTime? _stepStartTime;

    protected abstract void MigrationScript();

    protected MigrationStepBase(NativeDB db, int fromVersion) : this(db, fromVersion, DefaultStepDuration)
    {
    }

    /** Sliding window of the last N DateTimes of completions of substeps in a migration step. */
    private readonly List<DateTime> _slidingWindowOfSubstepCompletionUtcDateTimes = [];

    protected MigrationStepBase(NativeDB db, int fromVersion, TimeSpan guessedStepDuration)
    {
        DB = db;
        FromVersion = fromVersion;
        CurrentVersion = fromVersion;
        // Every step covers one version, so a chain from 1 to 7 needs six steps with FromVersion 1
        // through 6.
        ToVersion = fromVersion + 1;
        EstimatedDuration = guessedStepDuration;
        ErrorMessage = "No error specified.";
        _reportProgressTimer = new Timer(TimeBetweenGUIUpdates.TotalMilliseconds)
        {
            Enabled = false
        };
        _reportProgressTimer.Elapsed += ReportProgressTimerOnElapsed;
    }

    public event Action<MigrationStepBase>? ProgressUpdated;

    protected NativeDB DB { get; }

    public virtual void Dispose()
    {
        _reportProgressTimer.Elapsed -= ReportProgressTimerOnElapsed;
        _reportProgressTimer.Dispose();
    }

    public void Migrate(out int currVersion)
    {
        Log.Model.Info( $"Migrating DB from {FromVersion} to {ToVersion}." );
        // The vacuum after this block runs only once the transaction has committed and been
        // disposed.
        using (var trans = DB.GetTransaction())
        {
            try
            {
                _reportProgressTimer.Start();
                var currTime = DateTime.UtcNow;
                _stepStartTime = currTime;
                // Raised once on the migrating thread before the script, while Progress and
                // EstimatedTimeRemaining still hold earlier values.
                RaiseProgressUpdated();
                MigrationScript();
                trans.Commit();

                Log.Model.Info( $"Completed in {(DateTime.UtcNow - currTime).TotalSeconds:0.#} seconds." );
            }
            catch (Exception)
            {
                trans.Rollback();
                // Sets the caller's variable back to FromVersion before rethrowing, so
                // MigrationManager reports the version that failed.
                currVersion = FromVersion;
                throw;
            }
            finally
            {
                _reportProgressTimer.Stop();
            }
        }

        // Cleaning is outside the regular transaction, beceause vacuum cannot be done
        // with explicit transactions.
        DB.Vacuum();
        Log.Model.Info( $"Successfully updated DB from version {FromVersion} to {ToVersion}." );
        currVersion = ToVersion;
    }

    private TimeSpan? GetMeanSubstepDuration()
    {
        lock (_slidingWindowOfSubstepCompletionUtcDateTimes)
        {
            var dateTimes = _slidingWindowOfSubstepCompletionUtcDateTimes;
            // N timestamps span N - 1 gaps: completions at 0 s, 1 s and 3 s give 3 s / 2 = 1.5 s
            // per item.
            if (dateTimes.Count >= 2)
            {
                var wholeTimeRange = dateTimes.Last() - dateTimes.First();
                return TimeSpan.FromTicks(wholeTimeRange.Ticks / (dateTimes.Count - 1));
            }

            return null;
        }
    }

    double GetProgress(TimeSpan estimatedTimeRemaining)
    {
        // With zero or one item, progress maps remaining time between EstimatedDuration and zero;
        // otherwise it maps remaining items between the total and zero.
        if (_itemCount <= 1)
        {
            return MathUtils.InvLerp(estimatedTimeRemaining.TotalSeconds,  EstimatedDuration.TotalSeconds, 0d);
        }
        return MathUtils.InvLerp(RemainingItemCount, _itemCount, 0d);
    }

    void RaiseProgressUpdated()
    {
        ProgressUpdated?.Invoke(this);
    }

    void ReportProgressTimerOnElapsed(object? sender, ElapsedEventArgs elapsedEventArgs)
    {
        try
        {
            // Before Migrate sets the start time, elapsed is zero.
            var elapsed = DateTime.UtcNow - _stepStartTime.GetValueOrDefault(DateTime.UtcNow);
            var estimatedSubstepDuration = GetMeanSubstepDuration();
            // With a mean, 40 remaining items × 50 ms give 2 s; without one, a 500 ms guess minus
            // 200 ms elapsed gives 300 ms, and overruns clamp to zero.
            var estimatedTimeRemaining = estimatedSubstepDuration != null
                ? TimeSpan.FromTicks(RemainingItemCount * estimatedSubstepDuration.Value.Ticks)
                : EstimatedDuration - elapsed;
            if (estimatedTimeRemaining < TimeSpan.Zero)
            {
                estimatedTimeRemaining = TimeSpan.Zero;
            }

            EstimatedTimeRemaining = estimatedTimeRemaining;
            Progress = GetProgress(estimatedTimeRemaining);
            RaiseProgressUpdated();
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Error in event handler.");
        }
    }

    public TimeSpan EstimatedTimeRemaining { get; private set; }
    public double Progress { get; private set; }

    public string ErrorMessage { get; protected set; }
    public int CurrentVersion { get; protected set; }
    /// <summary>
    /// Resets the counters but keeps earlier timestamps in the window.
    /// </summary>
    protected internal void StartSubstepProgressNotification(int itemsCount)
    {
        _itemCount = itemsCount;
        _processedItemsCount = 0;
    }

    int RemainingItemCount => _itemCount - _processedItemsCount;
    public TimeSpan EstimatedDuration { get; }

    protected internal void NotifyProgressedOneItem()
    {
        // Calls beyond the announced count, or without StartSubstepProgressNotification, are
        // ignored because the remaining count is then zero.
        if (RemainingItemCount == 0)
        {
            return;
        }

        _processedItemsCount++;

        lock (_slidingWindowOfSubstepCompletionUtcDateTimes)
        {
            var utcDateTimes = _slidingWindowOfSubstepCompletionUtcDateTimes;
            utcDateTimes.Add(DateTime.UtcNow);
            // Trims the oldest entries only while the window spans over 5 s and holds over 10, so
            // it never drops below ten entries.
            while (utcDateTimes.Last() - utcDateTimes.First() > TimeSpan.FromSeconds(5) && utcDateTimes.Count > 10)
            {
                utcDateTimes.RemoveAt(0);
            }
        }
    }

    protected internal void StopSubstepProgressNotification()
    {
    }
}
