using System.Data;
using Autofac;
using MelraLin.MotionCatalyst.Contexts.Exceptions;
using MelraLin.MotionCatalyst.Contexts.Interceptors;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MotionCatalyst.Logging;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using MelraLin.MotionCatalyst.Contexts;

namespace MelraLin.MotionCatalyst.Contexts.Persistence;

/// <summary>
/// Unified EF Core Unit of Work implementation.
/// Supports both Autofac (lifetime scope) and direct DbContext options.
/// Autofac mode uses per-work lifetime scope isolation with faulted-scope retirement.
/// Direct mode reuses one cached DbContext instance and serializes work execution
/// to preserve pre-lifetime-scope behavior.
/// </summary>
public sealed class EfUnitOfWork : IUnitOfWork
{
    // How long a write may wait on the SQLite write lock before it is abandoned.
    internal static readonly TimeSpan DefaultLockWaitBudget = TimeSpan.FromSeconds(180);

    // First retry delay; each retry doubles it up to five seconds.
    internal static readonly TimeSpan InitialBackoff = TimeSpan.FromMilliseconds(100);

    // Largest slice of elapsed time that is treated as waiting on the lock. An attempt or a backoff
    // normally takes a step, a few milliseconds to a few hundred; when the machine sleeps or the
    // process is paused the next one spans the whole of that and would spend the budget on a lock it
    // was not asking for.
    internal static readonly TimeSpan MaxChargePerStep = TimeSpan.FromSeconds(90);

    /// <summary>
    /// Ambient context binds an execution scope to its transaction context so nested operations
    /// reuse the same DbContext/scope instead of starting a new transaction.
    /// </summary>
    private sealed class AmbientContext
    {
        public required IScDbContext Context { get; init; }

        // Null in direct-instance mode, where the context is cached and not owned by this scope.
        private ILifetimeScope? _lifetime;
        public required ILifetimeScope? Lifetime { init => _lifetime = value; }

        private readonly object _gate = new();

        // The thread executing a work delegate on this context, with a count so reentry on that
        // thread is allowed while every other thread is turned away. Ambient flow reaches a thread
        // the scope was never opened on - a background task started from inside the delegate
        // inherits it - and a second thread on one DbContext races the first. Held under the gate
        // so the check and the stamp are one step.
        private readonly Dictionary<object, int> _workLeases = new(ReferenceEqualityComparer.Instance);
        private bool _isLive = true;
        private int _users = 1;

        /// <summary>
        /// Joins the scope if it is still unretired and no other thread is mid-delegate on it.
        /// Callers must fall back to their own branch on false rather than joining a scope they
        /// don't own.
        /// </summary>
        public bool TryEnter()
        {
            lock (_gate)
            {
                if (!_isLive) return false;
                var ownThread = Environment.CurrentManagedThreadId;
                // A thread may join only while no other thread holds a work lease. With no leases
                // held, any thread that sees this ambient context may join it.
                foreach (var holder in _workLeases.Values)
                {
                    if (holder != ownThread) return false;
                }
                // Joiners are counted so the scope outlives all of them. The count starts at 1 for
                // the call that opened the scope; Retire later gives that 1 back through Leave.
                _users++;
                return true;
            }
        }

        /// <summary>
        /// Marks the calling thread as running a work delegate on this context. Every EnterWork
        /// needs its ExitWork, or every other thread is refused this context for good.
        /// </summary>
        public object EnterWork()
        {
            var lease = new object();
            // Leases are keyed by a fresh object rather than by thread id. A thread reentering on
            // itself holds two entries, and removing one leaves the other in place.
            lock (_gate) _workLeases.Add(lease, Environment.CurrentManagedThreadId);
            return lease;
        }

        public void ExitWork(object lease)
        {
            lock (_gate) _workLeases.Remove(lease);
        }

        public ILifetimeScope? Leave()
        {
            lock (_gate)
            {
                _users--;
                // The scope is handed back only once it is retired and its last user has left.
                // Every other caller gets null, so exactly one caller disposes it.
                if (_users > 0 || _isLive) return null;
                var scope = _lifetime;
                // Cleared under the gate so a later Leave can never return the same scope for a
                // second dispose.
                _lifetime = null;
                return scope;
            }
        }

        public ILifetimeScope? Retire()
        {
            // Marks the scope dead first so no new caller can join it, then drops the opener's own
            // use count. If nested users are still inside, the last of them receives the scope to
            // dispose.
            lock (_gate) _isLive = false;
            return Leave();
        }
    }

    private readonly ILifetimeScope _lifetimeScope;
    private readonly DbContextOptions<ScDbContext> _options;
    private readonly DirectoryInfo _baseDir;
    private readonly TimeProvider _timeProvider;
    private readonly AsyncLocal<AmbientContext?> _ambientContext = new();
    private readonly SemaphoreSlim _cachedContextGate = new(1, 1);
    private readonly object _contextCreationLock = new();

    private string? _connectionString;
    private ScDbContext? _cachedContext;

    /// <summary>
    /// The write lock wait budget this unit of work retries for. Starts at the app default;
    /// a constructor may supply a longer one.
    /// </summary>
    internal TimeSpan LockWaitBudget { get; set; } = DefaultLockWaitBudget;

