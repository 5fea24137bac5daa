/*
 * Opens a second SQLite database and exports each take whose date-and-id key is not in the given
 * set, writing one archive per take into a folder named after its student. The connection setup,
 * interceptors, unit of work and initializer are built first, and initialization finishes before
 * any query runs. A read-only pass counts the matching takes so progress can report a total. The
 * export pass then walks the student, session and take rows, counting failures instead of
 * throwing, while cancellation still ends the run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.Contexts;
using MelraLin.MotionCatalyst.Contexts.Interceptors;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.Contexts.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using Microsoft.EntityFrameworkCore;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Persistence;
using TelnoRen.Model.Persistence.Export;

namespace MelraLin.App.Commands.DifferentialTakeExporter;

public static class DifferentialTakeExporter
{
    /// <summary>
    /// When the run completes, ProcessedTakes equals SuccessfulExports plus FailedExports plus
    /// SkippedDueToMissingVideo, because every visited take is counted once in the finally block.
    /// </summary>
    public sealed record ExportResult(
        int ProcessedTakes,
        int SuccessfulExports,
        int FailedExports,
        int SkippedDueToMissingVideo);

    public static async Task<ExportResult> ExportDifferentialTakes(
        IApplicationPaths paths,
        string otherDbPath,
        HashSet<string> currentTakeIds,
        string exportPath,
        bool validateVideoFiles = true,
        IProgress<(int Processed, int Total)>? progress = null,
        CancellationToken cancellationToken = default)
    {
        Directory.CreateDirectory(exportPath);

        int successful = 0;
        int failed = 0;
        int skipped = 0;
        int processed = 0;
        int total = 0;

        var connectionStringProvider = new CustomSqliteConnectionStringProvider(otherDbPath);
        var seeder = new DatabaseSeeder();
        var fileManager = new DatabaseManager(paths, true);

        var interceptor = new ScDbContextFileInterceptor(null);
        var optionsBuilder = new DbContextOptionsBuilder<ScDbContext>();
        optionsBuilder.UseSqlite(connectionStringProvider.GetConnectionString());
        var eventInterceptor = new ScDbContextEventInterceptor();
        optionsBuilder.AddInterceptors(interceptor, eventInterceptor);
        var options = optionsBuilder.Options;

        // The event interceptor is registered in the options before the unit of work is built from
        // them, then linked to that unit of work.
        var unitOfWork = new EfUnitOfWork(options, paths.DatabaseDir);
        unitOfWork.ConnectToInterceptor(eventInterceptor);

        var initializer = new DatabaseInitializer(
            paths,
            connectionStringProvider,
            unitOfWork,
            seeder,
            fileManager);
        await initializer.InitializeAsync();

        // The key is a millisecond timestamp, an underscore and the take id, for example
        // "<timestamp>_42"; entries in currentTakeIds must use exactly this format, or the take
        // counts as new and is exported.
        total = await unitOfWork.DoReadOnlyAsync(
            ctx => ctx.Takes.Count(t => !currentTakeIds.Contains($"{t.Date:yyyy-MM-dd HH:mm:ss.fff}_{t.Id}")));

        await unitOfWork.DoAsync(ctx =>
        {
            var query = from student in ctx.Students
                            from session in student.Sessions
                            from take in session.Takes
                            select new
                            {
                                Student = student,
                                Take = take,
                                TakeIdentifier = $"{take.Date:yyyy-MM-dd HH:mm:ss.fff}_{take.Id}"
                            };

            // The same key format is used here as in the count above, so the total and the visited
            // takes are filtered the same way.
            foreach (var item in query.Where(x => !currentTakeIds.Contains(x.TakeIdentifier)))
            {
                // Checked before each take, so a cancellation stops the run before the next
                // export; the catch below rethrows it rather than counting it as a failure.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // Validation runs only when requested; a skipped take still reaches the
                    // finally block and advances progress.
                    if (validateVideoFiles && !TakeValidator.ValidateTake(item.Take))
                    {
                        skipped++;
                        continue;
                    }

                    // Takes from one student share a folder, and takes whose student has no name
                    // share the fallback folder.
                    var athleteFolder = Path.Combine(exportPath, item.Student.FullName ?? "(no student name)");

                    Directory.CreateDirectory(athleteFolder);

                    var zipFile = TakeExporter.Export(
                        item.Take,
                        new DirectoryInfo(athleteFolder));
                    
                    // A null archive is counted as a failure without throwing, so the loop
                    // continues with the next take.
                    if (zipFile == null)
                    {
                        Console.WriteLine("Failed to export take, see the log for the cause.");
                        failed++;
                    }
                    else
                    {
                        successful++;
                    }
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    Console.WriteLine($"Failed to export take {ex.Message} at {ex.StackTrace}");
                    failed++;
                }
                finally
                {
                    // Runs after success, failure and the continue for skipped takes, so progress
                    // advances once per visited take.
                    processed++;
                    progress?.Report((processed, total));
                }
            }
        });

        return new ExportResult(processed, successful, failed, skipped);
    }
}
