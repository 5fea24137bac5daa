/*
 * ManyConsole command "ImportTakesFromDatabaseFile". It requires both -s and -d, passes them to
 * DatabaseOperations.ImportDb synchronously, prints any exception and returns 1 on failure, or 0
 * otherwise.
 */
using System;
using System.IO;
using ManyConsole;
using MelraLin.App.Commands;

namespace DBTool
{
    public sealed class ImportDatabaseFileCommand : ConsoleCommand
    {
        /// <summary>
        /// This placeholder is replaced by the required s option.
        /// </summary>
        FileInfo SourceDatabaseFile { get; set; } = new FileInfo("will_be_replaced");

        /// <summary>
        /// Placeholder, overwritten by the required -d option.
        /// </summary>
        FileInfo DestinationDatabaseFile { get; set; } = new FileInfo("will_be_replaced");

        public ImportDatabaseFileCommand()
        {
            // Register the actual command with a simple (optional) description.
            IsCommand("ImportTakesFromDatabaseFile", "Import takes of one database file into another");

            // Another optional description, e.g. for help output.
            HasLongDescription("Imports takes of one database file into another.");
            HasRequiredOption("d|dest=", "Path to database file to import into.",path => DestinationDatabaseFile = new FileInfo(path));
            HasRequiredOption("s|source=", "Path to database file to import from.", x => SourceDatabaseFile = new FileInfo(x));
        }
        public override int Run(string[] remainingArguments)
        {
            try
            {
                // The destination path comes first and the source second, which is the reverse of
                // the option order above.
                DatabaseOperations.ImportDb(DestinationDatabaseFile.FullName, SourceDatabaseFile.FullName);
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
