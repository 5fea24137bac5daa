using System.Reflection;
using System.Text.RegularExpressions;
using MotionCatalyst.Logging;

namespace MotionCatalyst.Settings.Migration;

/// <summary>
/// Orchestrates settings migration execution.
/// The current settings version is derived from the names of the migration step classes
/// (<c>SettingsMigrationStepTo{VERSION}</c>) in this assembly; adding a new step class with a
/// higher number makes that version the current one.
/// </summary>
public partial class SettingsMigrationManager
{
    private readonly ISettingsModel _settingsModel;

    /// <summary>
    /// Must be initialised before CurrentSettingsVersion; static fields initialise in textual
    /// order, and the version lookup uses this regex.
    /// </summary>
    private static readonly Regex MigrationStepClassNameRegex = RegexMigrationStepNumber();

    /// <summary>
    /// Current settings file migration version, derived from the highest settings step class.
    /// </summary>
    public static readonly int CurrentSettingsVersion = GetSettingsVersionFromMigrationSteps();

    public SettingsMigrationManager(ISettingsModel settingsModel)
    {
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
    }

    #region Events

    /// <summary>
    /// Fires when the general migration process starts.
    /// Reports the version range being migrated.
    /// </summary>
    public event Action<int, int, string>? MigrationStarted;

    /// <summary>
    /// Fires after a migration step completes successfully.
    /// </summary>
    public event Action<int, string>? MigrationStepCompleted;

    /// <summary>
    /// Fires before a migration step begins execution.
    /// </summary>
    public event Action<int, string>? MigrationStepStarted;

    /// <summary>
    /// Fires when a migration step fails with an exception.
    /// </summary>
    public event Action<int, string>? MigrationFailed;

    /// <summary>
    /// Fires after the general migration completes successfully (all steps).
    /// </summary>
    public event Action<int>? MigrationCompleted;

    #endregion

    #region Public API

    /// <summary>
    /// Runs migration steps required to bring the current settings file up to date.
    /// </summary>
    public Task MigrateSettingsAsync()
    {
        // Only steps above the stored version up to the current one run, in ascending order.
        // Example: from 3 with steps 1 to 8, steps 4 to 8 run.
        var fromVersion = _settingsModel.General.LastAppliedSettingsMigrationVersion;
        var toVersion = CurrentSettingsVersion;

        var migrationSteps = GetMigrationSteps();

        var stepsToApply = migrationSteps
            .Where(step => step.Version > fromVersion && step.Version <= toVersion)
            .OrderBy(step => step.Version)
            .ToList();

        if (stepsToApply.Count == 0)
        {
            // Catch-ups still run when no step is pending, so installations already at the newest
            // version self-heal.
            ApplyCatchUps();

            return Task.CompletedTask;
        }

        MigrationStarted?.Invoke(
            fromVersion,
            toVersion,
            $"Starting settings migration from v{fromVersion} to v{toVersion}"
        );

        // Run asynchronously to avoid blocking during startup
        return Task.Run(() =>
        {
            // Before any migration modifies files, snapshot each settings XML for recovery
            BackupSettingsFiles();

            // On the first failing step the exception propagates, later steps are skipped and the
            // stored version is not bumped, so the whole range is retried next start.
            foreach (var step in stepsToApply)
            {
                try
                {
                    var version = step.Version;

                    MigrationStepStarted?.Invoke(
                        version,
                        $"Starting settings migration step to v{version}"
                    );

                    step.Migrate(_settingsModel);

                    MigrationStepCompleted?.Invoke(
                        version,
                        $"Completed settings migration step to v{version}"
                    );
                }
                catch (Exception ex)
                {
                    var errorMessage = $"Failed to execute settings migration step {step.Version}";

                    Log.Model.Error(ex, errorMessage);

                    // Report which step failed
                    MigrationFailed?.Invoke(step.Version, errorMessage);

                    throw new SettingsMigrationException(step.Version, errorMessage, ex);
                }
            }

            // Only after successful apply persist the upgraded version
            _settingsModel.General.UpdateAndSaveIfNeeded(
                gs => gs.LastAppliedSettingsMigrationVersion,
                toVersion
            );

            // Runs after the version is saved, so a failed catch-up cannot undo the version bump.
            ApplyCatchUps();

            MigrationCompleted?.Invoke(toVersion);
        });
    }

