/*
 * DbRepository runs all database work on one dedicated MTA thread, giving each call its own
 * ActiveRecord session and a new transaction that commits on dispose unless the work throws. Every
 * Do, DoAsync and DoReadOnly overload adapts its delegate and funnels into ExecuteInternal or
 * ExecuteAsyncInternal, translating flush and isolation enums on the way. WorkStarted and
 * WorkEnded fire on the DB thread around the work. Events the DbContext queues are collected while
 * the transaction is open and invoked only after the scheduled task has finished and its scopes
 * are disposed. The Raise methods let the DbContext, which receives this repository, fire the
 * public events, and Dispose shuts down the scheduler.
 */
using System.Data;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Utils;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Persistence.FileStorage;
using TelnoRen.Utilities;
using ActiveRecordFlushAction = Castle.ActiveRecord.FlushAction;
using IsolationLevel = System.Data.IsolationLevel;

namespace TelnoRen.Model.Persistence.DB;

public sealed class DbRepository : IDbRepository
{
    /// <summary>
    /// Bound to _taskScheduler, so every task started through it runs on the single DB thread, and
    /// the calls are serialized in queue order.
    /// </summary>
    private readonly TaskFactory _taskFactory;
    private readonly SingleThreadTaskScheduler _taskScheduler;
    private readonly IFileDeleteHelper _fileDeleteHelper;
    private readonly FileStorageService _fileStorageService;

    public DbRepository(
        IFileDeleteHelper fileDeleteHelper,
        IApplicationPaths applicationPaths
    )
    {
        ArgumentNullException.ThrowIfNull(applicationPaths);

        _fileDeleteHelper = fileDeleteHelper ?? throw new ArgumentNullException(nameof(fileDeleteHelper));
        // One FileStorageService is built per repository and handed to every DbContext it creates.
        _fileStorageService = new FileStorageService(applicationPaths);
        _taskScheduler = new SingleThreadTaskScheduler("DB Repository", ApartmentState.MTA);
        _taskFactory = new TaskFactory(_taskScheduler);
    }

    // ----------------------------------------------------------------------
    // Events
    // ----------------------------------------------------------------------

    public event Action<Lesson>? AddedLesson;
    public event Action<IStudentOrGroupSession, Student>? AddedSession;
    public event Action<Student, int>? AddedStudent;
    public event Action<Take>? AddedTake;
    public event Action<Lesson>? DeletedLesson;
    public event Action<IStudentOrGroupSession, List<int>>? DeletedSession;
    public event Action<Student, List<int>>? DeletedStudent;
    public event Action<Take>? DeletedTake;
    public event Action<StudentGroup>? StudentGroupAdded;
    public event Action<StudentGroup>? StudentGroupDeleted;
    public event Action<StudentGroup>? StudentGroupSaved;
    public event Action<Student>? StudentSaved;
    public event Action<ITakeInfo>? UpdatedTake;
    public event Action? WorkEnded;
    public event Action? WorkStarted;

    // ----------------------------------------------------------------------
    // Disposable
    // ----------------------------------------------------------------------

    public void Dispose() => _taskScheduler.Dispose();

    // ----------------------------------------------------------------------
    // Execution API
    // ----------------------------------------------------------------------

    public void Do(
        Action<IDbContext> work,
        SessionFlushAction flushAction = SessionFlushAction.AutoFlush,
        SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.Default
    )
    {
        // Void work is wrapped to return a dummy true so it can share the generic path; the value
        // is discarded.
        ExecuteInternal(
            ctx =>
            {
                work(ctx);
                return true;
            },
            flushAction,
            To(txIsolationLevel)
        );
    }

    /// <summary>
    /// With the defaults, AutoFlush maps to ActiveRecord's Auto and Default maps to
    /// IsolationLevel.Unspecified.
    /// </summary>
    public T Do<T>(
        Func<IDbContext, T> work,
        SessionFlushAction flushAction = SessionFlushAction.AutoFlush,
        SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.Default
    ) => ExecuteInternal(work, flushAction, To(txIsolationLevel));

    /// <summary>
    /// The isolation level is translated on the caller's thread, so an unsupported value throws
    /// here before anything is queued.
    /// </summary>
    public Task<T> DoAsync<T>(
        Func<IDbContext, Task<T>> work,
        SessionFlushAction flushAction = SessionFlushAction.AutoFlush,
        SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.Default
    ) => ExecuteAsyncInternal(work, flushAction, To(txIsolationLevel));

    /// <summary>
    /// Synchronous work still runs on the DB thread; Task.FromResult only adapts its result to the
    /// async path so the caller can await instead of blocking.
    /// </summary>
    public async Task<T> DoAsync<T>(
        Func<IDbContext, T> work,
        SessionFlushAction flushAction = SessionFlushAction.AutoFlush,
        SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.Default
    ) =>
        await ExecuteAsyncInternal(
                ctx => Task.FromResult(work(ctx)),
                flushAction,
                To(txIsolationLevel)
            )
            .ConfigureAwait(false);

