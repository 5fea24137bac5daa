/*
 * Moves the database file from the built-in database folder to the configured database file path,
 * then records that path as DatabaseFilePath under the application's HKEY_LOCAL_MACHINE key.
 * MigrateIfNeeded reads the registry value and starts the migration only when it is blank. The
 * migration backs up a file already at the destination, moves the file with shell dialogs, writes
 * a temporary .reg file and imports it through an elevated reg process, asking the user to retry
 * when that start fails. Because the registry is written last, an interrupted migration leaves the
 * value blank and is tried again on the next check.
 */
using System.ComponentModel;
using System.Diagnostics;
using Humanizer;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.IO;
using static MelraLin.Utils.NetFx.Extensions.StringExtensions;
using MelraLin.WpfFramework.Dialogs;
using Microsoft.VisualBasic.FileIO;
using MotionCatalyst.Installation.Windows;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities.Processes;
using MessageBoxButton = TelnoRen.Model.Interfaces.Messages.MessageBoxButton;
using MessageBoxResult = TelnoRen.Model.Interfaces.Messages.MessageBoxResult;
using ProcessExtensions = TelnoRen.Utilities.Processes.ProcessExtensions;

namespace MelraLin.App
{
    using FileSystem = Microsoft.VisualBasic.FileIO.FileSystem;

    /// <summary>
    /// Migrates application paths from embedded app data to configurable (registry based) paths.
    /// </summary>
    internal sealed class ApplicationPathsMigrator
    {
        private readonly IApplicationPaths _appPaths;
        private readonly IAppRegistryService _registryService;

        public ApplicationPathsMigrator(IAppRegistryService registryService, IApplicationPaths appPaths)
        {
            _registryService = registryService ?? throw new ArgumentNullException(nameof(registryService));
            _appPaths = appPaths ?? throw new ArgumentNullException(nameof(appPaths));
        }

        /// <summary>
        /// Any non-blank DatabaseFilePath counts as done, whether or not a file exists there; null,
        /// empty or whitespace values start the full migration.
        /// </summary>
        internal void MigrateIfNeeded()
        {
            var currentDatabaseFilePath = _registryService.DatabaseFile.GetValue();

            if (!string.IsNullOrWhiteSpace(currentDatabaseFilePath))
            {
                Log.App.Debug("No need to migrate.");

                return;
            }

            Log.App.Info("Migrate to configurable database file path.");

            MigrateToDatabaseFilePathConfiguration(_appPaths);
        }

        /// <summary>
        /// Shown only after starting reg fails; OK means retry the import, and any other answer
        /// makes ImportRegFile rethrow.
        /// </summary>
        private static MessageBoxResult AskUserToAllowMigratingApplicationPaths()
        {
            var message = $"{ProductInformation.ProductName} needs to perform a maintenance on its database to speed things up.\n" +
                          "\n" +
                          "Please click 'OK' then 'Yes' when asked to retry.";

            var result = MessageDialog.Current.ShowQuestionDialog(
                null,
                "Need to update registry",
                message,
                MessageBoxButton.OKCancel);
            return result;
        }

        /// <summary>
        /// Moves, not copies, an existing destination file into backupDir under a timestamped name
        /// so the incoming move does not collide with it; does nothing when no file is there.
        /// </summary>
        private static void BackupDatabaseFileAtMoveDestinationIfExists(FileInfo newDbFile, DirectoryInfo backupDir)
        {
            if (!File.Exists(newDbFile.FullName))
            {
                Log.App.Debug($"Nothing to back up at: {newDbFile.FullName}");

                return;
            }

            backupDir.Create();

            // The name is the original name, "-move-", local time down to milliseconds and the
            // original extension, so backups from separate runs get distinct names.
            var backupFile = backupDir.GetFileInfo($"{newDbFile.NameWithoutExtension()}-move-{DateTime.Now:yyyy-MM-dd-HH-mm-ss-fff}{newDbFile.Extension}");

            Log.App.Info($"Backup file at destination [{newDbFile.FullName}] => [{backupFile}].");

            FileSystem.MoveFile(newDbFile.FullName, backupFile.FullName, overwrite: true);
        }

        private static TemporaryFile CreateTemporaryRegFile()
        {
            var regFilePath = TemporaryFile.WithSpecificName("update-database-filepath.reg",
                FilePlacementEnum.RelativeLocal, true, "TelnoRen");
            return regFilePath;
        }