    /// <summary>
    /// Local migration-manager operations that do not bump the settings version, run on every
    /// pass — so they self-heal installations that already reached a newer version.
    /// </summary>
    private void ApplyCatchUps()
    {
        try
        {
            LegacyStationPositionsMigration.Apply(_settingsModel);
        }
        catch (Exception ex)
        {
            // Only logged: a failing catch-up must not fail the migration that already completed.
            Log.Model.Warn(ex, "Failed to seed station plate positions from the legacy device layout");
        }
    }

    #endregion

    #region Helper methods

    /// <summary>
    /// Copies every XML settings file in the settings directory to a .bak file with
    /// a timestamp suffix, so the user can restore the pre-migration state manually
    /// if needed.
    /// </summary>
    private void BackupSettingsFiles()
    {
        var settingsDirectory = _settingsModel.SettingsDirectory;

        if (settingsDirectory == null || !settingsDirectory.Exists)
        {
            Log.Model.Debug("No settings directory available, skipping pre-migration backup");

            return;
        }

        // Local time, second resolution; two passes in the same second overwrite each other's
        // backups.
        var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");

        foreach (var xmlFile in settingsDirectory.GetFiles("*.xml"))
        {
            var backupPath = xmlFile.FullName + ".bak." + timestamp;

            try
            {
                // This is a copy only, so the originals stay in place for the steps that follow.
                xmlFile.CopyTo(backupPath, overwrite: true);

                Log.Model.Info(
                    $"Backed up settings file: {xmlFile.Name} → {System.IO.Path.GetFileName(backupPath)}"
                );
            }
            catch (Exception ex)
            {
                // Abort the migration so the user is never left with an un-backed-up state.
                throw new InvalidOperationException(
                    $"Failed to back up settings file '{xmlFile.Name}' before migration. Aborting migration to prevent data loss.",
                    ex
                );
            }
        }
    }

    private static int GetSettingsVersionFromMigrationSteps()
    {
        var migrationStepTypes = GetMigrationStepTypes();

        if (migrationStepTypes.Count == 0)
        {
            // With no step classes the current version is 1.
            return 1;
        }

        return migrationStepTypes.Max(t =>
        {
            var match = MigrationStepClassNameRegex.Match(t.Name);

            // The name filter already matched this regex, so -1 only guards the typing; Max
            // ignores it when a real number exists.
            return match.Success ? int.Parse(match.Groups[1].Value) : -1;
        });
    }

    /// <summary>
    /// Use reflection to detect migration classes existing
    /// (e.g. <see cref="SettingsMigrationStep" />) and check to which version they belong.
    /// </summary>
    protected virtual List<SettingsMigrationStep> GetMigrationSteps()
    {
        var migrationStepTypes = GetMigrationStepTypes();

        var steps = new List<SettingsMigrationStep>();

        foreach (var stepType in migrationStepTypes)
        {
            try
            {
                // Steps need a public parameterless constructor; one that fails to build is logged
                // and dropped, so its version is silently skipped.
                var instance = (SettingsMigrationStep)Activator.CreateInstance(stepType)!;
                steps.Add(instance);
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, $"Failed to create migration step instance for type {stepType.Name}");
            }
        }

        if (steps.Count == 0)
        {
            Log.Model.Warn("No settings migration steps found by reflection.");
        }

        return steps;
    }

    /// <summary>
    /// Use reflection to detect migration classes existing.
    /// </summary>
    private static List<Type> GetMigrationStepTypes()
    {
        // Only this assembly is scanned; step classes placed elsewhere are never found.
        var executingAssembly = Assembly.GetExecutingAssembly();

        var types = executingAssembly.GetTypes();

        var searchTerm = MigrationStepClassNameRegex;

        var migrationStepTypes = types
            .Where(type =>
                type is { IsClass: true, IsAbstract: false }
                && type.IsSubclassOf(typeof(SettingsMigrationStep))
                && searchTerm.IsMatch(type.Name)
            )
            .ToList();

        return migrationStepTypes;
    }

    #endregion

    /// <summary>
    /// The match is unanchored and ignores case, while the step constructor needs an exact prefix
    /// and all digits after it. A type that passes here but not there throws when it is created.
    /// </summary>
    [GeneratedRegex(@"SettingsMigrationStepTo(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled)]
    private static partial Regex RegexMigrationStepNumber();
}
