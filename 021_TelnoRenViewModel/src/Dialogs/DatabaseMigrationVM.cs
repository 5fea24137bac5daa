/*
 * Listens for the migration manager's start event. Each time a migration starts, it builds a
 * notification dialog view model for that run and hands it to ShowDialogAsWindow subscribers.
 */
using System;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Persistence.DB.Migration;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class DatabaseMigrationVM : IDisposable
{
    private readonly MigrationManager _migrationManager;
    /// <summary>
    /// Starts with an empty handler, so raising it with no subscribers does nothing.
    /// </summary>
    public event Action<IPleaseWaitDialogVM> ShowDialogAsWindow = _ => { };
    
    public DatabaseMigrationVM(MigrationManager migrationManager)
    {
        _migrationManager = migrationManager ?? throw new ArgumentNullException(nameof(migrationManager));
        _migrationManager.MigrationStarted += MigrationManagerMigrationStarted;
    }

    public void Dispose()
    {
        _migrationManager.MigrationStarted -= MigrationManagerMigrationStarted;
    }

    private void MigrationManagerMigrationStarted(int currentVersion, int newVersion, TimeSpan timeEstimate)
    {
        if (ShowDialogAsWindow != null)
        {
            // This class keeps no reference to the dialog, so its disposal falls to whoever
            // handles the event.
            var notificationDialog = new DatabaseMigrationNotificationDialogVM(_migrationManager, currentVersion,
                newVersion, timeEstimate);
            ShowDialogAsWindow(notificationDialog);
        }
    }
}
