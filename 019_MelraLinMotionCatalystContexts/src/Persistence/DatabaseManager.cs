using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.Contexts.Exceptions;
using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using Microsoft.Data.Sqlite;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using System;
using System.Data;
using System.IO;

namespace MelraLin.MotionCatalyst.Contexts.Persistence
{
	/// <summary>
	/// Reads and stamps the legacy schema version, runs the upgrade steps that are still missing,
	/// backs the file up first and removes rows whose parent is gone.
	/// </summary>
	public sealed class DatabaseManager
	{
		private IApplicationPaths _applicationPaths;
		/// <summary>
		/// When false, an outdated database is only logged and left unmigrated, and the
		/// orphaned-row cleanup is skipped for it.
		/// </summary>
		private bool _migrateOnVerify;
		/// <summary>
		/// SQLite result codes: 5 is SQLITE_BUSY and 6 is SQLITE_LOCKED. The lock filter depends on
		/// the two being adjacent.
		/// </summary>
		private const int SqliteBusy = 5;
		private const int SqliteLocked = 6;

		public DatabaseManager(IApplicationPaths applicationPaths, bool migrateOnVerify = true)
		{
			_applicationPaths = applicationPaths;
			_migrateOnVerify = migrateOnVerify;

			MigrationManager = new MigrationManager(_applicationPaths);
		}

		public MigrationManager MigrationManager { get; }

		/// <summary>
		/// A file with no DatabaseInfo table is treated as new and stamped with the latest version.
		/// A table with no row throws instead of guessing.
		/// </summary>
		public static long GetDatabaseVersion(NativeDB db)
		{
			if (!DatabaseInfoTableExists(db))
			{
				Log.Model.Info("DatabaseInfo table does not exist, creating it");
				CreateDatabaseInfoTable(db);
				// The database was just created, so there is nothing to migrate yet — report it as the
				// latest version.
				return MigrationManager.DatabaseVersion;
			}

			// Never guess a version when DatabaseInfo is unreadable or empty — that would silently
			// skip every migration the database actually still needs.
			if (!TryReadRecordedVersion(db, out long version))
			{
				throw new DatabaseManagerException("The DatabaseInfo table holds no row, so the database version is unknown. Guessing it would skip every migration the database still needs.");
			}

			Log.Model.Info($"Current database version: {version}");
			return version;
		}

		/// <summary>
		/// Whether the schema contains the DatabaseInfo table at all.
		/// </summary>
		/// <remarks>
		/// Goes through the schema query so the check is read-only and side-effect free.
		/// </remarks>
		private static bool DatabaseInfoTableExists(NativeDB db)
		{
			try
			{
				return db.ExecuteQueryToStrings("SELECT name FROM sqlite_master WHERE type='table' AND name='DatabaseInfo'").Count > 0;
			}
			catch (Exception ex)
			{
				throw new DatabaseManagerException("Could not read the schema to look for the DatabaseInfo table.", ex);
			}
		}

		/// <summary>
		/// Reads the version recorded by the last migration run.
		/// </summary>
		/// <returns>True when a row was read; false when the table is empty. Read failures throw.</returns>
		private static bool TryReadRecordedVersion(NativeDB db, out long version)
		{
			DataTable dt;
			try
			{
				dt = db.GetDataTable("SELECT Version FROM DatabaseInfo LIMIT 1");
			}
			catch (Exception ex)
			{
				throw new DatabaseManagerException("Could not read the version recorded in the DatabaseInfo table.", ex);
			}

			using (dt)
			{
				if (dt.Rows.Count <= 0)
				{
					version = 0;
					return false;
				}

				var versionValue = dt.Rows[0]["Version"];
				version = versionValue switch
				{
					long longValue => longValue,
					int intValue => intValue,
					_ => throw new DatabaseManagerException($"Invalid version format in DatabaseInfo table: {versionValue}")
				};

				return true;
			}
		}

