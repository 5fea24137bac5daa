using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Transactions;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Contexts.Interceptors;

/// <summary>
/// EF Core interceptor that captures domain events (Added, Updated, Deleted)
/// during SavingChanges and publishes them only AFTER the transaction commits.
///
/// This ensures that mutation handlers (which dispatch events mid-transaction)
/// behave identically to query handlers — no phantom events on rollback, and
/// no partial state visible to subscribers before the commit succeeds.
///
/// Captured events are buffered per DbContext instance and published in
/// SavedChanges (after the transaction commits). If SaveChangesFailed fires
/// instead, the buffer is discarded without publishing.
/// </summary>
public sealed class ScDbContextEventInterceptor : SaveChangesInterceptor
{
    // ===========================================
    // // MARK: - EVENT DEFINITIONS
    // ===========================================

    public event Action<Lesson>? AddedLesson;
    public event Action<ISession, Student>? AddedSession;
    public event Action<Student, int>? AddedStudent;
    public event Action<Take>? AddedTake;
    public event Action<Lesson>? DeletedLesson;
    public event Action<ISession, List<int>>? DeletedSession;
    public event Action<Student, List<int>>? DeletedStudent;
    public event Action<Take>? DeletedTake;
    public event Action<StudentGroup>? StudentGroupAdded;
    public event Action<StudentGroup>? StudentGroupDeleted;
    public event Action<StudentGroup>? StudentGroupSaved;
    public event Action<Student>? StudentSaved;
    public event Action<Take>? UpdatedTake;
    public event Action<TakeUpdate>? TakeUpdated;

    // ===========================================
    // // MARK: - INTERCEPTOR OVERRIDES
    // ===========================================

    public override async ValueTask<InterceptionResult<int>> SavingChangesAsync(
        DbContextEventData eventData,
        InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        // With no context there is nothing to track, so this save captures nothing.
        if (eventData.Context != null)
        {
            CaptureChanges(eventData.Context);
        }
        return await base.SavingChangesAsync(eventData, result, cancellationToken).ConfigureAwait(false);
    }

    public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
    {
        if (eventData.Context != null)
        {
            CaptureChanges(eventData.Context);
        }
        return base.SavingChanges(eventData, result);
    }

    public override ValueTask<int> SavedChangesAsync(
        SaveChangesCompletedEventData eventData,
        int result,
        CancellationToken cancellationToken = default)
    {
        if (eventData.Context != null)
        {
            // Promotion must come before publishing, or this save's changes would wait for the
            // next drain.
            PromoteCapturedChanges(eventData.Context);
            PublishIfNotInTransaction(eventData.Context);
        }
        return base.SavedChangesAsync(eventData, result, cancellationToken);
    }

    public override int SavedChanges(SaveChangesCompletedEventData eventData, int result)
    {
        if (eventData.Context != null)
        {
            PromoteCapturedChanges(eventData.Context);
            PublishIfNotInTransaction(eventData.Context);
        }
        return base.SavedChanges(eventData, result);
    }

    public override void SaveChangesFailed(DbContextErrorEventData eventData)
    {
        // The error event's context may be null, and DropCapturedChanges handles that.
        DropCapturedChanges(eventData.Context);
        base.SaveChangesFailed(eventData);
    }

    public override Task SaveChangesFailedAsync(
        DbContextErrorEventData eventData,
        CancellationToken cancellationToken = default)
    {
        DropCapturedChanges(eventData.Context);
        return base.SaveChangesFailedAsync(eventData, cancellationToken);
    }

    public override void SaveChangesCanceled(DbContextEventData eventData)
    {
        DropCapturedChanges(eventData.Context);
        base.SaveChangesCanceled(eventData);
    }

    public override Task SaveChangesCanceledAsync(
        DbContextEventData eventData,
        CancellationToken cancellationToken = default)
    {
        DropCapturedChanges(eventData.Context);
        return base.SaveChangesCanceledAsync(eventData, cancellationToken);
    }

    // ===========================================
    // // MARK: - INTERNAL TEST SEAMS
    // ===========================================

