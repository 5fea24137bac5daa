/*
 * ManyConsole command "ExportAllTakes". It maps -d (required) and -s (optional) to ExportAllAsync
 * and blocks until that finishes.
 */
using System;
using System.IO;
using ManyConsole;
using MelraLin.App.Commands;

namespace DBTool
{
    public sealed class ExportAllTakesCommand : ConsoleCommand
    {
        FileInfo SourceDatabaseFile { get; set; }

        /// <summary>
        /// Placeholder, overwritten by the required -d option before Run executes.
        /// </summary>
        DirectoryInfo DestinationDir { get; set; } = new DirectoryInfo("will_be_replaced");

        public ExportAllTakesCommand()
        {
            // Register the actual command with a simple (optional) description.
            IsCommand("ExportAllTakes", "Export all takes");

            // Another optional description, e.g. for help output.
            HasLongDescription("Export all takes in database as .take files");
            HasRequiredOption( "d|dest=", "Path to directory to export take files into.", x => DestinationDir = new DirectoryInfo(x));
            // When -s is omitted, the null passed on makes ExportAllAsync use the registry's
            // database file.
            HasOption("s|source=", "Path to database file to import from.", x => SourceDatabaseFile = new FileInfo(x));
        }

        public override int Run(string[] remainingArguments)
        {
            try
            {
                // Errors inside ExportAllAsync's try are logged there, so for them this still
                // returns 0.
                DatabaseOperations.ExportAllAsync(SourceDatabaseFile?.FullName, DestinationDir.FullName).Wait();
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return 1;
            }
        }
    }
}