        private static string GetRegFileContent(FileInfo newDatabaseFilePath)
        {
            // Registry files escape backslashes inside quoted strings, so each one is doubled:
            // C:\Data\db.s3db is written as C:\\Data\\db.s3db.
            var databaseFilePath = Path.GetFullPath(newDatabaseFilePath.FullName).Replace(@"\", "\\\\");
            var subKeyPath = AppRegistryService.ApplicationSubKeyPath;

            // The verbatim string keeps the header line and the blank line after it, and each
            // doubled quote yields a literal quote around the value name and the value.
            var contents =
                $@"Windows Registry Editor Version 5.00

[HKEY_LOCAL_MACHINE\{subKeyPath}]
""DatabaseFilePath""=""{databaseFilePath}""
";
            return contents;
        }

        private static void ImportRegFile(string regFilePath)
        {
            // Quotes the path so that one containing spaces reaches reg as a single argument.
            var args = "import \"" + regFilePath + "\"";

            Log.App.Info("Update DatabaseFilePath registry value.");
            Log.App.Debug($"Run (admin): {"reg"} {args}");

            // Writing under HKEY_LOCAL_MACHINE needs elevation; the runas verb asks Windows to
            // start reg as administrator and works only with UseShellExecute.
            var startInfo = new ProcessStartInfo("reg", args)
            {
                UseShellExecute = true,
                Verb = "runas"
            };

            // Loops until reg exits with code 0 and reaches the break, or until an exception
            // leaves the method.
            while (true)
            {
                try
                {
                    using var process = startInfo.StartSafe();

                    process.WaitForExit();

                    if (process.ExitCode != 0)
                    {
                        throw new ProcessErrorException("Failed to import registry file", process, process.ExitCode)
                            .AddData("regFilePath", regFilePath)
                            .AddData("exitCode", process.ExitCode.ToString());
                    }

                    break;
                }
                catch (Exception ex) when (ex is Win32Exception)
                {
                    // Only a Win32Exception is caught here, such as a failed elevated start; OK
                    // goes round the loop to try again, and any other choice rethrows the original
                    // exception.
                    var choice = AskUserToAllowMigratingApplicationPaths();

                    if (choice != MessageBoxResult.OK)
                    {
                        throw;
                    }
                }
            }
        }

        private static void MigrateToDatabaseFilePathConfiguration(IApplicationPaths applicationPaths)
        {
            // The old location is a fixed file name inside DatabaseDir; the destination comes from
            // DatabaseFile.
            var builtInDatabaseFile = applicationPaths.DatabaseDir.GetFileInfo(@"TelnoRenDB.s3db");
            var newDatabaseFile = applicationPaths.DatabaseFile;

            if (builtInDatabaseFile.FullName.IsSameFilePath(newDatabaseFile.FullName))
            {
                Log.Model.Debug($"DB file already at path: {newDatabaseFile.FullName}");
            }
            else
            {
                Log.Model.Info("Move database file into data folder.");

                // The backup runs only when there is also a source to move, so an existing
                // destination file stays in place when the built-in file is missing.
                if (File.Exists(builtInDatabaseFile.FullName) && File.Exists(newDatabaseFile.FullName))
                {
                    var backupDir = applicationPaths.DatabaseBackupDir;
                    BackupDatabaseFileAtMoveDestinationIfExists(newDatabaseFile, backupDir);
                }

                MoveDatabaseFileToDataFolder(builtInDatabaseFile, newDatabaseFile);
            }

            // Runs in both branches, so the registry value is set even when no file was moved, for
            // example when the source file was missing.
            SetDatabaseFilePathInRegistry(newDatabaseFile);
        }

        /// <summary>
        /// Returns without moving when both paths name the same file or when the source file does
        /// not exist.
        /// </summary>
        private static void MoveDatabaseFileToDataFolder(FileInfo currentDbFile, FileInfo newDbFile)
        {
            ArgumentNullException.ThrowIfNull(currentDbFile);
            ArgumentNullException.ThrowIfNull(newDbFile);

            if (currentDbFile.FullName.IsSameFilePath(newDbFile.FullName))
            {
                Log.Model.Debug($"DB file already at path: {newDbFile.FullName}");

                return;
            }

            Log.App.Info($"Current DB path: {currentDbFile.FullName}");
            Log.App.Info($"New DB path: {newDbFile.FullName}");

            if (!File.Exists(currentDbFile.FullName))
            {
                Log.App.Warn($"Current DB file does not exist: {currentDbFile.FullName}");

                return;
            }

            // Humanizer formats the byte count for the log with at most two decimals, so 1536
            // bytes reads as 1.5 KB.
            var currentDbFileSize = currentDbFile.Length.Bytes().Humanize("0.##");

            Log.App.Info($"Move file [{currentDbFile.FullName}] => [{newDbFile}], size [{currentDbFileSize}].");

            // Shell dialogs may appear; with UICancelOption.ThrowException a cancelled move
            // throws, so the registry is not updated.
            FileSystem.MoveFile(
                currentDbFile.FullName,
                newDbFile.FullName,
                UIOption.AllDialogs,
                UICancelOption.ThrowException);
        }

        private static void SetDatabaseFilePathInRegistry(FileInfo newDbFile)
        {
            var regFileContent = GetRegFileContent(newDbFile);

            Log.App.Debug($"Reg file contents: {regFileContent}");

            // The temporary file stays in scope until reg has finished importing it and is
            // disposed when the method returns.
            using var regFile = CreateTemporaryRegFile();

            // Creates the parent folder if it is missing, because WriteAllText does not create
            // directories.
            regFile.Directory?.Create();

            File.WriteAllText(regFile.FullName, regFileContent);

            ImportRegFile(regFile.FullName);
        }
    }
}
