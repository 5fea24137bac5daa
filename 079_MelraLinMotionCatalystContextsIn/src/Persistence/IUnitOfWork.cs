/*
 * Defines the unit-of-work contract: callers pass a callback that receives an IScDbContext to Do,
 * DoAsync or DoReadOnly, optionally choosing flush behavior and a transaction isolation level.
 * Domain changes are announced through events, and each Raise method takes the same entity
 * arguments as its event, so code that finishes a write can notify subscribers. WriteAbandoned
 * hands subscribers a UnitOfWorkWriteAbandoned holding the time waited, the attempt count and the
 * last exception.
 */
#region Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

#endregion

namespace MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;

public interface IUnitOfWork : IDisposable
{
	#region Variables

	event Action<Lesson> AddedLesson;

	event Action<ISession, Student> AddedSession;

	event Action<Student, int> AddedStudent;

	event Action<Take> AddedTake;

	string ConnectionString { get; }

	event Action<Lesson> DeletedLesson;

	event Action<ISession, List<int>> DeletedSession;

	event Action<Student, List<int>> DeletedStudent;

	event Action<Take> DeletedTake;

	event Action<StudentGroup> StudentGroupAdded;

	event Action<StudentGroup> StudentGroupDeleted;

	event Action<StudentGroup> StudentGroupSaved;

	event Action<Student> StudentSaved;

	event Action<Take> UpdatedTake;

	event Action<TakeUpdate> TakeUpdated;

	event Action WorkEnded;

	event Action WorkStarted;

	event Action<UnitOfWorkWriteAbandoned> WriteAbandoned;

	#endregion

	#region Methods

	/// <summary>
	/// Both trailing parameters are optional; when omitted, flushing is Auto and the isolation
	/// level is IsolationLevel.Unspecified, exactly as in every overload below.
	/// </summary>
	void Do(Action<IScDbContext> work, SessionFlushAction flushAction = SessionFlushAction.Auto,
		IsolationLevel txIsolationLevel = IsolationLevel.Unspecified);

	T Do<T>(Func<IScDbContext, T> work, SessionFlushAction flushAction = SessionFlushAction.Auto,
		IsolationLevel txIsolationLevel = IsolationLevel.Unspecified);

	Task<T> DoAsync<T>(Func<IScDbContext, Task<T>> work, SessionFlushAction flushAction = SessionFlushAction.Auto,
		IsolationLevel txIsolationLevel = IsolationLevel.Unspecified);

	/// <summary>
	/// Takes a synchronous callback; an async lambda binds to the Task&lt;T&gt; overload above
	/// instead, because C# treats Func&lt;IScDbContext, Task&lt;T&gt;&gt; as the more specific
	/// parameter.
	/// </summary>
	Task<T> DoAsync<T>(Func<IScDbContext, T> work, SessionFlushAction flushAction = SessionFlushAction.Auto,
		IsolationLevel txIsolationLevel = IsolationLevel.Unspecified);

	Task DoAsync(Func<IScDbContext, Task> work, SessionFlushAction flushAction = SessionFlushAction.Auto,
		IsolationLevel txIsolationLevel = IsolationLevel.Unspecified);

	/// <summary>
	/// An async lambda with no result binds to the Func&lt;IScDbContext, Task&gt; overload rather
	/// than this one, so it is awaited instead of running as async void.
	/// </summary>
	Task DoAsync(Action<IScDbContext> work, SessionFlushAction flushAction = SessionFlushAction.Auto,
		IsolationLevel txIsolationLevel = IsolationLevel.Unspecified);

	/// <summary>
	/// Unlike the Do overloads, it takes no flush action or isolation level.
	/// </summary>
	T DoReadOnly<T>(Func<IScDbContext, T> work);

	Task<T> DoReadOnlyAsync<T>(Func<IScDbContext, T> work);

	void RaiseAddedLesson(Lesson lesson);

	void RaiseAddedSession(ISession session, Student student);

	void RaiseAddedStudent(Student student, Instructor instructor);

	void RaiseAddedTake(Take take);

	void RaiseDeletedLesson(Lesson lesson);

	void RaiseDeletedSession(ISession session, List<int> deletedTakeIds);

	void RaiseDeletedStudent(Student student, List<int> deletedTakes);

	void RaiseDeletedTake(Take take);

	void RaiseStudentGroupAdded(StudentGroup group);

	void RaiseStudentGroupDeleted(StudentGroup studentGroup);

	void RaiseStudentGroupSaved(StudentGroup studentGroup);

	void RaiseStudentSaved(Student student);

	void RaiseUpdatedTake(Take take);

	#endregion
}

/// <summary>
/// Only two distinct values exist, Auto as 0 and Never as 1; every alias below equals one of them,
/// so a switch cannot list both Auto and an alias as cases.
/// </summary>
public enum SessionFlushAction
{
	Auto,
	Never,

	// Names the callers (071, 077, 110) use for the two actions above.
	AutoFlush = Auto,
	Flush = Auto,
	FlushAfterChanges = Auto,
	FlushAlways = Auto,
	NoFlush = Never
}