    /// <summary>
    /// Detects whether the context is currently enlisted in a transaction that has not yet
    /// resolved. MRB's IBatchableService wraps each batch handler in an ambient
    /// System.Transactions.TransactionScope, and when that scope is disposed without
    /// Complete() the enlisted DbContext may only discover the rollback later — possibly
    /// after SavingChanges has already fired and the interceptor has observed a clean
    /// transition. Checking both IDbContextTransaction (explicit) and Transaction.Current
    /// (ambient) covers direct and Model-layer dispatch paths.
    /// </summary>
    internal static bool IsInsideATransaction(DbContext dbContext)
    {
        // An explicit EF transaction and an ambient TransactionScope both count, so either one
        // defers publishing.
        return dbContext.Database.CurrentTransaction != null || Transaction.Current != null;
    }

    /// <summary>
    /// Length of the committed-events buffer for a context, or 0 when none is registered.
    /// Test-only observability seam: assertions can distinguish "still enlisted in a pending
    /// transaction" from "transaction committed" by probing the buffer, without needing
    /// a public accessor on the hot path.
    /// </summary>
    internal int BufferedChangeCount(DbContext dbContext)
    {
        // A context that never reached SavingChanges has no state, so it reports 0.
        if (_contextPendingChanges.TryGetValue(dbContext, out var state) == false)
        {
            return 0;
        }
        lock (state.Lock)
        {
            return state.Committed.Count;
        }
    }

    /// <summary>
    /// Drop buffered events for a context without firing them. Test-only cleanup seam
    /// for simulating an enlisted-Transaction.Current rollback that never surfaced through
    /// SaveChangesFailedAsync (which would otherwise drop only the Capturing buffer).
    /// </summary>
    internal void DiscardBufferedChanges(DbContext dbContext)
    {
        if (_contextPendingChanges.TryGetValue(dbContext, out var state) == false)
        {
            return;
        }
        lock (state.Lock)
        {
            state.Committed.Clear();
            // Both buffers are cleared, unlike DropCapturedChanges, which leaves Committed
            // untouched.
            state.Capturing = null;
        }
    }

    /// <summary>
    /// Manually drain the committed-events buffer for a context, firing consumer
    /// events outside the normal SavedChanges/SaveChangesCompleted pipeline.
    ///
    /// A caller that owns the transaction externally — for example
    /// MrbTransactionWrapper, which wraps the MRB batch dispatch in a
    /// TransactionScope that can outlive a single SaveChanges call — needs
    /// a way to flush buffered captures once that external transaction commits.
    /// Calling this method is the integration point: the caller asserts that the
    /// commit has succeeded, and the DbContext-level interceptor publishes the
    /// buffered events as it would have from its own SavedChanges path.
    /// </summary>
    internal void PublishCommittedChanges(DbContext dbContext)
    {
        if (_contextPendingChanges.TryGetValue(dbContext, out var state) == false)
        {
            return;
        }

        // Guard against re-entrancy from incidental DB reads triggered while firing
        // consumer events.
        lock (state.Lock)
        {
            // A nested call returns right away rather than firing events out of order. The outer
            // drain loop delivers whatever the nested save queued.
            if (state.IsDraining)
            {
                return;
            }
            state.IsDraining = true;
        }

        try
        {
            // A handler may save again on this context. That save's SavedChanges hits the
            // IsDraining guard and returns, leaving its promoted changes in Committed. The loop
            // picks them up on the next pass and stops only when Committed is empty.
            while (true)
            {
                PendingChange[] committedChanges;
                lock (state.Lock)
                {
                    if (state.Committed.Count == 0)
                    {
                        state.IsDraining = false;
                        return;
                    }
                    // The snapshot is copied and Committed is cleared under the lock, but handlers
                    // run outside it. A handler that saves can then take the lock to promote new
                    // changes without deadlocking.
                    committedChanges = state.Committed.ToArray();
                    state.Committed.Clear();
                }

                // SaveChanges may capture per-Take property names (e.g. a setting update that
                // only modified HideFromMedicare) — pass the set through so subscribers can
                // filter out no-op updates. Handlers that ignore it subscribe to the overload
                // with a single parameter.
                IReadOnlySet<string>? soleProperties = committedChanges is [{ Entity: Take, State: EntityState.Modified, ModifiedProperties: var names }]
                    ? names
                    : null;

                // The property set goes to subscribers only when the whole batch is a single
                // modified Take. With two or more changes in one drain, every Take update gets
                // null, so no property filtering applies.
                foreach (var (entity, entityState, relatedIds, _) in committedChanges)
                {
                    HandleEntityChange(entity, entityState, relatedIds, soleProperties);
                }
            }
        }
        catch (Exception ex)
        {
            // After a handler throws, the rest of the current snapshot and anything queued in
            // Committed are dropped, not retried. IsDraining is reset so later saves can publish
            // again.
            Log.Model.Error(ex, "Error firing pending entity events in interceptor");
            lock (state.Lock)
            {
                state.Committed.Clear();
                state.IsDraining = false;
            }
        }
    }

