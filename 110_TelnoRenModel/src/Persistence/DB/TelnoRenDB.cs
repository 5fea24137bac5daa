#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MotionCatalyst.Logging;
using Castle.ActiveRecord;
using Castle.ActiveRecord.Framework;
using Castle.ActiveRecord.Framework.Config;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils;
using Microsoft.Data.Sqlite;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Persistence.DB.Helpers;
using TelnoRen.Model.Persistence.DB.Migration;
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB
{
    /// <summary>
    /// A databse Manager that provides simple access to loading instructors,
    /// add instructors and creating new databases.
    /// </summary>
    public sealed class TelnoRenDB : IDisposable
    {
        private readonly IApplicationPaths _applicationPaths;
        private readonly DatabaseManager? _databaseManager;
        private readonly bool _deleteFileonDispose;

        private readonly bool _enableDebugging;
        private readonly bool _generateSqlOutput;
        private readonly TimeSpan? _timeout;
        private readonly bool _useInMemoryDB;
        private bool _isDisposed;
        private bool _isInitialized;

        // Repository used for accessing database
        private readonly DbRepository _repository;


        public Action<string> Error = (a) => { };

        /// <summary>
        /// Raised when the database is disposed.
        /// </summary>
        internal event Action Disposing = () =>
        {
        };

        private TelnoRenDB(
            DatabaseManager? databaseManager,
            IFileDeleteHelper fileDeleteHelper,
            IApplicationPaths applicationPaths,
            string? dbFilePath = null,
            bool generateSqlOutput = false,
            bool enableDebugging = false,
            bool useInMemoryDB = false,
            bool deleteFileonDispose = false,
            TimeSpan? timeout = null)
        {
            _databaseManager = databaseManager;
            _applicationPaths = applicationPaths;
            _dbFilePath = dbFilePath;

            _generateSqlOutput = generateSqlOutput;
            _enableDebugging = enableDebugging;
            _useInMemoryDB = useInMemoryDB;
            _deleteFileonDispose = deleteFileonDispose;
            _timeout = timeout;

            _repository = new DbRepository(fileDeleteHelper, applicationPaths);
        }

        public IDbRepository Repository => _repository;
        private static bool _activeRecordInitialized;
        private string? _dbFilePath;

        internal string DBDataSource { get; private set; }

        #region Create & Init ************************************************

        ///<summary>
        /// Creates a test TelnoRenDB and initializes it.
        ///</summary>
        ///<param name="applicationPaths">The ApplicationPaths will default to a temp dir if none is given. Disposed together with the database.</param>
        /// <param name="generateSqlOutput">Should SQL output be generated?</param>
        /// <param name="databaseFile">path to database file.</param>
        public static async Task<TelnoRenDB> CreateAndInitTestDBAsync(
            Owned<IApplicationPaths>? applicationPaths = null,
            bool generateSqlOutput = false,
            bool enableDebugging = false,
            string? databaseFile = null,
            bool deleteDatabaseFileOnDispose = false)
        {
            if (databaseFile == null)
            {
                string path = System.IO.Path.GetTempPath();
                string fileName = System.IO.Path.GetRandomFileName();
                databaseFile = System.IO.Path.Combine(path, fileName);
            }

            var fileDeleteHelper = GetTestDbFileDeleteHelper();

            // Passed to the migration check as its timeout. Here it has no DatabaseManager, so it
            // is effectively unused.
            var timeout = TimeSpan.FromMilliseconds(1); // Super small value to ensure fast tests.
            // The default temp paths are wrapped with AsGiven, and OnDisposing disposes them along
            // with the database.
            applicationPaths ??= ApplicationPaths.FromTempDir().AsGiven();
            var db = new TelnoRenDB(null, fileDeleteHelper, applicationPaths.Object, databaseFile, generateSqlOutput, enableDebugging,
                false, deleteDatabaseFileOnDispose, timeout);

            // Unsubscribes itself after one run, so paths are disposed once even though Dispose
            // guards with _isDisposed.
            void OnDisposing()
            {
                applicationPaths.Dispose();
                db.Disposing -= OnDisposing;
            }

            db.Disposing += OnDisposing;

            await db.InitAsync();
            
            return db;
        }

        /// <summary>
        /// Creates a test TelnoRenDB for the given database file and initializes it.
        /// </summary>
        /// <param name="applicationPaths">The ApplicationPaths will default to a temp dir if none is given.</param>
        /// <param name="generateSqlOutput">Should SQL output be generated?</param>
        public static async Task<TelnoRenDB> CreateAndInitTestDBForFileAsync(string databaseFile,
            Owned<IApplicationPaths>? applicationPaths = null,
            bool generateSqlOutput = false,
            bool enableDebugging = false,
            bool enableMigration = true)
        {
            ArgumentNullException.ThrowIfNull(databaseFile);

            applicationPaths ??= ApplicationPaths.FromTempDir().AsGiven();

            var fileDeleteHelper = GetTestDbFileDeleteHelper();

            var migrationManager = new DatabaseManager(applicationPaths.Object, enableMigration);
            var db = CreateFileDB(applicationPaths.Object, fileDeleteHelper, migrationManager, databaseFile, generateSqlOutput, enableDebugging);
            // Initialized before the dispose handler is attached. If InitAsync throws, the
            // applicationPaths passed in are not disposed by this method.
            await db.InitAsync();

            void OnDisposing()
            {
                applicationPaths.Dispose();
                db.Disposing -= OnDisposing;
            }

            db.Disposing += OnDisposing;

            return db;
        }

        public static TelnoRenDB CreateFileDB(IApplicationPaths applicationPaths,
            IFileDeleteHelper fileDeleteHelper,
            DatabaseManager databaseManager,
            string? dbFilePath = null,
            bool generateSqlOutput = false,
            bool enableDebugging = false)
        {
            return new TelnoRenDB(databaseManager, fileDeleteHelper, applicationPaths, dbFilePath, generateSqlOutput, enableDebugging);
        }

        public static TelnoRenDB CreateInMemoryDB(IApplicationPaths applicationPaths, 
            IFileDeleteHelper fileDeleteHelper, 
            bool generateSqlOutput = false,
            bool enableDebugging = false)
        {
            return new TelnoRenDB(null, fileDeleteHelper, applicationPaths, null,
                generateSqlOutput, enableDebugging, true);
        }

        /// <summary>
        /// failifmissing sets ReadWrite mode, so opening fails on a missing file instead of
        /// creating one. With useInMemory, dbFilePath is ignored.
        /// </summary>
        public static string GetDataSourceStr(string? dbFilePath, bool failifmissing = false, bool useInMemory = false)
        {
            var sb = new SqliteConnectionStringBuilder
            {
                DataSource = useInMemory ? ":memory:" : dbFilePath,
            };
            if (failifmissing)
            {
                sb.Mode = SqliteOpenMode.ReadWrite; // causes connection fail if file was not found.
            }

            return sb.ToString();
        }

        public void CreateEmptyDatabase(IDbContext ctx)
        {
            // Try template optimization first (performance optimization)
            if (!_useInMemoryDB && TryCreateFromTemplate())
            {
                // Template was applied, add default entities
                AddDefaultEntitiesToDatabase(ctx);
                return;
            }

            // Fallback to traditional database creation
            CreateEmptyDatabaseTraditional(ctx);
        }

        /// <summary>
        /// Attempts to create database from template (performance optimization)
        /// </summary>
        private bool TryCreateFromTemplate()
        {
            try
            {
                // Only use template for test databases in temp directory
                if (!IsTestDatabase())
                {
                    return false;
                }

                // _dbFilePath is non-null here because IsTestDatabase returned true.
                return TestDatabaseOptimizer.TryCreateFromTemplate(_dbFilePath!);
            }
            catch
            {
                return false; // Template creation failed, use fallback
            }
        }

        /// <summary>
        /// Check if this is a test database that can benefit from template optimization
        /// </summary>
        private bool IsTestDatabase()
        {
            // Files under the system temp directory count as test databases. The prefix is
            // compared ordinally and case-insensitively, so "C:\Temp\x.db" matches a temp path of
            // "c:\temp\".
            if (string.IsNullOrEmpty(_dbFilePath))
            {
                return false;
            }

            var tempDir = System.IO.Path.GetTempPath();
            return _dbFilePath.StartsWith(tempDir, StringComparison.OrdinalIgnoreCase);
        }

        private void AddDefaultEntitiesToDatabase(IDbContext ctx)
        {
            var defaultInstructor = LoginHelper.CreateDefaultInstructor();

            var defclub = Club.CreateDefaultClub();

            // Saving DatabaseInfo in the end:
            var databaseInfo = new DatabaseInfo
            {
                Version = MigrationManager.DatabaseVersion
            };

            ctx.Create(defaultInstructor);
            ctx.Create(defclub);
            ctx.CreateAndFlush(databaseInfo);
        }

        /// <summary>
        /// Traditional database creation logic (fallback method)
        /// </summary>
        private void CreateEmptyDatabaseTraditional(IDbContext ctx)
        {
            if (_enableDebugging)
            {
                var exportFilePath = $"db_{MigrationManager.DatabaseVersion}.schema";
                MotionCatalyst.Logging.Log.Model.Info($"Exporting database schema to {exportFilePath}");
                ActiveRecordStarter.GenerateCreationScripts(exportFilePath);
            }

            ActiveRecordStarter.CreateSchema();
            AddDefaultEntitiesToDatabase(ctx);

            // Save template for future use if this was successful and it's a test database
            if (!_useInMemoryDB)
            {
                AddIndexesForNewlyCreatedDB();

                if (IsTestDatabase())
                {
                    TestDatabaseOptimizer.RegisterAsTemplate(_dbFilePath!);
                }
            }
        }

        #endregion

        #region Destructor ***************************************************

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // Subscribers such as test path cleanup run before the repository is disposed.
                Disposing();

                _repository.Dispose();

                // Resets the shared static ActiveRecord state so that the next instance can
                // initialize with its own connection string. This also affects any other live
                // instance.
                if (_activeRecordInitialized)
                {
                    ActiveRecordStarter.ResetInitializationFlag();
                    _activeRecordInitialized = false;
                }

                // File.Delete does nothing for a missing file, but it throws if the file is still
                // locked.
                if (_deleteFileonDispose && _dbFilePath != null)
                {
                    File.Delete(_dbFilePath);
                }
            }
            finally
            {
                _isInitialized = false;
                _isDisposed = true;
            }
        }

        #endregion

        #region Methods ******************************************************

        #region Database Handling ********************************************

        /// <summary>
        /// Initialize the database. This has to be manually called for this implementation
        /// since most instances won't initially have the ApplicationPaths that indicate
        /// where the database should live.
        /// </summary>
        /// <returns>a task to perform the initialize.</returns>
        public async Task InitAsync()
        {
            // If the database file path is null, try using the one from the 
            // ApplicationPaths.
            if (string.IsNullOrEmpty(_dbFilePath))
            {
                _dbFilePath = _applicationPaths.DatabaseFile.FullName;
            }

            if (_isInitialized)
            {
                return;
            }

            // Track if we need to create a new database - create it after AR configuration
            bool createNewDatabase = !System.IO.File.Exists(_dbFilePath) || _useInMemoryDB;

            // Create the connection string to use with sqlite.
            DBDataSource = GetDataSourceStr(_dbFilePath, useInMemory: _useInMemoryDB);

            if (_enableDebugging)
            {
                Log.Model.Debug("DB Data Source: " + DBDataSource);
            }

            // Execute migration code if db file already exists and it's version differs
            if (File.Exists(_dbFilePath) && !_useInMemoryDB && _databaseManager != null)
            {
                // Runs only for an existing file and only when a DatabaseManager was supplied.
                // Test DBs from CreateAndInitTestDBAsync and in-memory DBs pass null and never
                // migrate.
                await _databaseManager.VerifyDatabaseAsync(DBDataSource, _dbFilePath, _timeout);
            }

            // Define a InPlaceConfigurationSource to use instead of using
            // the ActiveRecordConfiguration in the app.config.
            const string connectionProvider = "NHibernate.Connection.DriverConnectionProvider";
            // NHibernate settings built in code rather than read from app.config. The connection
            // string is DBDataSource, so it always names the same file or ":memory:" as the
            // migration step above. "on_close" keeps a connection open until its session closes.
            var configMap = new Dictionary<string, string>
            {
                {"connection.release_mode", "on_close"},
                {"connection.driver_class", typeof(MicrosoftSqliteDriver).AssemblyQualifiedName!},
                {"dialect", typeof(CustomSQLiteDialect).AssemblyQualifiedName!},
                {"proxyfactory.factory_class", "NHibernate.ByteCode.Castle.ProxyFactoryFactory, NHibernate.ByteCode.Castle"},
                {"connection.provider", connectionProvider},
                {"query.substitutions", "true=1;false=0"},
                {"use_outer_join", "true"},
                {"connection.connection_string", DBDataSource },
                {"show_sql", _generateSqlOutput.ToString()  }
            };

            var source = new InPlaceConfigurationSource();
            source.SetDebugFlag(_enableDebugging);

            source.Add(typeof(ActiveRecordBase), configMap);

            // Initialize ActiveRecord only if it hasn't been initialized yet.
            if (_activeRecordInitialized == false)
            {
                // Add wrappers that will dump log out.
                try
                {
                    System.Configuration.ConfigurationManager.AppSettings.Set("nhibernate-logger", typeof (TelnoRen.Model.Persistence.DB.Helpers.Log4NetLoggerFactory).AssemblyQualifiedName);
                    NHibernate.LoggerProvider.SetLoggersFactory(new TelnoRen.Model.Persistence.DB.Helpers.Log4NetLoggerFactory());
                    // Initialize the ActiveRecord
                    ActiveRecordStarter.Initialize(typeof (Instructor).Assembly, source);
                    _activeRecordInitialized = true;
                }
                catch (FileNotFoundException)
                {
                }
            }
            else
            {
                MotionCatalyst.Logging.Log.Model.Warn("ActiveRecord was already initialized!");
            }

            // Now create the database - after ActiveRecord is initialized with the new connection string
            if (createNewDatabase)
            {
                MotionCatalyst.Logging.Log.Model.Info("Creating new database. Data source: " + DBDataSource);
                await Repository.DoAsync(v =>
                {
                    CreateEmptyDatabase(v);
                });
            }

            // Make sure that all relationships are properly filled in.
            await Repository.DoAsync(db =>
            {
                db.LoadClubs();
            });

            _isInitialized = true;
        }

        private static void AddIndexesForNewlyCreatedDB()
        {
            const string query = @"
CREATE INDEX IF NOT EXISTS [IDX_Club_Type] ON [Club] ([Type]);
CREATE INDEX IF NOT EXISTS [IDX_GroupSession_Date] ON [GroupSession] ([Date] DESC);
CREATE INDEX IF NOT EXISTS [IDX_GroupSession_StudentGroupID] ON [GroupSession] ([GroupSessionID]);
CREATE INDEX IF NOT EXISTS [IDX_HardwareData_IsLinks] ON [HardwareData] ([IsLinks]);
CREATE INDEX IF NOT EXISTS [IDX_Session] ON [Session] ([SessionID], [StudentID]);
CREATE INDEX IF NOT EXISTS [IDX_Session_SessionID] ON [Session] ([SessionID]);
CREATE INDEX IF NOT EXISTS [IDX_Session_StudentID] ON [Session] ([StudentID]);
CREATE INDEX IF NOT EXISTS [IDX_Session_Date] ON [Session] ([Date] DESC);
CREATE INDEX IF NOT EXISTS [IDX_Student_FirstNameLastName] ON [Student] ([FirstName], [LastName]);
CREATE INDEX IF NOT EXISTS [IDX_Student_InstructorID] ON [Student] ([InstructorID]);
CREATE INDEX IF NOT EXISTS [IDX_StudentGroup_GroupID] ON [StudentGroup] ([GroupID]);
CREATE INDEX IF NOT EXISTS [IDX_StudentGroup_Student] ON [StudentGroup_Student] (StudentID, GroupID);
CREATE INDEX IF NOT EXISTS [IDX_Take_GroupSessionID] ON [Take] ([GroupSessionID]);
CREATE INDEX IF NOT EXISTS [IDX_Take_SessionID] ON [Take] ([SessionID]);
CREATE INDEX IF NOT EXISTS [IDX_Take_TakeID] ON [Take] ([TakeID]);
CREATE INDEX IF NOT EXISTS [IDX_VideoClip_HardwareDataID] ON [VideoClip] ([HardwareDataID]);
CREATE INDEX IF NOT EXISTS [IDX_VideoClip_AngleName] ON [VideoClip] ([Angle] ASC, [Name] ASC);
CREATE UNIQUE INDEX [IDX_Bookmark_TakeID] ON [Bookmark] ([TakeID] ASC, [TypeID] ASC);";

            ExecuteNonQuery(query);
        }
        private static void ExecuteNonQuery(string query)
        {
            // Get the correct Connection instance to use.
            var holder = ActiveRecordMediator.GetSessionFactoryHolder();
            var scope = holder.ThreadScopeInfo.GetRegisteredScope();
            NHibernate.ISessionFactory factory = holder.GetSessionFactory(typeof(ActiveRecordBase));
            NHibernate.ISession session;
            // Reuses the session registered in the current ActiveRecord scope for this factory
            // when there is one, so the command runs on the connection that scope is using.
            // Without a scope, a new session is created.
            if (scope == null)
            {
                session = holder.CreateSession(typeof(ActiveRecordBase));
            }
            else
            {
                session = scope.IsKeyKnown(factory) ? scope.GetSession(factory) : holder.GetSessionFactory(typeof(ActiveRecordBase)).OpenSession();
            }
            System.Data.IDbConnection connection = session.Connection;

            // Run the query.
            using (new TransactionScope())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    command.ExecuteNonQuery();
                }
            }
        }

        private static IFileDeleteHelper GetTestDbFileDeleteHelper()
        {
            return FileDeleteHelper.CreateInSystemTemp("TelnoRen", nameof(TelnoRenDB));
        }

        #endregion

        #endregion
    }
}
