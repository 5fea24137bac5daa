using System.Data;
using System.Text;
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MotionCatalyst.Logging;

using TelnoRen.Model.Entities.Golf;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;

namespace TelnoRen.Model.State;

/// <summary>
/// Manages the current (active) states for coaching to make it easy for other parts of the app to have quick access to the active entities:
/// club, instructor, student, student group and session, plus the per-student sessions created during a group session.
/// Call Clear() to clear the active student, group and session.
/// </summary>
public sealed class ActiveStudentService : IActiveStudentService
{
    /// <summary>
    /// Unit of work that every read, create and delete in this class goes through; its
    /// DeletedSession event is subscribed in the constructor and unsubscribed in Dispose.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    private bool _isDisposed = false;
    /// <summary>
    /// Guards the per-student session cache and the list of sessions being published, which async
    /// session creation and the DeletedSession handler can touch from other threads.
    /// </summary>
    private readonly object _groupSessionCacheLock = new();

    private Club? _activeClub;
    private int _activeInstructorId;

    private ISession? _activeSession;
    private Student? _activeStudent;
    private StudentGroup? _activeStudentGroup;
    private SessionTypeEnum _currentSessionType;
    private Queue<Student> _studentsForCurrentGroup = new();
    /// <summary>
    /// Keyed by student and student session type, so one student can hold a separate cached session
    /// per type within the same group session.
    /// </summary>
    private readonly Dictionary<(int StudentId, SessionTypeEnum SessionType), SessionStudent> _studentIdToSessionInActiveGroupSession = new();
    /// <summary>
    /// Holds sessions that exist in persistence but have not been published yet, so
    /// GetSessionsInUse still reports them in the window between creation and publish.
    /// </summary>
    private readonly List<ISession> _newSessionsBeingPublished = [];

    public ActiveStudentService(IUnitOfWork unitOfWork)
    {
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _unitOfWork.DeletedSession += HandleDeleteSession;
    }

    /// <summary>
    /// Gets or sets the club currently being used by the application. The default club is fetched from persistence when no club has been set.
    /// </summary>
    /// <value>The current club.</value>
    public Club ActiveClub
    {
        get
        {
            // Falls back to the persisted default club once and caches it, so later reads skip the
            // database until a club is assigned.
            return _activeClub ??= _unitOfWork.DoReadOnly(db => db.GetDefaultClub())!;
        }
        set
        {
            _activeClub = value;
        }
    }

    /// <summary>
    /// Gets or sets the current active instructor ID. Every assignment raises ActiveInstructorChanged.
    /// </summary>
    /// <value>The current active instructor ID.</value>
    public int ActiveInstructorId
    {
        get { return _activeInstructorId; }
        set
        {
            _activeInstructorId = value;
            // Raised even when the same ID is assigned again, unlike the other setters, which skip
            // unchanged values.
            ActiveInstructorChanged?.Invoke(_activeInstructorId);
        }
    }

    public event Action<int>? ActiveInstructorChanged;

    /// <summary>
    /// Gets or sets the current active coaching session.
    /// </summary>
    /// <value>The current active session.</value>
    public ISession? ActiveSession
    {
        get { return _activeSession; }
        set
        {
            if (value == _activeSession) return;

            _activeSession = value;

            ActiveSessionChanged?.Invoke(value);
        }
    }

    public event Action<ISession>? ActiveSessionChanged;

    /// <summary>
    /// Gets the student currently being coached. The setter is private because it is a side effect of changing the active student or group.
    /// </summary>
    /// <value>The active student.</value>
    public Student? ActiveStudent
    {
        get { return _activeStudent; }
        private set
        {
            // Assigning null clears the student without raising ActiveStudentChanged, so
            // subscribers only ever receive a non-null student.
            if (_activeStudent == value) return;

            _activeStudent = value;

            Log.Model.Info("Changed to: " + (_activeStudent == null ? "(none)" : _activeStudent.FullName));

            if (_activeStudent != null)
            {
                ActiveStudentChanged?.Invoke(_activeStudent);
            }
        }
    }

