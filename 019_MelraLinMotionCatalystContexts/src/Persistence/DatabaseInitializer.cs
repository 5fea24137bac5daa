using System;
using System.IO;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;

namespace MelraLin.MotionCatalyst.Contexts.Persistence
{
    /// <summary>
    /// Handles database initialization, including creation, migration, and seeding
    /// </summary>
    public sealed class DatabaseInitializer : IDatabaseInitializer
    {
        private readonly IApplicationPaths _applicationPaths;
        private readonly IConnectionStringProvider _connectionStringProvider;
        private readonly IUnitOfWork _unitOfWork;
        private readonly IDatabaseSeeder _seeder;
        private readonly DatabaseManager _databaseManager;

        /// <summary>
        /// Creates a new DatabaseInitializer instance
        /// </summary>
        /// <param name="applicationPaths">Application paths provider</param>
        /// <param name="connectionStringProvider">Connection string provider</param>
        /// <param name="unitOfWork">Unit of work for database transactions</param>
        /// <param name="seeder">Database seeder</param>
        /// <param name="databaseManager">Database version manager</param>
        public DatabaseInitializer(
            IApplicationPaths applicationPaths,
            IConnectionStringProvider connectionStringProvider,
            IUnitOfWork unitOfWork,
            IDatabaseSeeder seeder,
            DatabaseManager databaseManager)
        {
            _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
            _connectionStringProvider = connectionStringProvider ?? throw new ArgumentNullException(nameof(connectionStringProvider));
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _seeder = seeder ?? throw new ArgumentNullException(nameof(seeder));
            _databaseManager = databaseManager ?? throw new ArgumentNullException(nameof(databaseManager));
        }

        /// <summary>
        /// Initializes the database, creating it if it doesn't exist, applying migrations, and seeding data if needed
        /// </summary>
        public async Task InitializeAsync()
        {
            try
            {
                var dbFilePath = _applicationPaths.DatabaseFile.FullName;
                var connectionString = _connectionStringProvider.GetConnectionString();

                Log.Model.Info($"Initializing database at: {dbFilePath}");

                // When the database file doesn't exist yet, create a brand new database with the current schema.
                if (!File.Exists(dbFilePath))
                {
                    Log.Model.Info("Creating new database");
                    // The folder must exist before SQLite can create the file in it.
                    await EnsureDatabaseDirectoryExists(dbFilePath);
                    await CreateNewDatabase();
                }

                // Apply or verify the database version, including the legacy migrations.
                Log.Model.Info("Verifying database version and applying legacy migrations if needed");
                // The version check runs even on a database created moments ago, so a new database
                // passes the same checks as an existing one.
                var orphanCleanupSkipped = await _databaseManager.VerifyDatabaseAsync(connectionString, dbFilePath);

                // Seed data if the database is new or needs seeding
                Log.Model.Info("Checking if seeding is needed");
                // Seeding runs after the version check so it writes against the upgraded schema.
                await _unitOfWork.DoAsync(async ctx =>
                {
                    if (await _seeder.NeedsSeedingAsync(ctx))
                    {
                        Log.Model.Info("Seeding initial data");
                        await _seeder.SeedAsync(ctx);
                    }
                });

                // The orphaned row cleanup was skipped during the version check, so run it now that
                // the seeding check is through.
                if (orphanCleanupSkipped)
                {
                    Log.Model.Info("Running the orphaned row cleanup again now that the seeding check is through");
                    _databaseManager.DeleteOrphanedRows(connectionString);
                }

                Log.Model.Info("Database initialization completed successfully");
            }
            catch (DatabaseNotWritableException e)
            {
                // A database folder that cannot be written is a condition the user can act on, so it is
                // logged as a warning rather than an error.
                Log.Model.Warn(e, $"Database initialization stopped: the database folder '{e.DatabaseDirectory}' is not writable");
                // Rethrown unchanged so callers can show the folder problem to the user.
                throw;
            }
            catch (SCDatabaseVersionNotSupportedException e)
            {
                // A database that is newer than this version supports is a condition the user can act on,
                // by moving to a newer application version, so it is a warning rather than an error.
                Log.Model.Warn(e, $"Database initialization stopped: the database version v{e.DatabaseVersion} is newer than this version supports");
                // Rethrown so startup stops rather than running against a schema this build does
                // not know.
                throw;
            }
            catch (Exception ex) when (MigrationManager.IsReadOnlyDatabaseError(ex))
            {
                // The database file or its folder does not allow writes; report that as such.
                var directory = Path.GetDirectoryName(_applicationPaths.DatabaseFile.FullName) ?? string.Empty;
                var message = $"Database initialization stopped: the database file or its folder '{directory}' does not allow writes";
                Log.Model.Warn(ex, message);
                throw new DatabaseNotWritableException(directory, message, ex);
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Failed to initialize database");
                throw;
            }
        }

        private async Task EnsureDatabaseDirectoryExists(string dbFilePath)
        {
            try
            {
                var directory = Path.GetDirectoryName(dbFilePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Log.Model.Info($"Creating database directory: {directory}");
                    Directory.CreateDirectory(directory);
                }

                // Async operation wrapper for future-proofing
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Failed to create database directory");
                throw;
            }
        }

        private async Task CreateNewDatabase()
        {
            try
            {
                // Initialize the database with EF Core
                Log.Model.Info("Creating new database with EF Core");
                await _unitOfWork.DoAsync(async ctx =>
                {
                    // The cast assumes the unit of work hands out an ScDbContext; another context
                    // type throws here. EnsureCreatedAsync builds the current schema directly and
                    // does nothing if the database already exists.
                    await ((ScDbContext)ctx).Database.EnsureCreatedAsync();
                });

                Log.Model.Info("New database created successfully");
            }
            catch (Exception ex) when (!MigrationManager.IsReadOnlyDatabaseError(ex))
            {
                Log.Model.Error(ex, "Failed to create new database");
                throw;
            }
        }
    }
}
