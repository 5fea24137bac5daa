/*
 * ManyConsole command "ImportTakes". It passes a required database file and an optional search
 * directory to ImportAllAsync, then blocks on the result.
 */
using System;
using System.IO;
using ManyConsole;
using MelraLin.App.Commands;

namespace DBTool
{
    public sealed class ImportTakeFilesCommand : ConsoleCommand
    {
        FileInfo DatabaseFile { get; set; } = new FileInfo("will_be_replaced");

        /// <summary>
        /// Left null when -d is omitted, which makes ImportAllAsync ask for a folder through a
        /// dialog.
        /// </summary>
        DirectoryInfo SearchDir { get; set; }


        public ImportTakeFilesCommand()
        {
            // Register the actual command with a simple (optional) description.
            IsCommand("ImportTakes", "Import take files from a directory");

            // Another optional description, e.g. for help output.
            HasLongDescription("Searches for .take files and imports them to the specified database file.");
            HasRequiredOption("f|database_file=", "Path to database file to import into.", path => DatabaseFile = new FileInfo(path));
            HasOption("d|search_dir=", "Path to directory to search for .take files", x => SearchDir = new DirectoryInfo(x));
        }
        public override int Run(string[] remainingArguments)
        {
            try
            {
                // Failures inside ImportAllAsync's try are only printed there, so Run returns 0
                // for them. Only exceptions escaping that try give 1.
                DatabaseOperations.ImportAllAsync(DatabaseFile.FullName, SearchDir?.FullName).Wait();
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
