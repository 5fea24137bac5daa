/*
 * Runs units of work against an IDbContext, synchronously or as tasks. Writable runs take a flush
 * mode and an isolation level, and read-only runs take only an isolation level. Change
 * notifications are events, each with a public Raise method, so code that mutates data through a
 * context is also able to announce the change to subscribers. The repository is IDisposable and
 * should be disposed by whoever owns it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Entities;

namespace TelnoRen.Model.Interfaces.Persistence.DB
{
	public interface IDbRepository : IDisposable
	{
		/// <summary>
		/// Most events have a matching Raise method. RaiseAddedStudent receives an Instructor,
		/// whereas AddedStudent handlers receive an int with the Student.
		/// </summary>
		event Action<Lesson> AddedLesson;
		event Action<IStudentOrGroupSession, Student> AddedSession;
		event Action<Student, int> AddedStudent;
		event Action<Take> AddedTake;
		event Action<Lesson> DeletedLesson;
		event Action<IStudentOrGroupSession, List<int>> DeletedSession;
		event Action<Student, List<int>> DeletedStudent;
		event Action<Take> DeletedTake;
		event Action<StudentGroup> StudentGroupAdded;
		event Action<StudentGroup> StudentGroupDeleted;
		event Action<StudentGroup> StudentGroupSaved;
		event Action<Student> StudentSaved;
		event Action<ITakeInfo> UpdatedTake;
		/// <summary>
		/// WorkStarted and WorkEnded carry no arguments and have no Raise method on this interface.
		/// </summary>
		event Action WorkEnded;
		event Action WorkStarted;

		/// <summary>
		/// The work delegate receives the context and must finish with it before Do returns. Flush
		/// mode defaults to Auto and isolation level to Unspecified.
		/// </summary>
		void Do(Action<IDbContext> work, SessionFlushAction flushAction = SessionFlushAction.Auto, SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.Unspecified);

		T Do<T>(Func<IDbContext, T> work, SessionFlushAction flushAction = SessionFlushAction.Auto, SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.Unspecified);

		/// <summary>
		/// An async lambda binds to this overload, whose Task result is awaited. A lambda returning
		/// a plain value binds to the Func&lt;IDbContext, T&gt; overload below.
		/// </summary>
		Task<T> DoAsync<T>(Func<IDbContext, Task<T>> work, SessionFlushAction flushAction = SessionFlushAction.Auto, SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.Unspecified);
#pragma warning disable CA2012
		Task<T> DoAsync<T>(Func<IDbContext, T> work, SessionFlushAction flushAction = SessionFlushAction.Auto, SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.Unspecified);
#pragma warning restore CA2012
		[Obsolete]
		Task DoAsync(Func<IDbContext, Task> work, SessionFlushAction flushAction = SessionFlushAction.Auto, SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.Unspecified);
		/// <summary>
		/// Non-generic async form for work that returns nothing. The Func&lt;IDbContext, Task&gt;
		/// overload above is marked Obsolete.
		/// </summary>
		Task DoAsync(Action<IDbContext> work, SessionFlushAction flushAction = SessionFlushAction.Auto, SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.Unspecified);



		/// <summary>
		/// Read-only runs take no flush mode and default to ReadCommitted isolation rather than
		/// Unspecified.
		/// </summary>
		T DoReadOnly<T>(Func<IDbContext, T> work, SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.ReadCommitted);

		Task<T> DoReadOnlyAsync<T>(Func<IDbContext, T> work, SqliteTransactionLevel txIsolationLevel = SqliteTransactionLevel.ReadCommitted);
		void RaiseAddedLesson(Lesson lesson);
		void RaiseAddedSession(IStudentOrGroupSession session, Student student);
		void RaiseAddedStudent(Student student, Instructor instructor);
		void RaiseAddedTake(Take take);
		void RaiseDeletedLesson(Lesson lesson);
		void RaiseDeletedSession(IStudentOrGroupSession session, List<int> deletedTakeIds);
		void RaiseDeletedStudent(Student student, List<int> deletedTakes);
		void RaiseDeletedTake(Take take);
		void RaiseStudentGroupAdded(StudentGroup group);
		void RaiseStudentGroupDeleted(StudentGroup studentGroup);
		void RaiseStudentGroupSaved(StudentGroup studentGroup);
		void RaiseStudentSaved(Student student);
		void RaiseUpdatedTake(ITakeInfo take);
	}
}
