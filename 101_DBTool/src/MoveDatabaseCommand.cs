/*
 * Moves the database directory named in the registry to a new folder, then points the registry
 * redirect at it, talking to the user through message boxes. Run calls MoveDatabase, which moves
 * the files first and updates the registry only after the move succeeds. Both steps retry in loops
 * until they succeed or the user declines. On success or failure alike, the user is offered to
 * start a follow-up application if -p names a file that exists.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ManyConsole;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.NetFx.Extensions;
using Microsoft.VisualBasic.FileIO;
using TelnoRen.Installation.Info;
using MotionCatalyst.Installation.Windows;
using TelnoRen.Utilities.Processes;

namespace DBTool
{
    public sealed class MoveDatabaseCommand : ConsoleCommand
    {
        /// <summary>
        /// Defaults to empty, so the launch call never receives null arguments.
        /// </summary>
        string PostRunArgs { get; set; } = "";
        /// <summary>
        /// Placeholder, overwritten by the required -d option.
        /// </summary>
        DirectoryInfo Dir { get; set; } = new DirectoryInfo("will_be_replaced");

        public MoveDatabaseCommand()
        {
            // Register the actual command with a simple (optional) description.
            IsCommand("MoveDatabase", "Move database to another directory");

            // Another optional description, e.g. for help output.
            HasLongDescription("Use this to move the database files and update the registry to point to the new location.");
            HasRequiredOption("d|dir=", "Destination directory to move the files into.", x => Dir = new DirectoryInfo(x));
            HasOption("p|postrun_path=", "Path to application to run afterwards.", x => PostRunPath = new FileInfo(x));
            HasOption("n|postrun_name=", "Name of application to run afterwards.", x => PostRunName = x);
            HasOption("a|postrun_args=", "Args to pass to application to run afterwards.", x => PostRunArgs = x);
        }

        FileInfo PostRunPath { get; set; }
        string PostRunName { get; set; }

        public override int Run(string[] remainingArguments)
        {
            // Falls back to the product name. The chosen name is used as the caption and inside
            // the prompts.
            var appName = PostRunName ?? ProductInformation.ProductName;
            try
            {
                MoveDatabase(Dir, appName);
                MessageBox.Show($"Database was successfully moved to {Dir}.", appName, MessageBoxButtons.OK);
                AskUserToLaunchPostRunAppIfSet(PostRunPath, PostRunArgs, appName);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show("Failed to move database.\n\nReason: " + ex.Message, appName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The launch prompt is also shown after a failure, so the user can restart the
                // application either way.
                AskUserToLaunchPostRunAppIfSet(PostRunPath, PostRunArgs, appName);
                return 1;
            }
        }

        private static void AskUserToLaunchPostRunAppIfSet(FileInfo postRunPath, string postRunArgs, string appName)
        {
            if (appName == null) throw new ArgumentNullException(nameof(appName));
            // Nothing is asked unless a path was given and a file exists there.
            if (postRunPath != null && File.Exists(postRunPath.FullName))
                // ReSharper disable once AssignNullToNotNullAttribute
                if (MessageBox.Show("Start " + appName + " now?", appName, MessageBoxButtons.YesNo) ==
                    DialogResult.Yes)
                    ExecutePostRunPath(postRunPath, postRunArgs, appName);
        }


        static void MoveDatabase(DirectoryInfo destinationDir, string appName)
        {
            if (destinationDir == null) throw new ArgumentNullException(nameof(destinationDir));
            if (appName == null) throw new ArgumentNullException(nameof(appName));
            var appRegistry = new AppRegistryService();
            // The current directory is read through the same registry service that is written to
            // later.
            var currentDatabaseDir = ApplicationPaths.FromRegistry(appRegistry).DatabaseDir;
            // Fails before any files are touched or anything is printed, with the missing path
            // attached to the exception data.
            if (currentDatabaseDir == null || !Directory.Exists(currentDatabaseDir.FullName))
                throw new DirectoryNotFoundException("Source database dir does not exist")
                    .AddData(currentDatabaseDir, nameof(currentDatabaseDir));
            Console.WriteLine("Move database directory.");
            Console.WriteLine("From: " + currentDatabaseDir.FullName);
            Console.WriteLine("To: " + destinationDir);
            Console.WriteLine();
            // Only a console notice; nothing here waits for the user or checks whether the
            // application is running.
            Console.WriteLine("Please ensure " + appName + " is not running before continuing.");
            // If the move throws, the registry update is skipped and the old path stays in place.
            MoveFiles(currentDatabaseDir, destinationDir, appName);
            UpdateDatabaseDirPathInRegistry(destinationDir, appRegistry);
        }

        private static void ExecutePostRunPath(FileInfo appPath, string args, string appName)
        {
            if (appPath == null) throw new ArgumentNullException(nameof(appPath));
            if (appName == null) throw new ArgumentNullException(nameof(appName));
            try
            {
                Console.WriteLine($"Starting {appName}: {appPath}");
                // Any launch error is shown as a warning and printed, never rethrown, so Run's
                // result is unaffected.
                appPath.FullName.Start(args);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Oops, we could not start " + appName +
                    " for you, but you can always do it yourself.",
                    appName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Console.WriteLine(ex.ToString());
            }
        }

        static void MoveFiles(DirectoryInfo fromDir, DirectoryInfo toDir, string appName)
        {
            if (appName == null) throw new ArgumentNullException(nameof(appName));
            // Moving onto the same path is refused. Run catches this and reports it as a failure
            // with exit code 1.
            if (MelraLin.Utils.NetFx.Extensions.DirectoryInfoExtensions.IsSameDirectoryPath(fromDir, toDir))
                throw new OperationCanceledException("Database directory is already here. Nothing to move.");
            // Repeats until the move succeeds, or the user declines a retry, which throws.
            while (true)
                try
                {
                    toDir.Create();
                    // AllDialogs shows the Windows progress and conflict dialogs. ThrowException
                    // turns a cancel into an exception, which leads to the retry prompt below.
                    FileSystem.MoveDirectory(fromDir.FullName, toDir.FullName, UIOption.AllDialogs, 
                        UICancelOption.ThrowException);
                    break;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    // Answering anything but Yes wraps the last error in MoveDataBaseException and
                    // ends the loop.
                    if (MessageBox.Show("Failed to move database folder.\n\nRetry?", appName, MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning) !=
                        DialogResult.Yes)
                        throw new MoveDataBaseException("Failed to move database directory.", ex);
                }
        }

        /// <summary>
        /// Writes the new path, then reads it back and compares it ignoring case. It keeps asking
        /// to retry until the value matches, and throws OperationCanceledException if the user
        /// answers No, at which point the files have already been moved.
        /// </summary>
        static void UpdateDatabaseDirPathInRegistry(DirectoryInfo destinationDir, IAppRegistryService appRegistry)
        {
            var destinationDirPath = destinationDir.FullName;
            // ReSharper disable EmptyGeneralCatchClause
            try
            {
                // A failure here is ignored; the read-back check below decides whether the write
                // took effect.
                appRegistry.DatabaseDirRedirect.SetValue(destinationDirPath, true);
            }
            catch
            {
            }

            while (!string.Equals(appRegistry.DatabaseDirRedirect.GetValue(), destinationDirPath,
                StringComparison.OrdinalIgnoreCase))
                if (
                    MessageBox.Show("Failed to update registry with new database path.\n\n Try again? (recommended)",
                        "Failed to update database path", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) ==
                    DialogResult.No)
                    throw new OperationCanceledException("User canceled.");
                else
                    try
                    {
                        appRegistry.DatabaseDirRedirect.SetValue(destinationDirPath, true);
                    }
                    catch
                    {
                    }
        }

        // ReSharper restore EmptyGeneralCatchClause
    }

    /// <summary>
    ///     An exception thrown if the database could not be moved.
    /// </summary>
    sealed class MoveDataBaseException : Exception
    {
        /// <summary>
        /// Carries the last move error as the inner exception.
        /// </summary>
        public MoveDataBaseException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
