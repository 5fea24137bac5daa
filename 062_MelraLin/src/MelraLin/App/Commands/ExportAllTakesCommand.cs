/*
 * A CLI command, export-all-takes, that checks its options, picks the database file and hands the
 * export to DatabaseOperations.ExportAllAsync. When no source is given, it falls back to the
 * installation's database from the registry, and it stops with an error if that file does not
 * exist.
 */
using CliFx;
using CliFx.Binding;
using CliFx.Infrastructure;
using MelraLin.App.Commands;
using System;
using System.IO;
using System.Threading.Tasks;
using TelnoRen.Installation.Info;
using MotionCatalyst.Installation.Windows;

namespace MelraLin.App.Commands
{
    [Command("export-all-takes", Description = "Export all takes in database as .take files")]
    public sealed partial class ExportAllTakesCommand : ICommand
    {
        /// <summary>
        /// Required, so CliFx rejects the command when no destination is given.
        /// </summary>
        [CommandOption("dest", 'd', Description = "Path to directory to export take files into.")]
        public required DirectoryInfo DestinationDir { get; set; }

        /// <summary>
        /// Optional; when omitted, the installed database is used.
        /// </summary>
        [CommandOption("source", 's', Description = "Path to database file to import from.")]
        public FileInfo? SourceDatabaseFile { get; set; }
        

        public async ValueTask ExecuteAsync(IConsole console)
        {
            
            try
            {
                
                await console.Output.WriteLineAsync($"Exporting all takes to: {DestinationDir.FullName}");

                // Copied into a local so the fallback does not change the bound option.
                var sourceDatabaseFile = SourceDatabaseFile;
                if (sourceDatabaseFile is not null)
                {
                    await console.Output.WriteLineAsync($"Using source database: {sourceDatabaseFile.FullName}");
                }
                else
                {
                    // Reads the installation's paths from the registry only when no source was
                    // given.
                    var appRegistry = new AppRegistryService();
                    var applicationPaths = ApplicationPaths.FromRegistry(appRegistry);
                    var databaseFile = applicationPaths.DatabaseFile;

                    if (databaseFile.Exists)
                    {
                        await console.Output.WriteLineAsync($"Source database not specified, using current installation: {databaseFile.FullName}");
                        sourceDatabaseFile = databaseFile;
                    }
                    else
                    {
                        // Thrown inside the try, so the catch below reports it and wraps it like
                        // any other error.
                        throw new CommandException("Source database not specified and current installation does not exist.");
                    }
                }

                // Receives full paths, which gives the export absolute locations for its console
                // output.
                await DatabaseOperations.ExportAllAsync(sourceDatabaseFile.FullName, DestinationDir.FullName);
                await console.Output.WriteLineAsync("Export completed successfully.");
            }
            catch (Exception e)
            {
                await console.Error.WriteLineAsync($"Error during export: {e.Message}");
                // Every failure, including the missing database above, surfaces as "Export
                // failed." with the cause kept as the inner exception.
                throw new CommandException("Export failed.", innerException: e);
            }
        }
    }
}