    public event Action<Student>? ActiveStudentChanged;

    /// <summary>
    /// Gets the active group to which the ActiveStudent may belong. Can be null when active student is null.
    /// The setter is also private because it is a side effect of setting CurrentSessionType.
    /// </summary>
    /// <value>The active group.</value>
    public StudentGroup? ActiveStudentGroup
    {
        get { return _activeStudentGroup; }
        private set
        {
            // The same group ID counts as unchanged; the new instance is still stored, so
            // refreshed group data is kept without raising the event.
            if (_activeStudentGroup?.Id == value?.Id)
            {
                _activeStudentGroup = value;
                return;
            }

            _activeStudentGroup = value;

            Log.Model.Info("Changed to: " + (_activeStudentGroup == null ? "(none)" : _activeStudentGroup.Name));

            if (_activeStudentGroup != null)
            {
                ActiveStudentGroupChanged?.Invoke(_activeStudentGroup);
            }
        }
    }

    public event Action<StudentGroup>? ActiveStudentGroupChanged;

    /// <summary>
    /// This is how the app determines how it is currently coaching: a single student or a group
    /// ("GroupSession" or "SingleSessionOnGroup"), which controls whether the takes are separated
    /// by student or grouped in a single session.
    /// Leaving a group session type clears the active group. Any change deletes the active session if it has no takes and clears it.
    /// </summary>
    /// <value>Type of the session.</value>
    public SessionTypeEnum CurrentSessionType
    {
        get
        {
            return _currentSessionType;
        }

        set
        {
            if (value == _currentSessionType)
                return;

            var lastSessionType = _currentSessionType;

            // The old type is checked before it is overwritten, so the group is dropped only when
            // leaving a group-based type.
            if (lastSessionType is SessionTypeEnum.GroupSession or SessionTypeEnum.SingleSessionOnGroup)
            {
                ActiveStudentGroup = null;
            }

            _currentSessionType = value;

            // The session is deleted only if it has no takes, then cleared, so every type change
            // starts without an active session.
            DeleteSessionIfEmpty(ActiveSession);

            ActiveSession = null;
        }
    }

    /// <summary>
    /// Locates the student with the given ID and updates ActiveStudent if found. When endSession is set and the active session is a student session,
    /// that session is deleted if empty and cleared. Nothing changes if the ID is not found in persistence.
    /// </summary>
    public void ChangeActiveStudent(int studentId, bool endSession = true)
    {
        var student = _unitOfWork.DoReadOnly(db => db.GetStudent(studentId));

        if (student == null) return;

        ActiveStudent = student;

        // Only a per-student session ends on a student change; a single group-wide session keeps
        // going for the next student.
        if (ActiveSession is SessionStudent && endSession)
        {
            DeleteSessionIfEmpty(ActiveSession);

            ActiveSession = null;
        }
    }

    /// <summary>
    /// Updates the current group for the session, or clears it to none if not found in persistence, and pulls the first student on the queue if switching to a group session.
    /// </summary>
    /// <param name="groupID"></param>
    public void ChangeActiveStudentGroup(int groupID)
    {
        var group = _unitOfWork.DoReadOnly(db => db.TryGetGroupWithStudents(groupID));

        // An empty group is refused before anything changes, because Dequeue below would throw on
        // an empty queue.
        if (group is not null && group.Students.Count == 0)
        {
            Log.Model.Warn($"Group {groupID} has no students, so no group session starts");
            return;
        }

        ActiveStudentGroup = group;

        if (group is not null)
        {
            // With no type set, a group defaults to one shared session; a student session type
            // becomes a per-student group session.
            if (CurrentSessionType == SessionTypeEnum.None)
            {
                CurrentSessionType = SessionTypeEnum.SingleSessionOnGroup;
            }

            if (CurrentSessionType == SessionTypeEnum.SessionOnStudent)
            {
                CurrentSessionType = SessionTypeEnum.GroupSession;
            }

            // The queue is rebuilt from the group, so any students left over from an earlier group
            // are dropped.
            _studentsForCurrentGroup = new Queue<Student>(group.Students);

            ActiveStudent = _studentsForCurrentGroup.Dequeue();
        }

        // Runs even when the group is not found, so cached per-student sessions never outlive the
        // group they belong to.
        ClearGroupSessionCache();
    }