    /// <summary>
    /// The inner await keeps the transaction open until the returned task completes; true is a
    /// dummy result that is discarded.
    /// </summary>
    public Task DoAsync(
        Func<IDbContext, Task> work,
        SessionFlushAction flushAction = SessionFlushAction.AutoFlush,
        SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.Default
    ) =>
        ExecuteAsyncInternal(
            async ctx =>
            {
                await work(ctx);
                return true;
            },
            flushAction,
            To(txIsolationLevel)
        );

    public Task DoAsync(
        Action<IDbContext> work,
        SessionFlushAction flushAction = SessionFlushAction.AutoFlush,
        SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.Default
    ) =>
        ExecuteAsyncInternal(
            ctx =>
            {
                work(ctx);
                return Task.FromResult(true);
            },
            flushAction,
            To(txIsolationLevel)
        );

    // ----------------------------------------------------------------------
    // Read-only convenience methods
    // ----------------------------------------------------------------------

    public T DoReadOnly<T>(
        Func<IDbContext, T> work,
        SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.ReadCommitted
    ) => Do(work, flushAction: SessionFlushAction.NoFlush, txIsolationLevel);

    /// <summary>
    /// NoFlush maps to FlushAction.Never, so session changes are not flushed automatically, and
    /// ReadCommitted is the default isolation; the transaction still commits on dispose.
    /// </summary>
    public Task<T> DoReadOnlyAsync<T>(
        Func<IDbContext, T> work,
        SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.ReadCommitted
    ) => DoAsync(work, SessionFlushAction.NoFlush, txIsolationLevel);

    // ----------------------------------------------------------------------
    // Event raising
    // ----------------------------------------------------------------------

    public void RaiseAddedLesson(Lesson lesson) => AddedLesson?.Invoke(lesson);

    /// <summary>
    /// These Raise methods invoke handlers directly with no try/catch, so a handler exception
    /// reaches the caller. When they run as queued events, ExecuteQueuedEvents catches and logs it.
    /// </summary>
    public void RaiseAddedSession(IStudentOrGroupSession session, Student student) =>
        AddedSession?.Invoke(session, student);

    /// <summary>
    /// Subscribers receive only the instructor's id, not the Instructor object.
    /// </summary>
    public void RaiseAddedStudent(Student student, Instructor instructor) =>
        AddedStudent?.Invoke(student, instructor.id);

    public void RaiseAddedTake(Take take) => AddedTake?.Invoke(take);

    public void RaiseDeletedLesson(Lesson lesson) => DeletedLesson?.Invoke(lesson);

    public void RaiseDeletedSession(
        IStudentOrGroupSession session,
        List<int>? deletedTakeIds
    ) => DeletedSession?.Invoke(session, deletedTakeIds);

    public void RaiseDeletedStudent(Student student, List<int> deletedTakes) =>
        DeletedStudent?.Invoke(student, deletedTakes);

    public void RaiseDeletedTake(Take take) => DeletedTake?.Invoke(take);

    public void RaiseStudentGroupAdded(StudentGroup group) => StudentGroupAdded?.Invoke(group);

    public void RaiseStudentGroupDeleted(StudentGroup studentGroup) =>
        StudentGroupDeleted?.Invoke(studentGroup);

    public void RaiseStudentGroupSaved(StudentGroup studentGroup) =>
        StudentGroupSaved?.Invoke(studentGroup);

    public void RaiseStudentSaved(Student student) => StudentSaved?.Invoke(student);

    public void RaiseUpdatedTake(ITakeInfo take) => UpdatedTake?.Invoke(take);

    // ----------------------------------------------------------------------
    // Internal execution
    // ----------------------------------------------------------------------

    /// <summary>
    /// Runs the work on the dedicated DB thread and waits for its result.
    /// </summary>
    private T ExecuteInternal<T>(
        Func<IDbContext, T> work,
        SessionFlushAction flushAction,
        IsolationLevel isolation
    )
    {
        // Filled on the DB thread and read only after Invoke returns, so the wait for completion
        // orders the two accesses.
        var queuedEvents = new List<Action>();
        T result = _taskFactory.Invoke(() =>
        {
            // The using declarations dispose in reverse order: ctx first, then tx, which commits
            // or rolls back, then session. So the commit happens as the lambda exits, before the
            // queued events run.
            using var session = new Castle.ActiveRecord.SessionScope(To(flushAction));
            using var tx = new Castle.ActiveRecord.TransactionScope(
                Castle.ActiveRecord.TransactionMode.New,
                isolation,
                Castle.ActiveRecord.OnDispose.Commit
            );

            using var ctx = new DbContext(this, _fileDeleteHelper, _fileStorageService);

            // This call sits outside the try, but SafeInvoke logs handler errors, so a faulty
            // WorkStarted handler cannot abort or roll back the work.
            RaiseWorkStarted();

            try
            {
                // If the work throws, its queued events are never collected, so no after-commit
                // events fire for a rolled-back transaction.
                var r = work(ctx);

                // Collect events while in transaction context
                queuedEvents.AddRange(ctx.GetQueuedEvents());

                return r;
            }
            catch (Exception e)
            {
                Log.Model.Warn(
                    $"Rolling back transaction on exception {e.GetExceptionMessageStack()}"
                );
                // VoteRollBack makes the tx dispose roll back instead of committing; the rethrow
                // then propagates out of the scheduled task.
                tx.VoteRollBack();
                throw;
            }
            finally
            {
                // WorkEnded fires on success and on failure, before the scopes are disposed and so
                // before the commit or rollback.
                RaiseWorkEnded();
            }
        });

        // Execute events AFTER transaction commits (no locks held)
        ExecuteQueuedEvents(queuedEvents);

        return result;
    }

