/*
 * Exports every take in the database into per-student folders, and imports .take files found under
 * a directory into a database file. Both async operations read paths from the registry and set the
 * static EntityBaseClass.BaseDir before opening a file database with CreateFileDB. Each awaits
 * InitAsync, then does all its work inside a single Repository.DoAsync callback. Each take runs in
 * its own try/catch, so a failure is printed and the loop moves on. Progress and a time estimate,
 * based on the running average time per take, go to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.NetFx.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Persistence.DB.NativeSQL;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.Model.Persistence.FileStorage;
using TelnoRen.Utilities;

namespace DBTool
{
    public static partial class DatabaseOperations
    {
        /// <summary>
        /// Search a directory and any subdirectories, adding all physical files to supplied list
        /// </summary>
        /// <param name="sDir">Base directory to search</param>
        /// <param name="list">List to be added to</param>
        /// <param name="filter">Wildcard filter to use</param>
        private static void DirSearch(string sDir, List<FileInfo> list, string filter)
        {
            // Depth-first: subdirectories are searched before the current directory's files, so
            // deeper files land earlier in the list. Each recursive call has its own try, so an
            // unreadable subdirectory prints its message and is skipped while its siblings are
            // still searched. Files already added stay in the list.
            try
            {
                foreach (string d in Directory.GetDirectories(sDir))
                {
                    DirSearch(d, list, filter);
                }

                foreach (string f in Directory.GetFiles(sDir, filter))
                    list.Add(new FileInfo(f));
            }
            catch (Exception excpt)
            {
                Console.WriteLine(excpt.Message);
            }
        }

        /// <summary>
        /// Each call builds a new helper, so the database and the importer each get their own
        /// instance.
        /// </summary>
        private static IFileDeleteHelper GetFileDeleteHelper()
        {
            return FileDeleteHelper.CreateInSystemTemp("TelnoRen", "DBTool");
        }


        #region ExportAllTakes

        /// <summary>
        /// A null or empty exportPath falls back to an ExportAll folder under My Documents. A null
        /// or empty databaseFile falls back to the registry's database file.
        /// </summary>
        public static async Task ExportAllAsync(string databaseFile, string exportPath)
        {
            using (var applicationPaths = ApplicationPaths.FromRegistry())
            {
                // This static base directory is set before the database is created, and it stays
                // set for the rest of the process.
                EntityBaseClass.BaseDir = applicationPaths.DatabaseDir;
                try
                {
                    var exportBasePath = exportPath;
                    if (string.IsNullOrEmpty(exportBasePath))
                    {
                        var docsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                        exportBasePath = Path.Combine(docsPath, "ExportAll");
                    }

                    if (string.IsNullOrEmpty(databaseFile))
                    {
                        databaseFile = applicationPaths.DatabaseFile.FullName;
                    }

                    Console.WriteLine("Starting to export to " + new DirectoryInfo(exportBasePath).FullName);
                    Console.WriteLine("Using database file: " + databaseFile);

                    var db = TelnoRen.Model.Persistence.DB.TelnoRenDB.CreateFileDB(applicationPaths, GetFileDeleteHelper(),
                        new DatabaseManager(applicationPaths, true), databaseFile, false, false);
                    await db.InitAsync()
                        .ConfigureAwait(false);
                    using (db)
                    {
                        // Initial guess of 2 seconds per take, used for the estimate until the
                        // first take has been timed.
                        var avgTimePerTake = TimeSpan.FromSeconds(2);
                        var numExported = 0;
                        var exportAllStart = DateTime.Now;
                        await db.Repository.DoAsync(ctx =>
                            {
                                var students = ctx.FindAll<Student>(); 
                                // Counts every take in the database, and is used only for the
                                // remaining-time estimate and the header line.
                                var totalTakesCount = ctx.FindAll<Take>().Length;
                                Console.WriteLine("{0} takes in total to export", totalTakesCount);
                                for (var currentStudentIndex = 0; currentStudentIndex < students.Length; currentStudentIndex++)
                                {
                                    var student = students[currentStudentIndex];
                                    foreach (var session in student.Sessions)
                                    {
                                        var currentTakeIndex = 0;
                                        foreach (var take in session.Takes)
                                        {
                                            // Remaining takes times the average. For example, with
                                            // 100 takes, 10 exported and an average of 3 s, this
                                            // gives 270 s, printed as 0h 4m 30s.
                                            var est = TimeSpan.FromSeconds((totalTakesCount - numExported) *
                                                                             avgTimePerTake.TotalSeconds);
                                            try
                                            {
                                                var tStart = DateTime.Now;
                                                Console.WriteLine("Exporting student {0}/{1} {4}, take {2}/{3}",
                                                    currentStudentIndex + 1, students.Length, currentTakeIndex + 1,
                                                    session.Takes.Count, student.FullName);
                                                Console.WriteLine("Estimated time left: {0}h {1}m {2}s", est.Hours, est.Minutes,
                                                    est.Seconds);
                                                // One folder per student full name, so students with
                                                // the same name share a folder. A null name goes to
                                                // "(no student name)".
                                                var studentFolder =
                                                    new DirectoryInfo(Path.Combine(exportBasePath,
                                                        student.FullName ?? "(no student name)"));
                                                if (!studentFolder.Exists) studentFolder.Create();
                                                // Throwing here lands in the per-take catch, so each
                                                // take is reported as failed rather than the whole
                                                // export stopping.
                                                if (Path.GetDirectoryName(databaseFile) == null)
                                                    throw new InvalidOperationException("Database file has NULL directory");
                                                TakeExporter.Export(take, studentFolder);
                                                var tTook = DateTime.Now - tStart;
                                                var timeSpent = DateTime.Now - exportAllStart;
                                                Console.WriteLine("Exporting take lasted {0} seconds.",
                                                    tTook.TotalSeconds.ToString("#0.0"));
                                                // The pre-increment counts only successful takes.
                                                // The average is the total elapsed time divided by
                                                // that count, so time spent on failed takes is
                                                // spread over the successful ones. For example, 3
                                                // successes after 9 s give 3 s.
                                                avgTimePerTake = TimeSpan.FromSeconds(timeSpent.TotalSeconds / ++numExported);
                                                Console.Write("Success!");
                                                Console.WriteLine("\n");
                                            }
                                            catch (Exception cex)
                                            {
                                                Console.Write("Failed! " + cex);
                                                Console.WriteLine("\n");
                                            }

                                            // Advances even after a failure, so the printed take
                                            // numbers stay aligned with the session's takes.
                                            currentTakeIndex++;
                                        }
                                    }

                                }
                            })
                            .ConfigureAwait(false);
                            
                        var exportAllTakesTotalTime = DateTime.Now - exportAllStart;
                        Console.WriteLine("Exported {3} takes in {0} hours, {1} minutes and {2} seconds.",
                            exportAllTakesTotalTime.Hours, exportAllTakesTotalTime.Minutes, exportAllTakesTotalTime.Seconds, numExported);
                    }
                    // The method does not finish until a key is pressed, so the command's Wait
                    // blocks until then.
                    Console.WriteLine("Press any key to exit.");
                    Console.ReadKey(true);
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, so ExportAllTakesCommand still returns 0
                    // for them.
                    Log.General.Error(ex);
                }
            }
        }

        #endregion

        #region ImportAllTakes

        public static async Task ImportAllAsync(string databaseFile, string importBasePath)
        {
            // This check sits outside the try, so a null path faults the returned task instead of
            // being printed.
            if (databaseFile == null) throw new ArgumentNullException(nameof(databaseFile));
            using (var applicationPaths = ApplicationPaths.FromRegistry())
            {
                EntityBaseClass.BaseDir = applicationPaths.DatabaseDir;
                var takePathsFound = new List<FileInfo>();
                // The start time is taken before the folder dialog and directory search, so both
                // count toward the averages below.
                var importAllStart = DateTime.Now;

                try
                {
                    if (string.IsNullOrEmpty(importBasePath))
                    {
                        // OpenFileDialog is used to pick a folder: the placeholder file name and
                        // the *.FOLDER filter let the user accept inside a folder, and the folder
                        // is taken from the returned path. The dialog runs before the first await,
                        // so it shows on Main's STA thread. Cancelling returns without opening the
                        // database.
                        var dlg = new OpenFileDialog
                        {
                            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                            CheckFileExists = false,
                            CheckPathExists = true,
                            Multiselect = false,
                            FileName = "(Folder)",
                            Filter = "Folders only |*.FOLDER"
                        };
                        if (dlg.ShowDialog() == DialogResult.OK)
                            //Folder Selected, go get path
                            importBasePath = Path.GetDirectoryName(dlg.FileName);
                        else
                            return;
                    }

                    Console.WriteLine("Starting to import from " + importBasePath);
                    var db = TelnoRen.Model.Persistence.DB.TelnoRenDB.CreateFileDB(applicationPaths, GetFileDeleteHelper(),
                        new DatabaseManager(applicationPaths, true), databaseFile, false, false);
                    await db.InitAsync()
                        .ConfigureAwait(false);
                    using (db)
                    {
                        // These services are built once and reused for every take. The importer
                        // gets its own delete helper, separate from the database's.
                        var fileStorageService = new FileStorageService(applicationPaths);
                        var fileDeleteHelper = GetFileDeleteHelper();
                        var dataFilesService = new TakeDataFilesService(fileStorageService, fileDeleteHelper);
                        var importer = new TakeImporter(fileDeleteHelper, dataFilesService, fileStorageService);
                        {
                            await db.Repository.DoAsync(ctx =>
                            {
                                // The list is rebuilt inside the callback, so only files found at
                                // this point are imported.
                                takePathsFound.Clear();
                                DirSearch(importBasePath, takePathsFound, "*.take");
                                Console.WriteLine($"Found {takePathsFound.Count} takes to be imported.");
                                // Initial guess of 5 seconds per take, used until the first take
                                // has been timed.
                                var avgTimePerTake = TimeSpan.FromSeconds(5);
                                var totalTakeCount = takePathsFound.Count;
                                for (var currentTakePathIndex = 0; currentTakePathIndex < totalTakeCount; currentTakePathIndex++)
                                {
                                    try
                                    {
                                        var file = takePathsFound[currentTakePathIndex];
                                        // The index is zero-based, so the remaining count includes
                                        // the current take. For example, 10 takes at index 0 and 5
                                        // s per take give 50 s.
                                        var est = TimeSpan.FromSeconds((totalTakeCount - currentTakePathIndex) *
                                                                         avgTimePerTake.TotalSeconds);
                                        // The take number is printed zero-based, for example "#0
                                        // of 10".
                                        Console.WriteLine("Importing take #{0} of {1}, estimated time left: {2}h {3}m {4}s",
                                            currentTakePathIndex, totalTakeCount, est.Hours, est.Minutes, est.Seconds);
                                        Console.WriteLine("Filename: " + file);
                                        var tStart = DateTime.Now;
                                        var importedTake = importer.Import(file);
                                        // A null result adds nothing but is still reported as a
                                        // success below.
                                        if (importedTake != null)
                                        {
                                            // Every imported take is forced to NORMAL and filed
                                            // under the default instructor, with its student and
                                            // session created if none match.
                                            importedTake.TakeType = TakeTypeEnum.NORMAL;
                                            ctx.AddNewTakeAndCreateStudentAndSessionIfNotFound(
                                                ctx.GetDefaultInstructor().id,
                                                importedTake);
                                        }

                                        var tTook = DateTime.Now - tStart;
                                        var tmpNow = DateTime.Now;
                                        var totalTime = tmpNow - importAllStart;
                                        Console.WriteLine("Importing take lasted {0} seconds.\n",
                                            tTook.TotalSeconds.ToString("#0.0"));
                                        // Elapsed time divided by the takes processed so far,
                                        // failed ones included. For example, 20 s after index 3
                                        // gives 5 s.
                                        avgTimePerTake = TimeSpan.FromSeconds(totalTime.TotalSeconds / (currentTakePathIndex + 1));
                                        Console.WriteLine("Success!");
                                    }
                                    catch (Exception cex)
                                    {
                                        Console.Write("Failed! " + cex);
                                        Console.WriteLine();
                                    }
                                }
                            })
                                .ConfigureAwait(false);
                        }
                    }
                    var importAllTakesTotalTime = DateTime.Now - importAllStart;
                    Console.WriteLine("Import ended successfully after {0} duration", importAllTakesTotalTime);
                }
                catch (Exception ex)
                {
                    // Errors are printed and not rethrown, so ImportTakeFilesCommand still returns
                    // 0 for them.
                    Console.WriteLine("Error importing takes. " + ex);
                }
            }
        }

        #endregion
    }
}