		/// <summary>
		/// Best-effort, read-only version probe for a database file (e.g. a backup) before it is opened.
		/// </summary>
		/// <remarks>
		/// Uses SQLite immutable=1 so the file is never locked and a running MCM is never disturbed; a
		/// non-zero WAL cannot be merged in this mode, so the embedded main-file snapshot is read. Any
		/// failure returns false.
		/// </remarks>
		public static bool TryReadDatabaseVersionReadOnly(string filePath, out long version)
		{
			version = 0;
			// Turns the path into a file: URI so that the immutable=1 query parameter is honoured.
			// A plain path would not carry the parameter.
			string filename = new Uri(Path.GetFullPath(filePath)).AbsoluteUri;
			string uri = new SqliteConnectionStringBuilder
			{
				DataSource = filename + "?immutable=1",
				DefaultTimeout = 30,
			}.ToString();

			try
			{
				using var db = new NativeDB(uri);
				if (db.ExecuteQueryToStrings("SELECT name FROM sqlite_master WHERE type='table' AND name='DatabaseInfo'").Count == 0)
				{
					return false;
				}

				using var dt = db.GetDataTable("SELECT Version FROM DatabaseInfo LIMIT 1");
				if (dt.Rows.Count == 0)
				{
					return false;
				}

				var versionValue = dt.Rows[0]["Version"];
				version = versionValue switch
				{
					long longValue => longValue,
					int intValue => intValue,
					_ => 0
				};

				// A stored version of zero, or a value of an unexpected type, counts as unreadable
				// and is reported as false.
				return version > 0;
			}
			catch (Exception ex)
			{
				Log.Model.Warn(ex, "Could not read database version from backup file");
				return false;
			}
		}

		private static void CreateDatabaseInfoTable(NativeDB db)
		{
			try
			{
				// IF NOT EXISTS together with INSERT OR REPLACE on Id 1 makes a repeated call
				// leave exactly one row holding the latest version.
				db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS DatabaseInfo (Id INTEGER PRIMARY KEY, Version INTEGER)");
				db.ExecuteNonQuery($"INSERT OR REPLACE INTO DatabaseInfo (Id, Version) VALUES (1, {MigrationManager.DatabaseVersion})");
				Log.Model.Info($"DatabaseInfo table created successfully");
			}
			catch (Exception ex)
			{
				Log.Model.Error(ex, "Failed to create DatabaseInfo table");
				throw;
			}
		}
		private static async System.Threading.Tasks.Task UpdateDatabaseVersion(NativeDB db, int newVersion)
		{
			try
			{
				// Check if the DatabaseInfo table has Id column (newer schema) or not (older schema)
				var tableInfo = db.ExecuteQueryToStrings("PRAGMA table_info(DatabaseInfo)");
				var hasIdColumn = tableInfo.Any(row => row.Contains("Id"));

				if (hasIdColumn)
				{
					db.ExecuteNonQuery($"UPDATE DatabaseInfo SET Version = {newVersion} WHERE Id = 1");
				}
				else
				{
					// Fallback for older schema without Id column
					Log.Model.Info($"DatabaseInfo table doesn't have Id column, updating all rows");
					// Without an Id column there is no key to target, so every row is stamped with
					// the new version.
					db.ExecuteNonQuery($"UPDATE DatabaseInfo SET Version = {newVersion}");
				}

				Log.Model.Info($"DatabaseInfo version updated to {newVersion}");
				// The method has no awaited work; this keeps its async signature.
				await System.Threading.Tasks.Task.CompletedTask;
			}
			catch (Exception ex)
			{
				Log.Model.Error(ex, $"Failed to update DatabaseInfo version to {newVersion}");
				throw;
			}
		}

