/*
 * Persists and links instructors, students, student groups, sessions, group sessions, takes and
 * clubs through Castle ActiveRecord, and raises before/after events so other parts of the program
 * can react. Init must run first: it keeps a session scope open, records the calling thread's WPF
 * dispatcher and seeds clubs from an embedded XML resource. After that, most public methods first
 * marshal themselves onto that dispatcher (Invoke waits, BeginInvoke does not). They then take the
 * shared SyncRoot lock and do their writes inside an ActiveRecord TransactionScope. Many methods
 * call each other while holding the lock, which works because Monitor locks are re-entrant on the
 * same thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Xml;
using Castle.ActiveRecord;
using Castle.ActiveRecord.Queries;
using NHibernate.Criterion;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.Persistence.DB.Interop;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using System.Windows.Threading;
using System.Runtime.Remoting.Contexts;
using System.Threading;
using File = System.IO.File;
using Path = System.IO.Path;
using Session = TelnoRen.Model.Persistence.DB.Entities.Session;
using Instructor = TelnoRen.Model.Persistence.DB.Entities.Instructor;

namespace TelnoRen.Model.Persistence.DB
{
    /// <summary>
    /// Until Init has run, _owner is null, so every marshal check fails and each method runs
    /// directly on whatever thread calls it.
    /// </summary>
    public class TelnoRenRepository
    {
        #region Private Members

        /// <summary>
        /// LoadClubs reads the embedded resource named "Resources." + this file name.
        /// </summary>
        private const string ClubsFilename = "DefaultClubs.xml";

        /// <summary>
        /// Held around the database work of most methods here, so only one of them touches the
        /// ActiveRecord objects at a time. Init locks on the instance instead, and several read
        /// methods take no lock at all.
        /// </summary>
        private readonly object SyncRoot = new object();

        private readonly Stopwatch _watch = new Stopwatch();

        /// <summary>
        /// Set only after clubs have loaded; a second Init call throws instead of replacing the
        /// scope and dispatcher.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Dispatcher of the thread that called Init. Dispatcher.FromThread returns null for a
        /// thread that has no dispatcher, and in that case nothing is ever marshaled.
        /// </summary>
        private Dispatcher _owner;
        /// <summary>
        /// Scope opened or supplied in Init and kept for the repository's lifetime; a scope created
        /// here uses FlushAction.Never, so writes go through explicit TransactionScope blocks.
        /// </summary>
        private ISessionScope _sessionScope;
        private Context _context;
        private Thread _thread;
        #endregion

        #region Public Members

        /// <summary>
        /// Runs SQLiteLoader.Initialize for each constructed repository, before Init opens any
        /// session scope.
        /// </summary>
        public TelnoRenRepository()
        {
            SQLiteLoader.Initialize();
        }

        /// <summary>
        /// Call once, on the thread whose dispatcher should own all later database work. Clubs are
        /// seeded before _initialized is set and before RepositoryInitialized fires, so handlers of
        /// that event can already query clubs.
        /// </summary>
        public void Init(SessionScope sessionScope)
        {
            lock (this)
            {
                // A repeated call fails here, before the session scope or owner thread can change.
                if (_initialized)
                    throw new Exception("TelnoRenRepository already initialized");

                // A caller-supplied scope is used as is; with null a new scope is created that
                // does not flush on its own.
                _sessionScope = sessionScope ?? new SessionScope(FlushAction.Never);
                _context = Thread.CurrentContext;
                _thread = Thread.CurrentThread;
                // The owner is found from the thread captured just above, so whichever thread
                // calls Init becomes the one all marshaled calls run on.
                _owner = Dispatcher.FromThread(_thread);

                // Runs inline: _owner now belongs to this thread, so LoadClubs' CheckAccess
                // succeeds and it does not queue itself.
                LoadClubs();

                _initialized = true;

                // Raised inside the lock on this instance, after _initialized is true.
                if (RepositoryInitialized != null)
                    RepositoryInitialized();
            }
        }

        /// <summary>
        /// Asked by DeleteSession when removing a take leaves a session or group session with no
        /// takes. That session is deleted only if a handler is attached and returns true. With
        /// several handlers, only the last one's return value is used, as for any multicast Func.
        /// </summary>
        public event Func<ISession, bool> ShouldDeleteEmptySession;

        /// <summary>
        /// Raised by AddTakeToSession only after its transaction block finishes without an
        /// exception.
        /// </summary>
        public event Action<ITake, ISession> AddedTake;

        /// <summary>
        /// Raised by AddTakeToSession before the default club is filled in and before the take
        /// joins the session.
        /// </summary>
        public event Action<ITake, ISession> AddingTake;

        /// <summary>
        /// Raised by SaveStudent inside its transaction, after the student has been saved.
        /// </summary>
        public event Action<IStudent> StudentSaved;

        /// <summary>
        /// Raised by SaveStudentGroup inside its transaction, right after the group is saved.
        /// </summary>
        public event Action<IStudentGroup> StudentGroupSaved;

        /// <summary>
        /// Raised by AddStudentToInstructor after the lock is released, even when the save failed
        /// and was only logged.
        /// </summary>
        public event Action<IStudent, IInstructor> AddedStudent;

        /// <summary>
        /// Raised by AddStudentToInstructor before the lock, with the results of the casts to
        /// Student and Instructor, which may be null.
        /// </summary>
        public event Action<IStudent, IInstructor> AddingStudent;

        /// <summary>
        /// Raised by AddSessionToStudent after the lock, whether or not the link was saved.
        /// </summary>
        public event Action<ISession, IStudent> AddedSession;
        /// <summary>
        /// Raised by AddSessionToStudent before the lock, with the cast results, which may be null.
        /// </summary>
        public event Action<ISession, IStudent> AddingSession;
        /// <summary>
        /// Raised by DeleteTakes and DeleteTakeFromSession after the take's Delete call.
        /// </summary>
        public event Action<ITake> DeletedTake;
        /// <summary>
        /// Raised by DeleteTakes after its casts succeed, and by DeleteTakeFromSession before the
        /// lock.
        /// </summary>
        public event Action<ITake> DeletingTake;
        /// <summary>
        /// Raised by AddStudentsToGroupForInstructor and AddGroupToInstructor once the group is
        /// linked.
        /// </summary>
        public event Action<IStudentGroup> StudentGroupAdded;
        /// <summary>
        /// Raised by DeleteGroupFromInstructor after its transaction, unless a failure threw first.
        /// </summary>
        public event Action<IStudentGroup> StudentGroupDeleted;
        /// <summary>
        /// Carries the ids of the takes that DeleteSession unlinked from the session.
        /// </summary>
        public event Action<ISession, List<int>> DeletedSession;
        /// <summary>
        /// Raised by DeleteSession before the lock, even when the session argument is null.
        /// </summary>
        public event Action<ISession> DeletingSession;

        /// <summary>
        /// Carries the ids of the student's takes, collected before anything is deleted.
        /// </summary>
        public event Action<IStudent, List<int>> DeletedStudent;
        /// <summary>
        /// Raised by DeleteStudent and DeleteStudentFromInstructor before the lock, with the cast
        /// result, which may be null.
        /// </summary>
        public event Action<IStudent> DeletingStudent;

        /// <summary>
        /// Raised by DeleteClub after the lock, even when the delete failed and was only logged.
        /// </summary>
        public event Action<IClub> DeletedClub;
        /// <summary>
        /// Raised by DeleteClub before the club is cast or deleted.
        /// </summary>
        public event Action<IClub> DeletingClub;

        /// <summary>
        /// Raised by AddNewClubToTake after the new club is assigned to the take in memory.
        /// </summary>
        public event Action<ITake, IClub> AddedClub;

        /// <summary>
        /// TelnoRenRepository initialized
        /// </summary>
        public event Action RepositoryInitialized;

        /// <summary>
        ///  Allows Update or Delete database operations to be attempted on a background thread.
        /// </summary>
        public void PerformAsyncAction( Action func)
        {
            
            // On any thread other than the owner's, the work is queued with BeginInvoke and the
            // call returns at once, so the caller never waits for the action or sees whether it
            // failed.
            if (_owner != null && !_owner.CheckAccess())
            {
                // BeginInvoke since this function can be called from any thread and we need to do an update (so should not ever block)
                _owner.BeginInvoke(   new Action<Action>(PerformAsyncAction), new object[] { func });
                // The queued call comes back through this same method on the owner thread and
                // takes the branch below.
                return;
            }
            // On the owner thread, func runs under the shared lock inside a transaction; any
            // exception it throws is logged and not rethrown.
            lock (SyncRoot)
            {
                try
                {
                    using (new TransactionScope())
                    {
                        func();
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("TelnoRenRepository.PerformAsyncAction failed\n" + ex);
                }
            }
        }


        /// <summary>
        /// Marshals with Invoke, so a background caller blocks until the owner thread has finished.
        /// Nothing happens if take is not a Take, if session is not a GroupSession, or if the group
        /// session already holds the take. No events are raised, and failures are logged, not
        /// thrown.
        /// </summary>
        public void AddTakeToGroupSession(ISession session, ITake take)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                // Runs the same method again on the owner thread; the original call then simply
                // returns.
                _owner.Invoke(new Action<ISession, ITake>(AddTakeToGroupSession), new object[] { session, take });
                return;
            }

            // The casts below return null for other implementations; each null makes the method
            // return without writing anything.
            GroupSession groupSession;
            Take theTake;

            lock (SyncRoot)
            {
                groupSession = session as GroupSession;
                theTake = take as Take;

                // Every failure from here on, including one from GetDefaultClub, is caught and
                // logged.
                try
                {
                    if (theTake == null)
                        return;

                    // club can be null when importing files
                    if (theTake.Club == null)
                        theTake.Club = GetDefaultClub();

                    using (new TransactionScope())
                    {
                        // This check sits inside the using block, so returning here still disposes
                        // the transaction scope.
                        if (groupSession == null) return;
                        // Contains is checked on the interface reference, so adding the same take
                        // a second time does nothing.
                        if (groupSession.Takes.Contains(take)) return;
                        groupSession.Takes.Add(take);
                        // The link is set on both sides and both entities are saved, so the group
                        // session's take list and the take's GroupSession reference agree.
                        theTake.GroupSession = groupSession;
                        groupSession.Save();
                        theTake.Save();
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("Unable to add take to groupsession\n" + ex);
                }
            }
        }

        /// <summary>
        /// Only saves a take that is a concrete Take; any other ITake is silently ignored.
        /// </summary>
        public void SaveTake(ITake take)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.Invoke(new Action<ITake>(SaveTake), new object[] { take });
                return;
            }

            Take theTake;

            // this method updates an existing take
            lock (SyncRoot)
            {
                // With no try/catch here, an exception from Save reaches the caller; when the call
                // was marshaled, Dispatcher.Invoke rethrows it on the calling thread.
                theTake = take as Take;

                if (theTake == null)
                    return;

                using (new TransactionScope())
                {
                    Log.Model.Debug("TelnoRenRepository.SaveTake(): Saving take.");
                    theTake.Save();
                }
            }
        }

        /// <summary>
        /// Replaces the take's club and saves the take. The assignment goes through the interface,
        /// and the save uses a hard cast to Take.
        /// </summary>
        public void ChangeClubInTake(ITake take, IClub club)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.Invoke(new Action<ITake, IClub>(ChangeClubInTake), new object[] { take, club });
                return;
            }

            // This method takes no SyncRoot lock and catches nothing, so a failing cast or save
            // reaches the caller.
            using (new TransactionScope())
            {
                // persist children
                take.Club = club;
                // Throws InvalidCastException for an ITake that is not a Take; by then the club
                // has already been assigned in memory.
                var theTake = (Take)take;

                theTake.Save();
            }
        }

        /// <summary>
        /// Adds every given student to the group. If an Instructor is given, that instructor
        /// becomes the group's owner and the group is added to its Groups list. StudentGroupAdded
        /// fires only when the whole transaction block finishes without an exception, because
        /// nothing here is caught.
        /// </summary>
        public void AddStudentsToGroupForInstructor(IInstructor instructor, List<IStudent> students, IStudentGroup studentGroup)

        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.Invoke(new Action<IInstructor, List<IStudent>, IStudentGroup>(AddStudentsToGroupForInstructor), new object[] { instructor, students, studentGroup });
                return;
            }
            // If instructor is not an Instructor, the cast gives null and the group's owner is
            // left unchanged.
            var theInstructor = instructor as Instructor;
            // The group must be a StudentGroup: a null cast result throws as soon as a student is
            // added or an owner is set.
            var theStudentGroup = studentGroup as StudentGroup;

            lock (SyncRoot)
            {
                using (new TransactionScope())
                {
                    // Students are added without a Contains check, unlike the instructor's group
                    // list below.
                    foreach (var student in students)
                    {
                        theStudentGroup.Students.Add(student);
                    }

                    if (theInstructor != null)
                    {
                        theStudentGroup.Instructor = theInstructor;

                        // The group is saved only when it is newly linked to the instructor; in
                        // every non-null case the instructor itself is saved afterwards.
                        if (!theInstructor.Groups.Contains(theStudentGroup))
                        {
                            theInstructor.Groups.Add(theStudentGroup);
                            theStudentGroup.Save();
                        }
                        theInstructor.Save();
                    }
                }

                // Raised after the transaction block has been disposed but still inside the lock.
                if (StudentGroupAdded != null)
                    StudentGroupAdded(theStudentGroup);
            }


        }

        /// <summary>
        /// Attaches a take to an individual session. Both arguments must be concrete types, and the
        /// check for that throws outside any try. A take already present is logged and skipped
        /// without raising any events.
        /// </summary>
        public void AddTakeToSession(ISession session, ITake take)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                // Blocking Invoke: the caller resumes only after the take has been attached, or
                // the attempt logged, on the owner thread.
                _owner.Invoke(new Action<ISession, ITake>(AddTakeToSession), new object[] { session, take });
                return;
            }

            // Both casts are done before the lock; the sanity check below turns a failed cast into
            // an exception.
            Session theSession = session as Session;
            Take theTake = take as Take;

            lock (SyncRoot)
            {
                // sanity check!
                if (theSession == null || theTake == null)
                    throw new ArgumentNullException(session == null ? "session" : (take == null ? "take" : " "));

                // Contains uses the interface reference, so the same take object cannot be added
                // twice to one session.
                if (theSession.Takes.Contains(take))
                {
                    Log.Model.Error("Session already contains take!");
                    return;
                }

                // Handlers run under the lock, before the default club is filled in, so they still
                // see a null Club on imported takes.
                if (AddingTake != null)
                    AddingTake(take, session);


                // club can be null when importing files
                if (theTake.Club == null)
                    theTake.Club = GetDefaultClub();

                // if we got here without exceptions, all is good!, so add to collection		
                try
                {
                    // Only the in-memory collection and the take's Session back reference are
                    // changed inside this transaction; neither entity is saved explicitly here.
                    using (new TransactionScope())
                    {
                        theSession.Takes.Add(take);
                        theTake.Session = theSession;
                    }

                    // Success!  Let everyone know this nice video was added to session!
                    if (AddedTake != null)
                        AddedTake(take, session);
                }
                catch (Exception ex)
                {
                    // A failure here is logged and AddedTake is not raised, but AddingTake has
                    // already fired.
                    Log.Model.Error("Unable to add take to session\n " + ex);
                }
            }
        }

        /// <summary>
        /// Deletes the student and unlinks it from the given instructor. It checks ownership first:
        /// a student that already belongs to a different instructor makes it throw, which is caught
        /// and logged. The student's sessions and takes are not removed here, unlike DeleteStudent.
        /// </summary>
        public void DeleteStudentFromInstructor(IInstructor i, IStudent s)
        {
            // Created before the marshal check, so a marshaled call fills its own list on the
            // owner thread and this one is dropped.
            var ids = new List<int>();

            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.Invoke(new Action<IInstructor, IStudent>(DeleteStudentFromInstructor), new object[] { i, s });
                return;
            }
            var instructor = i as Instructor;
            var student = s as Student;

            // Raised before the lock and before any check, so handlers are told about a deletion
            // that may not happen.
            if (DeletingStudent != null)
                DeletingStudent(student);

            lock (SyncRoot)
            {
                try
                {
                    using (new TransactionScope())
                    {
                        // If either cast failed, the transaction opens and closes without changes
                        // and both events still fire.
                        if (student != null && instructor != null)
                        {
                            // Ids are collected first; for example, takes with ids 4 and 9 give
                            // ids = [4, 9]. The list is passed to DeletedStudent even if the
                            // ownership check below throws.
                            if (student.Takes != null)
                            {
                                for (var j = 0; j < student.Takes.Length; j++)
                                {
                                    var take = student.Takes[j];
                                    ids.Add(take.id);
                                }
                            }


                            // A student with no instructor passes this check, so it can be deleted
                            // through any instructor.
                            if (student.Instructor != null && instructor != student.Instructor)
                                throw new Exception("Students instructor is not same as instructor parameter");

                            // The instructor is saved only when the student was actually in its
                            // list.
                            if (instructor.Students.Contains(student))
                            {
                                instructor.Students.Remove(student);
                                instructor.Save();
                            }
                            // The student is deleted even if it was not in the instructor's
                            // Students list.
                            student.Delete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("Unable to delete student from instructor\n" + ex);
                }
            }

            // Raised after the lock whether or not the delete succeeded; student may be null if
            // the cast failed.
            if (DeletedStudent != null)
                DeletedStudent(student, ids);
        }

        /// <summary>
        /// Links a student group and an instructor in both directions and saves both. A group
        /// already owned by another instructor makes it throw, and that exception is caught, logged
        /// and keeps StudentGroupAdded from firing.
        /// </summary>
        public void AddGroupToInstructor(IInstructor i, IStudentGroup sg)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.Invoke(new Action<IInstructor, IStudentGroup>(AddGroupToInstructor), new object[] { i, sg });
                return;
            }
            var instructor = i as Instructor;
            var studentGroup = sg as StudentGroup;

            lock (SyncRoot)
            {
                try
                {
                    using (new TransactionScope())
                    {
                        // With a failed cast nothing is written, yet StudentGroupAdded below still
                        // fires, possibly with null.
                        if (studentGroup != null && instructor != null)
                        {
                            if (studentGroup.Instructor != null && instructor != studentGroup.Instructor)
                                throw new Exception("Students instructor is not same as instructor parameter");
                            // The Contains check keeps the group from appearing twice in the
                            // instructor's Groups list when the method is called again.
                            if (!instructor.Groups.Contains(studentGroup))
                            {
                                instructor.Groups.Add(sg);
                            }
                            // Setting Instructor each time means a group that had no owner is
                            // adopted by this instructor.
                            studentGroup.Instructor = instructor;
                            studentGroup.Save();
                            instructor.Save();
                        }
                    }

                    if (StudentGroupAdded != null)
                        StudentGroupAdded(studentGroup);
                }
                catch (Exception ex)
                {
                    Log.Model.Error("Unable to add group to instructor\n" + ex);
                }
            }
        }

        /// <summary>
        /// Removes a group from its instructor and deletes the group and all of its group sessions.
        /// The takes in those sessions are only unlinked, never deleted. Every failure, including
        /// the ownership check, is logged and not rethrown.
        /// </summary>
        public void DeleteGroupFromInstructor(IInstructor i, IStudentGroup sg)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                // Invoke waits, so the caller resumes only after the group is gone or the failure
                // logged.
                _owner.Invoke(new Action<IInstructor, IStudentGroup>(DeleteGroupFromInstructor), new object[] { i, sg });
                return;
            }
            var instructor = i as Instructor;
            var studentGroup = sg as StudentGroup;

            lock (SyncRoot)
            {
                try
                {
                    if (studentGroup != null)
                    {
                        // This compares references. A group with no instructor fails this check
                        // when i is non-null. When both are null the check passes, nothing inside
                        // the transaction runs, and StudentGroupDeleted still fires.
                        if (studentGroup.Instructor != i)
                        {
                            throw new ArgumentException("StudentGroup does not belong to Instructor");
                        }

                        using (new TransactionScope())
                        {
                            if (instructor != null)
                            {
                                if (studentGroup.Instructor != null && instructor != studentGroup.Instructor)
                                    throw new Exception("Students instructor is not same as instructor parameter");

                                if (instructor.Groups.Contains(studentGroup))
                                {
                                    instructor.Groups.Remove(sg);
                                }
                                // The group's owner is cleared before its sessions are torn down,
                                // and the instructor is saved only after the group is deleted.
                                studentGroup.Instructor = null;

                                // The loop enumerates Sessions while it is still intact; the
                                // collection is cleared only after the loop, because removing
                                // entries during a foreach would break the enumerator.
                                foreach (GroupSession groupSession in studentGroup.Sessions)
                                {
                                    groupSession.StudentGroup = null;

                                    // Each take keeps its own row and loses only its GroupSession
                                    // reference.
                                    foreach (Take take in groupSession.Takes)
                                    {
                                        take.GroupSession = null;
                                    }

                                    // The take list is cleared before the group session is
                                    // deleted, so the deleted row is no longer tied to any take.
                                    groupSession.Takes.Clear();
                                    groupSession.Delete();
                                }

                                // Both collections are emptied before the group itself is deleted.
                                studentGroup.Sessions.Clear();
                                studentGroup.Students.Clear();

                                studentGroup.Delete();
                                instructor.Save();

                            }
                        }

                        // Raised inside the try, so an exception thrown earlier skips it.
                        if (StudentGroupDeleted != null)
                            StudentGroupDeleted(studentGroup);
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("Unable to delete group from instructor\n" + ex);
                }
            }
        }

        /// <summary>
        /// Links a student to an instructor in both directions and saves the instructor, then the
        /// student. SaveTakeToStudentOrDeleteIfAlreadyExists uses this for students met for the
        /// first time during an import.
        /// </summary>
        public void AddStudentToInstructor(IInstructor i, IStudent s)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.Invoke(new Action<IInstructor, IStudent>(AddStudentToInstructor), new object[] { i, s });
                return;
            }
            var instructor = i as Instructor;
            var student = s as Student;

            // Raised before the lock with the cast results, so handlers may receive null for
            // either argument.
            if (AddingStudent != null)
                AddingStudent(student, instructor);

            lock (SyncRoot)
            {
                try
                {
                    using (new TransactionScope())
                    {
                        if (student != null && instructor != null)
                        {
                            // A student already owned by a different instructor is rejected; the
                            // exception is caught and logged below, but AddedStudent still fires.
                            if (student.Instructor != null && instructor != student.Instructor)
                                throw new Exception("Students instructor is not same as instructor parameter");

                            // The Contains check stops a repeated call from adding the student to
                            // the list twice.
                            if (!instructor.Students.Contains(student))
                            {
                                instructor.Students.Add(student);
                            }
                            student.Instructor = instructor;
                            instructor.Save();
                            student.Save();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("Unable to add student to instructor\n" + ex);
                }
            }

            if (AddedStudent != null)
                AddedStudent(student, instructor);
        }

        /// <summary>
        /// Saves the student's instructor, then the student itself. s.Instructor must be non-null,
        /// because it is dereferenced before anything else and only the catch below handles the
        /// resulting exception.
        /// </summary>
        public void SaveStudent(IStudent s)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.Invoke(new Action<IStudent>(SaveStudent), new object[] { s });
                return;
            }
            var student = s as Student;

            lock (SyncRoot)
            {
                try
                {
                    using (new TransactionScope())
                    {
                        // Index is taken before the instructor is saved, and the same object is
                        // written back to that slot afterwards. If the student is not in the list,
                        // IndexOf gives -1, the write throws, and the student itself is not saved.
                        int i = s.Instructor.Students.IndexOf(s);
                        ((Instructor)s.Instructor).Save();
                        s.Instructor.Students[i] = s;

                        // An IStudent that is not a Student still has its instructor saved, but
                        // nothing is saved for the student.
                        if( student != null )
                            student.Save();

                        // Handlers run inside the transaction, under the lock, before the scope is
                        // disposed.
                        if (StudentSaved != null)
                            StudentSaved(s);
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("Unable to add student to instructor\n" + ex);
                }
            }
        }

        /// <summary>
        /// Saves a student group. Marshals with BeginInvoke, so a background caller returns before
        /// the save happens and never learns whether it failed.
        /// </summary>
        public void SaveStudentGroup(IStudentGroup s)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.BeginInvoke(new Action<IStudentGroup>(SaveStudentGroup), new object[] { s });
                return;
            }
            // If the cast fails, Save below throws NullReferenceException, which is caught and
            // logged.
            var theStudentGroup = s as StudentGroup;

            lock (SyncRoot)
            {
                try
                {
                    using (new TransactionScope())
                    {
                        theStudentGroup.Save();

                        if (StudentGroupSaved != null)
                            StudentGroupSaved(theStudentGroup);
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("Unable to add student to instructor\n" + ex);
                }
            }
        }

        /// <summary>
        /// Links a session to a student in both directions and saves both. BeginInvoke means
        /// background callers do not wait, and then both events fire later on the owner thread.
        /// CreateSessionForStudent, SaveTakeToStudentOrDeleteIfAlreadyExists and
        /// SaveVideoToDatabase all call it from the owner thread, so it runs inline there.
        /// </summary>
        public void AddSessionToStudent(IStudent stud, ISession sess)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.BeginInvoke(new Action<IStudent, ISession>(AddSessionToStudent), new object[] { stud, sess });
                return;
            }
            var student = stud as Student;
            var session = sess as Session;

            if (AddingSession != null)
                AddingSession(session, student);

            lock (SyncRoot)
            {
                try
                {
                    using (new TransactionScope())
                    {
                        // A failed cast skips the write, but both events are still raised.
                        if (student != null && session != null)
                        {
                            // A session already owned by another student is rejected; a session
                            // with no student is adopted.
                            if (session.Student != null && student != session.Student)
                                throw new Exception("Sessions student is not same as student parameter");

                            // The Contains check keeps a repeated call from listing the session
                            // twice.
                            if (!student.Sessions.Contains(session))
                            {
                                student.Sessions.Add(session);
                            }

                            session.Student = student;
                            student.Save();
                            session.Save();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("Unable to add session to student" + ex);
                }
            }

            if (AddedSession != null)
                AddedSession(session, student);
        }

        /// <summary>
        /// Delete student and all sessions and takes.
        /// </summary>
        public void DeleteStudent(IStudent stud)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                // Synchronous Invoke: the caller waits for the whole delete to finish on the owner
                // thread.
                _owner.Invoke(new Action<IStudent>(DeleteStudent), new object[] { stud });
                return;
            }

            // Filled inside the transaction and handed to DeletedStudent.
            var ids = new List<int>();

            // since the deletion of student deletes all session and takes too, gather ids for callback
            var student = stud as Student;

            // Raised before the lock, even if the cast below failed and nothing is deleted.
            if (DeletingStudent != null)
                DeletingStudent(student);

            lock (SyncRoot)
            {
                try
                {
                    using (new TransactionScope())
                    {
                        // A student without an Instructor skips the cascade below, so only the
                        // student row is deleted and its sessions and takes are left in place.
                        if (student != null)
                        {
                            if (student.Takes != null)
                            {
                                // Takes is read as an array; the ids are copied before any take is
                                // deleted so handlers still receive them.
                                for (var i = 0; i < student.Takes.Length; i++)
                                {
                                    var take = student.Takes[i];
                                    ids.Add(take.id);
                                }
                            }

                            var instructor = student.Instructor as Instructor;
                            if (instructor != null)
                            {

                                // Unlike DeleteStudentFromInstructor, no ownership check is made;
                                // the student is simply dropped from its own instructor's list.
                                instructor.Students.Remove(stud);

                                // Every group of the instructor is scanned, and only the groups
                                // that contained the student are saved.
                                foreach (StudentGroup group in instructor.Groups)
                                {
                                    if (group.Students.Contains(stud))
                                    {
                                        group.Students.Remove(stud);
                                        group.Save();
                                    }
                                }

                                // Each take of each session is unlinked from any group session and
                                // then deleted. Group sessions emptied this way are kept, and
                                // ShouldDeleteEmptySession is not consulted.
                                foreach (Session session in student.Sessions)
                                {
                                    // Enumeration is safe here because the loop changes only the
                                    // take's references and deletes the take; session.Takes itself
                                    // is cleared after the loop.
                                    foreach (Take take in session.Takes)
                                    {
                                        if (take.GroupSession != null)
                                            take.GroupSession.Takes.Remove(take);
                                        take.GroupSession = null;
                                        take.Session = null;
                                        take.Delete();
                                    }

                                    // The take list is emptied before the session row is deleted.
                                    session.Takes.Clear();
                                    session.Delete();
                                }
                            }

                            student.Delete();
                        }
                    }

                    // Raised inside the try, so a failure during deletion logs an error and
                    // suppresses this event.
                    if (DeletedStudent != null)
                        DeletedStudent(student, ids);
                }
                catch (Exception ex)
                {
                    Log.Model.Error("Unable to delete student\n" + ex);
                }
            }
        }

        /// <summary>
        /// Deletes a club. Both club events fire whatever the outcome, and a failure is only
        /// logged. Takes that reference the club are not touched here.
        /// </summary>
        public void DeleteClub(IClub club)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.Invoke(new Action<IClub>(DeleteClub), new object[] { club });
                return;
            }

            if (DeletingClub != null)
                DeletingClub(club);

            var theClub = club as Club;

            lock (SyncRoot)
            {
                try
                {
                    using (new TransactionScope())
                    {
                        // A null cast result leaves the transaction empty.
                        if (theClub != null) theClub.Delete();
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("TelnoRenRepository.DeleteClub failed\n" + ex);
                }
            }

            if (DeletedClub != null)
                DeletedClub(club);
        }

        /// <summary>
        /// Deletes an individual session or a group session and detaches its takes; the takes
        /// themselves are never deleted here. Emptied sessions on the other side of a take are
        /// deleted only when ShouldDeleteEmptySession agrees. DeletedSession receives the ids of
        /// the detached takes.
        /// </summary>
        public void DeleteSession(ISession session)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.Invoke(new Action<ISession>(DeleteSession), new object[] { session });
                return;
            }

            // The takes are copied first because the loop below removes them from
            // take.Session.Takes, which for an individual session is the list being enumerated.
            var theTakes = new List<ITake>();
            var ids = new List<int>();

            if (DeletingSession != null)
                DeletingSession(session);

            lock (SyncRoot)
            {
                try
                {
                    using (new TransactionScope())
                    {
                        if (session != null)
                        {
                            // Only takes that still have an individual session are collected. For
                            // a group session, a take that lives only in the group session is
                            // neither counted nor unlinked.
                            foreach (Take take in session.Takes)
                                if (take.Session != null)
                                    theTakes.Add(take);


                            // For example, deleting an individual session S that holds takes 3 and
                            // 5, where take 3 is also in group session G, gives ids = [3, 5]. Take
                            // 3 leaves G, but G is not considered for deletion because S is of
                            // type Individual.
                            foreach (Take take in theTakes)
                            {
                                ids.Add(take.id);

                                if (take.GroupSession != null)
                                {
                                    take.GroupSession.Takes.Remove(take);

                                    // A group session emptied this way is deleted only when the
                                    // session being deleted is itself of type Group and the
                                    // callback returns true. It is then removed from its student
                                    // group, which is saved.
                                    if (session.Type == SessionType.Group)
                                    {
                                        if (take.GroupSession.Takes.Count == 0 &&
                                            ShouldDeleteEmptySession != null &&
                                            ShouldDeleteEmptySession(take.GroupSession))
                                        {
                                            var gs = (GroupSession) take.GroupSession;
                                            gs.Delete();
                                            var sg = gs.StudentGroup as StudentGroup;
                                            if (sg != null)
                                            {
                                                sg.Sessions.Remove(gs);
                                                sg.Save();
                                            }
                                        }
                                    }
                                }

                                // Only for an individual session is the take removed from its
                                // session list, and that session is then checked for emptiness.
                                if (take.Session != null && session.Type == SessionType.Individual)
                                {
                                    take.Session.Takes.Remove(take);

                                    if (session.Type == SessionType.Individual)
                                    {
                                        var s = (Session) take.Session;
                                        if (s.Takes.Count == 0 &&
                                            ShouldDeleteEmptySession != null && ShouldDeleteEmptySession(s))
                                        {
                                            s.Delete();

                                            var student = s.Student as Student;
                                            if (student != null)
                                            {
                                                student.Sessions.Remove(s);
                                                student.Save();
                                            }
                                        }
                                    }
   
                                }
                            }

                            // GroupSession is tested first; a group session is detached from its
                            // student group, and any other Session from its student, before its
                            // own row is deleted.
                            if (session is GroupSession)
                            {
                                // Delete orphaned sessions from student group 

                                var studentGroup = session.StudentGroup as StudentGroup;
                                if (studentGroup != null)
                                {
                                    studentGroup.Sessions.Remove(session);
                                    studentGroup.Save();
                                }

                                ((GroupSession)session).Delete();
                            }
                            else if (session is Session)
                            {
                                // Delete orphaned sessions from students 

                                var student = session.Student as Student;
                                // The student's Sessions list loses the session and is saved
                                // before the session itself is deleted.
                                if (student != null)
                                {
                                    student.Sessions.Remove(session);
                                    student.Save();
                                }
                                ((Session)session).Delete();

                            }
                        }
                    }

                    // Raised inside the try, so an exception thrown during deletion suppresses it.
                    if (DeletedSession != null)
                        DeletedSession(session, ids);
                }
                catch (Exception ex)
                {
                    Log.Model.Error("TelnoRenRepository.DeleteSession failed\n" + ex);
                }
            }

        }

        /// <summary>
        /// Creates a group session and links it to the group. Invoke lets a background caller block
        /// and receive the new object.
        /// </summary>
        public ISession CreateSessionForGroup(IStudentGroup studentGroup)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                return (ISession) _owner.Invoke(new Func<IStudentGroup, ISession>(CreateSessionForGroup), new object[] {studentGroup});
            }

            GroupSession session;

            lock (SyncRoot)
            {
                // CreateAndFlush writes the new row at once, so the group session already has a
                // stored identity when AddSessionToGroup links it.
                using (new TransactionScope())
                {
                    session = new GroupSession();
                    session.CreateAndFlush();
                }
                // Linking errors are logged inside AddSessionToGroup, and the created session is
                // returned unlinked. Errors in creation are not caught and reach the caller.
                AddSessionToGroup(studentGroup, session);
            }

            return session;
        }

        /// <summary>
        /// Only CreateSessionForGroup calls this, and it already runs on the owner thread, so the
        /// marshal branch is not taken on that path.
        /// </summary>
        private void AddSessionToGroup(IStudentGroup studentGroup, ISession groupSession)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.BeginInvoke(new Action<IStudent, ISession>(AddSessionToStudent), new object[] { studentGroup, groupSession });
                return;
            }
            var theStudentGroup = studentGroup as StudentGroup;
            var session = groupSession as GroupSession;

            lock (SyncRoot)
            {
                try
                {
                    using (new TransactionScope())
                    {
                        // If either cast fails, nothing is written and no error is logged.
                        if (theStudentGroup != null && session != null)
                        {
                            session.StudentGroup = studentGroup;
                            // The session's group is set on every call, but it is added to the
                            // group's Sessions list only once.
                            if (!theStudentGroup.Sessions.Contains(session))
                            {
                                theStudentGroup.Sessions.Add(session);
                            }

                            theStudentGroup.Save();
                            session.Save();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("Unable to add session to student" + ex);
                }
            }
        }

        /// <summary>
        /// Creates an individual session, links it to the student through AddSessionToStudent and
        /// returns it. The caller gets the session even if linking failed, and
        /// AddingSession/AddedSession fire inline during the call.
        /// </summary>
        public ISession CreateSessionForStudent(IStudent student)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                return (ISession) _owner.Invoke(new Func<IStudent, ISession>(CreateSessionForStudent), new object[] { student });
            }

            Session session;

            lock (SyncRoot)
            {
                // Create inserts the row; unlike CreateSessionForGroup, this does not flush
                // explicitly.
                using (new TransactionScope())
                {
                    session = new Session();
                    session.Create();
                }

                // Runs inline because this code is already on the owner thread; the lock is
                // re-entered without blocking.
                AddSessionToStudent(student, session);
            }

            return session;
        }


        /// <summary>
        /// Deletes each take and removes it from its session and group session, all inside one
        /// transaction. BeginInvoke means a background caller does not wait.
        /// </summary>
        public void DeleteTakes(IList<ITake> takes)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.BeginInvoke(new Action<IList<ITake>>(DeleteTakes), new object[] { takes });
                return;
            }
            lock (SyncRoot)
            {
                try
                {
                    // Sessions left with no takes are gathered here; this method deletes none of
                    // them, unlike DeleteTakeFromSession.
                    var sessionsToCheck = new List<ISession>();
                    using (new TransactionScope())
                    {
                        foreach (var take in takes)
                        {
                            // Each take has its own try, so one failing take is logged and the
                            // remaining takes are still processed.
                            try
                            {
                                // These hard casts throw for other implementations before
                                // DeletingTake fires, so no events are raised for such a take.
                                var session = (Session) take.Session;
                                var theTake = (Take) take;
                                var groupSession = (GroupSession) theTake.GroupSession;

                                if (DeletingTake != null)
                                    DeletingTake(theTake);

                                if (session != null)
                                {
                                    // The take leaves both lists and each owner is saved before
                                    // the take row is deleted.
                                    session.Takes.Remove(take);
                                    session.Save();
                                }

                                if (groupSession != null)
                                {
                                    groupSession.Takes.Remove(take);
                                    groupSession.Save();
                                }

                                theTake.Delete();

                                if (DeletedTake != null)
                                    DeletedTake(theTake);

                                if (session != null && session.Takes.Count == 0)
                                    sessionsToCheck.Add(session);
                            }
                            catch (Exception ex)
                            {
                                Log.Model.Error("Unable to delete take from session\n" + ex);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("TelnoRenRepository.DeleteTakes failed\n" + ex);
                }
            }
        }

        /// <summary>
        /// Deletes one take, detaches it from its session and group session, and then hands any
        /// session left empty to DeleteSession. It is reached through DeleteTake.
        /// </summary>
        private void DeleteTakeFromSession(ISession s, ITake t)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.BeginInvoke(new Action<ISession, ITake>(DeleteTakeFromSession), new object[] { s, t });
                return;
            }
            var take = t as Take;
            var session = s as Session;
            // t is dereferenced outside the try, so a null take throws to the caller here.
            var groupSession = t.GroupSession as GroupSession;

            // Raised before the lock, even if the delete fails later.
            if (DeletingTake != null)
                DeletingTake(t);

            lock (SyncRoot)
            {
                try
                {
                    using (new TransactionScope())
                    {
                        // If s is not a concrete Session, the else branch still deletes the take
                        // but leaves it in its group session's list.
                        if (session != null && take != null)
                        {
                            session.Takes.Remove(take);
                            if (groupSession != null)
                            {
                                groupSession.Takes.Remove(take);
                            }

                            take.Delete();

                            if (DeletedTake != null)
                                DeletedTake(t);
                        }
                        else
                        {
                            if (take != null)
                                take.Delete();

                            if (DeletedTake != null)
                                DeletedTake(t);
                        }
                    }
                    // For example, a session holding takes A and B keeps existing after A is
                    // deleted (count 1). Deleting B brings the count to 0, so DeleteSession runs
                    // with its own events and ShouldDeleteEmptySession checks.
                    if (session != null && session.Takes.Count == 0)
                    {
                        DeleteSession(session);
                    }
                    // An emptied group session is handled the same way; DeleteSession re-enters
                    // SyncRoot on this thread without blocking.
                    if (groupSession != null && groupSession.Takes.Count == 0)
                    {
                        DeleteSession(groupSession);
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("TelnoRenRepository.DeleteTakeFromSession failed\n" + ex);
                }
            }
        }

        /// <summary>
        /// Seeds the club table from the embedded XML. The resource is looked up relative to
        /// GetType(), the runtime type of this instance. All six categories are written in one
        /// transaction, and any failure is logged with the file name.
        /// </summary>
        public void LoadClubs()
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.BeginInvoke(new Action(LoadClubs), new object[] {});
                return;
            }

            lock (SyncRoot)
            {
                try
                {
                    using (var stream = FileHelper.GetResourceStream(GetType(), "Resources." + ClubsFilename))
                    {
                        var document = new XmlDocument();
                        // With no resolver, loading the document does not fetch any external
                        // resource that it references.
                        document.XmlResolver = null;
                        document.Load(stream);

                        using (new TransactionScope())
                        {
                            // GetElementsByTagName finds elements with that name anywhere in the
                            // document, so a category may appear more than once.
                            AddClubs(ClubType.Driver, document.GetElementsByTagName("Drivers"));
                            AddClubs(ClubType.Wood, document.GetElementsByTagName("Woods"));
                            AddClubs(ClubType.Hybrid, document.GetElementsByTagName("Hybrids"));
                            AddClubs(ClubType.Iron, document.GetElementsByTagName("Irons"));
                            AddClubs(ClubType.Wedge, document.GetElementsByTagName("Wedges"));
                            AddClubs(ClubType.Putter, document.GetElementsByTagName("Putters"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.ErrorFormat("TelnoRenRepository.LoadClubs{0} failed\n{1}", ClubsFilename, ex);
                }
            }
        }

        /// <summary>
        /// Reads every stored club of one type once, then creates a club for each Club child of the
        /// given elements whose text differs from every stored name. Because stored names are
        /// checked, running LoadClubs on each Init does not duplicate seeded clubs.
        /// </summary>
        private void AddClubs(ClubType type, XmlNodeList nodes)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.BeginInvoke(new Action<ClubType, XmlNodeList>(AddClubs), new object[] { type, nodes });
                return;
            }

            lock (SyncRoot)
            {
                // First see if the clubs that we are about to create already exist!

                var queryAllClubsFromType = new SimpleQuery<Club>(@"from Club c where Type = :type");
                queryAllClubsFromType.SetParameter("type", type);

                try
                {
                    var clubs = new List<IClub>();
                    // Only clubs stored before this call are in the list, so a name repeated
                    // within the XML is created once per occurrence.
                    clubs.AddRange(queryAllClubsFromType.Execute());

                    foreach (XmlNode node in nodes)
                    {
                        var xmlClubs = node.SelectNodes("Club");
                        if (xmlClubs != null)
                            foreach (XmlNode xmlClub in xmlClubs)
                            {
                                // The club's name is the element's whole InnerText.
                                var club = new Club { Type = type, Name = xmlClub.InnerText };

                                // found stays true only when no stored club of this type has the
                                // same name; a match sets it false and ends the scan. For example,
                                // with A stored and A, B listed in the XML, only B is created.
                                // Names are compared with ==, so case matters.
                                var found = true;
                                foreach (var c in clubs)
                                {
                                    if (club.Name == c.Name)
                                    {
                                        found = false;
                                        break;
                                    }
                                }

                                if (found)
                                    club.Create();
                            }
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("TelnoRenRepository.AddClubs failed\n" + ex);
                }
            }
        }

        /// <summary>
        /// Returns every club of the given type, or null rather than an empty list when the query
        /// fails. There is no lock here.
        /// </summary>
        public List<IClub> GetClubsFromType(ClubType type)
        {
            List<IClub> res = null;

            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                return
                    (List<IClub>)
                    _owner.Invoke(new Func<ClubType, List<IClub>>(GetClubsFromType), new object[] { type });
            }

            try
            {
                // make th query!
                var criterion = Restrictions.Eq("Type", type);
                // FindAll with an equality restriction on Type runs the query as criteria instead
                // of HQL.
                IList<Club> clubs = Club.FindAll(criterion);

                res = clubs.Cast<IClub>().ToList();
            }
            catch (Exception ex)
            {
                Log.Model.Error("TelnoRenRepository.GetClubsFromType failed: " + ex);
            }

            return res;
        }

        /// <summary>
        /// Returns the first club of type DontCare, creating one with Club.CreateDefaultClub when
        /// none exists. The query has no ordering, so with several DontCare clubs the first one
        /// returned wins.
        /// </summary>
        public IClub GetDefaultClub()
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                return (IClub) _owner.Invoke(new Func<IClub>(GetDefaultClub), new object[] { });
            }

            var clubs = GetClubsFromType(ClubType.DontCare);
            IClub club = null;

            // A null result from a failed query is treated the same as no clubs, so a new default
            // club is created.
            if (clubs == null || clubs.Count <= 0)
            {
                using (new TransactionScope())
                {
                    var newClub = Club.CreateDefaultClub();
                    newClub.Create();
                    return newClub;
                }
            }
            club = clubs[0];
            return club;
        }

        /// <summary>
        /// Finds the instructor's students whose first or last name starts with every
        /// space-separated word of the text, case-insensitively. For example, "ann sm" binds
        /// firstName0/lastName0 = "ann%" and firstName1/lastName1 = "sm%", which matches Ann Smith.
        /// Results are ordered by lower-cased last name.
        /// </summary>
        public IEnumerable<Student> SearchStudents(Instructor instructor, string text)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                return
                    (IEnumerable<Student>)
                    _owner.Invoke(new Func<Instructor, string, IEnumerable<Student>>(SearchStudents), new object[] { instructor, text });
            }

            lock (SyncRoot)
            {
                // A null text throws here. Empty text, or two spaces in a row, gives an empty word
                // whose pattern "%" matches every name.
                text = text.ToLower();

                // The positional parameter is bound to the instructor passed to SimpleQuery below.
                var q = "from Student s where ? = s.Instructor";
                var i = 0;
                // Only the generated parameter names enter the query text; the words themselves
                // are bound as parameters in the second loop.
                while (i < text.Split(' ').Length)
                {
                    var part = text.Split(' ')[i];
                    q += string.Format(" and (unicodelower(s.FirstName) like :{0} or unicodelower(s.LastName) like :{1})", "firstName" + i, "lastName" + i);
                    i = i + 1;
                }

                q += " order by unicodelower(s.LastName)";
                var students = new SimpleQuery<Student>(q, instructor);


                var n = 0;

                // This loop must split the text in the same way as the first one, so that every
                // parameter name used in the query gets a value.
                while (n < text.Split(' ').Length)
                {
                    var part = text.Split(' ')[n];

                    students.SetParameter("firstName" + n, part + "%");
                    students.SetParameter("lastName" + n, part + "%");
                    n = n + 1;
                }

                return students.Execute();
            }
        }

        /// <summary>
        /// Returns every student of the instructor, without marshaling or locking.
        /// </summary>
        public IEnumerable<Student> GetStudents(IInstructor instructor)
        {
            var students = new SimpleQuery<Student>(@"select s from Student s where s.Instructor = ?", instructor);
            return students.Execute();
        }

        /// <summary>
        /// Returns the instructor's students that have at least one take of type Imported in one of
        /// their sessions. The enum value is written into the HQL as an integer.
        /// </summary>
        public IEnumerable<Student> GetStudentsWithImportedTakes(Instructor instructor)
        {
            var n = new SimpleQuery<Student>(@"
                    select s
                    from Student s
                    where 
                    s.Instructor = ?
                    and
                    s in (select s2 from Student s2, Take t2 where t2.Session.Student = s2 and t2.TakeType = "
                                             + (int) TakeType.Imported + @")", instructor);

            return n.Execute();
        }


        /// <summary>
        /// Returns the instructor's students that have no sessions, or that have at least one take
        /// whose type is not Imported. A student with sessions but no takes matches neither
        /// condition.
        /// </summary>
        public IEnumerable<Student> GetStudentsWithNotImportedTakes(Instructor instructor)
        {
            var n = new SimpleQuery<Student>(@"
                select s
                from Student s
                where 
                s.Instructor = ?
                and
                (s in (select s3 from Student s3 where s3.Sessions.size = 0)
                or
                s in (select s2 from Student s2, Take t2 where t2.Session.Student = s2 and t2.TakeType != " +
                                             (int) TakeType.Imported + "))", instructor);
            return n.Execute();
        }





        /// <summary>
        /// Loads every Take and counts the resulting array.
        /// </summary>
        public int GetTakesCount()
        {
            var q = "from Take";
            var query = new SimpleQuery<Take>(q);

            var takes = query.Execute();
            return takes.Length;
        }

        /// <summary>
        /// Loads every Student and counts the array; the local keeps the name takes.
        /// </summary>
        public int GetStudentsCount()
        {
            var q = "from Student";
            var query = new SimpleQuery<Student>(q);

            var takes = query.Execute();
            return takes.Length;
        }

        /// <summary>
        /// Imports a take for the instructor. It finds or adds a matching student, then finds or
        /// creates a session for that student dated within one second of the take's session, and
        /// adds the take unless that session already holds a take dated within one second of it. It
        /// returns null for such a duplicate and the take otherwise. take.Session must be non-null.
        /// </summary>
        public ITake SaveTakeToStudentOrDeleteIfAlreadyExists(IInstructor instructor, ITake take)
        {
            if (_owner != null && !_owner.CheckAccess())
            {
                return
                    (ITake)
                    _owner.Invoke(new Func<Instructor, ITake, ITake>(SaveTakeToStudentOrDeleteIfAlreadyExists), new object[] { instructor, take });
            }

            lock (SyncRoot)
            {
                var bUnique = true;

                Session sessionToUse = null;
                var weNeedToSaveSession = false;

                Student studentToUse = null;
                var foundStudent = false;

                // Names are compared case-insensitively. A take session with no student is matched
                // against "Default Student", and students with a null first or last name are
                // skipped.
                foreach (Student theStudent in instructor.Students)
                {
                    if (theStudent.FirstName != null && theStudent.FirstName.Equals(take.Session.Student != null ? take.Session.Student.FirstName : "Default", StringComparison.OrdinalIgnoreCase)
                        && theStudent.LastName != null && theStudent.LastName.Equals(take.Session.Student != null ? take.Session.Student.LastName : "Student", StringComparison.OrdinalIgnoreCase))
                    {
                        studentToUse = theStudent;
                        foundStudent = true;
                        break;
                    }
                }

                if (!foundStudent)
                {
                    //The take file may specify the student (not if it's a VideoFileSave type) 

                    studentToUse = (Student)take.Session.Student;
                    if (studentToUse == null) // migrate
                    {
                        studentToUse = new Student() { FirstName = "Default", LastName = "Student" };
                    }
                    // Runs inline on the owner thread and raises AddingStudent and AddedStudent.
                    AddStudentToInstructor(instructor, studentToUse);
                }
                ////Check if a session already exists for that student at the same date
                if (studentToUse != null)
                {
                    foreach (Session theSession in studentToUse.Sessions)
                    {
                        var dt = theSession.Date;
                        var ts = dt.Subtract(take.Session.Date);

                        // The condition is Math.Abs(seconds) < 1, so dates 10:00:00.4 and
                        // 10:00:00.9 (0.5 s apart) share a session, while dates exactly one second
                        // apart do not.
                        if (Math.Abs(ts.TotalSeconds) < TimeSpan.FromSeconds(1).TotalSeconds)
                        {
                            sessionToUse = theSession;
                            break;
                        }
                    }

                    if (sessionToUse == null)
                    {
                        //No session exists with that date, so use the take's own session

                        sessionToUse = (Session)take.Session;

                        //Don't insert the take details (bug!)
                        sessionToUse.Student = null;

                        // Because Student was cleared, the later AddSessionToStudent call finds no
                        // conflicting owner and links this new session to studentToUse.
                        sessionToUse.Create();

                        weNeedToSaveSession = true;
                    }
                }


                //Don't add the same take file twice to the sesssion
                var takeIsANewTake = false;
                if (sessionToUse != null)
                {
                    foreach (Take tk in sessionToUse.Takes)
                    {
                        var dt = tk.Date;
                        var ts = dt.Subtract(take.Date);
                        // A take dated less than one second from an existing take in the session
                        // is treated as the same recording and is not imported again.
                        if (Math.Abs(ts.TotalSeconds) < TimeSpan.FromSeconds(1).TotalSeconds)
                        {
                            bUnique = false;
                            Log.Model.Info("Imported take already exists, import silently ignored");
                            break;
                        }
                    }

                    if (bUnique)
                    {
                        takeIsANewTake = true;

                        // The take is attached first, and only then is a newly created session
                        // linked to the student; both calls run inline under the re-entered lock.
                        AddTakeToSession(sessionToUse, take);
                        if (weNeedToSaveSession)
                        {
                            AddSessionToStudent(studentToUse, sessionToUse);
                        }
                    }
                    else
                    {
                        return null; //Indicate the take already exists in the database 
                    }
                }

                if (!takeIsANewTake)
                {
                    ((Take)take).DeleteFiles();
                }
            }

            return take;
        }

        /// <summary>
        /// Passes the take's current session, which may be null; in that case the take is deleted
        /// without being removed from any list. A null take throws here.
        /// </summary>
        public void DeleteTake(ITake take)
        {
            DeleteTakeFromSession(take.Session, take);
        }

        /// <summary>
        /// Creates a club and assigns it to the take in memory only. Nothing is stored here, and
        /// there is no marshaling or lock. AddedClub then receives the take and the new club.
        /// </summary>
        public void AddNewClubToTake(ITake take, ClubType clubType, string title)
        {
            var concreteClub = new Club(clubType, title);

            take.Club = concreteClub;
            if (AddedClub != null)
                AddedClub(take, concreteClub);
        }

        /// <summary>
        /// Finds a club by type and exact name. All clubs are loaded and filtered in memory; the
        /// first match or null is returned, and a failed query is logged and also gives null.
        /// </summary>
        public IClub GetClub(ClubType type, string title)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                return (IClub) _owner.Invoke(new Func<ClubType, string, IClub>(GetClub), new object[] { type, title });
            }

            lock (SyncRoot)
            {
                try
                {
                    using (new TransactionScope())
                    {
                        var query = new SimpleQuery<Club>(@"from Club");
                        var res = query.Execute();

                        // now lets go and try to find this!
                        return res.FirstOrDefault(club => club.Type == type && club.Name == title);
                    }
                }
                catch (Exception ex)
                {
                    Log.Model.Error("TelnoRenRepository.GetClub failed\n" + ex);
                }
            }
            return null;
        }

        public void Dispose()
        {
        }

        #endregion

        #region Ehpemeral querys

        /// <summary>
        /// Files a take under the student. It reuses a session dated within one minute of the
        /// take's session, a much wider window than the one second used when importing, or else
        /// creates the take's own session and links it to the student. The take is then attached
        /// with AddTakeToSession, which raises AddingTake and AddedTake.
        /// </summary>
        public void SaveVideoToDatabase(IStudent student, ISession session, ITake take)
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.BeginInvoke(new Action<Student, Session, Take>(SaveVideoToDatabase), new object[] { student, session, take });
                return;
            }

            // The difference is taken in either direction, so any session dated less than one
            // minute before or after the take matches. The first match in collection order wins.
            Session thisSession = student.Sessions.Cast<Session>().FirstOrDefault(sess => (take.Session.Date - sess.Date).Duration() < TimeSpan.FromMinutes(1));

            // With no nearby session, the take's session row is created and becomes the session
            // the take joins.
            if (thisSession == null)
            {
                using (new TransactionScope())
                {
                    session = (Session)take.Session;
                    ((Session)session).Create();
                }
                // Runs inline on the owner thread, so AddingSession and AddedSession fire before
                // the take is attached.
                AddSessionToStudent(student, session);
            }
            else
                session = thisSession;

            // AddTakeToSession throws ArgumentNullException if either the chosen session or the
            // take is not a concrete type.
            AddTakeToSession(session, take);
        }

        /// <summary>
        /// Deletes every individual session that has no takes, using a queued call when invoked
        /// from a background thread.
        /// </summary>
        public void DeleteEmptySessions()
        {
            // if the caller thread is not the owner of this instance, marshal it over to the owner (if synchronous (Invoke), blocking is ok)
            if (_owner != null && !_owner.CheckAccess())
            {
                _owner.BeginInvoke(new Action(DeleteEmptySessions), new object[] { });
                return;
            }
            // The list is built with ToList before any deletion, so deleting sessions cannot
            // disturb the enumeration. DeleteSession finds no takes to detach and never consults
            // ShouldDeleteEmptySession for these sessions.
            var sessions = Session.FindAll().Where(s => s.Takes.Count == 0).ToList();
            foreach (var sess in sessions)
                DeleteSession(sess);
        }

        #endregion
    }
}
