/*
 * Moves database folders named in stored file paths into the application's current database
 * directory, and rewrites those stored paths as relative ones. MigrationScript first checks that
 * the data and database directories are absolute and exist. It then reads distinct folder prefixes
 * from six path columns and strips those prefixes from the columns. Last, it moves every non-empty
 * folder other than the current one. File work goes through the injected migration service, and
 * each folder move reports its outcome as a DirMoveResult instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations.Helpers;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    internal sealed class MigrationStepTo34 : MigrationStepBase
    {
        private readonly IApplicationPaths _appPaths;
        private readonly IMigrationStep33Service _migrationService;

        /// <summary>
        /// The step passes 33 to the base along with db, and rejects a null appPaths or
        /// migrationService.
        /// </summary>
        public MigrationStepTo34(NativeDB db, IMigrationStep33Service migrationService, IApplicationPaths appPaths) : base(db, 33)
        {
            ArgumentNullException.ThrowIfNull(db);

            _appPaths = appPaths ?? throw new ArgumentNullException(nameof(appPaths));
            _migrationService = migrationService ?? throw new ArgumentNullException(nameof(migrationService));
        }

        /// <summary>
        /// The step disposes the migration service as well, so the service must not be shared with
        /// code that outlives this step.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _migrationService.Dispose();
        }

        protected override void MigrationScript()
        {
            var databaseDir = _appPaths.DatabaseDir;
            var dataDir = _appPaths.DataDir;

            Log.Model.Info($"DatabasePath: {databaseDir.FullName}");
            Log.Model.Info($"DataPath: {dataDir.FullName}");

            EnsureValidDirectoryPathAndExists(dataDir);
            EnsureValidDirectoryPathAndExists(databaseDir);

            // The three substeps are reading paths, converting them and moving folders. When
            // nothing needs moving, the method returns before the third ItemProcessed.
            using var monitor = new SubstepProgressMonitor(this, 3);

            var databaseDirPaths = GetDatabaseDirPathsStoredInDatabase();
            monitor.ItemProcessed();

            // Rows are rewritten before any folder moves, using the prefixes already held in
            // memory. A later failed move does not undo this conversion.
            ConvertPathsToRelative(databaseDirPaths);
            monitor.ItemProcessed();

            // Keeps only folders that differ from the current database directory and that the
            // service measures as larger than zero, so empty leftover folders stay where they are.
            var databaseDirsToMove = databaseDirPaths
                .Where(x => 
                    !x.IsSameDirectoryPath(databaseDir) &&
                    _migrationService.GetDirectorySize(x.FullName) > 0)
                .ToList();
            if (databaseDirsToMove.Count == 0)
            {
                Log.Model.Info("No database folders to move.");
                return;
            }

            MoveDatabaseDirsToCurrentAsync(databaseDir, databaseDirsToMove);

            monitor.ItemProcessed();
        }

        /// <summary>
        /// Each prefix is turned into backslashes and ends with a backslash, and its single quotes
        /// are doubled so it fits inside an SQL string literal. Each column first has its forward
        /// slashes changed to backslashes, then the prefix removed. For example, prefix "C:/Db"
        /// becomes "C:\Db\", and a stored "C:/Db/golfers/a.mp4" becomes "golfers\a.mp4".
        /// </summary>
        private void ConvertPathsToRelative(IEnumerable<DirectoryInfo> databaseDirPaths)
        {
            Log.Model.Info("Start converting paths to relative.");
            foreach (var databaseDirPath in databaseDirPaths)
            {
                var path = databaseDirPath.FullName.Replace('/', '\\').WithEnding("\\");
                var sqlPath = path.Replace("'", "''");

                Log.Model.Info($"Convert DB path: {databaseDirPath.FullName}");

                var query = $@"
update HardwareData
set PressureDataFilePath = replace(replace(PressureDataFilePath, '/', '\'), '{sqlPath}', '');

update HardwareData
set ForcePlateDataFilePath = replace(replace(ForcePlateDataFilePath, '/', '\'), '{sqlPath}', '');

update VideoClip
set VideoFilePath = replace(replace(VideoFilePath, '/', '\'), '{sqlPath}', '');

update VideoClip
set ThumbnailFilePath = replace(replace(ThumbnailFilePath, '/', '\'), '{sqlPath}', '');

update Lesson
set VideoFilename = replace(replace(VideoFilename, '/', '\'), '{sqlPath}', '');

update Lesson
set ThumbnailFilename = replace(replace(ThumbnailFilename, '/', '\'), '{sqlPath}', '');
";

                DB.ExecuteNonQuery(query);
            }
            Log.Model.Info("Completed converting paths.");
        }

        /// <summary>
        /// Throws MigrationStepException, with the directory stored under "path" in Data, when the
        /// path is not rooted. Otherwise it asks the service to make sure the directory exists.
        /// </summary>
        private void EnsureValidDirectoryPathAndExists(DirectoryInfo dir)
        {
            if (!Path.IsPathRooted(dir.FullName))
            {
                throw new MigrationStepException("Path is not absolute.")
                {
                    Data =
                    {
                        ["path"] = dir
                    }
                };
            }

            _migrationService.EnsureDirectoryExists(dir);
        }

        /// <summary>
        /// Each query takes the part of a stored path before its "\golfers\" or "\Lessons\" marker.
        /// Rows without the marker yield blank values, which the filter drops along with relative
        /// values. Duplicates across the six queries are merged before each value is wrapped in a
        /// DirectoryInfo.
        /// </summary>
        private List<DirectoryInfo> GetDatabaseDirPathsStoredInDatabase()
        {
            var paths = new[]
            {
                "select distinct substr(PressureDataFilePath, 0, instr(PressureDataFilePath, '\\golfers\\')) from HardwareData;",
                "select distinct substr(ForcePlateDataFilePath, 0, instr(ForcePlateDataFilePath, '\\golfers\\')) from HardwareData;",
                "select distinct substr(VideoFilePath, 0, instr(VideoFilePath, '\\golfers\\')) from VideoClip;",
                "select distinct substr(ThumbnailFilePath, 0, instr(ThumbnailFilePath, '\\golfers\\')) from VideoClip;",
                "select distinct substr(VideoFilename, 0, instr(VideoFilename, '\\Lessons\\')) from Lesson;",
                "select distinct substr(ThumbnailFilename, 0, instr(ThumbnailFilename, '\\Lessons\\')) from Lesson;"
            };

            return paths
                .SelectMany(DB.ExecuteQueryToStrings)
                .Where(path => !string.IsNullOrWhiteSpace(path) &&
                               Path.IsPathRooted(path))
                .Distinct()
                .Select(path => new DirectoryInfo(path))
                .ToList();
        }

        private DirMoveResult MoveDatabaseDir(DirectoryInfo databaseDir, DirectoryInfo newDatabaseDir)
        {
            ArgumentNullException.ThrowIfNull(databaseDir);
            ArgumentNullException.ThrowIfNull(newDatabaseDir);

            try
            {
                // A source that already equals the target counts as a success without touching any
                // files.
                if (databaseDir.IsSameDirectoryPath(newDatabaseDir))
                {
                    Log.Model.Info($"Skipped, already in place: {databaseDir.FullName}");

                    return new DirMoveResult(ok: true, databaseDir);
                }

                // The rename happens inside the source folder before its contents move, so an old
                // TelnoRenDB.s3db arrives in the target under its backup name.
                RenameDatabaseFileIfExists(databaseDir);

                // A folder without a parent is a filesystem root. Instead of moving everything
                // there, only the database files and known subfolders are taken.
                if (databaseDir.Parent != null)
                {
                    _migrationService.MoveDirectoryContents(databaseDir, newDatabaseDir);
                }
                else
                {
                    Log.Model.Warn("Database folder at root, cherry picking files and folders.");

                    MoveDatabaseFilesAndDirs(databaseDir, newDatabaseDir);
                }

                return new DirMoveResult(ok: true, databaseDir);
            }
            catch (Exception e)
            {
                // Any exception is logged and turned into a failed result, so one bad folder does
                // not stop the remaining moves.
                Log.Model.Error(e, $"Failed to move dir from [{databaseDir}] to [{newDatabaseDir}].");

                return new DirMoveResult(ok: false, databaseDir);
            }
        }

        /// <summary>
        /// Folders are moved one after another, and the list collects finished results. If all
        /// succeed, a single line is logged; otherwise each failed source folder gets a warning
        /// with its path.
        /// </summary>
        private void MoveDatabaseDirsToCurrentAsync(DirectoryInfo databaseDir, List<DirectoryInfo> databaseDirsToMove)
        {
            ArgumentNullException.ThrowIfNull(databaseDir);
            ArgumentNullException.ThrowIfNull(databaseDirsToMove);

            Log.Model.Info($"Found {databaseDirsToMove.Count} database dirs to move.");

            var tasks = new List<DirMoveResult>();
            foreach (var dir in databaseDirsToMove)
            {
                tasks.Add(MoveDatabaseDir(dir, databaseDir));
            }

            if (tasks.All(x => x.Ok))
            {
                Log.Model.Info("Completed moving all database folders.");

                return;
            }

            Log.Model.Warn("Some folders were not moved: ");
            foreach (var result in tasks.Where(x => !x.Ok))
            {
                Log.Model.Warn($"Folder not fully moved: {result.Dir.FullName}");
            }
        }

        /// <summary>
        /// Moves only files matching *.s3db, plus the golfers, Lessons, imports, autoimport and
        /// backup subfolders, into the matching subfolders of the target.
        /// </summary>
        private void MoveDatabaseFilesAndDirs(DirectoryInfo dbDir, DirectoryInfo newDbDir)
        {
            _migrationService.MoveFiles(dbDir, newDbDir, "*.s3db", false);
            _migrationService.MoveDirectoryContents(dbDir.Subdir("golfers"), newDbDir.Subdir("golfers"));
            _migrationService.MoveDirectoryContents(dbDir.Subdir("Lessons"), newDbDir.Subdir("Lessons"));
            _migrationService.MoveDirectoryContents(dbDir.Subdir("imports"), newDbDir.Subdir("imports"));
            _migrationService.MoveDirectoryContents(dbDir.Subdir("autoimport"), newDbDir.Subdir("autoimport"));
            _migrationService.MoveDirectoryContents(dbDir.Subdir("backup"), newDbDir.Subdir("backup"));
        }

        /// <summary>
        /// A missing file does nothing. A failed move is only logged, so the folder move still goes
        /// ahead.
        /// </summary>
        private void RenameDatabaseFileIfExists(DirectoryInfo databaseDir)
        {
            var dbFile = databaseDir.GetFileInfo("TelnoRenDB.s3db");
            if (!dbFile.Exists)
            {
                return;
            }

            var directory = Path.GetDirectoryName(dbFile.FullName)!;
            var filename = Path.GetFileNameWithoutExtension(dbFile.FullName);
            // The timestamp keeps repeated backups from colliding, e.g.
            // "TelnoRenDB-backup-2020-01-31-14-05-09.s3db".
            var date = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");

            var filenameExtension = Path.GetExtension(dbFile.FullName);
            // The backup stays in the same folder, with the timestamp between the original name
            // and its extension.
            var newDbFilePath = Path.Combine(directory, $"{filename}-backup-{date}{filenameExtension}");

            try
            {
                _migrationService.MoveFile(dbFile, new FileInfo(newDbFilePath));

                Log.Model.Warn($"Backed up existing DB file: {newDbFilePath}");
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Unable to rename file.");
            }
        }
    }

    /// <summary>
    /// Dir always holds the source folder of a move, whether the move succeeded or not.
    /// </summary>
    internal sealed class DirMoveResult
    {
        public readonly DirectoryInfo Dir;
        public readonly bool          Ok;

        public DirMoveResult(bool ok, DirectoryInfo dir)
        {
            Dir = dir;
            Ok = ok;
        }
    }
}
