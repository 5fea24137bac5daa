/*
 * Runs the differential export from the console. It resolves the application paths, from the
 * registry if none are given, and analyzes both databases. If nothing differs it stops early.
 * Otherwise it exports from the other database with console progress, prints a summary and always
 * disposes the paths.
 */
using MotionCatalyst.Installation.Windows;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;

// ReSharper disable once CheckNamespace
namespace MelraLin.App.Commands.DifferentialTakeExporter
{
    public static class DifferentialDatabaseOperations
    {
        public static async Task ExportDiffAsync(
            string otherDatabaseFile,
            string currentDatabaseFile,
            string exportPath,
            bool checkVideoFiles = true,
            IApplicationPaths? applicationPaths = null,
            CancellationToken cancellationToken = default)
        {
            // The paths are disposed in the finally block even when the caller supplied them.
            IApplicationPaths paths = applicationPaths ??
                                      ApplicationPaths.FromRegistry(new AppRegistryService());

            try
            {
                Console.WriteLine("Analyzing databases for differences...");
                // The analyzer takes the current database before the other, the reverse of this
                // method's parameter order.
                DifferentialAnalyzer.AnalysisResult stats = await DifferentialAnalyzer.AnalyzeDatabases(paths, currentDatabaseFile, otherDatabaseFile);

                if (stats.DifferentialTakes <= 0)
                {
                    Console.WriteLine("No differential takes found.");
                    return;
                }

                Console.WriteLine($"Found {stats.DifferentialTakes} differential takes across {stats.AffectedStudents.Count} students");
            
                // Progress<T> posts each report to the context captured here, or to the thread
                // pool if there is none.
                var progress = new Progress<(int current, int total)>(report =>
                {
                    Console.WriteLine($"Progress: {report.current}/{report.total}");
                });
            
                DifferentialTakeExporter.ExportResult result = await DifferentialTakeExporter.ExportDifferentialTakes(
                    paths, 
                    otherDatabaseFile,
                    stats.CurrentTakeIds,
                    exportPath,
                    checkVideoFiles,
                    progress,
                    cancellationToken);

                PrintExportSummary(result);
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("\nExport was cancelled.");
                throw;
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so callers still see the failure.
                Log.App.Error(ex);
                throw;
            }
            finally
            {
                paths?.Dispose();
            }
        }

        private static void PrintExportSummary(DifferentialTakeExporter.ExportResult result)
        {
            Console.WriteLine("\nExport Summary:");
            Console.WriteLine($"Processed takes: {result.ProcessedTakes}");
            Console.WriteLine($"Successful exports: {result.SuccessfulExports}");
            Console.WriteLine($"Failed exports: {result.FailedExports}");
            Console.WriteLine($"Skipped (missing video): {result.SkippedDueToMissingVideo}");
        }
    }
}