    public bool CheckNextStudentOnCurrentGroup()
    {
        switch (CurrentSessionType)
        {
            case SessionTypeEnum.None:
            case SessionTypeEnum.SessionOnStudent:
                return false;
            default:
                // Counts only the students still queued; the active student was already dequeued,
                // so 0 means the current student is the last one.
                return _studentsForCurrentGroup.Count != 0;
        }
    }

    public bool NextStudentOnCurrentGroup()
    {
        if (!CheckNextStudentOnCurrentGroup()) return false;

        var newStudent = _studentsForCurrentGroup.Dequeue();

        ActiveStudent = newStudent;

        return true;
    }

    public void Clear()
    {
        ActiveStudentGroup = null;
        ActiveStudent = null;
        ActiveSession = null;
        _studentsForCurrentGroup.Clear();
        ClearGroupSessionCache();

        Log.Model.Info("Clearing active session, user and group");
    }

    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _unitOfWork.DeletedSession -= HandleDeleteSession;
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public async Task<SessionStudent> GetOrCreateStudentSessionInActiveGroupSession(Student activeStudent, SessionTypeEnum sessionType)
    {
        var studentSessionType = sessionType.ToStudentSessionType();

        SessionStudent? session;

        lock (_groupSessionCacheLock)
        {
            // Only the lookup is locked; the database create below runs unlocked, so two
            // overlapping calls for the same key can each create a session and the last one stored
            // replaces the other.
            _studentIdToSessionInActiveGroupSession.TryGetValue((activeStudent.Id, studentSessionType), out session);
        }

        if (session is null)
        {
            // Read before the await, so the new student session takes the test set of whatever
            // session was active at the moment of the call.
            var testSetName = ActiveSession?.TestSetName;

            session = await CreateAndPublishSessionAsync(
                db => db.CreateSessionForStudent(activeStudent.Id, studentSessionType, testSetName),
                session => SetStudentSessionInActiveGroupSession(activeStudent, session));
        }

        return session;
    }

    /// <summary>
    /// Creates a session with the given factory regardless of CurrentSessionType.
    /// Created session is set as ActiveSession
    /// </summary>
    public Task<ISession> CreateActiveSessionAsync(Func<IScDbContext, ISession> createSession)
    {
        ArgumentNullException.ThrowIfNull(createSession);

        return CreateAndPublishSessionAsync(
            createSession,
            session => ActiveSession = session);
    }

    private async Task<TSession> CreateAndPublishSessionAsync<TSession>(
        Func<IScDbContext, TSession> createSession,
        Action<TSession> publish)
        where TSession : ISession
    {
        // Tracks only the session this call added, so the finally block removes it again even when
        // publish throws.
        var listed = new List<ISession>();

        try
        {
            var session = await _unitOfWork.DoAsync(db =>
            {
                // The created session is recorded inside the unit-of-work callback, so it is
                // already listed before DoAsync returns.
                var created = createSession(db);
                lock (_groupSessionCacheLock)
                {
                    _newSessionsBeingPublished.Add(created);
                    listed.Add(created);
                }
                return created;
            });

            publish(session);

            return session;
        }
        finally
        {
            lock (_groupSessionCacheLock)
            {
                foreach (var listedSession in listed)
                {
                    _newSessionsBeingPublished.Remove(listedSession);
                }
            }
        }
    }