    private void PublishIfNotInTransaction(DbContext dbContext)
    {
        // While an explicit or ambient transaction is open, promoted changes stay in Committed.
        // They build up across saves until a caller that owns the transaction calls
        // PublishCommittedChanges after commit, or discards them. What neither settles is dropped
        // by the next save outside a transaction (see CaptureChanges).
        if (IsInsideATransaction(dbContext))
        {
            return;
        }
        PublishCommittedChanges(dbContext);
    }

    private void CaptureChanges(DbContext dbContext)
    {
        try
        {
            var capture = new List<PendingChange>();

            // ToList fixes the set of entries before the related-id queries below run against the
            // same context during the loop.
            foreach (var entry in dbContext.ChangeTracker.Entries()
                .Where(e => e.State is EntityState.Added or EntityState.Deleted or EntityState.Modified)
                .ToList())
            {
                // Capture related IDs for Student/Session deletes (MRB uses these to notify other clients)
                List<int>? relatedIds = null;

                if (entry.State == EntityState.Deleted)
                {
                    switch (entry.Entity)
                    {
                        case Student student:
                            // This runs in SavingChanges, before the DELETE is sent, so the query
                            // still sees the student's takes. Running it after the save would
                            // return an empty list.
                            relatedIds = GetDeletedTakeIdsForStudent(entry, student);
                            break;
                        case SessionStudent or SessionGroup:
                            relatedIds = GetDeletedTakeIdsForSession(entry, (ISession)entry.Entity);
                            break;
                    }
                }

                // For a Modified Take, record which domain properties actually changed
                // so subscribers can filter out no-op updates (e.g. a session-settings
                // save that only touches HideFromMedicare).
                IReadOnlySet<string>? modifiedProperties = entry is { Entity: Take, State: EntityState.Modified }
                    ? entry.Properties.Where(p => p.IsModified).Select(p => p.Metadata.Name).ToHashSet()
                    : null;

                // The state is copied now because after a successful save EF moves entries to
                // Unchanged or Detached. Reading entry.State later would not give the original
                // operation.
                capture.Add(new PendingChange(entry.Entity, entry.State, relatedIds, modifiedProperties));
            }

            // GetOrCreateValue creates per-context state the first time a context saves. Later
            // calls reuse it for the context's lifetime.
            var state = _contextPendingChanges.GetOrCreateValue(dbContext);
            var outsideATransaction = !IsInsideATransaction(dbContext);
            lock (state.Lock)
            {
                // Outside a transaction, changes still in Committed were left by one whose owner
                // neither published nor discarded them, and it may have rolled back: they are
                // dropped, not announced with this save. Changes queued inside a drain stay.
                if (outsideATransaction && !state.IsDraining)
                {
                    state.Committed.Clear();
                }
                // A new capture replaces any earlier one that was never promoted or dropped, so
                // only the latest SavingChanges for a context is kept.
                state.Capturing = capture;
            }
        }
        catch (Exception ex)
        {
            // If capture fails, the error is logged and the save still goes ahead. Capturing keeps
            // its previous value, so that save publishes nothing of its own.
            Log.Model.Error(ex, "Error capturing entity changes in interceptor");
        }
    }

