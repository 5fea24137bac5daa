/*
 * Shows migration progress in a determinate please-wait dialog and closes it when the migration
 * manager reports that migration has completed or failed. The constructor subscribes to four
 * manager events, sending both step-started and step-updated to one handler that rewrites the
 * message and progress and writes a throttled debug log line. The manager keeps this object
 * reachable through those subscriptions until Dispose removes them, so Dispose should be called
 * once the dialog is closed.
 */
using System;
using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using Humanizer;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;


namespace TelnoRen.ViewModel.Dialogs
{
  public sealed class DatabaseMigrationNotificationDialogVM : PleaseWaitDialogVM, IDisposable
  {
    #region Constructors

    public DatabaseMigrationNotificationDialogVM(MigrationManager migrationManager, int migrationFromVersion, int migrationToVersion, TimeSpan totalTimeEstimate)
      : base(new ShowPleaseWaitDialogMessage(MessageHeaderText, MessageBodyText, "Please wait..."), isProgressIndeterminate: false)
    {
      _migrationManager = migrationManager;
      _migrationFromVersion = migrationFromVersion;
      _migrationToVersion = migrationToVersion;

      // Log lines are at least half a second apart, so frequent step updates do not flood the
      // debug log.
      _logThrottler = new Throttler(maxOccurrences: null, minTimeBetween: TimeSpan.FromSeconds(0.5));
      _migrationManager.MigrationFailed += MigrationManagerMigrationFailed;
      _migrationManager.MigrationCompleted += MigrationManagerMigrationCompleted;
      _migrationManager.MigrationStepStarted += MigrationManagerMigrationUpdated;
      _migrationManager.MigrationStepUpdated += MigrationManagerMigrationUpdated;

      // Seeds the dialog with current version equal to the start version and zero step progress,
      // so it reads as step 1 before the first manager update arrives.
      UpdateText(migrationFromVersion, migrationFromVersion, migrationToVersion, totalTimeEstimate, 0);
    }

    #endregion //Constructors

    #region Event Handlers

    /// <summary>
    /// The version, time and progress arguments are ignored; completion only closes the dialog.
    /// </summary>
    private void MigrationManagerMigrationCompleted(int currentVersion, TimeSpan estRemainingTimeOfStep, double substepProgress)
    {
      RaiseCloseDialog();
    }

    private void MigrationManagerMigrationFailed(int currentVersion, int toVersion, string message)
    {
      RaiseCloseDialog();
    }

    #endregion //Event Handlers

    #region Public methods

    public void Dispose()
    {
      // Repeated calls return here, so the event handlers are detached at most once.
      if (_isDisposed)
      {
        return;
      }
      try
      {
        _migrationManager.MigrationFailed -= MigrationManagerMigrationFailed;
        _migrationManager.MigrationCompleted -= MigrationManagerMigrationCompleted;
        _migrationManager.MigrationStepStarted -= MigrationManagerMigrationUpdated;
        _migrationManager.MigrationStepUpdated -= MigrationManagerMigrationUpdated;
      }
      finally
      {
        // The flag is set in finally, so a failed unsubscribe still marks the instance as
        // disposed.
        _isDisposed = true;
      }
    }

    #endregion //Public methods

    #region Private Methods

    /// <summary>
    /// Handles both step-started and step-updated; the text is refreshed on every call, but only
    /// the log line is throttled.
    /// </summary>
    private void MigrationManagerMigrationUpdated(int currentVersion, TimeSpan estRemainingTimeOfStep, double substepProgress)
    {
      UpdateText(_migrationFromVersion, currentVersion, _migrationToVersion, estRemainingTimeOfStep, substepProgress);
      _logThrottler.Throttle(() =>
        {
          // The P0 format multiplies by 100, so Progress is divided by 100 here, while
          // substepProgress is formatted directly as a fraction.
          string msg = "MigrationNotification.MigrationManagerMigrationUpdated(): Progress total [{0:P0}], step progress [{1:P0}], step time remaining [{2}].".FormatWith(Progress / 100, substepProgress, estRemainingTimeOfStep.Humanize(collectionSeparator: ", "));
          Log.Model.Debug(msg);
        });
    }

    private void UpdateText(int fromVersion, int currentVersion, int toVersion, TimeSpan estRemainingTimeOfStep, double substepProgress)
    {
      int totalMigrationsNoRemoved = toVersion - fromVersion;
      // The step number is one-based: migrating from 3 to 6 with current version 4 gives "step 2
      // of 3".
      int migrationCurrent = 1 + (currentVersion - fromVersion);
      string estimatedRemainingTimeBreakdown = estRemainingTimeOfStep.Humanize(collectionSeparator: ", ");
      string fancyMsg = $"{estimatedRemainingTimeBreakdown} remaining in step {migrationCurrent} of {totalMigrationsNoRemoved}.";
      double progress = GetProgress(fromVersion, toVersion, currentVersion, substepProgress);
      Message = fancyMsg;
      Progress = progress;
    }

    private static double GetProgress(int fromVersion, int toVersion, int currentVersion, double substepProgress)
    {
      // Adds the fraction of the current step to its version, e.g. version 4 at half progress
      // gives 4.5, which InvLerp places within the from-to version range.
      var relativeProgress = currentVersion + substepProgress;
      var progress = MathUtils.InvLerp(relativeProgress, fromVersion, toVersion);
      return progress;
    }

    #endregion //Private Methods

    #region Fields

    private readonly Throttler _logThrottler;
    private readonly int _migrationFromVersion;
    private readonly MigrationManager _migrationManager;
    private readonly int _migrationToVersion;
    private bool _isDisposed;
    private const string MessageBodyText = "Calculating..";
    #endregion //Fields

    static readonly string MessageHeaderText = Loc.Service.GetString("Dialog.Database.UpgradingPleaseWait");
  }
}