		/// <summary>
		/// Backs up the database file to the backup folder if it exists.
		/// </summary>
		public void BackupDatabase(string dataSource, string filepath, string filenameTag)
		{
			// A missing file has nothing to back up and is not an error.
			if (!File.Exists(filepath))
				return;

			// Best-effort safety copy before legacy migrations: never let it block startup.
			try
			{
				string versionText;
				using (var db = new NativeDB(dataSource))
				{
					// A file that fails the integrity check is not copied, so no damaged file
					// lands in the backup folder.
					if (!IntegrityCheckHelper.DoIntegrityCheck(db, "backup"))
					{
						return;
					}

					versionText = GetVersionText(db);
				}

				// The source connection is already disposed at this point, so File.Copy does not
				// run while this class holds the file open.
				var newDatabasePath = GetBackupPath(filepath, versionText, filenameTag);

				var newDatabaseFileInfo = new FileInfo(newDatabasePath);
				if (!newDatabaseFileInfo.Directory.Exists)
					newDatabaseFileInfo.Directory.Create();

				// Overwrite is allowed. The name is timestamped to the second, so a clash only
				// happens with two backups in the same second.
				File.Copy(filepath, newDatabasePath, true);
				Log.Model.Info("Database backup saved to " + newDatabasePath);
			}
			catch (Exception ex) when (IsSqliteDatabaseFull(ex))
			{
				// A disk-full failure is logged as a warning, never an error: the backup is optional
				// housekeeping and the database itself is intact.
				Log.Model.Warn(ex, "Error backing up database file (the disk is full)");
			}
			catch (Exception ex)
			{
				DiskFull.ErrorUnlessDiskFull(Log.Model, ex, "Error backing up database file");
			}
		}

