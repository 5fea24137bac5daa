/*
 * Imports each video file with a recognized extension from a directory as a take for one existing
 * student. It checks the directory and sport, then collects the matching files. Next it resolves
 * data paths from either the default registry or a hive directory, and initializes the SQLite
 * database through a unit of work wired to two interceptors. It looks up the student by first and
 * last name. Each file then goes through the clip importer, and its take is saved in its own
 * unit-of-work call, so a failing file is counted and skipped without stopping the rest.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CliFx;
using CliFx.Binding;
using CliFx.Infrastructure;
using Humanizer;
using MelraLin.App.Hive;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts;
using MelraLin.MotionCatalyst.Contexts.Interceptors;
using MelraLin.MotionCatalyst.Contexts.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.Video.FFmpeg;
using Microsoft.EntityFrameworkCore;
using TelnoRen.Installation.Info;

using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Persistence;
using TelnoRen.Model.Persistence.Export;
using MotionCatalyst.Installation.Windows;
namespace MelraLin.App.Commands;

/// <summary>
/// Command to import video clips as recordings for a specific user.
/// </summary>
[Command("import-videos", Description = "Import video files as recordings for a specific user")]
public partial class ImportVideosCommand : ICommand
{
    /// <summary>
    /// These are matched against the lowercased extension including its dot, so "Clip.MOV"
    /// qualifies but a file with no extension does not.
    /// </summary>
    private static readonly string[] SupportedExtensions = [".mp4", ".mov", ".avi", ".mkv", ".wmv", ".m4v"];

    [CommandOption("dir", 'd', Description = "Directory containing video files to import")]
    public required DirectoryInfo VideosDir { get; set; }

    [CommandOption("hiveDir", Description = "Hive directory (isolated data directory)")]
    public string? HiveDir { get; set; }

    [CommandOption("for-user", 'u', Description = "User name to import videos for (format: 'FirstName LastName')")]
    public required string ForUser { get; set; }

    [CommandOption("sport", 's', Description = "Sport for the recordings (default: Golf)")]
    public string Sport { get; set; } = "Golf";

    [CommandOption("recursive", 'r', Description = "Search subdirectories recursively")]
    public bool Recursive { get; set; }

    public async ValueTask ExecuteAsync(IConsole console)
    {
        if (!VideosDir.Exists)
            throw new CommandException($"Directory not found: {VideosDir.FullName}");

        // Parsing ignores case, so "golf" and "GOLF" both work, and an unknown name fails before
        // any file or database work.
        if (!Enum.TryParse<SportEnum>(Sport, ignoreCase: true, out var sportEnum))
            throw new CommandException($"Unknown sport: {Sport}. Valid options: {string.Join(", ", Enum.GetNames<SportEnum>())}");

        await console.Output.WriteLineAsync($"Importing videos from: {VideosDir.FullName}");
        await console.Output.WriteLineAsync($"Importing for user: {ForUser}");
        await console.Output.WriteLineAsync($"Sport: {sportEnum}");

        var searchOption = Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
        // The "*.*" pattern lists every file, so filtering by extension happens afterward; whether
        // subdirectories are searched follows the Recursive switch.
        var videoFiles = VideosDir.GetFiles("*.*", searchOption)
            .Where(f => SupportedExtensions.Contains(f.Extension.ToLowerInvariant()))
            .ToList();

        // Finding no files is not an error: the command lists the supported formats and returns
        // before touching the database.
        if (videoFiles.Count == 0)
        {
            await console.Output.WriteLineAsync($"No video files found. Supported formats: {string.Join(", ", SupportedExtensions)}");
            return;
        }

        await console.Output.WriteLineAsync($"Found {videoFiles.Count} video files");

        try
        {
            // Without a hive directory the default registry service supplies the paths; with one,
            // they are resolved through the hive service for that directory.
            IAppRegistryService registryService = HiveDir is null
                ? new AppRegistryService()
                : new AppRegistryServiceForHive(new DirectoryInfo(HiveDir));
            using var paths = ApplicationPaths.FromRegistry(registryService);

            // The database directory is created up front so the later database setup has a
            // directory to work in.
            if (!Directory.Exists(paths.DatabaseDir.FullName))
                Directory.CreateDirectory(paths.DatabaseDir.FullName);

            var connectionStringProvider = new SqliteConnectionStringProvider(paths);
            var databaseSeeder = new DatabaseSeeder();
            var databaseManager = new DatabaseManager(paths, true);
            var fileInterceptor = new ScDbContextFileInterceptor();
            var optionsBuilder = new DbContextOptionsBuilder<ScDbContext>()
                .UseSqlite(connectionStringProvider.GetConnectionString(), options =>
                {
                    // Migration history is kept in a custom table name instead of EF Core's
                    // default "__EFMigrationsHistory".
                    options.MigrationsHistoryTable("__SCMigrationsHistory");
                });
            var eventInterceptor = new ScDbContextEventInterceptor();
            optionsBuilder.AddInterceptors(fileInterceptor, eventInterceptor);

            var unitOfWork = new EfUnitOfWork(optionsBuilder.Options, paths.DatabaseDir);
            // The same event interceptor instance registered on the options is attached to the
            // unit of work, linking the two.
            unitOfWork.ConnectToInterceptor(eventInterceptor);

            var databaseInitializer = new DatabaseInitializer(
                paths,
                connectionStringProvider,
                unitOfWork,
                databaseSeeder,
                databaseManager);
            // This runs before any query so the student lookup and the saves operate on an
            // initialized database.
            await databaseInitializer.InitializeAsync();

            // Find target student
            var nameParts = ForUser.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // Split keeps at most two parts, so "Ann Marie Lee" gives first name "Ann" and last
            // name "Marie Lee", while a single word fails here.
            if (nameParts.Length < 2)
                throw new CommandException("User name must be in format 'FirstName LastName'");

            var (firstName, lastName) = (nameParts[0], nameParts[1]);

            Student? targetStudent = null;
            // The student is captured into the outer variable from inside the unit-of-work
            // callback.
            await unitOfWork.DoAsync(ctx => { targetStudent = ctx.TryGetStudentByName(firstName, lastName); }).ConfigureAwait(false);
            if (targetStudent is null)
                throw new CommandException($"User not found: {ForUser}");

            await console.Output.WriteLineAsync($"Found target user: {targetStudent.FirstName} {targetStudent.LastName} (ID: {targetStudent.Id})");

            // Import videos
            var fileStorageService = new FileStorageService(paths);
            var fileDeleteHelper = FileDeleteHelper.CreateInSystemTemp("TelnoRen", "ImportVideosCommand");
            var importer = new VideoClipImporter(
                fileDeleteHelper,
                fileStorageService,
                new WindowsVideoProbeService(),
                new WindowsThumbnailService()
            );

            int imported = 0;
            int failed = 0;

            foreach (var videoFile in videoFiles)
            {
                try
                {
                    await console.Output.WriteAsync($"  Importing: {videoFile.Name}... ");

                    // Every file becomes a local take for the target student with the parsed sport
                    // and no session date.
                    var take = await importer.ImportVideoClipAsTakeAsync(
                        videoFile.FullName,
                        takeType: TakeTypeEnum.Local,
                        student: targetStudent,
                        sessionDate: null,
                        sportId: sportEnum).ConfigureAwait(false);

                    // A null take counts as a failure, nothing is saved for it, and the loop moves
                    // on to the next file.
                    if (take is null)
                    {
                        await console.Output.WriteLineAsync("FAILED (null result)");
                        failed++;
                        continue;
                    }

                    // Saving happens per file right after its import, not in one batch at the end.
                    await unitOfWork.DoAsync(ctx => ctx.SaveVideoToDatabase(targetStudent.Id, take)).ConfigureAwait(false);
                    await console.Output.WriteLineAsync("OK");
                    imported++;
                }
                catch (Exception ex)
                {
                    // Any exception from importing or saving one file is printed and counted, and
                    // the loop continues with the next file.
                    await console.Output.WriteLineAsync($"FAILED: {ex.Message}");
                    failed++;
                }
            }

            // For example, five files with one null result and one exception print "3 imported, 2
            // failed".
            await console.Output.WriteLineAsync($"\nImport complete: {imported} imported, {failed} failed");
        }
        catch (CommandException)
        {
            // Command errors such as a malformed name or a missing user are rethrown unchanged so
            // the handler below does not wrap them again.
            throw;
        }
        catch (Exception ex)
        {
            // Any other setup or lookup error is wrapped as a command failure, with the original
            // kept as the inner exception.
            throw new CommandException($"Error importing videos: {ex.Message}", innerException: ex);
        }
    }
}
