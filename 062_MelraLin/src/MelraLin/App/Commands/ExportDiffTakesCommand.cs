/*
 * Defines a command-line command that takes a current database, an other database and a
 * destination directory. It prepares the directory, checks that both database files exist, and
 * then passes their full paths to DifferentialDatabaseOperations.ExportDiffAsync with video-file
 * checking on. Progress is written to standard output, and any failure is printed to the error
 * stream and rethrown as a CommandException with exit code 1.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CliFx;
using CliFx.Binding;
using CliFx.Infrastructure;
using MelraLin.App.Commands.DifferentialTakeExporter;

namespace MelraLin.App.Commands;

[Command("export-diff-takes", Description = "Export takes that exist in the other database but not in your current database")]
public sealed partial class ExportDiffTakesCommand : ICommand
{
    [CommandOption("current", 'c', Description = "Path to your current working database file.")]
    public required FileInfo CurrentDatabaseFile { get; set; }

    [CommandOption("other", 'o', Description = "Path to other/backup database file to find unique takes in.")]
    public required FileInfo OtherDatabaseFile { get; set; }

    [CommandOption("dest", 'd', Description = "Path to directory to export take files into.")]
    public required DirectoryInfo DestinationDir { get; set; }

    public async ValueTask ExecuteAsync(IConsole console)
    {
        // The existence checks below throw inside this try, so the catch wraps them too. A missing
        // other database prints "Error during differential export: Other database file does not
        // exist." and then fails with "Differential export failed.", which keeps the first
        // exception as its inner exception.
        try
        {
            // Check if directory exists, create if needed
            if (!DestinationDir.Exists)
            {
                await console.Output.WriteLineAsync($"Destination directory was not found. Creating it: {DestinationDir.FullName}");
                // The directory is created before either database is checked, so a run that stops
                // on a missing database file still leaves this directory behind.
                DestinationDir.Create();
            }
            
            await console.Output.WriteLineAsync($"Exporting differential takes to: {DestinationDir.FullName}");
            await console.Output.WriteLineAsync($"Other database: {OtherDatabaseFile.FullName}");
            await console.Output.WriteLineAsync($"Current database: {CurrentDatabaseFile.FullName}");
            
            if (!OtherDatabaseFile.Exists)
            {
                throw new CommandException("Other database file does not exist.", 1);
            }
            
            if (!CurrentDatabaseFile.Exists)
            {
                throw new CommandException("Current database file does not exist.", 1);
            }

            // Then export the differential takes
            await DifferentialDatabaseOperations.ExportDiffAsync(
                OtherDatabaseFile.FullName, CurrentDatabaseFile.FullName, 
                DestinationDir.FullName, checkVideoFiles: true);
            
            await console.Output.WriteLineAsync("Differential export completed successfully.");
        }
        catch (Exception ex)
        {
            await console.Error.WriteLineAsync($"Error during differential export: {ex.Message}");
            throw new CommandException("Differential export failed.", 1, false, ex);
        }
    }
}
