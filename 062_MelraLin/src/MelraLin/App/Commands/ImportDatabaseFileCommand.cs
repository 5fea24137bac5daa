/*
 * Defines a command-line command that copies takes from a source database file into a destination
 * database file by passing both full paths to DatabaseOperations.ImportDb, destination first.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CliFx;
using CliFx.Binding;
using CliFx.Infrastructure;
using MelraLin.App.Commands.DifferentialTakeExporter;

namespace MelraLin.App.Commands;

[Command("import-database", Description = "Import takes from one database file into another")]
public sealed partial class ImportDatabaseFileCommand : ICommand
{
    [CommandOption("dest", 'd', Description = "Path to database file to import into.")]
    public required FileInfo DestinationDatabaseFile { get; set; }

    [CommandOption("source", 's', Description = "Path to database file to import from.")]
    public required FileInfo SourceDatabaseFile { get; set; }

    public async ValueTask ExecuteAsync(IConsole console)
    {
        try
        {
            await console.Output.WriteLineAsync($"Importing takes from {SourceDatabaseFile.FullName} to {DestinationDatabaseFile.FullName}");
            
            // Neither file is checked here. Anything ImportDb throws is printed to the error
            // stream and rethrown as "Import failed." with exit code 1, no help text and the
            // original as the inner exception.
            DatabaseOperations.ImportDb(
                DestinationDatabaseFile.FullName, SourceDatabaseFile.FullName);
            
            await console.Output.WriteLineAsync("Import completed successfully.");
        }
        catch (Exception ex)
        {
            await console.Error.WriteLineAsync($"Error during import: {ex.Message}");
            throw new CommandException("Import failed.", 1, false, ex);
        }
    }
}
