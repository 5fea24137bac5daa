/*
 * Moves user data that stored file paths point at into the current database directory, as one
 * migration step. It checks that the data and database directories are absolute and exist,
 * collects every distinct directory prefix found in stored video, thumbnail, pressure and force
 * plate paths, strips those prefixes so the stored paths become relative, and then, if the user
 * agrees, moves each non-empty prefix directory other than the current one into it. Each directory
 * move is attempted on its own; failures are logged, gathered as DirMoveResult values and reported
 * in a single warning dialog. File system work and the prompt go through the injected migration
 * service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelraLin.TaskUtils;
using MelraLin.Utils.DBC;
using MelraLin.Utils.Extensions;
using MelraLin.WPF.Dialogs;
using MotionCatalyst.Logging;
using TelnoRen.Model.Persistence.DB.Migration.Helpers;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    internal sealed class MigrationStepTo34 : MigrationStepBase
    {
        public MigrationStepTo34(NativeDB db, IMigrationStep33Service migrationService, IApplicationPaths appPaths)
            : base(db, 33)
        {
            ArgumentNullException.ThrowIfNull(db, nameof(db));

            _appPaths = appPaths ?? throw new ArgumentNullException(nameof(appPaths));
            _migrationService = migrationService ?? throw new ArgumentNullException(nameof(migrationService));
        }

        /// <summary>
        /// The step disposes the service it was given, so callers must not keep using that service
        /// after disposing the step.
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

            // Both directories are validated before any database or file work; a relative path
            // aborts the step with MigrationStepException.
            EnsureValidDirectoryPathAndExists(dataDir);
            EnsureValidDirectoryPathAndExists(databaseDir);

            // Three substeps are reported: reading prefixes, rewriting paths and moving; the early
            // returns below leave the last one unreported.
            using var monitor = new SubstepProgressMonitor(this, 3);
            {
                // Must run before ConvertPathsToRelative: once prefixes are stripped, the stored
                // values are no longer rooted and would be filtered out here.
                var databaseDirPaths = GetDatabaseDirPathsStoredInDatabase();
                monitor.ItemProcessed();

                // The rewrite happens even when nothing is moved or the user declines, so the
                // stored paths are relative from here on.
                ConvertPathsToRelative(databaseDirPaths);
                monitor.ItemProcessed();

                // The list still holds the absolute directories read before the rewrite; any
                // directory whose size reported by the service is not above zero is dropped as
                // well.
                var databaseDirPathsToMove = databaseDirPaths
                    // Cannot move a path to source in itself. So no point trying to move it.
                    .Where(x => !x.IsSameDirectoryPath(databaseDir) && _migrationService.GetDirectorySize(x.FullName) > 0)
                    .ToList();

                if (databaseDirPathsToMove.Count == 0)
                {
                    Log.Model.Info("No database folders to move.");
                    return;
                }

                if (!_migrationService.AskUserIfWeShouldMoveDatabaseDirs(
                        databaseDirPathsToMove,
                        databaseDir))
                {
                    Log.Model.Warn("User declined to move folders.");
                    return;
                }

                // Moves run one after another on this thread, and a failed directory does not stop
                // the others.
                MoveDatabaseDirsToCurrentAsync(databaseDir, databaseDirPathsToMove);
                monitor.ItemProcessed();
            }
        }

        /// <summary>
        /// For each prefix, normalizes six path columns to backslashes and deletes the prefix text,
        /// so prefix C:/Data/TR becomes C:\Data\TR\ and a stored C:/Data/TR/golfers/a.mp4 becomes
        /// golfers\a.mp4.
        /// </summary>
        private void ConvertPathsToRelative(IEnumerable<DirectoryInfo> databaseDirPaths)
        {
            // Convert DB paths from absolute to part of relative paths.
            // This way we can handle databases and data dirs changing location.
            //
            Log.Model.Info($"Start converting paths to relative.");

            foreach (var path in databaseDirPaths)
            {
                // The trailing backslash is added only when missing, so the separator after the
                // prefix is removed too and the result does not start with one.
                var pathWithBackSlashEnding = path.FullName.Replace('/', '\\').WithEnding("\\", StringComparison.OrdinalIgnoreCase);
                // Single quotes are doubled because the path is spliced into SQL string literals;
                // a prefix such as C:\It's\ would otherwise end the literal early.
                var escapedPath = pathWithBackSlashEnding.Replace("'", "''");

                Log.Model.Info($"Convert DB path: {path.FullName}");

                // Speed here is not an issue so we're always normalizing all columns to backslash.
                //
                var updateHardwareData = $@"
update HardwareData
set PressureDataFilePath = replace(replace(PressureDataFilePath, '/', '\'), '{escapedPath}', '');

update HardwareData
set ForcePlateDataFilePath = replace(replace(ForcePlateDataFilePath, '/', '\'), '{escapedPath}', '');

update VideoClip
set VideoFilePath = replace(replace(VideoFilePath, '/', '\'), '{escapedPath}', '');

update VideoClip
set ThumbnailFilePath = replace(replace(ThumbnailFilePath, '/', '\'), '{escapedPath}', '');

update Lesson
set VideoFilename = replace(replace(VideoFilename, '/', '\'), '{escapedPath}', '');

update Lesson
set ThumbnailFilename = replace(replace(ThumbnailFilename, '/', '\'), '{escapedPath}', '');
";

                // All six updates run as one batch per prefix; the slash normalization inside them
                // is repeated for every prefix.
                DB.ExecuteNonQuery(updateHardwareData);
            }

            Log.Model.Info($"Completed converting paths.");
        }

        /// <summary>
        /// Throws MigrationStepException, carrying the directory under Data["path"], when the path
        /// is not rooted; otherwise hands the directory to the service's EnsureDirectoryExists.
        /// </summary>
        private void EnsureValidDirectoryPathAndExists(DirectoryInfo dir)
        {
            if (!Path.IsPathRooted(dir.FullName))
            {
                var ex = new MigrationStepException("Path is not absolute.");
                ex.Data["path"] = dir;
                throw ex;
            }

            _migrationService.EnsureDirectoryExists(dir);
        }

        /// <summary>
        /// Returns each distinct rooted directory that stored paths start with; relative, empty and
        /// whitespace results are dropped, and duplicates across the six columns collapse into one
        /// entry.
        /// </summary>
        private List<DirectoryInfo> GetDatabaseDirPathsStoredInDatabase()
        {
            // Each query cuts a value before its first \golfers\ or \Lessons\ marker; SQLite's
            // substr with start 0 yields one character fewer than the length, so for
            // C:\D\golfers\a.mp4 instr gives 5 and the result is C:\D. Values lacking the marker,
            // including forward-slash ones, give an empty string.
            var queries = new[]
            {
                @"select distinct substr(PressureDataFilePath, 0, instr(PressureDataFilePath, '\golfers\')) from HardwareData;",
                @"select distinct substr(ForcePlateDataFilePath, 0, instr(ForcePlateDataFilePath, '\golfers\')) from HardwareData;",
                @"select distinct substr(VideoFilePath, 0, instr(VideoFilePath, '\golfers\')) from VideoClip;",
                @"select distinct substr(ThumbnailFilePath, 0, instr(ThumbnailFilePath, '\golfers\')) from VideoClip;",
                @"select distinct substr(VideoFilename, 0, instr(VideoFilename, '\Lessons\')) from Lesson;",
                @"select distinct substr(ThumbnailFilename, 0, instr(ThumbnailFilename, '\Lessons\')) from Lesson;",
            };

            // Database paths are full paths so they can include the same path several times.
            // We remove this possibility by using all sql queries, allow duplicates and
            // remove them once the data comes back. Duplicates could mean we deal with the same
            // folder several times which would cause locks or worse.
            //
            return queries
                .SelectMany(DB.ExecuteQueryToStrings)
                .Where(path => !string.IsNullOrWhiteSpace(path) && Path.IsPathRooted(path))
                .Distinct()
                .Select(path => new DirectoryInfo(path))
                .ToList();
        }

        /// <summary>
        /// Moves one source directory's data into the target and does not throw past its argument
        /// checks: any exception is logged and becomes a failed result. Both outcomes carry the
        /// source directory, which the failure report lists.
        /// </summary>
        private DirMoveResult MoveDatabaseDir(DirectoryInfo databaseDir, DirectoryInfo newDatabaseDir)
        {
            ArgumentNullException.ThrowIfNull(databaseDir, nameof(databaseDir));
            ArgumentNullException.ThrowIfNull(newDatabaseDir, nameof(newDatabaseDir));

            try
            {
                // If the target dir is the same as the dir we're trying to move.
                if (databaseDir.IsSameDirectoryPath(newDatabaseDir))
                {
                    Log.Model.Info($"Skipped, already in place: {databaseDir.FullName}");
                    return new DirMoveResult(true, databaseDir);
                }

                // The old database file is renamed in place first, so, if the rename succeeds, no
                // file named TelnoRenDB.s3db remains in the source when its contents are moved.
                RenameDatabaseFileIfExists(databaseDir);

                // A null Parent means the source is a drive root, whose whole contents are not
                // moved; only known database files and folders are taken.
                if (databaseDir.Parent != null)
                {
                    _migrationService.MoveDirectoryContents(databaseDir, newDatabaseDir);
                }
                else
                {
                    Log.Model.Warn("Database folder at root, cherry picking files and folders.");
                    MoveDatabaseFilesAndDirs(databaseDir, newDatabaseDir);
                }

                return new DirMoveResult(true, databaseDir);
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, $"Failed to move dir from [{databaseDir}] to [{newDatabaseDir}].");

                return new DirMoveResult(false, databaseDir);
            }
        }

        /// <summary>
        /// Attempts every directory in order and collects one result each; only when some failed
        /// does it log each failed path and show one dialog.
        /// </summary>
        private void MoveDatabaseDirsToCurrentAsync(DirectoryInfo databaseDir, List<DirectoryInfo> databaseDirsToMove)
        {
            ArgumentNullException.ThrowIfNull(databaseDir, nameof(databaseDir));
            ArgumentNullException.ThrowIfNull(databaseDirsToMove, nameof(databaseDirsToMove));
            
            Log.Model.Info($"Found {databaseDirsToMove.Count} database dirs to move.");

            var moveResults = new List<DirMoveResult>();

            foreach (var dir in databaseDirsToMove)
            {
                moveResults.Add(MoveDatabaseDir(dir, databaseDir));
            }

            if (moveResults.All(x => x.Ok))
            {
                Log.Model.Info($"Completed moving all database folders.");
                return;
            }

            Log.Model.Warn("Some folders were not moved: ");

            foreach (var fail in moveResults.Where(x => !x.Ok))
            {
                Log.Model.Warn($"Folder not fully moved: {fail.Dir.FullName}");
            }

            NotifyUserOfFailedMoves(moveResults, databaseDir);
        }

        /// <summary>
        /// Used only for a source at a drive root: moves files matching *.s3db, then the contents
        /// of five named subfolders into the matching subfolders of the target.
        /// </summary>
        private void MoveDatabaseFilesAndDirs(DirectoryInfo dbDir, DirectoryInfo newDbDir)
        {
            // There is a potential for unwanted behaviour,
            // but we don't want to move every database file in the directory,
            // just the ones that are know to be data files
            _migrationService.MoveFiles(dbDir, newDbDir, "*.s3db", false);

            // Also do not move folders that we know do not contain data
            _migrationService.MoveDirectoryContents(dbDir.Subdir("golfers"), newDbDir.Subdir("golfers"));
            _migrationService.MoveDirectoryContents(dbDir.Subdir("Lessons"), newDbDir.Subdir("Lessons"));
            _migrationService.MoveDirectoryContents(dbDir.Subdir("imports"), newDbDir.Subdir("imports"));
            _migrationService.MoveDirectoryContents(dbDir.Subdir("autoimport"), newDbDir.Subdir("autoimport"));
            _migrationService.MoveDirectoryContents(dbDir.Subdir("backup"), newDbDir.Subdir("backup"));
        }

        private void NotifyUserOfFailedMoves(List<DirMoveResult> results, DirectoryInfo targetDir)
        {
            // Failed source paths are listed one per line at the end of the dialog text, which
            // tells the user to move them into the target by hand.
            var failedDirs = string.Join("\n", results.Where(x => !x.Ok).Select(x => x.Dir.FullName));

            MessageDialog.Current.ShowWarningDialog("Failed to move some folders",
                $"Some folders were not fully moved into place. You will need to move these into '{targetDir.FullName}' yourself in order to find all your videos and data in TelnoRen.\n\n{failedDirs}");
        }

        /// <summary>
        /// For example, TelnoRenDB.s3db becomes TelnoRenDB-backup-2024-01-31-13-05-09.s3db; a
        /// rename failure is logged and the move continues.
        /// </summary>
        private void RenameDatabaseFileIfExists(DirectoryInfo databaseDir)
        {
            var fileInfo = databaseDir.GetFileInfo("TelnoRenDB.s3db");

            if (!fileInfo.Exists)
            {
                return;
            }

            var dir = Path.GetDirectoryName(fileInfo.FullName);
            var name = Path.GetFileNameWithoutExtension(fileInfo.FullName);
            // Local time to the second, with hyphens so the name stays valid on Windows file
            // systems.
            var date = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            var extension = Path.GetExtension(fileInfo.FullName);

            // The backup stays in the same directory with the original extension, so the *.s3db
            // pattern used for root-level sources still matches it.
            var newName = Path.Combine(dir, name + "-backup-" + date + extension);

            try
            {
                _migrationService.MoveFile(fileInfo, new FileInfo(newName));
                Log.Model.Warn($"Backed up existing DB file: {newName}");
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Unable to rename file.");
            }
        }

        /// <summary>
        /// Supplies the absolute database and data directories that the step validates and uses as
        /// the move target.
        /// </summary>
        private readonly IApplicationPaths _appPaths;
        /// <summary>
        /// Performs the file moves, size checks, directory creation and user prompt; owned and
        /// disposed by this step.
        /// </summary>
        private readonly IMigrationStep33Service _migrationService;
    }
}