		/// <summary>
		/// Whether an exception chain reports that SQLite could not write because the disk is full.
		/// </summary>
		/// <remarks>
		/// <para>
		/// A backup that fails with a disk-full error is expected noise on a saturated machine and must
		/// be logged as a warning: the database itself is intact and startup continues, so error
		/// telemetry would only flood App Center. Matching the SQLite result code (13) rather
		/// than text also catches localized Windows messages.
		/// </para>
		/// </remarks>
		private static bool IsSqliteDatabaseFull(Exception exception)
		{
			// The inner-exception chain is followed at most 8 levels deep, which also stops a
			// cyclic chain. 13 is SQLITE_FULL.
			for (int depth = 0; exception != null && depth < 8; depth++, exception = exception.InnerException)
			{
				if (exception is Microsoft.Data.Sqlite.SqliteException sqliteException
					&& sqliteException.SqliteErrorCode == 13)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Runs the legacy ADO.NET schema + EF migrations on an existing database file.
		/// </summary>
		/// <returns>True when orphaned-row cleanup was skipped because the database was locked.</returns>
		public async Task<bool> VerifyDatabaseAsync(string dataSource, string filepath, TimeSpan? timeout = null)
		{
			if (!File.Exists(filepath))
			{
				// Don't create database here - let EF create it when needed
				Log.Model.Info("Database file does not exist, will be created by EF");
				return false;
			}

			Log.Model.Info("Database file exists, checking legacy migrations");

			// Migrations run before the cleanup because the cleanup queries tables in their
			// migrated shape.
			if (!await ApplyMigrationsAsync(dataSource, filepath))
			{
				return false;
			}
			return DeleteOrphanedRowsUnlessLocked(dataSource);
		}

		/// <summary>
		/// Runs the orphaned-row cleanup, skipping it when the database is locked by a running session (an
		/// open MCM) rather than retrying it.
		/// </summary>
		/// <returns>True when the cleanup was skipped because the database is locked.</returns>
		internal bool DeleteOrphanedRowsUnlessLocked(string dataSource)
		{
			try
			{
				DeleteOrphanedRows(dataSource);
				return false;
			}
			catch (Microsoft.Data.Sqlite.SqliteException exception)
				when (unchecked((uint)exception.SqliteErrorCode - SqliteBusy) <= (SqliteLocked - SqliteBusy))
			{
				Log.Model.Warn(exception, "Skipped the orphaned row cleanup: the database is locked");
				return true;
			}
		}

		/// <summary>
		/// Removes rows from dependent tables that point at rows which no longer exist, so the database
		/// has no dangling references left behind from earlier bugs or partial deletions.
		/// </summary>
		/// <remarks>
		/// Re-checking global orphans is idempotent: healthy databases are unaffected.
		/// </remarks>
		internal void DeleteOrphanedRows(string dataSource)
		{
			using var db = new NativeDB(dataSource);
			DeleteOrphanedRows(db);
		}

		/// <summary>
		/// The order matters. Takes' direct children are deleted first, so sections under hardware
		/// data orphaned by that step are caught next, and their own children after that.
		/// </summary>
		private static void DeleteOrphanedRows(NativeDB db)
		{
			// Children that reference the hardware stream itself.
			DeleteOrphansFrom(db, "HardwareData", "Id", "Take", "Id");

			// Children that reference a take.
			DeleteOrphansFrom(db, "Bookmark", "TakeID", "Take", "Id");
			DeleteOrphansFrom(db, "TakeStats", "TakeID", "Take", "Id");
			DeleteOrphansFrom(db, "TakeCollect", "TakeID", "Take", "Id");
			DeleteOrphansFrom(db, "ShaftFitting", "TakeID", "Take", "Id");
			DeleteOrphansFrom(db, "DataVisualsCalibrationHistory", "TakeID", "Take", "Id");

			// Sections that reference hardware data.
			DeleteOrphansFrom(db, "VideoClip", "HardwareDataID", "HardwareData", "Id");
			DeleteOrphansFrom(db, "LaunchMonitorData", "HardwareDataID", "HardwareData", "Id");
			DeleteOrphansFrom(db, "PressureData", "HardwareDataID", "HardwareData", "Id");
			DeleteOrphansFrom(db, "SensorPlateData", "HardwareDataID", "HardwareData", "Id");
			DeleteOrphansFrom(db, "MotionCapture", "HardwareDataID", "HardwareData", "Id");
			DeleteOrphansFrom(db, "ForceData", "HardwareDataID", "HardwareData", "Id");

			// Rows that hang off launch monitor data.
			DeleteOrphansFrom(db, "StrokeData", "LaunchMonitorDataId", "LaunchMonitorData", "HardwareDataID");
			DeleteOrphansFrom(db, "StrokeConditions", "LaunchMonitorDataID", "LaunchMonitorData", "HardwareDataID");

			// Video calibration children that reference a video clip.
			DeleteOrphanedVideoCalibrationRows(db);
		}

		/// <summary>
		/// Removes video-calibration rows whose clip no longer exists, leaving the clips already cleaned.
		/// </summary>
		internal static void DeleteOrphanedVideoCalibrationRows(NativeDB db)
		{
			// The calibration point and coefficient rows are deleted before their
			// ForceVectorCalibration and LensIntrinsicsCorrection rows. Each is checked against
			// VideoClip.Id.
			DeleteOrphansFrom(db, "ForceVectorCalibrationPoint", "CalibrationId", "VideoClip", "Id");
			DeleteOrphansFrom(db, "LensIntrinsicsCorrectionCameraMatrix", "LensIntrinsicsCorrectionId", "VideoClip", "Id");
			DeleteOrphansFrom(db, "LensIntrinsicsCorrectionDistortionCoefficients", "LensIntrinsicsCorrectionId", "VideoClip", "Id");
			DeleteOrphansFrom(db, "ForceVectorCalibration", "Id", "VideoClip", "Id");
			DeleteOrphansFrom(db, "LensIntrinsicsCorrection", "Id", "VideoClip", "Id");
		}

		/// <summary>
		/// Deletes rows in <paramref name="childTable"/> whose non-null <paramref name="childFk"/> no
		/// longer matches the <paramref name="parentPk"/> of any row in <paramref name="parentTable"/>.
		/// </summary>
		private static void DeleteOrphansFrom(NativeDB db, string childTable, string childFk, string parentTable, string parentPk)
		{
			// Table and column names are interpolated into the SQL text, so only the fixed names
			// passed by this class may reach here. The IS NOT NULL test keeps optional references
			// that are left unset.
			var sql = $"DELETE FROM {childTable} WHERE {childFk} IS NOT NULL AND {childFk} NOT IN (SELECT {parentPk} FROM {parentTable})";
			var deleted = db.ExecuteNonQuery(sql);
			if (deleted > 0)
			{
				Log.Model.Warn($"Deleted {deleted} orphaned {childTable} row(s) pointing to non-existent {parentTable}");
			}
		}

		/// <returns>False when the database is outdated and left unmigrated.</returns>
		private async System.Threading.Tasks.Task<bool> ApplyMigrationsAsync(string dataSource, string filepath)
		{
			Log.Model.Info("Checking legacy database migrations");	

			// One connection is used for reading the version, running the migrations and stamping
			// the version. The backup opens its own connection to the same file.
			using var db = new NativeDB(dataSource);

			long dbVersion;
			try
			{
				dbVersion = GetDatabaseVersion(db);
				Log.Model.Info($"Current database version: {dbVersion}, Target version: {MigrationManager.DatabaseVersion}");
			}
			catch (Exception ex) when (ex is not DatabaseManagerException)
			{
				throw new DatabaseManagerException($"Failed to retrieve database version.", ex);
			}

			// Check if migration is needed
			if (dbVersion < MigrationManager.DatabaseVersion)
			{
				if (!_migrateOnVerify)
				{
					Log.Model.Warn("Database version is outdated but migration is disabled");
					return false;
				}

				Log.Model.Info($"Database migration required from v{dbVersion} to v{MigrationManager.DatabaseVersion}");

				// Backup before running any legacy migrations.
				BackupDatabase(dataSource, filepath, "migration");

				// Apply missing migrations.
				await MigrationManager.MigrateDatabaseAsync(db, (int)dbVersion, MigrationManager.DatabaseVersion);

				// Update the recorded version to the latest migration version.
				await UpdateDatabaseVersion(db, MigrationManager.DatabaseVersion);
				Log.Model.Info("Legacy database migrations successfully applied");
			}
			else if (dbVersion > MigrationManager.DatabaseVersion)
			{
				// A newer database is refused rather than opened by an older build that does not
				// know its schema.
				throw new SCDatabaseVersionNotSupportedException((long)dbVersion,
					$"Current database version (v{dbVersion}) is not supported by this version ({ProductInformation.Version}) of " +
					$"{ProductInformation.ProductName}.", null)
					.AddData(dataSource, "dataSource").AddData(filepath, "filepath")
					.AddData(dbVersion, "dbVersion");
			}
			else
			{
				Log.Model.Info("Database version is up to date, no legacy migrations needed");
			}
			return true;
		}

		private string GetBackupPath(string filepath, string versionText, string filenameTag)
		{
			var dbFilename = Path.GetFileNameWithoutExtension(filepath);
			var backupFolderPath = _applicationPaths.DatabaseBackupDir;
			// Example: "mc migration 2024-05-01 142233 v12 - backup.s3db". DateTime.Now uses local
			// time.
			var newFilename = $"{dbFilename} {filenameTag} {DateTime.Now:yyyy-MM-dd HHmmss} {versionText} - backup.s3db";
			return Path.Combine(backupFolderPath.FullName, newFilename);
		}

		private static string GetVersionText(NativeDB db)
		{
			// The backup is informational (its name carries vX or vUnknown), so it never
			// refuses to proceed: a failed backup cannot harm the original database.
			try
			{
				if (DatabaseInfoTableExists(db) && TryReadRecordedVersion(db, out long version))
				{
					return "v" + version;
				}
			}
			catch (Exception ex)
			{
				Log.General.Warn(ex, "Unable to read the database version for the backup file name");
			}

			return "vUnknown";
		}
	}
}
