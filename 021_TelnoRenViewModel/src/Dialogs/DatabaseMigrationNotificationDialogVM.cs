/*
 * Shows database migration progress in a please-wait dialog. The constructor subscribes to the
 * migration manager's events and fills in the opening text at zero progress. Step start and step
 * update events recompute the message and progress through UpdateText and write a throttled debug
 * log line. Completion or failure closes the dialog. Dispose detaches these handlers from the
 * manager.
 */
using System;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using MotionCatalyst;
using MotionCatalyst.Logging;
using PrettyPrintNet;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Persistence.DB.Migration;
using TelnoRen.ViewModel.Interfaces;
using LogLevel = MotionCatalyst.Logging.LogLevel;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class DatabaseMigrationNotificationDialogVM : PleaseWaitDialogVM, IDisposable
{
    private const string MessageHeaderText = "Upgrading database, please wait.";
    private const string MessageBodyText = "Calculating..";
    /// <summary>
    /// Created with a half-second interval and used only to throttle the debug log line in
    /// MigrationManagerMigrationUpdated.
    /// </summary>
    private readonly Throttler _logThrottler;
    /// <summary>
    /// Kept because update events carry only the current version, while step numbers and progress
    /// are computed relative to the migration's start and end versions.
    /// </summary>
    private readonly int _migrationFromVersion;
    private readonly MigrationManager _migrationManager;
    private readonly int _migrationToVersion;
    private bool _isDisposed;
    
    public DatabaseMigrationNotificationDialogVM(MigrationManager migrationManager, int migrationFromVersion, int migrationToVersion, TimeSpan totalTimeEstimate)
        : base(new ShowPleaseWaitDialogMessage(MessageHeaderText, MessageBodyText))
    {
        _migrationManager = migrationManager;
        _migrationFromVersion = migrationFromVersion;
        _migrationToVersion = migrationToVersion;
        
        _logThrottler = new Throttler(throttleInterval: TimeSpan.FromSeconds(0.5));
        
        _migrationManager.MigrationFailed += MigrationManagerMigrationFailed;
        _migrationManager.MigrationCompleted += MigrationManagerMigrationCompleted;
        _migrationManager.MigrationStepStarted += MigrationManagerMigrationUpdated;
        _migrationManager.MigrationStepUpdated += MigrationManagerMigrationUpdated;

        // Uses the start version as the current version with zero substep progress, so the dialog
        // reads "step 1 of N" before any event arrives.
        UpdateText(migrationFromVersion, migrationFromVersion, migrationToVersion, totalTimeEstimate, 0);
    }

    private void MigrationManagerMigrationCompleted(int currentVersion, TimeSpan estRemainingTimeOfStep, double substepProgress)
    {
        // Completion and failure both just close the dialog and ignore the event arguments.
        RaiseCloseDialog();
    }

    private void MigrationManagerMigrationFailed(int currentVersion, int toVersion, string message)
    {
        RaiseCloseDialog();
    }

    public void Dispose()
    {
        // Repeat calls return here without touching the manager again.
        if (_isDisposed)
            return;

        try
        {
            _migrationManager.MigrationFailed -= MigrationManagerMigrationFailed;
            _migrationManager.MigrationCompleted -= MigrationManagerMigrationCompleted;
            _migrationManager.MigrationStepStarted -= MigrationManagerMigrationUpdated;
            _migrationManager.MigrationStepUpdated -= MigrationManagerMigrationUpdated;
        }
        finally
        {
            // Set in finally so the instance counts as disposed even if an unsubscription throws.
            _isDisposed = true;
        }
    }

    private void MigrationManagerMigrationUpdated(int currentVersion, TimeSpan estRemainingTimeOfStep, double substepProgress)
    {
        // Step-started and step-updated events share this handler, so both refresh the text in the
        // same way.
        UpdateText(_migrationFromVersion, currentVersion, _migrationToVersion, estRemainingTimeOfStep, substepProgress);

        _logThrottler.Throttle(() =>
        {
            var msg = "MigrationNotification.MigrationManagerMigrationUpdated(): Progress total [{0:P0}], step progress [{1:P0}], step time remaining [{2}].".FormatWith(Progress / 100, substepProgress, estRemainingTimeOfStep.ToTimeRemainingString(decimalPlaces: 1));
            Log.Model.Debug(msg);
        });
    }

    private void UpdateText(int fromVersion, int currentVersion, int toVersion, TimeSpan estRemainingTimeOfStep, double substepProgress)
    {
        // Example: migrating from 3 to 6 gives 3 steps, and current version 4 gives 1 + 4 - 3 =
        // step 2 of 3.
        var numSteps = toVersion - fromVersion;
        var currentStep = 1 + currentVersion - fromVersion;

        var timeRemainingStr = estRemainingTimeOfStep.ToTimeRemainingString(decimalPlaces: 1);
        var numStepsRemainingStr = $"{timeRemainingStr} remaining in step {currentStep} of {numSteps}.";

        var progress = GetProgress(fromVersion, toVersion, currentVersion, substepProgress);

        Message = numStepsRemainingStr;
        Progress = progress;
    }

    private static double GetProgress(int fromVersion, int toVersion, int currentVersion, double substepProgress)
    {
        // The position in the whole migration is the current version plus the step's fraction,
        // e.g. 4 + 0.25 = 4.25, mapped by InvLerp against the from and to versions.
        return MathUtils.InvLerp(currentVersion + substepProgress, fromVersion, toVersion);
    }
}