    private async Task<T> ExecuteAsyncInternal<T>(
        Func<IDbContext, Task<T>> work,
        SessionFlushAction flushAction,
        IsolationLevel isolation
    )
    {
        var queuedEvents = new List<Action>();
        // StartNew with an async lambda yields Task<Task<T>>; Unwrap returns the inner task, so
        // the await covers the whole work, including its awaits, not just the part that runs
        // before its first await.
        T result = await _taskFactory.StartNew(async () =>
        {
            // The flush action is translated inside the task, so an unsupported value faults the
            // returned task on the DB thread rather than throwing at the call site.
            using var session = new Castle.ActiveRecord.SessionScope(To(flushAction));
            using var tx = new Castle.ActiveRecord.TransactionScope(
                Castle.ActiveRecord.TransactionMode.New,
                isolation,
                Castle.ActiveRecord.OnDispose.Commit
            );

            using var ctx = new DbContext(this, _fileDeleteHelper, _fileStorageService);

            RaiseWorkStarted();

            try
            {
                // Awaited inside the using scopes, so the session and transaction stay open until
                // the work's task completes.
                var r = await work(ctx);

                // Collect events while in transaction context
                queuedEvents.AddRange(ctx.GetQueuedEvents());

                return r;
            }
            catch (Exception e)
            {
                // Unlike the synchronous path, this log call also passes the exception object to
                // the logger.
                Log.Model.Warn(
                    e,
                    $"Rolling back transaction on exception {e.GetExceptionMessageStack()}"
                );
                tx.VoteRollBack();
                throw;
            }
            finally
            {
                RaiseWorkEnded();
            }
        }).Unwrap().ConfigureAwait(false);

        // Execute events AFTER transaction commits (no locks held)
        ExecuteQueuedEvents(queuedEvents);

        // Because of ConfigureAwait(false), the queued events above and this return may not run on
        // the caller's context.
        return result;
    }

    /// <summary>
    /// Runs events in list order and wraps each one on its own, so one failure is logged and the
    /// rest still run; an empty list does nothing.
    /// </summary>
    private void ExecuteQueuedEvents(IEnumerable<Action> events)
    {
        foreach (var evt in events)
        {
            try
            {
                evt();
            }
            catch (Exception e)
            {
                // Log but continue - individual event failures shouldn't block others
                Log.Model.Error(e, $"Error executing queued event: {e.GetExceptionMessageStack()}");
            }
        }
    }

    // ----------------------------------------------------------------------
    // Translation helpers
    // ----------------------------------------------------------------------

    private static IsolationLevel To(SqliteTransactionLevel level) =>
        level switch
        {
            SqliteTransactionLevel.Default => IsolationLevel.Unspecified,
            SqliteTransactionLevel.ReadCommitted => IsolationLevel.ReadCommitted,
            _ => throw new NotImplementedException($"SqliteTransactionLevel: {level}"),
        };

    /// <summary>
    /// NoFlush maps to Never and AutoFlush maps to Auto; any other value throws
    /// NotImplementedException.
    /// </summary>
    private static ActiveRecordFlushAction To(SessionFlushAction flushAction) =>
        flushAction switch
        {
            SessionFlushAction.NoFlush => ActiveRecordFlushAction.Never,
            SessionFlushAction.AutoFlush => ActiveRecordFlushAction.Auto,
            _ => throw new NotImplementedException($"SessionFlushAction: {flushAction}"),
        };

    // ---------------- Event helpers ----------------------------------------

    private void RaiseWorkStarted() => SafeInvoke(WorkStarted, nameof(WorkStarted));

    private void RaiseWorkEnded() => SafeInvoke(WorkEnded, nameof(WorkEnded));

    /// <summary>
    /// A null delegate means no subscribers, so the method returns. Handler exceptions are logged
    /// and swallowed, and with a multicast delegate an exception stops the handlers that come after
    /// the one that failed.
    /// </summary>
    private static void SafeInvoke(Action? action, string eventName)
    {
        if (action == null)
            return;
        try
        {
            action();
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, $"Error in event handler {eventName}: {ex.GetExceptionMessageStack()}");
        }
    }
}
