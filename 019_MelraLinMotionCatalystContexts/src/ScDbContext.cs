/*
 * Builds the Entity Framework model and connection setup for a SQLite database, and exposes each
 * entity table through a wrapper set that is cached per context. OnModelCreating registers entity
 * classes found by reflection and wires their relationships. Those relationships cascade, so
 * deleting a Take removes its collect, stats, fitting, calibration histories, bookmarks and
 * hardware data, and through HardwareData its video, pressure, force, motion capture, launch
 * monitor and sensor plate rows. It then converts file path columns relative to the base
 * directory, when one was given, and relaxes non-key string columns last. OnConfiguring adds
 * lazy-loading proxies, the SQLite provider, connection and materialization interceptors, and a
 * model cache key factory.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Reflection;
using MelraLin.MotionCatalyst.Contexts.Converters;
using MelraLin.MotionCatalyst.Contexts.Core;
using MelraLin.MotionCatalyst.Contexts.Interceptors;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Core;
using MelraLin.MotionCatalyst.Contexts.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Activities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.DomainModel.Entities.TestSets;
using MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Data.Sqlite;
using TelnoRen.Installation;

namespace MelraLin.MotionCatalyst.Contexts;

/// <summary>
/// An Entity Framework DbContext over the SQLite database, with entity file paths
/// stored relative to an optional base directory.
/// </summary>
public class ScDbContext : DbContext, IScDbContext
{
    /// <summary>
    /// May hold null even though its type is non-nullable, because the constructor applies the
    /// null-forgiving operator; OnModelCreating checks for null before using it.
    /// </summary>
    private readonly DirectoryInfo _baseDir;

    /// <summary>
    /// One wrapper per entity CLR type, owned by this context instance and filled lazily by
    /// GetCustomSet.
    /// </summary>
    private readonly ConcurrentDictionary<Type, object> _customSets = new();

    public ScDbContext(
        DbContextOptions<ScDbContext> options,
        DirectoryInfo? baseDir = null
    )
        : base(options)
    {
        // With no base directory, this stays null and the relative path converters are left out of
        // the model, so path columns are stored exactly as given.
        _baseDir = baseDir!;
    }

    /// <summary>
    /// Base directory for entity file paths (videos, force data, motion capture, etc).
    /// </summary>
    internal DirectoryInfo BaseDir
    {
        get { return _baseDir; }
    }

    /// <summary>
    /// File deletions collected by delete interceptors while their graphs were still
    /// loaded, to be run by the caller once SaveChanges() has committed.
    /// Null until an interceptor records one.
    /// </summary>
    internal DeferredFileDeletions? PendingFileDeletions { get; set; }

    /// <summary>
    /// Each set property returns the same wrapper on every access after the first; TakeCollects and
    /// TakesCollects both resolve to the one TakeCollect wrapper, since the cache is keyed by type.
    /// </summary>
    public ICustomDbSet<ActivityFavorite> ActivityFavorites => GetCustomSet<ActivityFavorite>();

    public ICustomDbSet<Club> Clubs => GetCustomSet<Club>();

    public ICustomDbSet<Take> Takes => GetCustomSet<Take>();

    public ICustomDbSet<Student> Students => GetCustomSet<Student>();

    public ICustomDbSet<SessionGroup> SessionGroups => GetCustomSet<SessionGroup>();

    public ICustomDbSet<SessionStudent> SessionStudents => GetCustomSet<SessionStudent>();

    public ICustomDbSet<StudentGroup> StudentGroups => GetCustomSet<StudentGroup>();

    public ICustomDbSet<StrokeData> StrokesData => GetCustomSet<StrokeData>();

    public ICustomDbSet<ForceData> ForceData => GetCustomSet<ForceData>();

    public ICustomDbSet<HardwareData> HardwareData => GetCustomSet<HardwareData>();

    public ICustomDbSet<PressureData> PressureData => GetCustomSet<PressureData>();

    public ICustomDbSet<MotionCapture> MotionCaptures => GetCustomSet<MotionCapture>();

    public ICustomDbSet<SensorPlateData> SensorPlateData => GetCustomSet<SensorPlateData>();

    public ICustomDbSet<Instructor> Instructors => GetCustomSet<Instructor>();

    public ICustomDbSet<Lesson> Lessons => GetCustomSet<Lesson>();

    public ICustomDbSet<TakeCollect> TakeCollects => GetCustomSet<TakeCollect>();

    public ICustomDbSet<VideoClip> VideoClips => GetCustomSet<VideoClip>();

    public ICustomDbSet<TestSet> TestSets => GetCustomSet<TestSet>();

    public ICustomDbSet<ForceVectorCalibration> ForceVectorCalibrations =>
        GetCustomSet<ForceVectorCalibration>();

    public ICustomDbSet<DataVisualsCalibrationHistory> DataVisualsCalibrationHistories =>
        GetCustomSet<DataVisualsCalibrationHistory>();

    public ICustomDbSet<ShaftFitting> ShaftsFitting => GetCustomSet<ShaftFitting>();
    public ICustomDbSet<LensIntrinsicsCorrection> LensIntrinsicsCorrections => GetCustomSet<LensIntrinsicsCorrection>();
    public ICustomDbSet<TakeCollect> TakesCollects => GetCustomSet<TakeCollect>();
    public ICustomDbSet<TakeStats> TakesStats => GetCustomSet<TakeStats>();
    public ICustomDbSet<Bookmark> Bookmarks => GetCustomSet<Bookmark>();
    public ICustomDbSet<LaunchMonitorData> LaunchMonitorData =>
        GetCustomSet<LaunchMonitorData>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Entity types are registered first so the relationship, converter and nullability steps
        // below find them in the model.
        base.OnModelCreating(modelBuilder);

        RegisterAllEntities(modelBuilder);

        ConfigureManyToManyRelationships(modelBuilder);

        if (_baseDir != null)
        {
            ConfigureRelativePathConverters(modelBuilder, _baseDir);
        }

        // Runs last so it sees every property added by the steps above, including those from
        // relationship configuration.
        ConfigureNullTolerantStrings(modelBuilder);
    }

    /// <summary>
    /// Make every non-key, non-nullable string property of the non-shared entity types
    /// nullable, and mark it with an annotation so that a NULL column reads as an empty string.
    /// </summary>
    private static void ConfigureNullTolerantStrings(ModelBuilder modelBuilder)
    {
        // The shared-type filter skips dictionary-based join entities such as
        // StudentGroup_Student. ToList snapshots the matching properties before any of them
        // change, because the filter reads IsNullable, the same flag the loop sets.
        foreach (var property in modelBuilder.Model
            .GetEntityTypes()
            .Where(entityType => !entityType.HasSharedClrType)
            .SelectMany(entityType => entityType.GetProperties())
            .Where(property =>
                property.ClrType == typeof(string)
                && property.IsNullable == false
                && !property.IsKey()
            )
            .ToList())
        {
            // Keys are excluded above because a primary key column cannot be made nullable.
            property.IsNullable = true;
            property.SetAnnotation(
                "MotionCatalyst:NullReadsAsEmptyString",
                true);
        }
    }

    /// <summary>
    /// File path columns are stored relative to the base directory.
    /// </summary>
    private static void ConfigureRelativePathConverters(ModelBuilder modelBuilder, DirectoryInfo baseDir)
    {
        // One converter instance, bound to the base directory, serves every path column below,
        // whichever entity owns it.
        var videosPathConverter = new RelativePathConverter(baseDir);

        modelBuilder.Entity<VideoClip>()
            .Property(e => e.VideoFilePath)
            .HasConversion(videosPathConverter);

        modelBuilder.Entity<VideoClip>()
            .Property(e => e.ThumbnailFilePath)
            .HasConversion(videosPathConverter);

        modelBuilder.Entity<ForceData>()
            .Property(e => e.FilePath)
            .HasConversion(videosPathConverter);

        modelBuilder.Entity<PressureData>()
            .Property(e => e.FilePath)
            .HasConversion(videosPathConverter);

        modelBuilder.Entity<LaunchMonitorData>()
            .Property(e => e.BallTrajectoryFilePath)
            .HasConversion(videosPathConverter);

        modelBuilder.Entity<LaunchMonitorData>()
            .Property(e => e.ClubTrajectoryFilePath)
            .HasConversion(videosPathConverter);

        modelBuilder.Entity<MotionCapture>()
            .Property(e => e.DataFilePath)
            .HasConversion(videosPathConverter);

        // Lesson media columns
        modelBuilder.Entity<Lesson>()
            .Property(e => e.VideoFilenameRaw)
            .HasConversion(videosPathConverter);

        modelBuilder.Entity<Lesson>()
            .Property(e => e.ThumbnailFilenameRaw)
            .HasConversion(videosPathConverter);
    }

    private static void RegisterAllEntities(ModelBuilder modelBuilder)
    {
        // Only concrete, non-generic classes in the assembly that holds ActivityFavorite are
        // considered, and only those with at least one property marked [Key] whose namespace
        // contains DomainModel.Entities. A class that relies on a convention key alone is not
        // picked up by this scan.
        var entityTypes = typeof(ActivityFavorite).Assembly
            .GetTypes()
            .Where(t => t is { IsClass: true, IsAbstract: false, IsGenericType: false })
            .Where(t
                => t.GetProperties().Any(p => p.GetCustomAttribute<KeyAttribute>() is not null))
            .Where(t
                => t.Namespace?.Contains("DomainModel.Entities")
                ?? false)
            .ToList();

        foreach (var entityType in entityTypes)
        {
            // Each class is added to the model by its runtime type, because the list is built by
            // reflection rather than from generic calls.
            ApplyConfigurationToEntity(modelBuilder, entityType);
        }
    }

    private static void ApplyConfigurationToEntity(
        ModelBuilder modelBuilder,
        Type entityType)
    {
        // Entity(Type) returns the existing builder when the type is already in the model, so a
        // type reached twice is not duplicated.
        var entityTypeBuilder = modelBuilder.Entity(entityType);

        var properties = entityType.GetProperties();

        foreach (var property in properties)
        {
            // Every public property passes through both extension methods in turn, chained on the
            // same builder.
            entityTypeBuilder
                .HandleUnitsNetTypes(property)
                .HandleTimeSpanTypes(property);
        }
    }

    private static void ConfigureManyToManyRelationships(ModelBuilder modelBuilder)
    {
        // Student Groups many-to-many relationship
        modelBuilder.Entity<Student>()
            .HasMany(s => s.Groups)
            .WithMany(g => g.Students)
            .UsingEntity<Dictionary<string, object>>(
                "StudentGroup_Student",
                j => j.HasOne<StudentGroup>()
                    .WithMany()
                    .HasForeignKey("GroupID"),
                j => j.HasOne<Student>()
                    .WithMany()
                    .HasForeignKey("StudentID"));

        // Take-to-TakeCollect one-to-one relationship
        modelBuilder.Entity<TakeCollect>()
            .HasOne(tc => tc.Take)
            .WithOne(t => t.Collect)
            .HasForeignKey<TakeCollect>(tc => tc.TakeId)
            .OnDelete(DeleteBehavior.Cascade);

        // Take-to-TakeStats one-to-one relationship
        modelBuilder.Entity<TakeStats>()
            .HasOne(ts => ts.Take)
            .WithOne(t => t.Stats)
            .HasForeignKey<TakeStats>(ts => ts.TakeId)
            .OnDelete(DeleteBehavior.Cascade);

        // Take-to-ShaftFitting one-to-one relationship
        modelBuilder.Entity<ShaftFitting>()
            .HasOne(sf => sf.Take)
            .WithOne(t => t.ShaftFitting)
            .HasForeignKey<ShaftFitting>(sf => sf.TakeId)
            .OnDelete(DeleteBehavior.Cascade);

        // HardwareData-to-Take one-to-one relationship, keyed by HardwareData's own Id
        modelBuilder.Entity<HardwareData>()
            .HasOne(hd => hd.Take)
            .WithOne(t => t.Data)
            .HasForeignKey<HardwareData>(hd => hd.Id)
            .OnDelete(DeleteBehavior.Cascade);

        // One Take can have many calibration history rows; deleting the Take removes them.
        modelBuilder.Entity<DataVisualsCalibrationHistory>()
            .HasOne(d => d.Take)
            .WithMany(t => t.DataVisualsCalibrationHistories)
            .HasForeignKey(d => d.TakeId)
            .OnDelete(DeleteBehavior.Cascade);

        // Bookmark-to-Take relationship
        modelBuilder.Entity<Bookmark>()
            .HasOne(b => b.Take)
            .WithMany(t => t.Bookmarks)
            .HasForeignKey(b => b.TakeId)
            .OnDelete(DeleteBehavior.Cascade);

        // VideoClip-to-HardwareData relationships (one-to-many)
        modelBuilder.Entity<VideoClip>()
            .HasOne(vc => vc.HardwareData)
            .WithMany(hd => hd.Videos)
            .HasForeignKey(vc => vc.HardwareDataId)
            .OnDelete(DeleteBehavior.Cascade);

        // Pressure, force and motion capture rows each hang off HardwareData as one-to-many and go
        // with it on delete.
        modelBuilder.Entity<PressureData>()
            .HasOne(pd => pd.HardwareData)
            .WithMany(hd => hd.PressurePads)
            .HasForeignKey(pd => pd.HardwareDataId)
            .OnDelete(DeleteBehavior.Cascade);

        modelBuilder.Entity<ForceData>()
            .HasOne(fd => fd.HardwareData)
            .WithMany(hd => hd.ForcePlates)
            .HasForeignKey(fd => fd.HardwareDataId)
            .OnDelete(DeleteBehavior.Cascade);

        modelBuilder.Entity<MotionCapture>()
            .HasOne(mc => mc.HardwareData)
            .WithMany(hd => hd.MotionCaptures)
            .HasForeignKey(mc => mc.HardwareDataId)
            .OnDelete(DeleteBehavior.Cascade);

        // Launch monitor and sensor plate data are one-to-one with HardwareData through their own
        // HardwareDataId column, unlike Take and HardwareData, which share a key.
        modelBuilder.Entity<LaunchMonitorData>()
            .HasOne(lm => lm.HardwareData)
            .WithOne(hd => hd.LaunchMonitor)
            .HasForeignKey<LaunchMonitorData>(lm => lm.HardwareDataId)
            .OnDelete(DeleteBehavior.Cascade);

        modelBuilder.Entity<SensorPlateData>()
            .HasOne(sp => sp.HardwareData)
            .WithOne(hd => hd.SensorPlate)
            .HasForeignKey<SensorPlateData>(sp => sp.HardwareDataId)
            .OnDelete(DeleteBehavior.Cascade);

        // SessionGroup-to-StudentGroup relationship
        modelBuilder.Entity<SessionGroup>()
            .HasOne(sg => sg.StudentGroup)
            .WithMany(g => g.Sessions)
            .HasForeignKey(sg => sg.StudentGroupId)
            .OnDelete(DeleteBehavior.Cascade);

        // ForceVectorCalibration-to-VideoClip relationship (one-to-one)
        modelBuilder.Entity<ForceVectorCalibration>()
            .HasOne(fvc => fvc.VideoClip)
            .WithOne(vc => vc.ForceVectorCalibration)
            .HasForeignKey<ForceVectorCalibration>(fvc => fvc.Id)
            .OnDelete(DeleteBehavior.Cascade);

        // LensIntrinsicsCorrection-to-VideoClip relationship (one-to-one)
        modelBuilder.Entity<LensIntrinsicsCorrection>()
            .HasOne(lic => lic.VideoClip)
            .WithOne(vc => vc.LensIntrinsicsCorrection)
            .HasForeignKey<LensIntrinsicsCorrection>(lic => lic.Id)
            .OnDelete(DeleteBehavior.Cascade);

        // Take-to-SessionStudent relationship
        modelBuilder.Entity<Take>()
            .HasOne(t => t.Session)
            .WithMany(s => s.Takes)
            .HasForeignKey(t => t.SessionId)
            .OnDelete(DeleteBehavior.SetNull);

        // Take-to-SessionGroup relationship
        modelBuilder.Entity<Take>()
            .HasOne(t => t.GroupSession)
            .WithMany(s => s.Takes)
            .HasForeignKey(t => t.GroupSessionId)
            .OnDelete(DeleteBehavior.SetNull);
    }

    /// <summary>
    /// Runs for every context instance, after the options passed to the constructor have been
    /// applied.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        base.OnConfiguring(optionsBuilder);

        // Lazy loading proxies let navigation properties (Take.Collect, SessionStudent.Takes,
        // SessionStudent.Student, StudentGroup.Students, SessionGroup.StudentGroup, etc.)
        // auto-populate on access.
        optionsBuilder.UseLazyLoadingProxies();

        // No connection string is supplied here; this call only sets the provider's command
        // timeout, in seconds, to 30.
        optionsBuilder.UseSqlite(
            options =>
            {
                options.CommandTimeout(30);
            });

        // Enable WAL mode on every opened connection, and read NULL strings as empty.
        optionsBuilder.AddInterceptors(
            SqliteWalInterceptor.Instance,
            NullStringMaterializationInterceptor.Instance);

        // Custom model cache key factory, since the model depends on the base directory.
        optionsBuilder.ReplaceService<IModelCacheKeyFactory, BaseDirModelCacheKeyFactory>();
    }

    /// <summary>
    /// Builds the wrapper from the context's own Set&lt;T&gt;() on the first request for a type and
    /// returns the cached one afterwards. The cast is valid because each key is the CLR type of the
    /// set stored under it.
    /// </summary>
    private ICustomDbSet<T> GetCustomSet<T>() where T : class
    {
        var key = typeof(T);
        // A cache hit skips Set<T>() and the wrapper allocation, so repeated property access costs
        // one dictionary lookup.
        if (_customSets.TryGetValue(key, out var existing))
        {
            return (ICustomDbSet<T>)existing;
        }

        var dbSet = Set<T>();
        var customDbSet = new CustomDbSet<T>(this, dbSet);
        _customSets[key] = customDbSet;

        return customDbSet;
    }

    /// <summary>
    /// Switches the SQLite journal mode to WAL whenever a connection opens and records
    /// the journal mode reported back.
    /// </summary>
    private sealed class SqliteWalInterceptor : DbConnectionInterceptor
    {
        /// <summary>
        /// Shared by every context, which works because the interceptor holds no state of its own.
        /// </summary>
        public static readonly SqliteWalInterceptor Instance = new();

        public override void ConnectionOpened(
            DbConnection connection,
            ConnectionEndEventData eventData)
        {
            SetWalMode(connection);
        }

        public override Task ConnectionOpenedAsync(
            DbConnection connection,
            ConnectionEndEventData eventData,
            CancellationToken cancellationToken = default)
        {
            SetWalMode(connection);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses the connection that has just opened, before EF issues its own commands on it.
        /// </summary>
        private static void SetWalMode(DbConnection connection)
        {
            using DbCommand command = connection.CreateCommand();
            command.CommandText = "PRAGMA journal_mode=WAL;";
            OpenWriteRegistry.RecordJournalMode(command.ExecuteScalar() as string);
        }
    }
}