    /// <summary>
    /// Move captured operations from the Capturing buffer into the Committed buffer,
    /// now that SaveChanges has succeeded.
    /// </summary>
    private void PromoteCapturedChanges(DbContext dbContext)
    {
        if (_contextPendingChanges.TryGetValue(dbContext, out var state) == false)
        {
            return;
        }

        lock (state.Lock)
        {
            if (state.Capturing == null)
            {
                return;
            }

            // The list is appended, not replaced. Several saves inside one transaction collect in
            // order, for example three saves give one Committed list with all three captures.
            state.Committed.AddRange(state.Capturing);
            state.Capturing = null;
        }
    }

    private void DropCapturedChanges(DbContext? dbContext)
    {
        if (dbContext == null)
        {
            return;
        }
        if (_contextPendingChanges.TryGetValue(dbContext, out var state) == false)
        {
            return;
        }
        lock (state.Lock)
        {
            // Only the in-flight capture is dropped. Changes already promoted from earlier
            // successful saves in the same transaction stay in Committed.
            state.Capturing = null;
        }
    }

    // ===========================================
    // // MARK: - ENTITY CHANGE DISPATCH
    // ===========================================

    private void HandleEntityChange(
        object entity,
        EntityState state,
        List<int>? relatedIds,
        IReadOnlySet<string>? soleTakeChange)
    {
        switch (entity)
        {
            case Take take:
                HandleTakeChange(state, take, soleTakeChange);
                break;

            case Student student:
                HandleStudentChange(state, student, relatedIds);
                break;

            case StudentGroup studentGroup:
                HandleStudentGroupChange(state, studentGroup);
                break;

            case Lesson lesson:
                HandleLessonChange(state, lesson);
                break;

            case SessionStudent or SessionGroup:
                HandleSessionChange(state, (ISession)entity, relatedIds);
                break;

            // A bookmark change is reported as a Take update with no property set, so subscribers
            // cannot filter it out as a no-op. Bookmarks without a loaded Take raise nothing.
            case Bookmark { Take: var bookmarkTake } when bookmarkTake is not null:
                // Bookmark changes should notify subscribers about the Take being updated
                HandleTakeChange(EntityState.Modified, bookmarkTake, null);
                break;
        }
    }

    private void HandleTakeChange(EntityState state, Take take, IReadOnlySet<string>? changedProperties)
    {
        switch (state)
        {
            case EntityState.Added:
                AddedTake?.Invoke(take);
                break;
            case EntityState.Modified:
                UpdatedTake?.Invoke(take);
                // Both Take update events fire for each modification. Subscribers to UpdatedTake
                // get the entity only, and subscribers to TakeUpdated also get the
                // changed-property set, which may be null.
                TakeUpdated?.Invoke(new TakeUpdate(take, changedProperties));
                break;
            case EntityState.Deleted:
                DeletedTake?.Invoke(take);
                break;
        }
    }

    private void HandleStudentChange(EntityState state, Student student, List<int>? relatedIds)
    {
        switch (state)
        {
            case EntityState.Added:
                // When no Instructor is loaded, 0 is passed as the instructor id.
                AddedStudent?.Invoke(student, student.Instructor?.Id ?? 0);
                break;
            case EntityState.Modified:
                StudentSaved?.Invoke(student);
                break;
            case EntityState.Deleted:
                // A delete whose related-id lookup found nothing or failed still fires, with an
                // empty list rather than null.
                DeletedStudent?.Invoke(student, relatedIds ?? []);
                break;
        }
    }

    private void HandleStudentGroupChange(EntityState state, StudentGroup studentGroup)
    {
        switch (state)
        {
            case EntityState.Added:
                StudentGroupAdded?.Invoke(studentGroup);
                break;
            case EntityState.Modified:
                StudentGroupSaved?.Invoke(studentGroup);
                break;
            case EntityState.Deleted:
                StudentGroupDeleted?.Invoke(studentGroup);
                break;
        }
    }

    private void HandleLessonChange(EntityState state, Lesson lesson)
    {
        switch (state)
        {
            // Modified lessons publish nothing, since only Added and Deleted are handled.
            case EntityState.Deleted:
                DeletedLesson?.Invoke(lesson);
                break;
            case EntityState.Added:
                AddedLesson?.Invoke(lesson);
                break;
        }
    }

