/*
 * Imports the .take files in a directory, and optionally its subdirectories, into the
 * application's SQLite database, whose location comes from an app registry service chosen by the
 * optional hive directory. It builds the EF Core options, interceptors, unit of work and file
 * services by hand and initializes the database once before looping over the files. Each file is
 * read by the take importer and stored in its own unit-of-work call, and a summary of the counts
 * ends the run.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CliFx;
using CliFx.Binding;
using CliFx.Infrastructure;
using MelraLin.App.Hive;
using MelraLin.MotionCatalyst.Contexts;
using MelraLin.MotionCatalyst.Contexts.Interceptors;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.Contexts.Persistence;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using Microsoft.EntityFrameworkCore;
using TelnoRen.Installation.Info;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Persistence.Export;

namespace MelraLin.App.Commands;

[Command("import-takes", Description = "Import .take files from a directory (uses embedded user info from each .take file)")]
public partial class ImportTakesCommand : ICommand
{
    [CommandOption("dir", 'd', Description = "Directory containing .take files to import")]
    public required DirectoryInfo TakesDir { get; set; }
    
    [CommandOption("hiveDir", Description = "Hive directory (isolated data directory)")]
    public string? HiveDir { get; set; }

    [CommandOption("recursive", 'r', Description = "Search subdirectories recursively")]
    public bool Recursive { get; set; }

    public async ValueTask ExecuteAsync(IConsole console)
    {
        // This check sits outside the try below, so its CommandException reaches CliFx unchanged.
        if (!TakesDir.Exists)
        {
            throw new CommandException($"Directory not found: {TakesDir.FullName}", 1);
        }

        await console.Output.WriteLineAsync($"Importing takes from: {TakesDir.FullName}");

        var searchOption = Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
        // When Recursive is false, only TakesDir itself is searched; otherwise every subdirectory
        // is searched as well.
        var takeFiles = TakesDir.GetFiles("*.take", searchOption);

        if (takeFiles.Length == 0)
        {
            await console.Output.WriteLineAsync("No .take files found.");
            return;
        }

        await console.Output.WriteLineAsync($"Found {takeFiles.Length} .take files");

        try
        {
            // Step 1: Fetch IAppRegistryService
            IAppRegistryService appRegistry = HiveDir == null ? new global::MotionCatalyst.Installation.Windows.AppRegistryService() : new AppRegistryServiceForHive(new DirectoryInfo(HiveDir));
            
            // Step 2: Fetch IApplicationPaths
            using var appPaths = ApplicationPaths.FromRegistry(appRegistry);
            
            // Step 3: Create directories if they do not exist
            if (!Directory.Exists(appPaths.DatabaseDir.FullName))
            {
                Directory.CreateDirectory(appPaths.DatabaseDir.FullName);
            }

            // Step 4: Create IScDbContext
            var connectionStringProvider = new SqliteConnectionStringProvider(appPaths);
            var seeder = new TelnoRen.Model.Persistence.DatabaseSeeder();
            var initializer = new DatabaseManager(appPaths, true);
            var fileInterceptor = new ScDbContextFileInterceptor(serviceProvider: null);
            
            var optionsBuilder = new Microsoft.EntityFrameworkCore.DbContextOptionsBuilder<ScDbContext>();
            optionsBuilder.UseSqlite(connectionStringProvider.GetConnectionString(), options =>
            {
                // Stores EF Core's migration history in a table with this name instead of the
                // default __EFMigrationsHistory, so applied migrations are looked up there.
                options.MigrationsHistoryTable("__SCMigrationsHistory");
            });
            var eventInterceptor = new ScDbContextEventInterceptor();
            // The same event interceptor instance is connected to the unit of work just below,
            // which links the two.
            optionsBuilder.AddInterceptors(fileInterceptor, eventInterceptor);

            var unitOfWork = new EfUnitOfWork(optionsBuilder.Options, appPaths.DatabaseDir);
            unitOfWork.ConnectToInterceptor(eventInterceptor);
            
            // Step 5: Initialize/Authenticate database context
            var initService = new DatabaseInitializer(
                appPaths, connectionStringProvider, unitOfWork, seeder, initializer);
            // Awaited once, before the loop, so every take import below runs after initialization
            // has completed.
            await initService.InitializeAsync();

            // Step 6: Create ITakeDataFilesService
            var fileStorageService = new FileStorageService(appPaths);
            var fileDeleteHelper = FileDeleteHelper.CreateInSystemTemp("TelnoRen", "ImportTakesCommand");
            var takeDataFilesService = new TakeDataFilesService(fileStorageService, fileDeleteHelper);
            
            // Step 7: Create TakeImporter
            var importer = TakeImporterFactory.Create(fileDeleteHelper, takeDataFilesService, fileStorageService);

            int imported = 0;
            int skipped = 0;
            int failed = 0;

            foreach (var takeFile in takeFiles)
            {
                try
                {
                    await console.Output.WriteAsync($"  Importing: {takeFile.Name}... ");
                    
                    var take = importer.Import(takeFile!);
                    // A null result is counted as skipped, not failed, and nothing is written to
                    // the database for that file.
                    if (take == null)
                    {
                        await console.Output.WriteLineAsync("SKIPPED (null result)");
                        skipped++;
                        continue;
                    }
                    
                    // The take is marked as imported from a take file
                    take.Type = MelraLin.MotionCatalyst.DomainModel.TakeTypeEnum.ImportedFromTake;
                    
                    // Import takes through the database context
                    // First get the default instructor, create one if needed
                    await unitOfWork.DoAsync(ctx =>
                    {
                        // Try to get default instructor - if not found, create one
                        MelraLin.MotionCatalyst.DomainModel.Entities.Lessons.Instructor instructor;
                        // An InvalidOperationException from GetDefaultInstructor is treated as
                        // meaning that no default instructor exists. One is then created, added
                        // and saved before the take is added under its Id.
                        try
                        {
                            instructor = ctx.GetDefaultInstructor();
                        }
                        catch (InvalidOperationException)
                        {
                            // No instructor exists, create a default one
                            instructor = MelraLin.MotionCatalyst.DomainModel.Entities.Lessons.Instructor.GetDefaultInstructor(true);
                            ctx.Instructors.Add(instructor);
                            ctx.SaveChanges();
                        }
                        
                        ctx.AddNewTakeAndCreateStudentAndSessionIfNotFound(
                            instructor.Id, take, Int32.MaxValue, null);
                    }, default(SessionFlushAction), System.Data.IsolationLevel.Unspecified).ConfigureAwait(false);
                    
                    await console.Output.WriteLineAsync("OK");
                    imported++;
                }
                catch (DatabaseWorkerException ex) when (ex.Message.Contains("already imported"))
                {
                    await console.Output.WriteLineAsync("SKIPPED (already imported)");
                    skipped++;
                }
                catch (Exception ex)
                {
                    await console.Output.WriteLineAsync($"FAILED: {ex.Message}");
                    failed++;
                }
            }

            // Each file outcome adds to one counter. For example, 10 files with 7 stored, 2
            // duplicates and 1 error print "7 imported, 2 skipped, 1 failed".
            await console.Output.WriteLineAsync($"\nImport complete: {imported} imported, {skipped} skipped, {failed} failed");
        }
        catch (CommandException)
        {
            // Lets any CommandException from the setup or the loop pass through unchanged instead
            // of being wrapped by the catch below.
            throw; // Re-throw command exceptions
        }
        catch (Exception ex)
        {
            // Errors in setup (registry, paths, database initialization or service creation) end
            // the whole command with exit code 1; errors for a single file are handled inside the
            // loop.
            throw new CommandException($"Error importing takes: {ex.Message}", 1, false, ex);
        }
    }
}
