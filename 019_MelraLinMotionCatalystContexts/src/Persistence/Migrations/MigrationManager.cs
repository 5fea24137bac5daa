/*
 * Upgrades the database one version at a time. It finds migration step classes by reflection,
 * builds them through a private Autofac container, and runs them in ascending order on a
 * background task. DatabaseVersion is computed once from the step class names.
 * MigrateDatabaseAsync checks that the highest step target equals the requested version, chains
 * the steps by FromVersion, and relays each step's progress through the manager's events.
 * Exceptions thrown by event handlers are logged and swallowed. Step failures are logged and
 * rethrown, and read-only folder errors become DatabaseNotWritableException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Autofac;
using MelraLin.MotionCatalyst.Contexts.Exceptions;
using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations.Helpers;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Logging;
using Microsoft.Data.Sqlite;
using TelnoRen.Installation.Info;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

public sealed partial class MigrationManager
{
    readonly IApplicationPaths _applicationPaths;

    const int SqliteReadOnlyErrorCode = 8;

    /// <summary>
    /// Static initializers run in textual order, so this must stay above DatabaseVersion, whose
    /// initializer reads it through GetMigrationStepTypes.
    /// </summary>
    static readonly Regex MigrationStepClassNameRegex = RegexMigrationStepNumber();

    /// <summary>
    /// Highest number found in matching step class names; if MigrationStepTo02, MigrationStepTo06
    /// and MigrationStepTo07 were the only matches, this would be 7.
    /// </summary>
    public static readonly int DatabaseVersion = GetDatabaseVersionFromMigrationSteps();

    public MigrationManager(IApplicationPaths applicationPaths)
    {
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
    }

    public event MigrationUpdatedHandler? MigrationCompleted;

    public event MigrationFailedHandler? MigrationFailed;

    public event MigrationStartedHandler? MigrationStarted;

    public event MigrationUpdatedHandler? MigrationStepCompleted;

    public event MigrationUpdatedHandler? MigrationStepStarted;

    public event MigrationUpdatedHandler? MigrationStepUpdated;

    public Task MigrateDatabaseAsync(NativeDB db, int fromVersion, int toVersion)
    {
        var migrationStepTypes = GetMigrationStepTypes();
        var context = GetMigrationStepsContainer(db, migrationStepTypes);
        var migrationSteps = GetMigrationSteps(context, migrationStepTypes).ToList();
        var maxStepToVersion = migrationSteps.Max(step => step.ToVersion);
        // Every discovered step is compared, not only those between fromVersion and toVersion, so
        // the target must be exactly the newest step's ToVersion.
        if (maxStepToVersion != toVersion)
        {
            throw new MigrationManagerException($"Mismatch between DB version in migration steps (v{maxStepToVersion}) and " +
                                                $"hard coded DB version (v{toVersion}). Most likely a migration step is missing or the hard coded version was not bumped. " +
                                                $"Should never occur in a production build.");
        }

        if (toVersion > maxStepToVersion)
        {
            throw new MigrationFailedException(fromVersion,
                $"Unable to update database from version {fromVersion} to version {toVersion}, " +
                $"Only have migration steps for up to version {maxStepToVersion}.");
        }

        // Keyed by FromVersion so the loop can chain steps; if two steps share a FromVersion, the
        // later one in reflection order replaces the earlier.
        var stepToMigration = new Dictionary<int, MigrationStepBase>();
        foreach (var step in migrationSteps)
        {
            stepToMigration[step.FromVersion] = step;
        }

        // Raised on the calling thread before the task starts, with the summed estimate of all
        // discovered steps, including those below fromVersion.
        MigrationStarted?.Invoke(fromVersion, toVersion, TimeSpan.FromSeconds(migrationSteps.Sum(s => s.EstimatedDuration.TotalSeconds)));

        // Captured by the task and advanced by each step through its out parameter; migrating from
        // 5 to 7, the step with FromVersion 5 sets it to 6, then the step with FromVersion 6 sets
        // it to 7 and the loop ends.
        var currentVersion = fromVersion;
        return Task.Run(() =>
        {
            while (currentVersion < toVersion)
            {
                // A named local function yields a delegate that the finally block can detach with
                // -=, since delegates bound to the same target and method compare equal.
                void OnMigrationStepProgressUpdated(MigrationStepBase step)
                {
                    MigrationStepProgressUpdated(step);
                }

                try
                {
                    FireMigrationStepStarted(currentVersion, TimeSpan.Zero);
                    // A gap in the chain, such as no step with FromVersion 3, throws here and is
                    // then caught below and rewrapped with the general failure message.
                    if (!stepToMigration.TryGetValue(currentVersion, out var migration))
                    {
                        throw new MigrationFailedException(currentVersion, $"Could not find migration class for step {currentVersion} to {toVersion}.");
                    }
                    var implementation = migration;
                    if (implementation == null)
                    {
                        throw new MigrationFailedException(currentVersion, "No implementation found for DB version " + currentVersion + ".");
                    }

                    try
                    {
                        implementation.ProgressUpdated += OnMigrationStepProgressUpdated;
                        // When the script or commit fails, Migrate rolls back and sets
                        // currentVersion back to the step's FromVersion before rethrowing.
                        implementation.Migrate(out currentVersion);
                    }
                    finally
                    {
                        implementation.ProgressUpdated -= OnMigrationStepProgressUpdated;
                    }

                    FireMigrationStepCompleted(currentVersion, TimeSpan.Zero);
                }
                catch (Exception ex)
                {
                    // Failed is raised before the exception is classified, so subscribers hear of
                    // read-only and other failures alike.
                    var errorMessage = $"Failed to migrate database from version {fromVersion} to {toVersion}.";
                    FireMigrationFailed(currentVersion, toVersion, errorMessage);

                    // Read-only errors are logged as a warning and rethrown with the database
                    // folder path.
                    if (IsReadOnlyDatabaseError(ex))
                    {
                        var databaseDirPath = _applicationPaths.DatabaseDir.FullName;
                        var readOnlyMessage = $"{errorMessage} The database folder '{databaseDirPath}' is not writable.";
                        Log.Model.Warn(ex, readOnlyMessage);
                        throw new DatabaseNotWritableException(databaseDirPath, readOnlyMessage, ex);
                    }

                    Log.Model.Error(ex, errorMessage);
                    throw new MigrationFailedException(currentVersion, errorMessage, ex);
                }
            }

            // Also reached at once, with no steps run, when fromVersion is already at or above
            // toVersion.
            FireMigrationCompleted(currentVersion, TimeSpan.Zero);

            // Steps and the container are disposed only after the loop finishes without throwing.
            foreach (var s in migrationSteps)
            {
                s.Dispose();
            }

            context.Dispose();
        });
    }

    // A read-only database folder surfaces as either direct filesystem access failure or via
    // SQLite's SQLITE_READONLY (8) result code.
    internal static bool IsReadOnlyDatabaseError(Exception? exception)
    {
        // Walks the whole InnerException chain, because the filesystem or SQLite error may arrive
        // wrapped in other exceptions.
        for (var current = exception; current is not null; current = current.InnerException)
        {
            if (current is UnauthorizedAccessException)
            {
                return true;
            }

            // SQLite extended result codes keep the primary code in the low byte, so masking with
            // 0xff maps, for example, 1032 (read-only because the database file moved) to 8.
            if (current is SqliteException sqliteException && (sqliteException.SqliteErrorCode & 0xff) == SqliteReadOnlyErrorCode)
            {
                return true;
            }
        }

        return false;
    }

    static int GetDatabaseVersionFromMigrationSteps()
    {
        // Group 1 holds the digits after MigrationStepTo, so MigrationStepTo06 yields 6; names
        // that fail the pattern map to -1, below any real version.
        return GetMigrationStepTypes().Select(t =>
        {
            var match = MigrationStepClassNameRegex.Match(t.Name);
            if (!match.Success)
            {
                return -1;
            }

            return int.Parse(match.Groups[1].Value);
        }).Max();
    }

    static List<MigrationStepBase> GetMigrationSteps(IComponentContext context, IEnumerable<Type> migrationStepTypes)
    {
        // Resolving through the container lets each step constructor receive the registered
        // NativeDB and other services.
        var migrationSteps = migrationStepTypes.Select(type => (MigrationStepBase)context.Resolve(type)).ToList();
        if (migrationSteps.Count == 0)
        {
            throw new MigrationFailedException(-1, "No migration steps found by reflection. Have the names changed? Expected class names with format MigrationStepXToX with X as numbers.");
        }

        return migrationSteps;
    }

    static List<Type> GetMigrationStepTypes()
    {
        var searchTerm = MigrationStepClassNameRegex;
        // IsSubclassOf also accepts indirect subclasses such as those of MigrationSimpleStep; the
        // regex is unanchored and case-insensitive, so any class name containing MigrationStepTo
        // plus digits qualifies.
        var migrationStepTypes = Assembly.GetExecutingAssembly()
                                         .GetTypes()
                                         .Where(type => type.IsClass && type.IsSubclassOf(typeof(MigrationStepBase)) && searchTerm.IsMatch(type.Name));

        var migrationStepTypesList = migrationStepTypes as IList<Type> ?? migrationStepTypes.ToList();
        if (!migrationStepTypesList.Any())
        {
            throw new TypeLoadException("Did not find any migration step types. Executing assembly is " + Assembly.GetExecutingAssembly().Location + ", while calling assembly is " + Assembly.GetCallingAssembly().Location);
        }

        return migrationStepTypesList.ToList();
    }

    IContainer GetMigrationStepsContainer(NativeDB db, IEnumerable<Type> migrationStepTypes)
    {
        var builder = new ContainerBuilder();
        builder.RegisterTypes(migrationStepTypes.ToArray()).AsSelf();
        builder.RegisterType<MigrationStep33Service>().AsSelf().AsImplementedInterfaces();
        // ExternallyOwned keeps the container from disposing the caller's application paths and
        // database when it is disposed after migration.
        builder.Register(_ => _applicationPaths).AsSelf().AsImplementedInterfaces().ExternallyOwned();
        builder.Register(_ => db).AsSelf().AsImplementedInterfaces().ExternallyOwned();
        return builder.Build();
    }

    /// <summary>
    /// Runs on the step's timer thread; handler exceptions are logged here so a failing subscriber
    /// does not break progress reporting.
    /// </summary>
    void MigrationStepProgressUpdated(MigrationStepBase step)
    {
        try
        {
            MigrationStepUpdated?.Invoke(step.CurrentVersion, step.EstimatedTimeRemaining, step.Progress);
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Error in event handler.");
        }
    }

    /// <summary>
    /// Reports progress 1 for the final version; like the other Fire methods, it logs and swallows
    /// handler exceptions so a subscriber cannot fail the migration.
    /// </summary>
    void FireMigrationCompleted(int currentVersion, TimeSpan estRemainingTimeOfStep)
    {
        try
        {
            MigrationCompleted?.Invoke(currentVersion, estRemainingTimeOfStep, 1);
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Error in event handler.");
        }
    }

    void FireMigrationFailed(int currentVersion, int toVersion, string message)
    {
        try
        {
            MigrationFailed?.Invoke(currentVersion, toVersion, message);
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Error in event handler.");
        }
    }

    void FireMigrationStepCompleted(int currentVersion, TimeSpan estRemainingTimeOfStep)
    {
        try
        {
            MigrationStepCompleted?.Invoke(currentVersion, estRemainingTimeOfStep, 1);
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Error in event handler.");
        }
    }

    /// <summary>
    /// Reports progress 0 for the version about to be migrated.
    /// </summary>
    void FireMigrationStepStarted(int currentVersion, TimeSpan estRemainingTimeOfStep)
    {
        try
        {
            MigrationStepStarted?.Invoke(currentVersion, estRemainingTimeOfStep, 0);
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Error in event handler.");
        }
    }

    [GeneratedRegex("MigrationStepTo(\\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled, "nb-NO")]
    private static partial Regex RegexMigrationStepNumber();
}
