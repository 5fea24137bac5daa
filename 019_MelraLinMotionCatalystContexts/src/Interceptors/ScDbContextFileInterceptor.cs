/*
 * Stages file deletions for entities that a save removes, then releases or discards them depending
 * on how the save ends. Before each sync or async save it drops any leftover staged batch. It then
 * walks the change tracker's Deleted entries and lets each known entity type delete its files
 * through a wrapping service provider. That provider routes deletions into the context's
 * DeferredFileDeletions list instead of the disk. A successful save promotes the staged batch, and
 * a failed or cancelled save drops it. Only ScDbContext carries the list, so other contexts pass
 * through untouched.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Contexts.Interceptors;

/// <summary>
/// EF Core interceptor that handles file operations for deleted entities.
/// </summary>
public sealed class ScDbContextFileInterceptor : SaveChangesInterceptor
{
    private IServiceProvider? _serviceProvider;

    /// <summary>
    /// With no provider, ProcessDeletedEntitiesAsync returns before staging anything, so saves go
    /// ahead with no file handling at all.
    /// </summary>
    public ScDbContextFileInterceptor(IServiceProvider? serviceProvider = null)
    {
        _serviceProvider = serviceProvider;
    }

    public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
    {
        var dbContext = eventData.Context;
        if (dbContext is not null)
        {
            // A batch left over from an earlier save is cleared first, so this save's promotion
            // covers only what it stages itself.
            DropStrandedBatch(dbContext);
            // SavingChanges is synchronous, so the async staging runs on a thread-pool thread and
            // this call blocks until it finishes. Deleted entries are only visible in the change
            // tracker before the save runs, so staging has to finish before base.SavingChanges.
            Task.Run(() => ProcessDeletedEntitiesAsync(dbContext, CancellationToken.None)).GetAwaiter().GetResult();
        }

        return base.SavingChanges(eventData, result);
    }

    public override async ValueTask<InterceptionResult<int>> SavingChangesAsync(
        DbContextEventData eventData,
        InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        var dbContext = eventData.Context;
        if (dbContext is not null)
        {
            DropStrandedBatch(dbContext);
            await ProcessDeletedEntitiesAsync(dbContext, cancellationToken);
        }

        return await base.SavingChangesAsync(eventData, result, cancellationToken);
    }

    public override int SavedChanges(SaveChangesCompletedEventData eventData, int result)
    {
        // PendingFor returns null for any other context type and for an ScDbContext whose list was
        // never created, hence the null-conditional call.
        var pending = PendingFor(eventData.Context);
        pending?.PromoteStaged();
        return base.SavedChanges(eventData, result);
    }

    public override async ValueTask<int> SavedChangesAsync(
        SaveChangesCompletedEventData eventData,
        int result,
        CancellationToken cancellationToken = default)
    {
        var pending = PendingFor(eventData.Context);
        pending?.PromoteStaged();
        return await base.SavedChangesAsync(eventData, result, cancellationToken);
    }

    public override void SaveChangesFailed(DbContextErrorEventData eventData)
    {
        // A failed save discards the staged batch instead of promoting it, matching the rows that
        // were not removed.
        var pending = PendingFor(eventData.Context);
        pending?.DropStaged();
        base.SaveChangesFailed(eventData);
    }

    public override async Task SaveChangesFailedAsync(
        DbContextErrorEventData eventData,
        CancellationToken cancellationToken = default)
    {
        var pending = PendingFor(eventData.Context);
        pending?.DropStaged();
        await base.SaveChangesFailedAsync(eventData, cancellationToken);
    }

    // A cancelled save drops its staged deletions, so they do not ride along on a later commit.
    public override void SaveChangesCanceled(DbContextEventData eventData)
    {
        var pending = PendingFor(eventData.Context);
        pending?.DropStaged();
        base.SaveChangesCanceled(eventData);
    }

    public override async Task SaveChangesCanceledAsync(
        DbContextEventData eventData,
        CancellationToken cancellationToken = default)
    {
        var pending = PendingFor(eventData.Context);
        pending?.DropStaged();
        await base.SaveChangesCanceledAsync(eventData, cancellationToken);
    }

    /// <summary>
    /// Drops a batch that was staged but never confirmed, so it does not ride onto a
    /// commit that has nothing to do with it.
    /// </summary>
    private static void DropStrandedBatch(DbContext dbContext)
    {
        PendingFor(dbContext)?.DropStaged();
    }

    /// <summary>
    /// Returns the pending-deletion list of an ScDbContext, or null for any other context.
    /// </summary>
    private static DeferredFileDeletions? PendingFor(DbContext? dbContext)
        => dbContext is ScDbContext scDbContext ? scDbContext.PendingFileDeletions : null;

    private async Task ProcessDeletedEntitiesAsync(DbContext dbContext, CancellationToken cancellationToken)
    {
        try
        {
            // Snapshot of the entries still marked Deleted, taken before any entity handler runs.
            var deletedEntries = dbContext.ChangeTracker.Entries()
                .Where(e => e.State == EntityState.Deleted)
                .ToList();

            if (deletedEntries.Count == 0)
            {
                return;
            }

            if (_serviceProvider is null)
            {
                return;
            }

            // Staging goes through the context's pending-deletion list rather than straight
            // to the disk, so files are only removed once the save has landed.
            if (dbContext is not ScDbContext scContext)
            {
                return;
            }

            // The list is created on first use and kept on the context, so SavedChanges and
            // SaveChangesFailed later find the same instance. It is also handed to the wrapper as
            // the IFileDeleteHelper.
            var pendingDeletions = scContext.PendingFileDeletions ??= new DeferredFileDeletions();
            var provider = new SavingContextServiceProvider(_serviceProvider, scContext, pendingDeletions);

            foreach (var entry in deletedEntries)
            {
                await HandleDeletedEntityAsync(entry, provider, cancellationToken);
            }
        }
        catch (Exception ex)
        {
            // A failure while staging is logged and swallowed, so the database save still goes
            // ahead. Deletions staged before the failure stay in the list and are promoted if the
            // save succeeds.
            Log.General.Error(ex, "Error processing file operations for deleted entities");
        }
    }

    private static async Task HandleDeletedEntityAsync(EntityEntry entry, IServiceProvider provider, CancellationToken cancellationToken)
    {
        // The first matching case wins. Entities of any other type leave the database with no file
        // handling. Each DeleteFilesAsync receives the wrapping provider, not the container
        // itself.
        switch (entry.Entity)
        {
            case Take take:
                await take.DeleteFilesAsync(provider, cancellationToken);
                break;
            case Student student:
                await student.DeleteFilesAsync(provider, cancellationToken);
                break;
            case SessionStudent sessionStudent:
                await sessionStudent.DeleteFilesAsync(provider, cancellationToken);
                break;
            case VideoClip videoClip:
                await videoClip.DeleteFilesAsync(provider, cancellationToken);
                break;
            case Lesson lesson:
                await lesson.DeleteFilesAsync(provider, cancellationToken);
                break;
        }
    }

    /// <summary>
    /// Provider handed to entity DeleteFilesAsync calls. It answers IScDbContext with the saving
    /// context, IFileDeleteHelper with the deferred list, and ITakeDataFilesService with a fresh
    /// instance wired to that list. Every other request goes to the inner provider.
    /// </summary>
    private sealed class SavingContextServiceProvider : IServiceProvider
    {
        private readonly IServiceProvider _inner;
        private readonly ScDbContext _savingContext;
        private readonly IFileDeleteHelper _fileDeleteHelper;

        public SavingContextServiceProvider(IServiceProvider inner, ScDbContext savingContext, IFileDeleteHelper fileDeleteHelper)
        {
            _inner = inner;
            _savingContext = savingContext;
            _fileDeleteHelper = fileDeleteHelper;
        }

        public object? GetService(Type serviceType)
        {
            if (serviceType == typeof(IScDbContext))
            {
                return _savingContext;
            }

            if (serviceType == typeof(IFileDeleteHelper))
            {
                return _fileDeleteHelper;
            }

            // The take data files service is rebuilt around the deferred delete helper, so
            // its deletions wait for the commit as well.
            if (serviceType == typeof(ITakeDataFilesService))
            {
                // A new TakeDataFilesService is built on every request. If file storage does not
                // resolve, the throw below reaches the catch in ProcessDeletedEntitiesAsync unless
                // the entity's own code catches it; that catch logs it while the save continues.
                var fileStorage = _inner.GetService(typeof(IFileStorageService)) as IFileStorageService;

                if (fileStorage is null)
                {
                    throw new InvalidOperationException(
                        $"{nameof(IFileStorageService)} did not resolve, so {nameof(ITakeDataFilesService)} cannot be " +
                        $"rebuilt around the deferred delete helper. Handing back the container's instance instead would delete a " +
                        $"lesson's files before the transaction commits.");
                }

                return new TakeDataFilesService(fileStorage, _fileDeleteHelper);
            }

            return _inner.GetService(serviceType);
        }
    }
}