    private void HandleSessionChange(EntityState state, ISession session, List<int>? relatedIds)
    {
        switch (state)
        {
            case EntityState.Deleted:
                DeletedSession?.Invoke(session, relatedIds ?? []);
                break;
            case EntityState.Added:
                // Only SessionStudent yields a student, so adding a group session raises no event.
                var student = GetStudentForSession(session);
                if (student != null)
                {
                    AddedSession?.Invoke(session, student);
                }
                break;
        }
    }

    // ===========================================
    // // MARK: - RELATED ID QUERIES
    // ===========================================

    /// <summary>
    /// Get IDs of all takes for a student still in the database (before deletion).
    /// Used by MRB to notify other clients about records that will be deleted due to cascade.
    /// </summary>
    private List<int> GetDeletedTakeIdsForStudent(EntityEntry entry, Student student)
    {
        try
        {
            var dbContext = entry.Context;
            if (dbContext == null)
            {
                // If the entry has no context, an empty list is returned without querying.
                return [];
            }
            // Query for takes that still exist in the database for this student's sessions
            return dbContext.Set<Take>()
                .Where(t => t.Session != null && t.Session.Student.Id == student.Id)
                .Select(t => t.Id)
                .ToList();
        }
        catch (Exception ex)
        {
            // A failed lookup is logged and gives an empty list, so the delete event still goes
            // out.
            Log.Model.Error(ex, "Error getting take IDs for deleted student {StudentId}", student.Id);
            return [];
        }
    }

    /// <summary>
    /// Get IDs of all takes for a session still in the database (before deletion).
    /// Used by MRB to notify other clients about records that will be deleted due to cascade.
    /// </summary>
    private List<int> GetDeletedTakeIdsForSession(EntityEntry entry, ISession session)
    {
        try
        {
            var dbContext = entry.Context;
            if (dbContext == null)
            {
                return [];
            }

            // Any other ISession type yields an empty list.
            return session switch
            {
                SessionStudent sessionStudent => dbContext.Set<Take>()
                    .Where(t => t.Session != null && t.Session.Id == sessionStudent.Id)
                    .Select(t => t.Id)
                    .ToList(),
                SessionGroup sessionGroup => dbContext.Set<Take>()
                    .Where(t => t.GroupSession != null && t.GroupSession.Id == sessionGroup.Id)
                    .Select(t => t.Id)
                    .ToList(),
                _ => []
            };
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Error getting take IDs for deleted session {SessionId}", session.Id);
            return [];
        }
    }

    private static Student? GetStudentForSession(ISession session)
    {
        // Returns null for any session that is not a SessionStudent.
        return session is SessionStudent sessionStudent ? sessionStudent.Student : null;
    }

    /// <summary>
    /// A captured change that will be used to publish an event after a successful commit
    /// </summary>
    private readonly record struct PendingChange(
        object Entity,
        EntityState State,
        List<int>? RelatedIds = null,
        IReadOnlySet<string>? ModifiedProperties = null);

    /// <summary>
    /// Per-DbContext pending-change state. Split into two buffers so SaveChanges-time captures cannot
    /// be corrupted by concurrent SavedChanges-time drains on the same context: capture-time writes
    /// go into Capturing, and only flow into Committed once SaveChanges succeeds.
    /// </summary>
    private sealed class PendingChangeState
    {
        /// <summary>
        /// The lock is per context. Changes on different contexts never contend, and all buffer
        /// access for one context goes through it.
        /// </summary>
        public object Lock { get; } = new();
        /// <summary>
        /// Null means no capture is waiting. It is set in SavingChanges and cleared on promote,
        /// fail, cancel or discard.
        /// </summary>
        public List<PendingChange>? Capturing { get; set; }
        public List<PendingChange> Committed { get; } = [];
        /// <summary>
        /// True while PublishCommittedChanges is firing handlers for this context. It keeps nested
        /// calls from starting a second drain.
        /// </summary>
        public bool IsDraining { get; set; }
    }

    /// <summary>
    /// The weak table ties each state to its DbContext, so the state is collected with the context
    /// and needs no explicit removal when a context is disposed without publishing.
    /// </summary>
    private readonly ConditionalWeakTable<DbContext, PendingChangeState> _contextPendingChanges = new();
}
