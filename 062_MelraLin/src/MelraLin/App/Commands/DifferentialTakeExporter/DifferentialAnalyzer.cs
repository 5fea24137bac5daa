/*
 * Finds which takes in a second SQLite database are missing from the current one. AnalyzeDatabases
 * first reads every take of the current database into a set of identifiers. It then streams the
 * other database's takes through a fold that counts them. Takes whose identifier is missing from
 * that set are counted as differential, and their student names are collected. Both databases are
 * opened the same way, with a connection string provider, interceptors, a unit of work and an
 * initializer that must finish before any query.
 */
using System.Collections.Generic;
using MelraLin.MotionCatalyst.Contexts;
using MelraLin.MotionCatalyst.Contexts.Interceptors;
using MelraLin.MotionCatalyst.Contexts.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using Microsoft.EntityFrameworkCore;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Persistence;

namespace MelraLin.App.Commands.DifferentialTakeExporter;

// Inside namespace MelraLin, "Take" alone is namespace MelraLin.Take (022); the entity is meant.
using Take = MelraLin.MotionCatalyst.DomainModel.Entities.Takes.Take;

public static class DifferentialAnalyzer
{
    public static async Task<AnalysisResult> AnalyzeDatabases(
        IApplicationPaths paths,
        string currentDbPath,
        string otherDbPath)
    {
        // The current set must be complete before the other database is scanned, because every
        // membership test in the fold depends on it.
        HashSet<string> currentTakes = await LoadCurrentTakesIdentifiers(paths, currentDbPath);
        return await AnalyzeOtherDatabase(paths, otherDbPath, currentTakes);
    }

    private static async Task<HashSet<string>> LoadCurrentTakesIdentifiers(
        IApplicationPaths paths,
        string currentDbPath)
    {
        System.Console.WriteLine("Loading current database...");
        var currentTakes = new HashSet<string>();

        var connectionStringProvider = new CustomSqliteConnectionStringProvider(currentDbPath);
        var databaseSeeder = new DatabaseSeeder();
        var databaseManager = new DatabaseManager(paths, true);
        var fileInterceptor = new ScDbContextFileInterceptor(serviceProvider: null!);
        var eventInterceptor = new ScDbContextEventInterceptor();
        
        var options = new DbContextOptionsBuilder<ScDbContext>()
            .UseSqlite(connectionStringProvider.GetConnectionString())
            .AddInterceptors(fileInterceptor, eventInterceptor)
            .Options;

        var unitOfWork = new EfUnitOfWork(options, paths.DatabaseDir);
        // The event interceptor is registered in the options and also linked to the unit of work,
        // so the same instance serves both.
        unitOfWork.ConnectToInterceptor(eventInterceptor);
        var initializer = new DatabaseInitializer(
            paths, connectionStringProvider, unitOfWork, databaseSeeder, databaseManager);
        
        // Initialization is awaited before DoAsync so that no takes are read until the initializer
        // has finished.
        await initializer.InitializeAsync();
            
        await unitOfWork.DoAsync(ctx =>
        {
            foreach (Take take in ctx.Takes.All())
            {
                currentTakes.Add(CreateTakeIdentifier(take));
            }
        });

        // The N0 format adds group separators and no decimals, so 1234 prints as "1,234" under an
        // English culture.
        System.Console.WriteLine($"✓ Found {currentTakes.Count:N0} takes in current database\n");
        return currentTakes;
    }

    private static async Task<AnalysisResult> AnalyzeOtherDatabase(
        IApplicationPaths paths,
        string otherDbPath,
        HashSet<string> currentTakes)
    {
        Console.WriteLine("Analyzing other database...");
        // The seed record starts both counters at zero. It holds the current identifier set itself
        // and an empty set of student names.
        var stats = new AnalysisResult(0, 0, currentTakes, []);
        
        // Initialize context for other database
        var connectionStringProvider = new CustomSqliteConnectionStringProvider(otherDbPath);
        var databaseSeeder = new DatabaseSeeder();
        var databaseManager = new DatabaseManager(paths, true);
        var fileInterceptor = new ScDbContextFileInterceptor(serviceProvider: null!);
        var eventInterceptor = new ScDbContextEventInterceptor();
        
        var options = new DbContextOptionsBuilder<ScDbContext>()
            .UseSqlite(connectionStringProvider.GetConnectionString())
            .AddInterceptors(fileInterceptor, eventInterceptor)
            .Options;

        var unitOfWork = new EfUnitOfWork(options, paths.DatabaseDir);
        unitOfWork.ConnectToInterceptor(eventInterceptor);
        var initializer = new DatabaseInitializer(
            paths, connectionStringProvider, unitOfWork, databaseSeeder, databaseManager);
        
        await initializer.InitializeAsync();

        // Process takes
        return await unitOfWork.DoReadOnlyAsync(ctx => ctx.Takes.All()
            .Select(take => new
            {
                Take = take,
                TakeId = DifferentialAnalyzer.CreateTakeIdentifier(take),
                StudentName = take.Session?.Student?.FullName ?? "(no student name)"
            })
            .Aggregate(stats, (current, item) =>
            {
                // Each step copies the record with a higher total, so after 5 takes of which 2
                // match, TotalSourceTakes is 5.
                var updated = current with { TotalSourceTakes = current.TotalSourceTakes + 1 };

                // A take that also exists in the current database only adds to the total.
                if (currentTakes.Contains(item.TakeId))
                {
                    return updated;
                }

                // The spread builds a new HashSet, so a repeated name is stored once. Every take
                // without a session or student falls into the single placeholder name.
                return updated with
                {
                    DifferentialTakes = updated.DifferentialTakes + 1,
                    AffectedStudents = [..updated.AffectedStudents, item.StudentName],
                };
            })
            );
    }

    /// <summary>
    /// Combines the take's timestamp, down to milliseconds, with its Id. For Id 42 the result is
    /// the formatted timestamp followed by "_42".
    /// </summary>
    private static string CreateTakeIdentifier(Take take)
    {
        return $"{take.Date:yyyy-MM-dd HH:mm:ss.fff}_{take.Id}";
    }
    
    /// <summary>
    /// DifferentialTakes counts takes, while AffectedStudents holds distinct names, so three
    /// missing takes of one student give 3 and a set of size 1.
    /// </summary>
    public sealed record AnalysisResult(
        int TotalSourceTakes, 
        int DifferentialTakes,
        HashSet<string> CurrentTakeIds,
        HashSet<string> AffectedStudents
    );
}
