/*
 * Defines a command-line command that imports .take files from a directory into one database file
 * through DatabaseOperations.ImportAllAsync, and turns any error into a CommandException with exit
 * code 1.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CliFx;
using CliFx.Binding;
using CliFx.Infrastructure;
using MelraLin.App.Commands.DifferentialTakeExporter;

namespace MelraLin.App.Commands;

[Command("import", Description = "Import take files from a directory")]
public partial class ImportTakeFilesCommand : ICommand
{
    [CommandOption("database-file", 'f', Description = "Path to database file to import into.")]
    public required FileInfo DatabaseFile { get; set; }

    [CommandOption("search-dir", 'd', Description = "Path to directory to search for .take files")]
    public DirectoryInfo? SearchDir { get; set; }

    public async ValueTask ExecuteAsync(IConsole console)
    {
        try
        {
            // When --search-dir is omitted, SearchDir is null and the process's current working
            // directory is searched instead.
            await DatabaseOperations.ImportAllAsync(DatabaseFile.FullName,
                SearchDir?.FullName ?? Environment.CurrentDirectory);

            await console.Output.WriteLineAsync("Import completed successfully.");
        }
        catch (Exception ex)
        {
            await console.Error.WriteLineAsync($"Error during import: {ex.Message}");
            throw new CommandException("Import failed.", 1, false, ex);
        }
    }
}