    /// <summary>
    /// Deletes the given session if it has no takes associated with it. Does not fetch or modify the ActiveStudentGroup or ActiveStudent.
    /// </summary>
    /// <param name="session"></param>
    private void DeleteSessionIfEmpty(ISession? session)
    {
        if (session is null)
            return;

        var hadNoTakes = _unitOfWork.Do(db =>
        {
            var takesCount = db.GetTakesCountForSession(session);

            // A session with takes is kept; only a session with zero takes is deleted.
            if (takesCount != 0) return false;

            db.DeleteSession(session);

            return true;
        });

        if (hadNoTakes)
        {
            Log.Model.Info($"{nameof(DeleteSessionIfEmpty)}: Last session had no takes. Deleted it.");
        }
    }

    /// <summary>
    /// Returns all ISession instances currently in use by this object, including the current ActiveSession, any sessions in the _studentIdToSessionInActiveGroupSession dictionary
    /// and sessions still being published.
    /// </summary>
    public IReadOnlyList<ISession> GetSessionsInUse()
    {
        var sessions = new List<ISession>();

        lock (_groupSessionCacheLock)
        {
            var activeSession = ActiveSession;

            if (activeSession is not null)
            {
                sessions.Add(activeSession);
            }

            // The null check has no effect on this dictionary, since the setter always stores a
            // non-null session.
            sessions.AddRange(_studentIdToSessionInActiveGroupSession.Values.Where(s => s != null));
            sessions.AddRange(_newSessionsBeingPublished);
        }

        return sessions;
    }

    private void HandleDeleteSession(ISession session, List<int> takesToDelete)
    {
        if (session is not SessionStudent deletedSession)
            return;

        lock (_groupSessionCacheLock)
        {
            // The keys are copied with ToList before removal, because removing entries while
            // enumerating a Dictionary throws.
            foreach (var keyToSession in _studentIdToSessionInActiveGroupSession
                .Where(entry => entry.Value != null && entry.Value.Id == deletedSession.Id)
                .Select(entry => entry.Key)
                .ToList())
            {
                _studentIdToSessionInActiveGroupSession.Remove(keyToSession);
            }
        }
    }

    private void SetStudentSessionInActiveGroupSession(Student student, SessionStudent session)
    {
        ArgumentNullException.ThrowIfNull(student);

        lock (_groupSessionCacheLock)
        {
            // Keyed by the session's own Type rather than the requested type, so a lookup matches
            // only if the factory returned the mapped student type.
            _studentIdToSessionInActiveGroupSession[(student.Id, session.Type)] = session;
        }
    }

    private void ClearGroupSessionCache()
    {
        lock (_groupSessionCacheLock)
        {
            _studentIdToSessionInActiveGroupSession.Clear();
        }
    }

    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.AppendLine("--- ActiveStudentService instance ---");
        sb.AppendLine($"Active Session: {ActiveSession?.Id.ToString() ?? "(none)"} {ActiveSession?.Name}");
        sb.AppendLine($"Active Student: {ActiveStudent?.Id.ToString() ?? "(none)"} {ActiveStudent?.FullName}");
        sb.AppendLine($"Active Group: {ActiveStudentGroup?.Id.ToString() ?? "(none)"} {ActiveStudentGroup?.Name}");

        List<KeyValuePair<(int StudentId, SessionTypeEnum SessionType), SessionStudent>> cacheEntries;

        lock (_groupSessionCacheLock)
        {
            cacheEntries = _studentIdToSessionInActiveGroupSession.ToList();
        }

        sb.AppendLine("Students in Active Group Session: " + (cacheEntries.Count == 0 ? "(none)" : ""));

        foreach (var entry in cacheEntries)
        {
            sb.AppendLine($" - {entry.Key.StudentId}.{entry.Key.SessionType}: {entry.Value}");
        }

        return sb.ToString();
    }
}
