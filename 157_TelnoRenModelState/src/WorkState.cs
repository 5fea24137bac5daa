/*
 * Keeps the application's shared work state: the active instructor, student and session, the takes
 * open in each viewport, playback positions and durations, and the overall system state. Most
 * setters raise a matching event so views can follow changes. Setting Repository moves the add and
 * delete subscriptions to the new repository. The after-delete handlers close any open take that
 * was removed, drop it from StackTakes, flush the repository scope and then forward the deletion
 * to this class's own listeners. OpenTake runs the registered pre-processors, replaces whatever
 * take sat in the viewport's slot and switches the system into Playback.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelnoRen.Common;
using TelnoRen.Licensing;
using TelnoRen.Logic.Interfaces;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Persistence.DB.Entities;
using Take = TelnoRen.Model.Persistence.DB.Entities.Take;

#endregion

namespace TelnoRen.Model.State
{
    #region DELEGATES
    public delegate void ActiveInstructorChanged(Instructor instructor);
    public delegate void ActiveSessionChanged(ISession session);
    public delegate void ActiveStudentChanged(IStudent student);

    #endregion
    #region ENUMS
    /// <summary>
    /// Initialized is 0, so it is also the default value of a fresh SystemStateEnum field.
    /// </summary>
    public enum SystemStateEnum
    {
        Initialized = 0,
        Playback,
        ArmedAndStreaming,
        Capturing,
        Processing,
        Closing
    }
    #endregion

    public class WorkState
    {
        #region EVENTS AND DELEGATES

        public event Action<bool> UpdatingLibrary;
        public event Action<bool> Searching;

        /// <summary>
        /// Run in registration order on every take passed to OpenTake, before the previous occupant
        /// of that viewport is closed.
        /// </summary>
        private readonly IList<ITakeProcessor> m_PreProcessors = new List<ITakeProcessor>();

        /// <summary>
        /// One slot per ViewPort name, indexed by the viewport's integer value; OpenTake copies
        /// slots 0 and 1 into ActivePlaybackTakeA and ActivePlaybackTakeB.
        /// </summary>
        private readonly Take[] _openTakes;

        private ISession _activeSession;

        private Persistence.DB.Entities.Student _activeStudent;

        private ViewMode _currentViewMode;
        /// <summary>
        /// Sum of the time spent raising PlaybackPositionChanged, shared by both position setters
        /// together with _playbackPositionCounter.
        /// </summary>
        private TimeSpan _elapsedInPlaybackPosition = TimeSpan.Zero;

        private int _playbackPositionCounter;

        private SystemStateEnum _systemState;
        private TimeSpan mPlaybackPositionA;

        private TimeSpan _playbackPositionB;

        private TimeSpan _totalDurationTakeA;
        private TimeSpan _totalDurationTakeB;

        /// <summary>
        /// Entries are removed here when their take, or the session that holds it, is deleted
        /// through the repository.
        /// </summary>
        public ObservableCollection<ITake> StackTakes = new ObservableCollection<ITake>();
        public List<ITake> TouchedTakesInSession = new List<ITake>();

        public readonly int MAXSWINGSINLIBRARY = 15;

        public WorkState()
        {
            // OpenTake reads slot 1, so ViewPort needs at least two names for the array to be long
            // enough.
            int howmany = Enum.GetNames(typeof (ViewPort)).Length;
            _openTakes = new Take[howmany];

            // _systemState already holds Initialized, so the setter sees no change: no
            // SystemStateChanged is raised and PreviousState stays at its default.
            SystemState = SystemStateEnum.Initialized;

            ActivePlaybackTakeA = null;
            ActivePlaybackTakeB = null;
        }

        public Persistence.DB.TelnoRenRepository Repository
        {
            get
            {
                return _repository;
            }
            // The old repository is unsubscribed before the new one is subscribed, so handlers
            // never stay attached to two repositories, and assigning the same instance again
            // leaves exactly one subscription per event.
            set
            {
                if (_repository != null)
                {
                    _repository.AddedTake -= HandleAddTake;
                    _repository.AddingTake -= HandleAddingTake;

                    _repository.AddedSession -= HandleAddedSession;
                    _repository.AddingSession -= HandleAddingSession;

                    _repository.AddedStudent -= HandleAddStudent;
                    _repository.AddingStudent -= HandleAddingStudent;

                    _repository.DeletedTake -= HandleDeleteTake;
                    _repository.DeletingTake -= HandleDeletingTake;

                    _repository.DeletedSession -= HandleDeleteSession;
                    _repository.DeletingSession -= HandleDeletingSession;

                    _repository.DeletedStudent -= HandleDeleteStudent;
                    _repository.DeletingStudent -= HandleDeletingStudent;
                }

                _repository = value;

                if (_repository != null)
                {
                    _repository.AddedTake += HandleAddTake;
                    _repository.AddingTake += HandleAddingTake;

                    _repository.AddedSession += HandleAddedSession;
                    _repository.AddingSession += HandleAddingSession;

                    _repository.AddedStudent += HandleAddStudent;
                    _repository.AddingStudent += HandleAddingStudent;

                    _repository.DeletedTake += HandleDeleteTake;
                    _repository.DeletingTake += HandleDeletingTake;

                    _repository.DeletedSession += HandleDeleteSession;
                    _repository.DeletingSession += HandleDeletingSession;

                    _repository.DeletedStudent += HandleDeleteStudent;
                    _repository.DeletingStudent += HandleDeletingStudent;
                }
            }
        }

        private void HandleAddingSession(ISession arg1, IStudent arg2)
        {
            
        }

        private void HandleAddedSession(ISession arg1, IStudent arg2)
        {
            
        }

        /// <summary>
        /// These three forward the repository's "deleting" notifications as parameterless events,
        /// so listeners are not told which object is being deleted.
        /// </summary>
        private void HandleDeletingStudent(IStudent obj)
        {
            if (DeletingStudent != null)
                DeletingStudent();
        }

        private void HandleDeletingSession(ISession obj)
        {
            if (DeletingSession != null)
                DeletingSession();
        }

        private void HandleDeletingTake(ITake obj)
        {
            if (DeletingTake != null)
                DeletingTake();
        }

        private void HandleAddingStudent(IStudent arg1, IInstructor arg2)
        {
            
        }

        private void HandleAddingTake(ITake arg1, ISession arg2)
        {
            
        }

        #endregion

        #region PROPERTIES

        private TelnoRenRepository _repository;

        private bool _isSearching;

        /// <summary>
        /// Write-only; Searching is raised only when the value actually changes.
        /// </summary>
        public bool IsSearching
        {
            set
            {
                if (_isSearching == value)
                    return;

                _isSearching = value;

                if (Searching != null)
                    Searching(_isSearching);
            }
        }

        private bool _isUpdatingLibrary;

        public bool IsUpdatingLibrary
        {
            set
            {
                if (_isUpdatingLibrary == value)
                    return;

                _isUpdatingLibrary = value;

                if (UpdatingLibrary != null)
                    UpdatingLibrary(_isUpdatingLibrary);
            }
        }

        public ClubTypeEnum RecordClubType { get; set; }

        /// <summary>
        /// Raises GUIStateChanged on every assignment, even when the mode is unchanged.
        /// </summary>
        public ViewMode CurrentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                _currentViewMode = value;
                if (GUIStateChanged != null)
                    GUIStateChanged(value);
            }
        }

        public TimeSpan TotalDurationTakeA
        {
            get { return _totalDurationTakeA; }
            // The duration is tagged with ViewPort.A so a single TakeDurationChanged event can
            // serve both viewports.
            set
            {
                _totalDurationTakeA = value;
                if (TakeDurationChanged != null)
                    TakeDurationChanged(value, ViewPort.A);
            }
        }

        public TimeSpan TotalDurationTakeB
        {
            get { return _totalDurationTakeB; }
            set
            {
                _totalDurationTakeB = value;
                if (TakeDurationChanged != null)
                    TakeDurationChanged(value, ViewPort.B);
            }
        }

        public LicenseService ActiveLicense { get; set; }

        public Persistence.DB.Entities.Student ActiveStudent
        {
            get { return _activeStudent; }
            set
            {
                // Setting null when a student is already active logs no name, and
                // ActiveStudentChanged is raised with null.
                if (_activeStudent == value)
                    return;

                _activeStudent = value;
                TelnoRen.Common.Log.Debug("Active student changed to: " + (_activeStudent != null ? _activeStudent.FullName : "none"));
                if (ActiveStudentChanged != null)
                    ActiveStudentChanged(_activeStudent);
            }
        }

        public bool Exiting { get; set; }

        /// <summary>
        /// The current position to the video, as in what frame is active.
        /// </summary>
        public TimeSpan PlaybackPositionA
        {
            get { return mPlaybackPositionA; }
            // The new position is stored before listeners are called, so a listener that reads
            // PlaybackPositionA sees the new value. The event is skipped when the position is
            // unchanged or nobody listens, but the timing and the counter still advance.
            set
            {
                var previousValue = mPlaybackPositionA;
                mPlaybackPositionA = value;

                // time this operation, as it needs to be FAST.

                var now = DateTime.Now;
                if (PlaybackPositionChanged != null)
                {
                    // Only update if the value actually has changed
                    if (previousValue != value)
                    {
                        PlaybackPositionChanged(value, ViewPort.A);
                        int tickListenersCount = PlaybackPositionChanged.GetInvocationList().Length;
                    }
                }

                var runtime = DateTime.Now - now;
                _elapsedInPlaybackPosition += runtime;

                _playbackPositionCounter++;
                // The counter is shared with PlaybackPositionB, so this runs on every 25th set of
                // either position; for example, 50 ms accumulated over 25 sets averages to 2.0 ms
                // per set.
                if (_playbackPositionCounter % 25 == 0)
                {
                    double millisPerTick = Math.Round(_elapsedInPlaybackPosition.TotalMilliseconds /
                                                      _playbackPositionCounter, 1);
                }
            }
        }

        public TimeSpan PlaybackPositionB
        {
            get { return _playbackPositionB; }
            // Same sequence as PlaybackPositionA, but the event is tagged with ViewPort.B and uses
            // the same timing totals.
            set
            {
                var previousValue = _playbackPositionB;
                _playbackPositionB = value;

                // time this operation, as it needs to be FAST.

                var now = DateTime.Now;
                if (PlaybackPositionChanged != null)
                {
                    // Only update if the value actually has changed
                    if (previousValue != value)
                    {
                        PlaybackPositionChanged(value, ViewPort.B);
                        int tickListenersCount = PlaybackPositionChanged.GetInvocationList().Length;
                    }
                }

                var runtime = DateTime.Now - now;
                _elapsedInPlaybackPosition += runtime;

                _playbackPositionCounter++;
                if (_playbackPositionCounter % 25 == 0)
                {
                    double millisPerTick = Math.Round(_elapsedInPlaybackPosition.TotalMilliseconds /
                                                      _playbackPositionCounter, 1);
                }
            }
        }

        private Instructor _activeInstructor;

        public Instructor ActiveInstructor
        {
            get
            {
                return _activeInstructor;
            }
            // Unlike ActiveStudent, there is no equality check, so ActiveInstructorChanged fires
            // even when the same instructor is set again.
            set
            {
                _activeInstructor = value;
                if (ActiveInstructorChanged != null)
                    ActiveInstructorChanged(_activeInstructor);
            }
        }

        public Take ActivePlaybackTakeA { get; set; }

        public Take ActivePlaybackTakeB { get; set; }

        public SystemStateEnum PreviousState { get; set; }

        public SystemStateEnum SystemState
        {
            get { return _systemState; }
            // PreviousState changes only on a real transition; for example, going from Playback to
            // Capturing sets PreviousState to Playback and raises SystemStateChanged(Capturing,
            // Playback).
            set
            {
                if (value != _systemState)
                {
                    PreviousState = _systemState;
                    _systemState = value;
                    if (SystemStateChanged != null)
                        SystemStateChanged(value, PreviousState);
                }
            }
        }

        public ISession ActiveSession
        {
            get { return _activeSession; }
            // Raises ActiveSessionChanged on every set, including the null set by
            // HandleDeleteSession.
            set
            {
                _activeSession = value;
                if (ActiveSessionChanged != null)
                    ActiveSessionChanged(value);
            }
        }

        #endregion

        #region EVENT REGISTRATIONS

        public event GUIStateChanged GUIStateChanged;
        public event TakeLoadDelegate TakeOpened;
        public event TakeLoadDelegate TakeClosed;
        public event Action<TimeSpan, ViewPort> PlaybackPositionChanged;
        public event Action<TimeSpan, ViewPort> TakeDurationChanged;
        public event ActiveInstructorChanged ActiveInstructorChanged;
        public event ActiveStudentChanged ActiveStudentChanged;
        public event ActiveSessionChanged ActiveSessionChanged;
        public event TakeAdded TakeAdded;
        public event TakeDeleted TakeDeleted;
        public event TakeOpening TakeOpening;
        public event SessionDeleted SessionDeleted;
        public event StudentDeleted StudentDeleted;
        public event DeletingTake DeletingTake;
        public event DeletingSession DeletingSession;
        public event DeletingStudent DeletingStudent;
        public event TakeReadyForPlayback TakeReadyForPlayback;

        /// <summary>
        /// Lets other code raise TakeReadyForPlayback, which has no raiser of its own in this
        /// class.
        /// </summary>
        public void OnTakeReadyForPlayback(ITake take, ISession session)
        {
            if (TakeReadyForPlayback != null)
                TakeReadyForPlayback(take, session);
        }

        public event StudentAdded StudentAdded;

        public event SystemStateChangedDelegate SystemStateChanged;

        public event Action BallHitTriggered;

        #endregion

        public void AddTakePreProcessor(ITakeProcessor p)
        {
            m_PreProcessors.Add(p);
        }

        public void RemoveTakePreProcessor(ITakeProcessor p)
        {
            m_PreProcessors.Remove(p);
        }

        /// <summary>
        /// Steps run in this order: TakeOpening, the pre-processors, TakeClosed for the previous
        /// occupant, storing the take, syncing the active takes, TakeOpened, and finally the
        /// Playback state. Reopening the same take in the same viewport still raises TakeClosed for
        /// it. openedTake must not be null when TakeOpening has listeners, because its Session is
        /// read.
        /// </summary>
        public void OpenTake(ViewPort viewPort, Take openedTake)
        {
            if (TakeOpening != null)
                TakeOpening(openedTake, openedTake.Session);

            int index = (int)viewPort;
            foreach (var processor in m_PreProcessors)
            {
                processor.Process(openedTake);
            }

            var currentTake = _openTakes[index];

            if (currentTake != null)
                if (TakeClosed != null)
                    TakeClosed(viewPort, currentTake);

            _openTakes[index] = openedTake;

            // Both active takes are re-read from the slots, so opening into one viewport leaves
            // the other viewport's take in place.
            ActivePlaybackTakeA = _openTakes[0];
            ActivePlaybackTakeB = _openTakes[1];

            if (TakeOpened != null)
                TakeOpened(viewPort, openedTake);
            // Raises SystemStateChanged only if the state was not already Playback.
            SystemState = SystemStateEnum.Playback;
        }

        /// <summary>
        /// Clears every slot that holds the take. TakeClosed is raised once for each active
        /// playback take that equals it, so a take open in both viewports produces two TakeClosed
        /// events, one for A and one for B.
        /// </summary>
        public void CloseTake(Take take)
        {
            int i;
            for (i = 0; i < _openTakes.Length; i++)
            {
                if (_openTakes[i] == take)
                {
                    _openTakes[i] = null;
                }
            }

            if ((ActivePlaybackTakeA != null) && ActivePlaybackTakeA.Equals(take))
            {
                ActivePlaybackTakeA = null;
                if (TakeClosed != null)
                    TakeClosed(ViewPort.A, take);
            }

            if ((ActivePlaybackTakeB != null) && ActivePlaybackTakeB.Equals(take))
            {
                ActivePlaybackTakeB = null;
                if (TakeClosed != null)
                    TakeClosed(ViewPort.B, take);
            }
        }

        public void TriggerBallHit()
        {
            if (BallHitTriggered != null)
                BallHitTriggered();
        }

        /// <summary>
        /// The scope is flushed before listeners are told about the new student or take.
        /// </summary>
        private void HandleAddStudent(IStudent student, IInstructor instructor)
        {
            Repository.FlushScope();
            if (StudentAdded != null)
                StudentAdded(student, instructor);
        }

        private void HandleAddTake(ITake take, ISession session)
        {
            Repository.FlushScope();
            if (TakeAdded != null)
                TakeAdded(take, session);
        }

        /// <summary>
        /// This raises DeletingTake itself, so a repository that raises both DeletingTake and
        /// DeletedTake produces two DeletingTake notifications. An open take is closed first, then
        /// removed from StackTakes, and only after the flush is TakeDeleted raised.
        /// </summary>
        private void HandleDeleteTake(ITake take)
        {
            if (DeletingTake != null)
                DeletingTake();

            if ((ActivePlaybackTakeA != null 
                && ActivePlaybackTakeA.Equals(take))
                || (ActivePlaybackTakeB != null
                && ActivePlaybackTakeB.Equals(take)))
            {
                CloseTake((Take)take);
            }

            if (StackTakes.Contains(take))
                StackTakes.Remove(take);

            // Delete the session as well if no additional takes.
            if (take.Session.Takes == null || take.Session.Takes.Count <= 0)
            {
                // The session is deleted only once it has no takes left and it is not the active
                // session; an empty active session is kept.
                if (take.Session != ActiveSession)
                    Repository.DeleteSession(take.Session);
            }

            Repository.FlushScope();
            if (TakeDeleted != null)
                TakeDeleted(take, take.Session);
        }

        /// <summary>
        /// Open takes belonging to the session are closed and removed from StackTakes. If the
        /// deleted session is the active one, ActiveSession is cleared, which raises
        /// ActiveSessionChanged(null) before SessionDeleted.
        /// </summary>
        private void HandleDeleteSession(ISession session)
        {
            if (DeletingSession != null)
                DeletingSession();

            // remove the session's takes, if necessary
            if (session.Takes != null && session.Takes.Count > 0)
            {
                foreach (ITake take in session.Takes)
                {
                    if ((ActivePlaybackTakeA != null
                        && ActivePlaybackTakeA.Equals(take))
                            || (ActivePlaybackTakeB != null
                            && ActivePlaybackTakeB.Equals(take)))
                    {
                        CloseTake((Take)take);
                    }

                    if (StackTakes.Contains(take))
                        StackTakes.Remove(take);
                }
            }

            if (session == ActiveSession)
                ActiveSession = null;

            Repository.FlushScope();
            if (SessionDeleted != null)
                SessionDeleted(session, session.Student);
        }

        /// <summary>
        /// Unlike the take and session handlers, this compares the open takes by reference through
        /// ITake rather than with Equals. It does not touch StackTakes or ActiveStudent; it only
        /// closes the student's open takes, flushes the scope, and raises StudentDeleted with the
        /// student's instructor.
        /// </summary>
        public void HandleDeleteStudent(IStudent student)
        {
            if (DeletingStudent != null)
                DeletingStudent();

            // close the student's takes, if they are open
            if (student.Takes != null && student.Takes.Length > 0)
            {
                foreach (ITake take in student.Takes)
                {
                    if ((ActivePlaybackTakeA as ITake == take)
                        || (ActivePlaybackTakeB as ITake == take))
                    {
                        CloseTake((Take)take);
                    }
                }
            }

            Repository.FlushScope();

            if (StudentDeleted != null)
                StudentDeleted(student, student.Instructor);
        }
    }

    /// <summary>
    /// The sample rate starts at 100 and can be changed freely afterwards.
    /// </summary>
    public class ForcePlateState
    {
        public int SampleRate { get; set; }

        public ForcePlateState()
        {
            SampleRate = 100;
        }
    }
}
