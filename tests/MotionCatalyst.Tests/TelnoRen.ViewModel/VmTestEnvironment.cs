using System.Reactive.Concurrency;
using MelraLin.MotionCatalyst.Contexts.Persistence;
using Microsoft.Data.Sqlite;
using MotionCatalyst.Logging;
using MotionCatalyst.Tests.Contexts;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Persistence;
using TelnoRen.Utilities.Threads;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// What the program sets up at start before any view model runs: the loggers, the localization service (the real one is
/// WPF's, so strings come back as their keys) and the UI thread scheduler (the test thread, run inline).
/// </summary>
internal static class VmTestEnvironment
{
    private static readonly object Gate = new();

    public static void Init()
    {
        lock (Gate)
        {
            if (!Log.IsInitialized) Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
            Loc.Initialize(Fake.Of<ILocalizationService>(
                ("GetString", (Func<object?[], object?>)(a => a[0])),
                ("GetFormattedString", (Func<object?[], object?>)(a => a[0])),
                ("AvailableCultures", new[] { new System.Globalization.CultureInfo("en") })));
            try { _ = ThreadingDiscipline.UiScheduler; }
            catch (InvalidOperationException) { ThreadingDiscipline.Initialize(Environment.CurrentManagedThreadId, ImmediateScheduler.Instance); }
        }
    }
}

/// <summary>The program's SQLite database in a temporary folder, created and seeded as at start, and its EF unit of work.</summary>
internal sealed class TestDatabase : IDisposable
{
    private readonly DirectoryInfo _root = Directory.CreateTempSubdirectory("mc-vm-");
    public ApplicationPaths Paths { get; }
    public EfUnitOfWork UnitOfWork { get; }

    public TestDatabase()
    {
        Paths = new ApplicationPaths(Path.Combine(_root.FullName, "database"), Path.Combine(_root.FullName, "data"),
                                     Path.Combine(_root.FullName, "install"), Path.Combine(_root.FullName, "database", "TelnoRenDB.s3db"));
        UnitOfWork = DatabaseTests.NewUnitOfWork(Paths);
        new DatabaseInitializer(Paths, new SqliteConnectionStringProvider(Paths), DatabaseTests.NewUnitOfWork(Paths), new DatabaseSeeder(), new DatabaseManager(Paths))
            .InitializeAsync().GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Paths.Dispose();
        _root.Delete(true);
    }
}