    /// <summary>
    /// If an App module was providing the database context,
    /// that lifetimeScope is passed in here.
    ///
    /// This UnitOfWork always uses its own context per transaction.
    /// This is used for access in scenarios like feature commands.
    /// </summary>
    public EfUnitOfWork(ILifetimeScope lifetimeScope, TimeProvider? timeProvider = null, TimeSpan? lockWaitBudget = null)
    {
        _lifetimeScope = lifetimeScope ?? throw new ArgumentNullException(nameof(lifetimeScope));
        _timeProvider = timeProvider ?? TimeProvider.System;
        // The property setter is internal, so code outside this assembly can set a budget only
        // through these constructors, where BudgetOrDefault enforces the floor.
        LockWaitBudget = BudgetOrDefault(lockWaitBudget);
    }

    /// <summary>
    /// This UnitOfWork can also be built directly from the DbContextOptions + base directory.
    /// </summary>
    public EfUnitOfWork(DbContextOptions<ScDbContext> options, DirectoryInfo? baseDir = null, TimeProvider? timeProvider = null, TimeSpan? lockWaitBudget = null)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        // Null is allowed and is passed through to ScDbContext as given.
        _baseDir = baseDir ?? null;
        _timeProvider = timeProvider ?? TimeProvider.System;
        LockWaitBudget = BudgetOrDefault(lockWaitBudget);
    }

    /// <summary>
    /// Returns the budget to use, treatning a null or a shorter-than-default request as the default.
    /// A shorter budget abandons writes that would otherwise have been saved.
    /// </summary>
    static TimeSpan BudgetOrDefault(TimeSpan? requested)
    {
        // For example, null or 60 s yields the 180 s default (60 s also logs a warning), while 300
        // s is kept as given.
        if (requested is not { } budget) return DefaultLockWaitBudget;
        if (budget >= DefaultLockWaitBudget) return budget;
        Log.Model.Warn($"Ignoring a database lock wait budget of {budget.TotalSeconds:F0}s: it is shorter than the {DefaultLockWaitBudget.TotalSeconds:F0}s default, and a shorter budget abandons writes that would otherwise have been saved. Using the default.");
        return DefaultLockWaitBudget;
    }

    #region Events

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
    public event Action? WorkEnded;
    public event Action? WorkStarted;
    public event Action<UnitOfWorkWriteAbandoned>? WriteAbandoned;

    #endregion

    #region Connect Interceptor: 

    public void ConnectToInterceptor(ScDbContextEventInterceptor interceptor)
    {
        // Each forwarder reads this instance's event when it fires, so handlers added here after
        // connecting still receive interceptor events.
        interceptor.AddedLesson += lesson => AddedLesson?.Invoke(lesson);
        interceptor.AddedSession += (session, student) => AddedSession?.Invoke(session, student);
        interceptor.AddedStudent += (student, instructorId) => AddedStudent?.Invoke(student, instructorId);
        interceptor.AddedTake += take => AddedTake?.Invoke(take);
        interceptor.DeletedLesson += lesson => DeletedLesson?.Invoke(lesson);
        interceptor.DeletedSession += (session, takeIds) => DeletedSession?.Invoke(session, takeIds);
        interceptor.DeletedStudent += (student, takeIds) => DeletedStudent?.Invoke(student, takeIds);
        interceptor.DeletedTake += take => DeletedTake?.Invoke(take);
        interceptor.StudentGroupAdded += group => StudentGroupAdded?.Invoke(group);
        interceptor.StudentGroupDeleted += group => StudentGroupDeleted?.Invoke(group);
        interceptor.StudentGroupSaved += group => StudentGroupSaved?.Invoke(group);
        interceptor.StudentSaved += student => StudentSaved?.Invoke(student);
        interceptor.UpdatedTake += take => UpdatedTake?.Invoke(take);
        interceptor.TakeUpdated += update => TakeUpdated?.Invoke(update);
    }

    #endregion

    #region Do

    /// <summary>
    /// Executes work within a database context and transaction.
    /// If called within an existing DoAsync/Do, joins that execution context.
    /// If controlled by app lifetime scope, also raises lifetime events.
    /// </summary>
    /// <param name="work">Synchronous work to execute</param>
    /// <param name="flushAction">Controls when SaveChanges is called</param>
    /// <param name="txIsolationLevel">Transaction isolation level</param>
    public void Do(Action<IScDbContext> work, SessionFlushAction flushAction = SessionFlushAction.Auto, IsolationLevel txIsolationLevel = IsolationLevel.Unspecified)
    {
        // The original delegate is passed alongside the wrapper so the open-write registry records
        // the caller's own delegate rather than this adapter.
        ExecuteSync(ctx =>
        {
            work(ctx);
            return true;
        }, flushAction, txIsolationLevel, true, work);
    }

    public T Do<T>(Func<IScDbContext, T> work, SessionFlushAction flushAction = SessionFlushAction.Auto, IsolationLevel txIsolationLevel = IsolationLevel.Unspecified)
    {
        return ExecuteSync(work, flushAction, txIsolationLevel, true, work);
    }

    /// <summary>
    /// Executes read-only work within a database context.
    /// No transaction is used since no changes are being made.
    /// If called within an existing DoAsync/Do, joins that execution context.
    /// </summary>
    public T DoReadOnly<T>(Func<IScDbContext, T> work)
    {
        // Read-only work never begins a transaction and never saves. Nested inside a write, it
        // still joins that write's context.
        return ExecuteSync(work, SessionFlushAction.Never, IsolationLevel.Unspecified, false, work);
    }

    #endregion

    #region DoAsync

    /// <summary>
    /// Executes async work within a database context and transaction.
    /// If called within an existing DoAsync/Do, joins that execution context.
    /// If controlled by app lifetime scope, also raises lifetime events.
    /// </summary>
    public Task<T> DoAsync<T>(Func<IScDbContext, Task<T>> work, SessionFlushAction flushAction = SessionFlushAction.Auto, IsolationLevel txIsolationLevel = IsolationLevel.Unspecified)
    {
        return ExecuteAsync(work, flushAction, txIsolationLevel, true, work);
    }

    public async Task<T> DoAsync<T>(Func<IScDbContext, T> work, SessionFlushAction flushAction = SessionFlushAction.Auto, IsolationLevel txIsolationLevel = IsolationLevel.Unspecified)
    {
        return await ExecuteAsync(
            ctx => Task.FromResult(work(ctx)),
            flushAction,
            txIsolationLevel,
            true,
            work).ConfigureAwait(false);
    }

    public Task DoAsync(Func<IScDbContext, Task> work, SessionFlushAction flushAction = SessionFlushAction.Auto, IsolationLevel txIsolationLevel = IsolationLevel.Unspecified)
    {
        return ExecuteAsync(async ctx =>
        {
            await work(ctx).ConfigureAwait(false);
            return true;
        }, flushAction, txIsolationLevel, true, work);
    }

    public Task DoAsync(Action<IScDbContext> work, SessionFlushAction flushAction = SessionFlushAction.Auto, IsolationLevel txIsolationLevel = IsolationLevel.Unspecified)
    {
        return ExecuteAsync(ctx =>
        {
            work(ctx);
            return Task.FromResult(true);
        }, flushAction, txIsolationLevel, true, work);
    }

    #endregion

    #region DoReadOnlyAsync

    /// <summary>
    /// Executes read-only async work within a database context.
    /// No transaction is used since no changes are being made.
    /// If called within an existing DoAsync/Do, joins that execution context.
    /// </summary>
    public Task<T> DoReadOnlyAsync<T>(Func<IScDbContext, T> work)
    {
        return ExecuteAsync(
            ctx => Task.FromResult(work(ctx)),
            SessionFlushAction.Never,
            IsolationLevel.Unspecified,
            false,
            work);
    }

    #endregion

    #region Raise* helpers

    public void RaiseAddedLesson(Lesson lesson) => AddedLesson?.Invoke(lesson);
    public void RaiseAddedSession(ISession session, Student? student) => AddedSession?.Invoke(session, student);
    /// <summary>
    /// A missing instructor is reported as id 0.
    /// </summary>
    public void RaiseAddedStudent(Student student, Instructor? instructor) => AddedStudent?.Invoke(student, instructor?.Id ?? 0);
    public void RaiseAddedTake(Take take) => AddedTake?.Invoke(take);
    public void RaiseDeletedLesson(Lesson lesson) => DeletedLesson?.Invoke(lesson);
    public void RaiseDeletedSession(ISession session, List<int> deletedTakeIds) => DeletedSession?.Invoke(session, deletedTakeIds);
    public void RaiseDeletedStudent(Student student, List<int> deletedTakes) => DeletedStudent?.Invoke(student, deletedTakes);
    public void RaiseDeletedTake(Take take) => DeletedTake?.Invoke(take);
    public void RaiseStudentGroupAdded(StudentGroup group) => StudentGroupAdded?.Invoke(group);
    public void RaiseStudentGroupDeleted(StudentGroup studentGroup) => StudentGroupDeleted?.Invoke(studentGroup);
    public void RaiseStudentGroupSaved(StudentGroup studentGroup) => StudentGroupSaved?.Invoke(studentGroup);
    public void RaiseStudentSaved(Student student) => StudentSaved?.Invoke(student);
    public void RaiseUpdatedTake(Take take)
    {
        UpdatedTake?.Invoke(take);
        // Both the older UpdatedTake and the TakeUpdate form are raised for one update, so
        // subscribers of either see it.
        TakeUpdated?.Invoke(new TakeUpdate(take, null));
    }

    #endregion

    #region Work Execution

    private T ExecuteSync<T>(Func<IScDbContext, T> work, SessionFlushAction flushAction, IsolationLevel isolation, bool useTransaction, Delegate caller) =>
        ExecuteWithRetry(() =>
        {
            // Nested execution: reuse ambient context
            var ambient = _ambientContext.Value;
            if (ambient != null && ambient.TryEnter())
            {
                try
                {
                    return ExecuteWork(ambient, ambient.Context, work, flushAction, isolation, false, false, caller);
                }
                finally
                {
                    // Non-null only when this nested user was the last to leave a scope the opener
                    // already retired. That scope is disposed here.
                    ambient.Leave()?.Dispose();
                }
            }

            // Autofac mode: create new scope, retire on failure
            if (_lifetimeScope != null)
            {
                // Each operation gets its own lifetime scope, and hence its own DbContext, so a
                // failed attempt's context is never reused by the retry.
                var operationScope = _lifetimeScope.BeginLifetimeScope();
                AmbientContext? operationAmbientContext = null;

                try
                {
                    var context = (IScDbContext)operationScope.Resolve(typeof(IScDbContext));
                    operationAmbientContext = new AmbientContext { Context = context, Lifetime = operationScope };
                    _ambientContext.Value = operationAmbientContext;
                    return ExecuteWork(operationAmbientContext, context, work, flushAction, isolation, useTransaction, true, caller);
                }
                finally
                {
                    // The caller's ambient value is restored before the scope is retired, so
                    // nothing run afterwards in this flow sees a dead context.
                    _ambientContext.Value = ambient;
                    if (operationAmbientContext != null)
                        operationAmbientContext.Retire()?.Dispose();
                    else
                        operationScope.Dispose();
                }
            }

            // Direct instance mode: lock for thread safety
            _cachedContextGate.Wait();
            try
            {
                var context = CreateContext();
                var directAmbientContext = new AmbientContext { Context = context, Lifetime = null };
                _ambientContext.Value = directAmbientContext;

                try
                {
                    return ExecuteWork(directAmbientContext, context, work, flushAction, isolation, useTransaction, true, caller);
                }
                finally
                {
                    // Lifetime is null in this mode, so Retire returns nothing to dispose. The
                    // cached context stays alive for the next operation.
                    directAmbientContext.Retire();
                    _ambientContext.Value = ambient;
                }
            }
            finally
            {
                _cachedContextGate.Release();
            }
        });

    private async Task<T> ExecuteAsync<T>(Func<IScDbContext, Task<T>> work, SessionFlushAction flushAction, IsolationLevel isolation, bool useTransaction, Delegate caller) =>
        await ExecuteWithRetryAsync(async () =>
        {
            // Nested execution: reuse ambient context
            var ambient = _ambientContext.Value;
            if (ambient != null && ambient.TryEnter())
            {
                try
                {
                    return await ExecuteWorkAsync(ambient, ambient.Context, work, flushAction, isolation, false, false, caller).ConfigureAwait(false);
                }
                finally
                {
                    ambient.Leave()?.Dispose();
                }
            }

            // Autofac mode: create new scope, retire and dispose it when the work is done
            if (_lifetimeScope != null)
            {
                var operationScope = _lifetimeScope.BeginLifetimeScope();
                AmbientContext? operationAmbientContext = null;
                try
                {
                    var context = (IScDbContext)operationScope.Resolve(typeof(IScDbContext));
                    operationAmbientContext = new AmbientContext { Context = context, Lifetime = operationScope };
                    _ambientContext.Value = operationAmbientContext;
                    return await ExecuteWorkAsync(operationAmbientContext, context, work, flushAction, isolation, useTransaction, true, caller).ConfigureAwait(false);
                }
                finally
                {
                    _ambientContext.Value = ambient;
                    await DisposeScopeAsync(operationAmbientContext == null
                        ? operationScope
                        : operationAmbientContext.Retire()).ConfigureAwait(false);
                }
            }

            // Direct instance mode: lock for thread safety
            await _cachedContextGate.WaitAsync().ConfigureAwait(false);
            try
            {
                var context = CreateContext();
                var directAmbientContext = new AmbientContext { Context = context, Lifetime = null };
                _ambientContext.Value = directAmbientContext;

                try
                {
                    return await ExecuteWorkAsync(
                        directAmbientContext,
                        context,
                        work,
                        flushAction,
                        isolation,
                        useTransaction,
                        true,
                        caller).ConfigureAwait(false);
                }
                finally
                {
                    directAmbientContext.Retire();
                    _ambientContext.Value = ambient;
                }
            }
            finally
            {
                _cachedContextGate.Release();
            }
        }).ConfigureAwait(false);

    private static async ValueTask DisposeScopeAsync(ILifetimeScope? scope)
    {
        if (scope != null)
            await scope.DisposeAsync().ConfigureAwait(false);
    }

    private IScDbContext CreateContext()
    {
        if (_lifetimeScope != null)
        {
            return (IScDbContext)_lifetimeScope.Resolve(typeof(IScDbContext));
        }

        lock (_contextCreationLock)
        {
            // One context is created per instance and reused until Dispose.
            return _cachedContext ??= new ScDbContext(_options, _baseDir);
        }
    }

    private T ExecuteWork<T>(
        AmbientContext? ambient,
        IScDbContext context,
        Func<IScDbContext, T> work,
        SessionFlushAction flushAction,
        IsolationLevel isolation,
        bool useTransaction,
        bool ownsPublication,
        Delegate caller)
    {
        // A transaction already open on the context means an outer call decides commit or
        // rollback. This call then neither commits, replays deferred file deletions, nor publishes
        // events.
        var ownsCommitBoundary = context.Database.CurrentTransaction == null;
        // Nested joins pass ownsPublication false. Only the call that opened the context and the
        // commit boundary announces changes.
        var publishes = ownsPublication && ownsCommitBoundary;
        if (useTransaction && ownsCommitBoundary)
        {
            return ExecuteWithEvents(() =>
            {
                T result;
                var committed = false;
                try
                {
                    // The write is registered before BeginTransaction so the time spent waiting
                    // for the lock is attributed to this caller in the holder description logged
                    // on retries. Held marks the point where the lock was obtained.
                    using var openWrite = OpenWriteRegistry.Prepare(caller, _timeProvider);
                    using var transaction = context.Database.BeginTransaction(NormalizeSqliteIsolationLevel(isolation));
                    openWrite.Held();
                    result = InvokeWork(ambient, context, work);
                    if (flushAction == SessionFlushAction.Auto)
                        context.SaveChanges();
                    transaction.Commit();
                    committed = true;
                    // File deletions run only after the commit has landed. If the commit fails,
                    // the rows still point at files that remain on disk.
                    ReplayPendingFileDeletions(context);
                }
                catch
                {
                    // Staged events are dropped unless the commit landed; deferred file deletions
                    // are dropped either way.
                    if (!committed) DiscardBufferedChanges(context);
                    DiscardPendingFileDeletions(context);
                    throw;
                }

                // The transaction is disposed by now, so every change the delegate saved is in.
                PublishCommittedChanges(context);
                return result;
            });
        }

        // Without a transaction of its own, deferred file deletions replay only where this
        // context owns the commit boundary.
        return ExecuteWithEvents(() =>
        {
            T result;
            try
            {
                result = InvokeWork(ambient, context, work);
                if (flushAction == SessionFlushAction.Auto)
                    context.SaveChanges();
                // A nested call without its own transaction leaves the deferred deletions buffered
                // for the outer call that owns the commit to replay or discard.
                if (ownsCommitBoundary)
                    ReplayPendingFileDeletions(context);
            }
            catch
            {
                // Nothing was committed here, so the buffered events would announce a write that
                // never happened: drop them and let the throw stand.
                if (publishes) DiscardBufferedChanges(context);
                if (ownsCommitBoundary) DiscardPendingFileDeletions(context);
                throw;
            }

            if (publishes) PublishCommittedChanges(context);
            return result;
        });
    }

    /// <summary>
    /// Runs the deletions this context deferred, now the rows they refer to are committed, and
    /// drops the buffer so they happen once.
    /// </summary>
    private void ReplayPendingFileDeletions(IScDbContext context)
    {
        // Contexts that are not ScDbContext carry no deferred deletions, so there is nothing to
        // replay.
        if (context is not ScDbContext scContext) return;

        var pending = scContext.PendingFileDeletions;
        if (pending == null) return;

        // The buffer is detached before replay so the deletions can run only once, even if Replay
        // throws or this method is reached again for the same context.
        scContext.PendingFileDeletions = null;

        // In direct-instance mode there is no lifetime scope, so no helper is available and the
        // deletions go to DiscardWithNoHelper.
        var helper = _lifetimeScope?.ResolveOptional<IFileDeleteHelper>();
        if (helper == null)
        {
            pending.DiscardWithNoHelper();
            return;
        }

        pending.Replay(helper);
    }

    /// <summary>
    /// Drops the deferred deletions of work that did not commit, so the files the rows point at
    /// stay where they are.
    /// </summary>
    private static void DiscardPendingFileDeletions(IScDbContext context)
    {
        // Discard is told first, then the buffer is detached, so a later replay on the same
        // context cannot resurrect deletions from work that did not commit.
        if (context is ScDbContext scContext)
            scContext.PendingFileDeletions?.Discard();
        if (context is ScDbContext scContextToClear)
            scContextToClear.PendingFileDeletions = null;
    }

    private async Task<T> ExecuteWorkAsync<T>(
        AmbientContext? ambient,
        IScDbContext context,
        Func<IScDbContext, Task<T>> work,
        SessionFlushAction flushAction,
        IsolationLevel isolation,
        bool useTransaction,
        bool ownsPublication,
        Delegate caller)
    {
        var ownsCommitBoundary = context.Database.CurrentTransaction == null;
        var publishes = ownsPublication && ownsCommitBoundary;
        if (useTransaction && ownsCommitBoundary)
        {
            // Prepared outside the try so the registration is disposed even when
            // BeginTransactionAsync itself fails, for example with SQLITE_BUSY.
            var openWrite = OpenWriteRegistry.Prepare(caller, _timeProvider);
            try
            {
            var transaction = await context.Database.BeginTransactionAsync(
                NormalizeSqliteIsolationLevel(isolation)).ConfigureAwait(false);

            // The transaction is disposed only after the events wrapper returns, publication
            // included. A failed commit therefore rolls back on dispose.
            await using var transactionLifetime = transaction.ConfigureAwait(false);

            openWrite.Held();

            return await ExecuteWithEventsAsync(async () =>
            {
                T result;
                var committed = false;
                try
                {
                    result = await InvokeWorkAsync(ambient, context, work).ConfigureAwait(false);
                    if (flushAction == SessionFlushAction.Auto)
                        await context.SaveChangesAsync().ConfigureAwait(false);
                    await transaction.CommitAsync().ConfigureAwait(false);
                    committed = true;
                    ReplayPendingFileDeletions(context);
                }
                catch
                {
                    if (!committed) DiscardBufferedChanges(context);
                    DiscardPendingFileDeletions(context);
                    throw;
                }

                // Published off the calling thread once the commit has landed.
                await PublishCommittedChangesOffTheCallerAsync(context).ConfigureAwait(false);
                return result;
            }).ConfigureAwait(false);
            }
            finally
            {
                openWrite.Dispose();
            }
        }

        return await ExecuteWithEventsAsync(async () =>
        {
            try
            {
                var result = await InvokeWorkAsync(ambient, context, work).ConfigureAwait(false);
                if (flushAction == SessionFlushAction.Auto)
                    await context.SaveChangesAsync().ConfigureAwait(false);
                if (ownsCommitBoundary)
                    ReplayPendingFileDeletions(context);
                // Without its own transaction the save itself is the commit point. Publication
                // therefore follows SaveChangesAsync and the file replay.
                if (publishes) await PublishCommittedChangesOffTheCallerAsync(context).ConfigureAwait(false);
                return result;
            }
            catch
            {
                if (publishes) DiscardBufferedChanges(context);
                if (ownsCommitBoundary) DiscardPendingFileDeletions(context);
                throw;
            }
        }).ConfigureAwait(false);
    }

    private static ScDbContextEventInterceptor? EventInterceptorFor(IScDbContext context)
    {
        // The interceptor is found in the options the context was built with. A context configured
        // without one yields null, and publishing and discarding then do nothing.
        var coreExtension = context.Database.GetService<IDbContextOptions>().FindExtension<CoreOptionsExtension>();
        return coreExtension?.Interceptors?.OfType<ScDbContextEventInterceptor>().FirstOrDefault();
    }

    /// <summary>
    /// Publishes staged change events after SaveChanges/Commit when a context-aware publish has been configured.
    /// </summary>
    private static void PublishCommittedChanges(IScDbContext context)
    {
        if (context is not DbContext dbContext) return;

        var interceptor = EventInterceptorFor(context);

        // A transaction this unit of work did not open is still open around the operation, so its
        // outcome is not decided yet: the staged changes are not published, and the loss is logged.
        if (ScDbContextEventInterceptor.IsInsideATransaction(dbContext))
        {
            // Zero buffered changes means nothing was lost, so nothing is logged.
            var abandoned = interceptor?.BufferedChangeCount(dbContext) ?? 0;
            if (abandoned > 0)
            {
                Log.Model.Error($"Not publishing {abandoned} committed change(s) on {context.GetType().Name}: a transaction the persistence layer did not open is still open around this operation, so those events are lost.");
            }
            // Dropped as the log says, so a later operation on this context cannot announce them
            // after that transaction rolled back.
            interceptor?.DiscardBufferedChanges(dbContext);
            return;
        }

        interceptor?.PublishCommittedChanges(dbContext);
    }

    private static Task PublishCommittedChangesOffTheCallerAsync(IScDbContext context)
        => Task.Run(() => PublishCommittedChanges(context));

    /// <summary>
    /// Discards events staged on a context whose SaveChanges or Commit failed. Without this the
    /// staged set rides the next commit that reaches the interceptor - an ExecuteWithRetry pass
    /// or a later save on this same context - and could publish a change that never committed.
    /// Direct instances are per-UnitOfWork, not per-operation, so the set taken here may include
    /// earlier buffered changes along with this operation's own; those happened before this save
    /// was attempted, so dropping the lot still cannot publish a change that never committed.
    /// </summary>
    private static void DiscardBufferedChanges(IScDbContext context)
    {
        if (context is DbContext dbContext)
            EventInterceptorFor(context)?.DiscardBufferedChanges(dbContext);
    }

    private static T InvokeWork<T>(AmbientContext? ambient, IScDbContext context, Func<IScDbContext, T> work)
    {
        if (ambient == null)
            return work(context);

        // The lease is held for the delegate's run, so TryEnter turns away other threads that
        // reach this context through ambient flow while it is in use.
        var lease = ambient.EnterWork();
        try
        {
            return work(context);
        }
        finally
        {
            ambient.ExitWork(lease);
        }
    }

    private static Task<T> InvokeWorkAsync<T>(AmbientContext? ambient, IScDbContext context, Func<IScDbContext, Task<T>> work)
    {
        if (ambient == null)
            return work(context);

        var lease = ambient.EnterWork();
        try
        {
            return work(context);
        }
        finally
        {
            ambient.ExitWork(lease);
        }
    }

    private static IsolationLevel NormalizeSqliteIsolationLevel(IsolationLevel isolation)
    {
        // SQLite knows read-uncommitted and serializable; every other level becomes serializable.
        if (isolation == IsolationLevel.ReadUncommitted)
            return IsolationLevel.ReadUncommitted;

        return IsolationLevel.Serializable;
    }

    private T ExecuteWithEvents<T>(Func<T> operation)
    {
        // WorkStarted and WorkEnded always come in pairs. WorkEnded is raised in finally, even
        // when the operation throws.
        RaiseWorkStarted();

        try
        {
            return operation();
        }
        catch (Exception ex)
        {
            LogWorkException(ex, "Exception during work execution");
            throw;
        }
        finally
        {
            RaiseWorkEnded();
        }
    }

    private async Task<T> ExecuteWithEventsAsync<T>(Func<Task<T>> operation)
    {
        RaiseWorkStarted();

        try
        {
            return await operation().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            LogWorkException(ex, "Exception during async work execution");
            throw;
        }
        finally
        {
            RaiseWorkEnded();
        }
    }

    static void LogWorkException(Exception e, string message)
    {
        // Expected outcomes are logged with their message only, at Information. Anything else is
        // logged with its full exception at Error.
        if (IsExpected(e))
            Log.Model.Info($"{message}: {e.Message}");
        else
            Log.Model.Error(e, message);
    }

    /// <summary>
    /// Expected operational outcomes - not failures (see <see cref="IExpectedOperationException"/>).
    /// They remain exceptions and still roll back and propagate, but are logged at Information:
    /// an expected outcome is not an error.
    /// </summary>
    private static bool IsExpected(Exception ex) => ex is IExpectedOperationException;

    private void RaiseWorkStarted() =>
        SafeInvoke(WorkStarted, "WorkStarted");

    private void RaiseWorkEnded() =>
        SafeInvoke(WorkEnded, "WorkEnded");

    private static void SafeInvoke(Action? action, string eventName)
    {
        // Handler exceptions are logged and swallowed. A faulty WorkEnded subscriber therefore
        // cannot replace the exception the work itself threw, or turn a success into a failure.
        if (action == null) return;

        try
        {
            action.Invoke();
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, $"Error in event handler {eventName}: {ex.Message}");
        }
    }

    #endregion

    #region Retry Logic

    /// <summary>
    /// SQLite single-writer retry: an overlapping writer fails with BUSY (5) or LOCKED (6), and
    /// both codes are retried with exponential backoff until the lock wait budget is spent.
    /// </summary>
    internal T ExecuteWithRetry<T>(Func<T> operation)
    {
        // Only time spent waiting on the lock counts against the budget, charged from one
        // timestamp to the next. A step longer than MaxChargePerStep is the clock having jumped
        // rather than a lock being waited on, so it charges only MaxChargePerStep.
        var stepStarted = _timeProvider.GetTimestamp();
        // With the defaults, the delays run 100, 200, 400, 800, 1600, 3200 ms, then 5000 ms each.
        // Roughly 6.3 s of backoff is spent in the first six retries, and the rest of the 180 s
        // budget goes in 5 s steps plus attempt time.
        var waited = TimeSpan.Zero;
        var delay = InitialBackoff;
        Microsoft.Data.Sqlite.SqliteException? lastException = null;
        var attempts = 0;

        while (true)
        {
            attempts++;
            try
            {
                // Each retry reruns the whole operation, including ambient lookup and scope
                // creation. A failed attempt's scope has been retired and disposed by its own
                // finally, so every retry starts on a fresh context in Autofac mode.
                return operation();
            }
            catch (Microsoft.Data.Sqlite.SqliteException sqliteEx) when (IsSqliteLockError(sqliteEx))
            {
                lastException = sqliteEx;
                waited += ChargeStep(ref stepStarted, "An attempt to take the database write lock");
                // This check runs before the sleep. For example, with 177.5 s waited of 180 s and
                // a next delay of 5 s, the delay does not fit in the remaining 2.5 s, so the write
                // is abandoned now rather than after a sleep and one more doomed attempt.
                if (BackoffWithinBudget(waited, delay) is not { } nextDelay) break;

                delay = nextDelay;
                Log.Model.Warn(sqliteEx,
                    $"SQLite lock detected after {waited.TotalSeconds:F1}s of a {LockWaitBudget.TotalSeconds:F0}s budget, retrying in {delay.TotalMilliseconds}ms. {OpenWriteRegistry.DescribeHolders()}");

                Thread.Sleep(delay);
                delay = NextDelay(delay);

                // The wait is charged too, and the budget rechecked, so no attempt follows once
                // the budget is spent.
                waited += ChargeStep(ref stepStarted, "The wait before the next attempt to take the database write lock");
                // Checked again after the sleep so that attempt time plus backoff that reaches the
                // budget ends the loop without a further attempt.
                if (waited >= LockWaitBudget) break;
            }
        }

        // This is reached only through a break inside the catch, so lastException is always set
        // here.
        throw AbandonWrite(waited, attempts, lastException);
    }

    /// <summary>
    /// Async counterpart of ExecuteWithRetry, bounded by the same lock wait budget with the same
    /// exponential backoff.
    /// </summary>
    internal async Task<T> ExecuteWithRetryAsync<T>(Func<Task<T>> operation)
    {
        // See ExecuteWithRetry for why the budget is charged per step rather than measured
        // whole, and why a long step charges itself rather than the lock the backoff waits on.
        var stepStarted = _timeProvider.GetTimestamp();
        var waited = TimeSpan.Zero;
        var delay = InitialBackoff;
        Microsoft.Data.Sqlite.SqliteException? lastException = null;
        var attempts = 0;

        while (true)
        {
            attempts++;
            try
            {
                return await operation().ConfigureAwait(false);
            }
            catch (Microsoft.Data.Sqlite.SqliteException sqliteEx) when (IsSqliteLockError(sqliteEx))
            {
                lastException = sqliteEx;
                waited += ChargeStep(ref stepStarted, "An attempt to take the database write lock");
                if (BackoffWithinBudget(waited, delay) is not { } nextDelay) break;

                delay = nextDelay;
                Log.Model.Warn(sqliteEx,
                    $"SQLite lock detected after {waited.TotalSeconds:F1}s of a {LockWaitBudget.TotalSeconds:F0}s budget, retrying in {delay.TotalMilliseconds}ms. {OpenWriteRegistry.DescribeHolders()}");

                // Delaying through the TimeProvider lets a substituted provider drive the backoff
                // as well as the budget clock.
                await Task.Delay(delay, _timeProvider).ConfigureAwait(false);
                delay = NextDelay(delay);

                // See the sync retry for why the budget is rechecked here rather than at the loop head.
                waited += ChargeStep(ref stepStarted, "The wait before the next attempt to take the database write lock");
                if (waited >= LockWaitBudget) break;
            }
        }

        throw AbandonWrite(waited, attempts, lastException);
    }

    /// <summary>
    /// Charges the time since the step began against the lock wait budget, and restarts the step.
    /// A step longer than MaxChargePerStep is the clock having jumped rather than a lock being
    /// waited on - the machine asleep, the process paused - so it charges the step itself.
    /// </summary>
    TimeSpan ChargeStep(ref long stepStarted, string step)
    {
        var now = _timeProvider.GetTimestamp();
        // For example, if the machine sleeps for two hours during a backoff, elapsed is 7200 s.
        // That step charges 90 s, so half the 180 s budget remains rather than none.
        var elapsed = _timeProvider.GetElapsedTime(stepStarted, now);
        // The step restarts at this timestamp whether or not the charge was capped, so no interval
        // is ever charged twice.
        stepStarted = now;

        if (elapsed <= MaxChargePerStep) return elapsed;

        Log.Model.Info($"{step} took {elapsed.TotalSeconds:F1}s. That is longer than a step takes while the app is awake, so it is treated as the machine asleep or the app paused, and only {MaxChargePerStep.TotalSeconds:F0}s of it counts against the {LockWaitBudget.TotalSeconds:F0}s lock wait budget.");
        return MaxChargePerStep;
    }

    /// <summary>
    /// Doubles the delay up to 5000 ms: 100 becomes 200, 3200 becomes 5000 rather than 6400, and
    /// 5000 stays 5000.
    /// </summary>
    internal static TimeSpan NextDelay(TimeSpan delay) =>
        TimeSpan.FromMilliseconds(Math.Min(delay.TotalMilliseconds * 2, 5000));

    /// <summary>
    /// The delay to wait next, or null when the budget has nowhere left to put it: the attempt that
    /// would follow it would run with the budget already spent and only discover that once it ended,
    /// landing seconds past intent on a run that had no retry left in it. The backoff grows, so once
    /// it does not fit it never will again.
    /// </summary>
    internal TimeSpan? BackoffWithinBudget(TimeSpan waited, TimeSpan delay) =>
        delay < LockWaitBudget - waited ? delay : null;

    /// <summary>
    /// Records that a write was given up on, tells the WriteAbandoned handlers, and returns the
    /// exception to throw. The registry names the open transactions, so the log shows who held
    /// the lock.
    /// </summary>
    MelraLin.MotionCatalyst.Contexts.Exceptions.WriteAbandonedException AbandonWrite(
        TimeSpan waited, int attempts, Microsoft.Data.Sqlite.SqliteException? lastException)
    {
        Log.Model.Error(lastException,
            $"Abandoned a write: the SQLite lock was still held after {waited.TotalSeconds:F1}s over {attempts} attempts, and nothing was saved. {OpenWriteRegistry.DescribeHolders()}");

        // lastException is non-null whenever this is reached, because AbandonWrite is only called
        // after at least one lock error was caught.
        var update = new UnitOfWorkWriteAbandoned(waited, attempts, lastException!);
        // Each handler is called on its own, so one throwing handler neither stops the rest nor
        // replaces the WriteAbandonedException the caller receives.
        foreach (var handler in WriteAbandoned?.GetInvocationList().Cast<Action<UnitOfWorkWriteAbandoned>>() ?? Array.Empty<Action<UnitOfWorkWriteAbandoned>>().Cast<Action<UnitOfWorkWriteAbandoned>>())
        {
            try { handler(update); }
            catch (Exception handlerException) { Log.Model.Error(handlerException, $"Error in event handler {nameof(WriteAbandoned)}"); }
        }

        return new MelraLin.MotionCatalyst.Contexts.Exceptions.WriteAbandonedException(waited, attempts, lastException!);
    }

    private static bool IsSqliteLockError(Microsoft.Data.Sqlite.SqliteException ex) =>
        ex.SqliteErrorCode is 5 or 6;

    #endregion

    #region IUnitOfWork Properties & Disposal

    public string ConnectionString
    {
        get
        {
            // An empty connection string is not treated as cached, so it is looked up again on
            // each read.
            if (!string.IsNullOrEmpty(_connectionString))
                return _connectionString;

            var context = CreateContext();
            _connectionString = context.Database.GetConnectionString() ?? string.Empty;
            return _connectionString;
        }
    }

    public void Dispose()
    {
        // The cached context is disposed before the lifetime scope. The semaphore is disposed
        // last, so no operation can still be waiting on it.
        _cachedContext?.Dispose();
        _cachedContext = null;
        _lifetimeScope?.Dispose();
        _cachedContextGate.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        if (_cachedContext != null)
        {
            await _cachedContext.DisposeAsync().ConfigureAwait(false);
            _cachedContext = null;
        }

        if (_lifetimeScope != null)
        {
            await _lifetimeScope.DisposeAsync().ConfigureAwait(false);
        }

        _cachedContextGate.Dispose();
    }

    #endregion
}
