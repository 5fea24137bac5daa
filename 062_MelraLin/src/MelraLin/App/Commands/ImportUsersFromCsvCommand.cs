using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CliFx;
using CliFx.Binding;
using CliFx.Infrastructure;
using CsvHelper;
using CsvHelper.Configuration;
using MelraLin.App.Hive;
using MelraLin.MotionCatalyst.Contexts;
using MelraLin.MotionCatalyst.Contexts.Interceptors;
using MelraLin.MotionCatalyst.Contexts.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using Microsoft.EntityFrameworkCore;
using MotionCatalyst.Installation.Windows;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Persistence;

namespace MelraLin.App.Commands;

/// <summary>
/// Command to create users (students of the default instructor) from a CSV file with a header row.
/// FirstName and LastName are required columns; Email, Phone, BirthYear, Handicap, LeftHanded and
/// Address are read when present. A user whose full name already exists is skipped.
/// </summary>
[Command("import-users-from-csv", Description = "Import users from a CSV file (columns FirstName, LastName; optional Email, Phone, BirthYear, Handicap, LeftHanded, Address)")]
public partial class ImportUsersFromCsvCommand : ICommand
{
    [CommandOption("file", 'f', Description = "CSV file with one user per row and a header row")]
    public required FileInfo CsvFile { get; set; }

    [CommandOption("hiveDir", 'd', Description = "Hive directory (isolated data directory)")]
    public string? HiveDir { get; set; }

    public async ValueTask ExecuteAsync(IConsole console)
    {
        if (!CsvFile.Exists)
            throw new CommandException($"File not found: {CsvFile.FullName}");

        var students = ReadStudents(CsvFile);
        await console.Output.WriteLineAsync($"Found {students.Length} users in {CsvFile.FullName}");

        // Without a hive directory the default registry locations are used, as the other import
        // commands do.
        IAppRegistryService registryService = HiveDir is null
            ? new AppRegistryService()
            : new AppRegistryServiceForHive(new DirectoryInfo(HiveDir));
        using var paths = ApplicationPaths.FromRegistry(registryService);

        if (!Directory.Exists(paths.DatabaseDir.FullName))
            Directory.CreateDirectory(paths.DatabaseDir.FullName);

        var connectionStringProvider = new SqliteConnectionStringProvider(paths);
        var databaseManager = new DatabaseManager(paths, true);
        var optionsBuilder = new DbContextOptionsBuilder<ScDbContext>()
            .UseSqlite(connectionStringProvider.GetConnectionString(), options =>
            {
                // Must match the application's migrations history table (see ImportVideosCommand).
                options.MigrationsHistoryTable("__SCMigrationsHistory");
            });
        var eventInterceptor = new ScDbContextEventInterceptor();
        optionsBuilder.AddInterceptors(new ScDbContextFileInterceptor(), eventInterceptor);

        var unitOfWork = new EfUnitOfWork(optionsBuilder.Options, paths.DatabaseDir);
        unitOfWork.ConnectToInterceptor(eventInterceptor);
        await new DatabaseInitializer(paths, connectionStringProvider, unitOfWork, new DatabaseSeeder(), databaseManager)
            .InitializeAsync();

        int imported = 0;
        int skipped = 0;
        int failed = 0;

        // Each user is saved on its own, so one failure is counted without stopping the rest.
        foreach (var student in students)
        {
            try
            {
                var added = false;
                await unitOfWork.DoAsync(context =>
                {
                    var instructorId = context.GetDefaultInstructor().Id;
                    if (context.GetStudents(instructorId).Any(s => string.Equals(s.FullName, student.FullName, StringComparison.OrdinalIgnoreCase)))
                        return;

                    context.AddStudentToInstructor(instructorId, student);
                    added = true;
                }).ConfigureAwait(false);

                if (added)
                {
                    imported++;
                    await console.Output.WriteLineAsync($"  Imported: {student.FullName}");
                }
                else
                {
                    skipped++;
                    await console.Output.WriteLineAsync($"  Skipped (already exists): {student.FullName}");
                }
            }
            catch (Exception ex)
            {
                failed++;
                await console.Error.WriteLineAsync($"  Failed: {student.FullName}: {ex.Message}");
            }
        }

        await console.Output.WriteLineAsync($"\nImport complete: {imported} imported, {skipped} skipped, {failed} failed");
    }

    /// <summary>
    /// Header names are matched without regard to case or surrounding spaces; a row without a first
    /// or last name stops the command with its line number.
    /// </summary>
    private static Student[] ReadStudents(FileInfo csvFile)
    {
        var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            PrepareHeaderForMatch = args => args.Header.Trim().ToLowerInvariant(),
            TrimOptions = TrimOptions.Trim,
            MissingFieldFound = null,
        };
        using var reader = new StreamReader(csvFile.FullName);
        using var csv = new CsvReader(reader, configuration);
        if (!csv.Read() || !csv.ReadHeader())
            throw new CommandException($"The CSV file is empty: {csvFile.FullName}");

        var students = new System.Collections.Generic.List<Student>();
        while (csv.Read())
        {
            var firstName = Field(csv, "FirstName");
            var lastName = Field(csv, "LastName");
            if (string.IsNullOrEmpty(firstName) || string.IsNullOrEmpty(lastName))
                throw new CommandException($"Line {csv.Parser.RawRow}: FirstName and LastName are required.");

            var leftHanded = Field(csv, "LeftHanded");
            students.Add(new Student
            {
                FirstName = firstName,
                LastName = lastName,
                BirthYear = Field(csv, "BirthYear"),
                Handicap = Field(csv, "Handicap"),
                Phone = Field(csv, "Phone"),
                Email = Field(csv, "Email"),
                // Without the column the handedness stays unset.
                Handedness = leftHanded is null ? null
                    : leftHanded == "1" || bool.TryParse(leftHanded, out var b) && b ? Handedness.Left : Handedness.Right,
                Address = Field(csv, "Address") ?? string.Empty,
            });
        }
        return students.ToArray();
    }

    // Null when the column is missing or the cell is empty.
    private static string? Field(CsvReader csv, string name) =>
        csv.TryGetField<string>(name.ToLowerInvariant(), out var value) && !string.IsNullOrEmpty(value) ? value : null;
}
