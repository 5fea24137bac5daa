/*
 * Moves the application's database directory somewhere else, records the new location in the
 * registry, and can then offer to start another application. ExecuteAsync first picks a registry
 * service: a hive-directory service when HiveDir is set, otherwise the AppRegistryService from the
 * Windows installation namespace. It reads the current database directory from that service, moves
 * the folder with the Visual Basic file-system helper, then writes the redirect value. The move
 * and the registry write each ask the user whether to retry after a failure. Any exception becomes
 * a CommandException, and the post-run prompt only comes after both steps succeed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CliFx;
using CliFx.Binding;
using CliFx.Infrastructure;
using MelraLin.App.Hive;
using MelraLin.Utils.Extensions;
using Microsoft.VisualBasic.FileIO;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities.Processes;

namespace MelraLin.App.Commands;

using FileSystem = Microsoft.VisualBasic.FileIO.FileSystem;

[Command("move-database", Description = "Move database to another directory")]
public sealed partial class MoveDatabaseCommand : ICommand
{
    [CommandOption("dir", 'o', Description = "Destination directory to move the files into.")]
    public required DirectoryInfo Dir { get; set; }
    [CommandOption("postrun-path", Description = "Path to application to run afterwards.")]
    public FileInfo? PostRunPath { get; set; }
    [CommandOption("postrun-name", Description = "Name of application to run afterwards.")]
    public string? PostRunName { get; set; }
    [CommandOption("postrun-args", Description = "Args to pass to application to run afterwards.")]
    public string PostRunArgs { get; set; } = "";
    [CommandOption("hiveDir", 'd', Description = "Isolate all data access to a hive directory")]
    public string? HiveDir { get; set; }
    internal sealed class MoveDataBaseException(string message, Exception exception) : Exception(message, exception);

    public async ValueTask ExecuteAsync(IConsole console)
    {
        // The name is used only in console messages, so with no PostRunName the product name is
        // shown.
        var appName = PostRunName ?? TelnoRen.Installation.Info.ProductInformation.ProductName;

        try
        {
            await MoveDatabase(Dir, appName, console);
            await console.Output.WriteLineAsync($"Database was successfully moved to {Dir}.");
            await AskUserToLaunchPostRunAppIfSet(PostRunPath, PostRunArgs, appName, console);
        }
        catch (Exception e)
        {
            await console.Error.WriteLineAsync($"Failed to move database. Reason: {e.Message}");
            // The user sees only e.Message here; the original exception is kept as the inner
            // exception, with exit code 1 and help output turned off.
            throw new CommandException("Move database failed.", 1, false, e);
        }
    }

    private static async Task AskUserToLaunchPostRunAppIfSet(FileInfo? postRunPath, string postRunArgs, string appName, IConsole console)
    {
        // With no path, or a path to a file that doesn't exist, the command ends quietly without
        // asking.
        if (postRunPath == null || !File.Exists(postRunPath.FullName))
        {
            return;
        }

        await console.Output.WriteLineAsync($"Start {appName} now? (Y/n)");
        var line = await console.Input.ReadLineAsync();
        // Only an explicit N declines. For example, "y" or a bare Enter launches, " n " does not,
        // and end of input (null) gives null == false, which is false, so nothing launches.
        if (line?.Trim().Equals("N", StringComparison.OrdinalIgnoreCase) == false)
        {
            await ExecutePostRunPath(postRunPath, postRunArgs, appName, console);
        }
    }

    private async Task MoveDatabase(DirectoryInfo destinationDir, string appName, IConsole console)
    {
        IAppRegistryService appRegistry;
        if (HiveDir != null)
        {
            var hiveDir = new DirectoryInfo(HiveDir);
            appRegistry = new AppRegistryServiceForHive(hiveDir);
        }
        else
        {
            appRegistry = new global::MotionCatalyst.Installation.Windows.AppRegistryService();
        }

        var paths = ApplicationPaths.FromRegistry(appRegistry);
        var currentDatabaseDir = paths.DatabaseDir;

        // A missing registry value and a directory that no longer exists fail the same way;
        // AddData attaches the value that was found.
        if (currentDatabaseDir == null || !Directory.Exists(currentDatabaseDir.FullName))
        {
            throw new DirectoryNotFoundException("Source database dir does not exist")
                .AddData(currentDatabaseDir, nameof(currentDatabaseDir));
        }

        await console.Output.WriteLineAsync("Move database directory.");
        await console.Output.WriteLineAsync("From: " + currentDatabaseDir.FullName);
        await console.Output.WriteLineAsync($"To: {destinationDir}");
        await console.Output.WriteLineAsync();
        // No input is read after this warning; the move starts right away.
        await console.Output.WriteLineAsync($"Please ensure {appName} is not running before continuing.");

        // The files move before the registry is changed, so a failed or declined move leaves the
        // redirect pointing at the old directory.
        await MoveFiles(currentDatabaseDir, destinationDir, console);
        await UpdateDatabaseDirPathInRegistry(destinationDir, appRegistry, console);
    }

    private static async Task ExecutePostRunPath(
        FileInfo appPath,
        string args,
        string appName,
        IConsole console)
    {
        try
        {
            // Every '#' in the arguments becomes '-'; for example, "#x #y" is passed as "-x -y".
            args = args.Replace("#", "-");
            await console.Output.WriteLineAsync($"Starting {appName}: {appPath}");
            var processName = appPath.FullName;
            // Errors from starting the process are reported here and swallowed, so the command
            // still ends successfully after a good move.
            processName.Start(args);
        }
        catch (Exception e)
        {
            await console.Error.WriteLineAsync($"Oops, we could not start {appName} for you, but you can always do it yourself.");
            await console.Error.WriteLineAsync(e.ToString());
        }
    }

    private static async Task MoveFiles(DirectoryInfo fromDir, DirectoryInfo toDir, IConsole console)
    {
        // This OperationCanceledException goes through ExecuteAsync like any other error, so
        // moving onto the current path ends as a failed command.
        if (fromDir.IsSameDirectoryPath(toDir))
        {
            throw new OperationCanceledException("Database directory is already here. Nothing to move.");
        }

        while (true)
        {
            try
            {
                // Each retry runs both steps again.
                toDir.Create();
                // AllDialogs shows the shell's progress and error dialogs. ThrowException turns a
                // cancel in a dialog into an exception, which lands in the catch below and asks
                // the user whether to retry.
                FileSystem.MoveDirectory(fromDir.FullName, toDir.FullName, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs,
                    Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);
            }
            catch (Exception e)
            {
                await console.Error.WriteLineAsync(e.Message);
                await console.Output.WriteLineAsync("Failed to move database folder. Retry? (Y/N)");
                var input = await console.Input.ReadLineAsync();
                // Only "Y" retries. Any other answer, an empty line or end of input throws
                // MoveDataBaseException, which wraps the last error.
                if (input?.Trim().Equals("Y", StringComparison.OrdinalIgnoreCase) == true)
                {
                    continue;
                }
                throw new MoveDataBaseException("Failed to move database directory.", e);
            }
            break;
        }
    }

    private static async Task UpdateDatabaseDirPathInRegistry(
        DirectoryInfo destinationDir,
        IAppRegistryService appRegistry,
        IConsole console)
    {
        var newDbPath = destinationDir.FullName;
        while (true)
        {
            try
            {
                // Exceptions from the write are ignored. The read-back below decides success, so a
                // write that threw but still stored the path counts as done.
                appRegistry.DatabaseDirRedirect.SetValue(newDbPath, true);
            }
            catch
            {
                // Ignored
            }

            // Paths are compared case-insensitively, so a value stored as "D:\Db" matches "d:\db".
            if (string.Equals(appRegistry.DatabaseDirRedirect.GetValue(), newDbPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            await console.Output.WriteLineAsync("Failed to update registry with new database path. Try again? (Y/N)");
            var input = await console.Input.ReadLineAsync();
            if (input?.Trim().Equals("Y", StringComparison.OrdinalIgnoreCase) == true)
            {
                continue;
            }
            // By this point the files are already in the new directory, but the registry still
            // holds the old path.
            throw new OperationCanceledException("User canceled.");
        }
    }
}
