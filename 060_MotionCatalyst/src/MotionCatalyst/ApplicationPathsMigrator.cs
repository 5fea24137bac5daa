/*
 * Moves the database to a configurable path and records that path in the machine registry, once.
 * MigrateIfNeeded runs the migration only while the registry's DatabaseFile value is blank. The
 * migration moves TelnoRenDB.s3db from DatabaseDir to the configured DatabaseFile and first backs
 * up any file already at the destination. It then writes a .reg file to a temporary file and
 * imports it with an elevated reg.exe. A declined elevation prompts the user to retry, and a
 * failed or cancelled move throws before the registry is touched.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using MotionCatalyst.Logging;
using PrettyPrintNet;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities.Processes;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.NetFx.Extensions;
using MelraLin.Utils.NetFx.IO;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.Helpers;
using System.Windows;

namespace MotionCatalyst
{
	internal sealed class ApplicationPathsMigrator
	{
		private readonly IApplicationPaths _appPaths;
		private readonly IAppRegistryService _registryService;

		public ApplicationPathsMigrator(IAppRegistryService registryService, IApplicationPaths appPaths)
		{
			_registryService = registryService ?? throw new ArgumentNullException(nameof(registryService));
			_appPaths = appPaths ?? throw new ArgumentNullException(nameof(appPaths));
		}

		internal void MigrateIfNeeded()
		{
			// Any non-blank stored path counts as already migrated; only a missing, empty or
			// whitespace value starts the migration.
			if (!string.IsNullOrWhiteSpace(_registryService.DatabaseFile.GetValue()))
			{
				Log.App.Debug("No need to migrate.");
				return;
			}

			Log.App.Info("Migrate to configurable database file path.");
			MigrateToDatabaseFilePathConfiguration(_appPaths);
		}

		private static MessageBoxResult AskUserToAllowMigratingApplicationPaths()
		{
			string message = ProductInformation.ProductName +
							" needs to perform a maintenance on its database to speed things up.\n\n" +
							"Please click 'OK' then 'Yes' when asked to retry.";
			// OK and Cancel are the only choices offered; ImportRegFile retries on OK.
			return MessageDialog.Current.ShowQuestionDialog(null, "Need to update registry", message, MessageBoxButton.OKCancel, (string[])null, true, (UserChoice)null);
		}

		private static void BackupDatabaseFileAtMoveDestinationIfExists(FileInfo newDbFile, DirectoryInfo backupDir)
		{
			// With no file at the destination, the backup folder is not even created.
			if (!File.Exists(newDbFile.FullName))
			{
				Log.App.Debug($"Nothing to back up at: {newDbFile.FullName}");
				return;
			}

			backupDir.Create();
			// The millisecond timestamp keeps repeated backups distinct; for example, db.s3db
			// becomes db-move-<yyyy-MM-dd-HH-mm-ss-fff>.s3db in the backup folder.
			var backupFile =
				backupDir.GetFileInfo($"{newDbFile.NameWithoutExtension()}-move-{DateTime.Now:yyyy-MM-dd-HH-mm-ss-fff}{newDbFile.Extension}");

			Log.App.Info($"Backup file at destination [{newDbFile.FullName}] => [{backupFile}].");
			FileSystem.MoveFile(newDbFile.FullName, backupFile.FullName, overwrite: true);
		}

		private static TemporaryFile CreateTemporaryRegFile()
		{
			return TemporaryFile.WithSpecificName("update-database-filepath.reg", FilePlacementEnum.InSubdirectoryOfTempDir, true, "TelnoRen");
		}

		private static string GetRegFileContent(FileInfo newDatabaseFilePath)
		{
			// Backslashes are doubled because .reg string values escape them; for example,
			// C:\Data\db.s3db is written as C:\\Data\\db.s3db.
			string path = System.IO.Path.GetFullPath(newDatabaseFilePath.FullName).Replace(@"\", @"\\");
			string appSubKeyPath = AppRegistryService.ApplicationSubKeyPath;
			// The value sits under HKEY_LOCAL_MACHINE, which is why the import must run elevated.
			return $"Windows Registry Editor Version 5.00\r\n\r\n[HKEY_LOCAL_MACHINE\\{appSubKeyPath}]\r\n\"DatabaseFilePath\"=\"{path}\"\r\n";
		}

		private static void ImportRegFile(string regFilePath)
		{
			string arg = "import \"" + regFilePath + "\"";
			Log.App.Info("Update DatabaseFilePath registry value.");
			Log.App.Debug($"Run (admin): {"reg"} {arg}");

			// The runas verb requests elevation, and it only takes effect with UseShellExecute set
			// to true.
			var processStartInfo = new ProcessStartInfo("reg", arg) { UseShellExecute = true, Verb = "runas" };

			// The loop exits on exit code 0. A non-zero exit throws ProcessErrorException, which
			// the Win32Exception handler does not catch, so it leaves the loop.
			while (true)
			{
				try
				{
					using (Process process = processStartInfo.StartSafe())
					{
						process.WaitForExit();
						if (process.ExitCode != 0)
						{
							throw new ProcessErrorException("Failed to import registry file", process, process.ExitCode).AddData("regFilePath", regFilePath).AddData("exitCode", process.ExitCode.ToString());
						}
						break;
					}
				}
				catch (Win32Exception)
				{
					// Starting the process throws Win32Exception, for example when elevation is
					// declined; OK retries the import, and anything else rethrows the original
					// error.
					if (AskUserToAllowMigratingApplicationPaths() != MessageBoxResult.OK)
						throw;
				}
			}
		}

		private static void MigrateToDatabaseFilePathConfiguration(IApplicationPaths applicationPaths)
		{
			FileInfo currentDb = applicationPaths.DatabaseDir.GetFileInfo(@"TelnoRenDB.s3db");
			FileInfo newDbFile = applicationPaths.DatabaseFile;

			// When the paths already match, the move is skipped, but the registry value is still
			// written below.
			if (currentDb.FullName.IsSameFilePath(newDbFile.FullName))
			{
				Log.Model.Debug($"DB file already at path: {newDbFile.FullName}");
			}
			else
			{
				Log.Model.Info("Move database file into data folder.");

				// A backup is needed only when both files exist; if the source is missing, the
				// file at the destination stays and becomes the database.
				if (File.Exists(currentDb.FullName) && File.Exists(newDbFile.FullName))
				{
					DirectoryInfo backupDir = applicationPaths.DatabaseBackupDir;
					BackupDatabaseFileAtMoveDestinationIfExists(newDbFile, backupDir);
				}

				// If the source file is missing, this only logs a warning and returns, so the
				// registry still points at the new path.
				MoveDatabaseFileToDataFolder(currentDb, newDbFile);
			}

			SetDatabaseFilePathInRegistry(newDbFile);
		}

		private static void MoveDatabaseFileToDataFolder(FileInfo currentDbFile, FileInfo newDbFile)
		{
			if (currentDbFile == null)
			{
				throw new ArgumentNullException(nameof(currentDbFile));
			}
			if (newDbFile == null)
			{
				throw new ArgumentNullException(nameof(newDbFile));
			}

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

			// The size is computed only for the log line.
			string sizeString = FileSize.ToShortString(Convert.ToUInt64(currentDbFile.Length));
			Log.App.Info($"Move file [{currentDbFile.FullName}] => [{newDbFile}], size [{sizeString}].");
			// Shows the system copy dialogs; if the user cancels, the move throws, so the registry
			// is not updated.
			FileSystem.MoveFile(currentDbFile.FullName, newDbFile.FullName, UIOption.AllDialogs, UICancelOption.ThrowException);
		}

		private static void SetDatabaseFilePathInRegistry(FileInfo newDbFile)
		{
			string regFileContents = GetRegFileContent(newDbFile);
			Log.App.Debug("Reg file contents: " + regFileContents);

			// The temporary .reg file is scoped to the import and disposed after reg.exe finishes
			// or throws.
			using (TemporaryFile regFile = CreateTemporaryRegFile())
			{
				// The file goes in a subfolder of the temp directory, which may not exist yet.
				regFile.Directory?.Create();
				File.WriteAllText(regFile.FullName, regFileContents);
				ImportRegFile(regFile.FullName);
			}
		}
	}
}
