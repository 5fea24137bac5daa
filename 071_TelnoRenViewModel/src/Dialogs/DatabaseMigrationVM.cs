/*
 * Opens a migration progress dialog each time the migration manager reports that a migration has
 * started. It subscribes to the manager in the constructor and unsubscribes in Dispose, and it
 * passes the same manager to each dialog view model so that the dialog can follow the steps.
 */
using System;
using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using TelnoRen.ViewModel.Interfaces;


namespace TelnoRen.ViewModel.Dialogs
{
  public sealed class DatabaseMigrationVM : IDisposable
  {
    #region Constructors

    /// <summary>
    /// Creates a new instance of DatabaseMigrationVM.
    /// </summary>
    /// <param name="migrationManager">Migration Manager</param>
    public DatabaseMigrationVM(MigrationManager migrationManager)
    {
      _migrationManager = migrationManager ?? throw new ArgumentNullException(nameof(migrationManager));
      _migrationManager.MigrationStarted += MigrationManagerMigrationStarted;
    }

    #endregion //Constructors

    #region Public methods

    public void Dispose()
    {
      _migrationManager.MigrationStarted -= MigrationManagerMigrationStarted;
    }

    #endregion //Public methods

    #region Event Handlers

    private void MigrationManagerMigrationStarted(int migrationFromVersion, int migrationToVersion, TimeSpan totalTimeEstimate)
    {
      if (ShowDialogAsWindow != null)
      {
        // A new dialog view model is built for each start event and handed to the event's
        // receiver, which then holds it and is responsible for disposing it.
        var vm = new DatabaseMigrationNotificationDialogVM(_migrationManager, migrationFromVersion, migrationToVersion, totalTimeEstimate);
        ShowDialogAsWindow(vm);
      }
    }

    #endregion //Event Handlers

    #region Event Subscriptions

    /// <summary>
    /// Starts with an empty handler, so raising it with no external subscriber does nothing.
    /// </summary>
    public event Action<IPleaseWaitDialogVM> ShowDialogAsWindow = vm => {};

    #endregion //Event Subscriptions

    #region Fields
    private readonly MigrationManager _migrationManager;
    #endregion //Fields
  }
}
