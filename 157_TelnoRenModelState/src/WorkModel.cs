#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Licensing;
using TelnoRen.Logic.Interfaces;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.ViewModel.Interfaces;
using Action = System.Action;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Present.MyDialogs;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

#endregion

namespace TelnoRen.Model.State
{
    public delegate void TakeLoadDelegate(ViewPort viewPort, ITake openedTake);

    public delegate void ScreenCaptureStateChangedDelegate(ScreenCaptureStateEnum screenCaptureState);

    public class WorkModel : IWorkModel
    {
        private readonly CaptureModel _captureModel;
        private readonly PlaybackModel _playbackModel;
        private readonly PersistenceModel _persistenceModel;
        private readonly LicenseService _licenseService;

        private IClub _activeClub;
        private IInstructor _activeInstructor;
        private ISession _activeSession;
        private IStudent _activeStudent;
        private IStudentGroup _activeStudentGroup;
        private SessionType _currentSessionType;

        public WorkModel(CaptureModel captureModel, PlaybackModel playbackModel, PersistenceModel persistenceModel, LicenseService licenseService)
        {
            if (captureModel == null) throw new ArgumentNullException("captureModel");
            if (playbackModel == null) throw new ArgumentNullException("playbackModel");
            if (persistenceModel == null) throw new ArgumentNullException("persistenceModel");
            if (licenseService == null) throw new ArgumentNullException("licenseService");

            _captureModel = captureModel;
            _playbackModel = playbackModel;
            _persistenceModel = persistenceModel;
            _licenseService = licenseService;

            // Assigning through the property setter wires all repository events to the relay
            // handlers below, so listeners of this class hear library changes without subscribing
            // to the repository themselves.
            Repository = _persistenceModel.Database.Repository;

            // Search filters start empty; every add, update, remove and clear below edits this one
            // list and passes the same instance to SearchFilterChanged listeners rather than a
            // copy.
            SearchFilters = new List<SearchFilter>();

            // The handler is empty, so capture state changes reach this class but change nothing
            // here.
            _captureModel.StateChanged += CaptureStateChanged;
        }
        

        public ITake PreviouslyOpenTakeInB { get; private set; }
        public List<SearchFilter> SearchFilters { get; private set; }

        private readonly IList<ITakeProcessor> m_PreProcessors = new List<ITakeProcessor>();
        private TelnoRenRepository _repository;

        /// <summary>
        /// This stack contains the recently images the user have opened, so the application will know what
        /// Takes to choose if the user opens take B. It might also later on be used for switching between 
        /// recent takes.
        /// </summary>
        public readonly ObservableCollection<ITake> StackTakes = new ObservableCollection<ITake>();

        /// <summary>
        /// Cache for sessions opened by students. 
        /// </summary>
        public readonly Dictionary<IStudent, ISession> StudentSessions = new Dictionary<IStudent, ISession>();

        /// <summary>
        /// Internal session cache of working takes, maintained right now by this class when we capture and open and close takes
        /// Then we really don't have to go to the database until we close takes and put it back to disk. This is used for the
        /// images currently on screen
        /// </summary>
        public readonly List<ITake> TouchedTakesInSession = new List<ITake>();

        /// <summary>
        /// The Swing Working Repository. This is the access DB object for the Swings in the database
        /// </summary>
        public TelnoRenRepository Repository
        {
            get { return _repository; }
            private set
            {
                // Handlers are detached from the outgoing repository first so a replaced
                // repository no longer calls into this model.
                if (_repository != null)
                {
                    _repository.AddedTake -= HandleAddTake;
                    _repository.AddingTake -= HandleAddingTake;
                    _repository.AddedSession -= HandleAddedSession;
                    _repository.AddingSession -= HandleAddingSession;
                    _repository.AddedStudent -= HandleAddStudent;
                    _repository.AddingStudent -= HandleAddingStudent;
                    _repository.DeletingClub -= RepositoryDeletingClub;
                    _repository.DeletedClub -= RepositoryDeletedClub;
                    _repository.DeletedTake -= HandleDeleteTake;
                    _repository.DeletingTake -= HandleDeletingTake;
                    _repository.DeletedSession -= HandleDeleteSession;
                    _repository.DeletingSession -= HandleDeletingSession;
                    _repository.DeletedStudent -= HandleDeleteStudent;
                    _repository.DeletingStudent -= HandleDeletingStudent;
                    _repository.ShouldDeleteEmptySession -= RepositoryShouldDeleteEmptySession;
                    _repository.AddedClub -= HandleAddClub;
                }

                _repository = value;
                if (_repository != null)
                {
                    _repository.AddedTake += HandleAddTake;
                    _repository.AddingTake += HandleAddingTake;
                    // StudentGroupAdded and StudentGroupDeleted are attached here but are not in
                    // the detach list above, so replacing the repository leaves those two
                    // subscriptions on the old instance.
                    _repository.StudentGroupAdded += HandleStudentGroupAdded;
                    _repository.StudentGroupDeleted += HandleStudentGroupDeleted;
                    _repository.AddedSession += HandleAddedSession;
                    _repository.AddingSession += HandleAddingSession;
                    _repository.AddedStudent += HandleAddStudent;
                    _repository.AddingStudent += HandleAddingStudent;
                    _repository.DeletedTake += HandleDeleteTake;
                    _repository.DeletingTake += HandleDeletingTake;
                    _repository.DeletedSession += HandleDeleteSession;
                    _repository.DeletingSession += HandleDeletingSession;
                    _repository.DeletingClub += RepositoryDeletingClub;
                    _repository.DeletedClub += RepositoryDeletedClub;
                    _repository.DeletedStudent += HandleDeleteStudent;
                    _repository.DeletingStudent += HandleDeletingStudent;
                    _repository.AddedClub += HandleAddClub;
                    _repository.ShouldDeleteEmptySession += RepositoryShouldDeleteEmptySession;
                }
            }
        }

        private bool _isSearching;
        private bool _isUpdatingAnalysis;
        private bool _isUpdatingLibrary;

        public bool IsSearching
        {
            set
            {
                // The guard means Searching fires only on a real change; setting the same value
                // twice raises nothing.
                if (_isSearching == value) return;
                _isSearching = value;
                if (Searching != null)
                    Searching(_isSearching);
            }
        }

        public bool IsUpdatingLibrary
        {
            set
            {
                if (_isUpdatingLibrary == value) return;
                _isUpdatingLibrary = value;
                if (UpdatingLibrary != null)
                    UpdatingLibrary(_isUpdatingLibrary);
            }
        }

        public bool IsUpdatingAnalysis
        {
            set
            {
                if (_isUpdatingAnalysis == value) return;
                _isUpdatingAnalysis = value;
                if (UpdatingAnalysis != null)
                    UpdatingAnalysis(_isUpdatingAnalysis);
            }
        }

        public LicenseService ActiveLicense
        {
            get { return _licenseService; }
        }

        /// <summary>
        /// The student being picked on the students listbox
        /// </summary>
        public IStudent ActiveStudent
        {
            get { return _activeStudent; }
            private set
            {
                // Reference equality guard: re-selecting the same student raises no
                // ActiveStudentChanged event. The log line reads FullName, so a null student
                // throws here after the field has already been set.
                if (_activeStudent == value) return;
                _activeStudent = value;
                    Log.Model.Info("WorkModel.ActiveStudent: Changed to: " + _activeStudent.FullName);
                if (ActiveStudentChanged != null)
                    ActiveStudentChanged(_activeStudent);
            }
        }

        /// <summary>
        /// The student group being picked on the students listbox
        /// </summary>
        public IStudentGroup ActiveStudentGroup
        {
            get { return _activeStudentGroup; }
            private set
            {
                _activeStudentGroup = value;
                if (ActiveStudentGroupChanged != null)
                    ActiveStudentGroupChanged(_activeStudentGroup);
            }
        }

        /// <summary>
        /// The current session club.
        /// </summary>
        public IClub ActiveClub
        {
            get
            {
                // Lazily falls back to the repository's default club, so the getter is never null
                // while the repository supplies one; setting null just makes the next read fetch
                // the default again.
                if (_activeClub == null)
                    _activeClub = _repository.GetDefaultClub();

                return _activeClub;
            }
            set
            {
                _activeClub = value;
                if (ActiveClubChanged != null)
                    ActiveClubChanged(_activeClub);
            }
        }

        /// <summary>
        /// The instructor that is currently logged in.
        /// </summary>
        public IInstructor ActiveInstructor
        {
            get { return _activeInstructor; }
            set
            {
                _activeInstructor = value;
                if (ActiveInstructorChanged != null)
                    ActiveInstructorChanged(_activeInstructor);
            }
        }

        /// <summary>
        /// Contains the previous application state
        /// </summary>
        public SystemStateEnum PreviousState { get; set; }

        private ScreenCaptureStateEnum _screenCaptureState;
        public ScreenCaptureStateEnum ScreenCaptureState
        {
            get { return _screenCaptureState; }
            set
            {
                _screenCaptureState = value;
                if (ScreenCaptureStateChanged != null)
                {
                    ScreenCaptureStateChanged(_screenCaptureState);
                }
            }
        }

        private void CaptureStateChanged()
        {
        }

        private SystemStateEnum _systemState;
        public SystemStateEnum SystemState
        {
            get { return _systemState; }
            private set
            {
                // PreviousState is updated only on a real transition, so after setting the same
                // state twice it still holds the state before the last change.
                if (value != _systemState)
                {
                    Log.Model.Debug("WorkModel.SystemState set to " + value);

                    // Store the previous state of the application
                    PreviousState = _systemState;

                    // The new value is stored before SystemStateChanged fires, so handlers reading
                    // SystemState see the new state and receive the old one as the second
                    // argument.
                    _systemState = value;
                    if (SystemStateChanged != null)
                        SystemStateChanged(value, PreviousState);
                }
            }
        }

        /// <summary>
        /// The session currently worked on
        /// </summary>
        public ISession ActiveSession
        {
            get { return _activeSession; }
            set
            {
                _activeSession = value;
                if (SessionModeChanged != null)
                {
                    // With no session, listeners get default(SessionType) rather than a value read
                    // from a null session.
                    if (_activeSession == null)
                        SessionModeChanged(default(SessionType));
                    else
                        SessionModeChanged(_activeSession.Type);
                }
                if (ActiveSessionChanged != null)
                    ActiveSessionChanged(value);
            }
        }

        public SessionType CurrentSessionType
        {
            get { return _currentSessionType; }
        }

        public bool WorkSessionActive { get; set; }

        public PlaybackModel Playback
        {
            get { return _playbackModel; }
        }

        private bool RepositoryShouldDeleteEmptySession(ISession session)
        {
            //Don't allow deleting the active session.
            if (session == ActiveSession)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes down any session.
        /// </summary>
        private void WorkSessionEnded()
        {
            Log.Model.Debug("Work session ended event fired");

            // Close and clear the stack
            for (int i = StackTakes.Count; i > 0; i--)
            {
                StackTakes.RemoveAt(i - 1);
            }


            if (WorkSessionEndedEvent != null) 
                WorkSessionEndedEvent();

            // Cleared after WorkSessionEndedEvent, so handlers of that event can still read the
            // last take shown in B.
            PreviouslyOpenTakeInB = null;
        }


        public void ChangeActiveStudent(IStudent student)
        {                       
            ActiveStudent = student;

            // In multi-student mode each student keeps a cached session in StudentSessions;
            // switching to a student whose cached session has no takes deletes it, and the cache
            // entry is reset to null by HandleDeleteSession when the repository raises
            // DeletedSession.
            if (_currentSessionType == SessionType.MultiStudentSession)
            {
                if (StudentSessions.ContainsKey(student))
                {
                    if (StudentSessions[student] != null && StudentSessions[student].Takes.Count == 0)
                    {
                        Repository.DeleteSession(StudentSessions[student]);                        
                    }
                }                    
            }
            else
            {
                // In single-student mode the session belongs to the previous student: it is
                // deleted if still empty and then dropped, so a new session is created for the new
                // student.
                if (ActiveSession != null && ActiveSession.Takes.Count == 0)
                {
                    Repository.DeleteSession(ActiveSession);
                }
                ActiveSession = null;
            }
        }

        public void ChangeSessionType(SessionType type)
        {
            _currentSessionType = type;
            // Dropping the session notifies SessionModeChanged with the default type, because the
            // old session's type no longer applies.
            ActiveSession = null;
        }

        public void ChangeActiveStudentGroup(IStudentGroup studentGroup)
        {
            if (studentGroup != null)
            {
                // Selecting a group forces multi-student mode; passing null leaves the current
                // session type as it was.
                _currentSessionType = SessionType.MultiStudentSession;
            }

            ActiveStudentGroup = studentGroup;

            if (ActiveStudentGroup != null)
            {
                // The first student of the group becomes active, so a group with an empty Students
                // list throws here.
                ActiveStudent = ActiveStudentGroup.Students[0];
            }
        }

        public void ToggleArm(bool armEnabled)
        {
            if (armEnabled)
            {
                // Arming always moves to pre-capture; disarming only changes state when currently
                // pre-capture, going to review if any take is on screen and to initializing
                // otherwise.
                SystemState = SystemStateEnum.StatePreCaptureReady;
            }
            else if (SystemState == SystemStateEnum.StatePreCaptureReady)
            {
                if (_playbackModel.ActivePlaybackTakeA == null && _playbackModel.ActivePlaybackTakeB == null)
                {
                    SystemState = SystemStateEnum.StateInitializing;
                }
                else
                {
                    SystemState = SystemStateEnum.StateReview;
                }
            }
        }

        public event Action<bool> UpdatingLibrary;
        public event Action<bool> UpdatingAnalysis;
        public event Action<bool> Searching;

        public event Action<ITake, IClub> ClubChanged;
        public event Action EmailFailedDialogClosed;
        public event Action OpenEmailFailedDialog;

        private void RepositoryDeletedClub(IClub obj)
        {
            if (DeletedClub != null)
            {
                DeletedClub(obj);
            }
        }

        private void RepositoryDeletingClub(IClub obj)
        {
            if (DeletingClub != null)
            {
                // The repository passes the club, but DeletingClub listeners are called without
                // it.
                DeletingClub();
            }
        }

        private void HandleAddClub(ITake arg1, IClub arg2)
        {
            if (ClubAdded != null)
                ClubAdded(arg1, arg2);
        }

        private void HandleAddingSession(ISession arg1, IStudent arg2)
        {
        }

        private void HandleAddedSession(ISession session, IStudent student)
        {
            if (SessionAdded != null)
                SessionAdded(session, student);
        }

        private void HandleDeletingStudent(IStudent obj)
        {
            if (DeletingStudent != null)
            {
                DeletingStudent();
            }
        }

        private void HandleDeletingSession(ISession obj)
        {
            if (DeletingSession != null)
            {
                DeletingSession();
            }
        }

        private void HandleDeletingTake(ITake obj)
        {
            if (DeletingTake != null)
            {
                DeletingTake();
            }
        }

        private void HandleAddingStudent(IStudent arg1, IInstructor arg2)
        {
        }

        private void HandleAddingTake(ITake arg1, ISession arg2)
        {
        }

        /// <summary>
        /// Change the current club. When you change the club, the swing is automatically saved
        /// (as databases generally treat integrity)
        /// </summary>
        /// <param name="take"></param>
        /// <param name="club"></param>
        public void ChangeClub(ITake take, IClub club)
        {
            if (take != null && club != null)
            {
                // The club change is written through the repository straight away, not deferred to
                // CloseTake.
                _repository.ChangeClubInTake(take, club);

                // Fire the event of changed Club
                if (ClubChanged != null)
                    ClubChanged(take, club);
            }
        }

        /// <summary>
        /// Event invoked when A or B take is opened for readiness
        /// </summary>
        public event TakeLoadDelegate TakeOpened;

        public event TakeLoadDelegate TakeClosed;
        public event Action<IInstructor> ActiveInstructorChanged;
        public event Action<IStudent> ActiveStudentChanged;
        public event Action<ISession> ActiveSessionChanged;
        public event Action<IClub> ActiveClubChanged;
        public event Action<IStudentGroup> ActiveStudentGroupChanged;

        /// <summary>
        /// Event invoked when something is saved to the repository
        /// </summary>
        public event TakeAdded TakeAdded;

        public event StudentGroupAdded StudentGroupAdded;
        public event TakeDeleted TakeDeleted;
        public event TakeOpening TakeOpening;
        public event SessionAdded SessionAdded;
        public event SessionDeleted SessionDeleted;
        public event StudentDeleted StudentDeleted;
        public event DeletingTake DeletingTake;
        public event DeletingSession DeletingSession;
        public event DeletingStudent DeletingStudent;
        public event DeletingClub DeletingClub;
        public event ClubDeleted DeletedClub;

        /// <summary>
        /// This event is fired when something has been taken and is ready for 
        /// playback. The logic layer will listen for this to do post-processing publishing and other things
        /// for the sake of stack.
        /// </summary>
        public event TakeReadyForPlayback TakeReadyForPlayback;

        public event StudentAdded StudentAdded;
        public event ClubAdded ClubAdded;
        public event WorkSessionStarted WorkSessionStarted;
        public event WorkSessionEnding WorkSessionEnding;
        public event SessionModeChanged SessionModeChanged;
        public event Action WorkSessionEndedEvent;
        public event StudentGroupDeleted StudentGroupDeleted;
        public event FilterChanged SearchFilterChanged;

        public void OnTakeReadyForPlayback(ITake take, ISession session)
        {
            var handler = TakeReadyForPlayback;
            if (handler != null) handler(take, session);
        }
        public event SystemStateChangedDelegate SystemStateChanged;
        public event ScreenCaptureStateChangedDelegate ScreenCaptureStateChanged;

        public event Action BallHitTriggered;

        public void AddTakePreProcessor(ITakeProcessor p)
        {
            m_PreProcessors.Add(p);
        }

        public void RemoveTakePreProcessor(ITakeProcessor p)
        {
            m_PreProcessors.Remove(p);
        }

        /// <summary>
        /// Open a take from file system or btlink input
        /// We just unserialize the sixsix file, notify the event handlers (to illustrate the take on screen)
        /// then we put the take in the stack and we store the serialized version if we're in edit mode. Finally we
        /// set ourselves, the app, in the Playback state.
        /// </summary>
        /// <param name="viewPort"></param>
        /// <param name="openedTake"></param>
        public void OpenTake(ViewPort viewPort, ITake openedTake)
        {
            try
            {
                // Calls ToString on the take before the try body does anything else, so a null
                // take fails here and goes to the catch, which only closes the viewport.
                Log.Model.InfoFormat("Opening take #{0} in viewport {1}", openedTake.ToString(), viewPort);

                using (ProfilingHelper.Create("", false))
                {
                    LogPressurePadFilterInfo(openedTake);

                    // If the viewPort is A and the take is already open in A, disregard
                    if (viewPort == ViewPort.View_A)
                    {
                        // Reopening the take already shown in the same viewport returns early, so
                        // no events fire, processors do not run again and the state is unchanged.
                        if (openedTake == _playbackModel.ActivePlaybackTakeA)
                        {
                            return;
                        }
                    }

                    // If the viewPort is B and the take is already open in B, disregard
                    else
                    {
                        // Opening anything in B clears PreviouslyOpenTakeInB, even when the take
                        // is already there and the method returns next.
                        PreviouslyOpenTakeInB = null;
                        if (openedTake == _playbackModel.ActivePlaybackTakeB)
                        {
                            return;
                        }
                    }

                    // Event
                    if (TakeOpening != null)
                        TakeOpening(openedTake, openedTake.Session);

                    // Pre-processors run in registration order on the take before it is shown and
                    // before the hardware version default below is applied.
                    foreach (ITakeProcessor p in m_PreProcessors)
                    {
                        p.Process(openedTake);
                    }

                    // Version 0 marks data recorded without a motion plate version; the take is
                    // given the fallback version so later playback code has a version to use.
                    if (openedTake.Data.MotionPlateVersion == 0)
                    {
                        Log.Model.Warn("Opening take with unversioned hardware data. Setting to fallback version " + MotionPlateSpecifications.FallbackVersionNumber);
                        openedTake.Data.MotionPlateVersion = MotionPlateSpecifications.FallbackVersionNumber;
                    }

                    // Close the take that occupies the viewPorts
                    CloseTake(viewPort, false);

                    // Insert the new take into the appropriate viewPort
                    if (viewPort == ViewPort.View_A)
                    {
                        _playbackModel.OpenTakeA(openedTake);
                    }
                    else
                    {
                        _playbackModel.OpenTakeB(openedTake);
                    }

                    // Push the most recently opened take onto the stack
                    // It'll be used to see in which viewPort we put the take when 
                    // user presses "open b take"
                    if (!StackTakes.Contains(openedTake))
                        StackTakes.Add(openedTake);

                    // Save the take in our session cache for session takes which we only read and write to once at the end of the session
                    TouchedTakesInSession.Add(openedTake);

                    // Change the state of the application to review mode where the user can modify
                    // the session
                    SystemState = SystemStateEnum.StateReview;

                    // Event
                    if (TakeOpened != null)
                        TakeOpened(viewPort, openedTake);
                }
            }
            catch (Exception e)
            {
                // Any failure while opening, including from pre-processors or listeners, is
                // logged, shown to the user and the viewport is cleared without saving.
                Log.Model.Error("An error occured when opening the take. Closing the take. Reason: " + e);
                MessageDialog.ShowErrorDialog("Could not open take", "An error occured when loading the take and it will not be opened. If the problem persists, please contact support.");
                CloseTake(viewPort, false);
            }
        }

        private static void LogPressurePadFilterInfo(ITake openedTake)
        {
            if (openedTake == null) return;
            IPressureData pd = openedTake.Data.PressurePad;
            if (pd == null) return;

            var sb = new StringBuilder();
            if (pd.FilterParameters == null)
            {
                sb.Append("none");
            }
            else
            {
                foreach (double p in pd.FilterParameters)
                    sb.Append(p + ",");
            }
            // Trims the trailing comma left by the loop; with "none" the last character is 'e', so
            // Replace over that one character finds no comma and changes nothing. Example: params
            // 1 and 2 give "1,2," then "1,2".
            if (sb.Length > 0)
                sb.Replace(",", "", sb.Length - 1, 1);

            Log.Model.InfoFormat("WorkModel.LogPressurePadFilterInfo(): Take MP={2} filter={0} with params ({1}).", pd.FilterType, sb, openedTake.Data.MotionPlateVersion);
        }

        /// <summary>
        /// Close a take by removing it from the viewPort holder its in.
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="saveTake"></param>
        public void CloseTake(ViewPort viewport, bool saveTake = true)
        {
            ITake closedTake = null;
            // Any value other than View_A or View_B throws before anything is saved or any state
            // changes.
            switch (viewport)
            {
                case ViewPort.View_A:
                    closedTake = _playbackModel.ActivePlaybackTakeA;
                    _playbackModel.CloseTakeA();
                    // TakeClosed fires after the playback model has released the take and before
                    // it is saved.
                    if (closedTake != null && TakeClosed != null)
                        TakeClosed(ViewPort.View_A, closedTake);
                    break;

                case ViewPort.View_B:
                    closedTake = _playbackModel.ActivePlaybackTakeB;
                    _playbackModel.CloseTakeB();
                    if (closedTake != null && TakeClosed != null)
                        TakeClosed(ViewPort.View_B, closedTake);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("viewport");
            }

            if (closedTake != null)
            {
                // Saving is the default; OpenTake and the deletion paths pass false, so only
                // explicit closes such as EndWorkSession write the take back.
                if (saveTake)
                {
                    _repository.SaveTake(closedTake);
                }
            }

            // Return the application to the default state if there's not a single take
            // on screen
            if (Playback.ActivePlaybackTakeA == null && Playback.ActivePlaybackTakeB == null)
            {
                SystemState = SystemStateEnum.StateInitializing;
            }

        }

        /// <summary>
        /// Starts a new session
        /// </summary>
        public void StartWorkSession()
        {
            WorkSessionActive = true;
            Log.Model.Debug("Firing WorkSessionStarted event (debugging)");
            if (WorkSessionStarted != null)
                WorkSessionStarted();
            else
            {
                Log.Model.Debug("No listeners to WorkSessionStarted! Bug? (debugging)");
            }
        }
        
        /// <summary>
        /// Ends the current session
        /// </summary>
        public void EndWorkSession()
        {
            // WorkSessionEnding fires before anything is torn down, so listeners still see the
            // open takes and the active group.
            if (WorkSessionEnding != null)
                WorkSessionEnding();

            // No longer in a session mode
            WorkSessionActive = false;

            // Deselect the open student group
            ChangeActiveStudentGroup(null);

            Log.Model.Debug("Closing all open swings");

            // Both views are closed with saving, so edits to open takes are persisted before the
            // empty-session cleanup.
            CloseTake(ViewPort.View_A);
            CloseTake(ViewPort.View_B);

            // Close and clear the stack
            StackTakes.RemoveAll();

            Log.Model.Debug("Save settings model");
            // Runs after the takes are saved so sessions given takes during this session are not
            // treated as empty; the active session is still protected by
            // RepositoryShouldDeleteEmptySession.
            Repository.DeleteEmptySessions();

            // Fire off the close down event
            WorkSessionEnded();
        }

        /// <summary>
        /// Update a searchable filetype
        /// </summary>
        public void UpdateSearchFilter(SearchFilter filter, SearchFilter updatedValue)
        {
            // IndexOf uses the filter's equality, so only the first matching entry is replaced; if
            // the filter is absent nothing changes and no event fires.
            int index = SearchFilters.IndexOf(filter);
            if (index != -1)
            {
                SearchFilters[index] = updatedValue;
                if (SearchFilterChanged != null)
                    SearchFilterChanged(SearchFilters);
            }
        }

        /// <summary>
        /// Add a searchable file type
        /// </summary>
        /// <param name="searchFilters"></param>
        public void AddSearchFilters(List<SearchFilter> searchFilters)
        {
            foreach (SearchFilter filter in searchFilters)
            {
                SearchFilters.Add(filter);
            }

            // Fires once for the whole batch, even when the given list is empty.
            if (SearchFilterChanged != null)
                SearchFilterChanged(SearchFilters);
        }

        /// <summary>
        /// Add a searchable file type
        /// </summary>
        /// <param name="filter"></param>
        public void AddSearchFilter(SearchFilter filter)
        {
            SearchFilters.Add(filter);
            if (SearchFilterChanged != null)
                SearchFilterChanged(SearchFilters);
        }

        /// <summary>
        /// Remove searchable file types
        /// </summary>
        /// <param name="searchFilters"></param>
        public void RemoveSearchFilters(List<SearchFilter> searchFilters)
        {
            foreach (SearchFilter filter in searchFilters)
            {
                if (SearchFilters.Contains(filter))
                {
                    SearchFilters.Remove(filter);
                }
            }

            // Fires once after the batch, even if none of the filters were present.
            if (SearchFilterChanged != null)
                SearchFilterChanged(SearchFilters);
        }

        /// <summary>
        /// Remove searchable file types
        /// </summary>
        /// <param name="filter"></param>
        public void RemoveSearchFilter(SearchFilter filter)
        {
            if (SearchFilters.Contains(filter))
            {
                SearchFilters.Remove(filter);

                if (SearchFilterChanged != null)
                    SearchFilterChanged(SearchFilters);
            }
        }

        public void ClearAllSearchFilters()
        {
            SearchFilters.Clear();

            if (SearchFilterChanged != null)
                SearchFilterChanged(SearchFilters);
        }

        public void TriggerBallHit()
        {
            if (BallHitTriggered != null)
                BallHitTriggered();
        }

        /// <summary>
        /// Re-fire the new student event for external subscribers
        /// </summary>
        /// <param name="student"></param>
        /// <param name="instructor"></param>
        private void HandleAddStudent(IStudent student, IInstructor instructor)
        {
            if (StudentAdded != null)
                StudentAdded(student, instructor);
        }

        /// <summary>
        /// Re-fire the TakeAdded event
        /// </summary>
        /// <param name="take"></param>
        /// <param name="session"></param>
        private void HandleAddTake(ITake take, ISession session)
        {
            if (TakeAdded != null)
                TakeAdded(take, session);
        }

        /// <summary>
        /// Re-fire the StudentGroupAdded event
        /// </summary>
        /// <param name="studentGroup"></param>
        private void HandleStudentGroupAdded(IStudentGroup studentGroup)
        {
            if (StudentGroupAdded != null)
                StudentGroupAdded(studentGroup);
        }

        private void HandleStudentGroupDeleted(IStudentGroup studentGroup)
        {
            // Deselecting happens before StudentGroupDeleted fires, so handlers see no active
            // group when the deleted one was active.
            if (studentGroup == ActiveStudentGroup)
            {
                // Unload open student
                ChangeActiveStudentGroup(null);
            }
            
            // Fire the client handlers
            if (StudentGroupDeleted != null)
                StudentGroupDeleted(studentGroup, _activeInstructor);
        }

        /// <summary>
        /// Let anyone that is subscribing to the delete event know
        /// </summary>
        /// <param name="take"></param>
        private void HandleDeleteTake(ITake take)
        {
            // The repository raises DeletingTake as well, so listeners to this event may be called
            // twice for one deletion.
            if (DeletingTake != null)
            {
                DeletingTake();
            }

            // The deleted take is closed without saving, so nothing is written back for a take
            // that no longer exists.
            CloseTakeDueToDeletion(take);

            // Make sure the image isn't stuck in memory
            if (StackTakes.Contains(take))
                StackTakes.Remove(take);

            // Empty hanging object if deleted
            if(PreviouslyOpenTakeInB == take)
            {
                PreviouslyOpenTakeInB = null;
            }

            // Fire the client handlers
            if (TakeDeleted != null)
                TakeDeleted(take, take.Session);
        }

        private void CloseTakeDueToDeletion(ITake take)
        {
            if (_playbackModel.ActivePlaybackTakeA != null && _playbackModel.ActivePlaybackTakeA.Equals(take))
            {
                CloseTake(ViewPort.View_A, false);
            }

            if (_playbackModel.ActivePlaybackTakeB != null && _playbackModel.ActivePlaybackTakeB.Equals(take))
            {
                CloseTake(ViewPort.View_B, false);
            }
        }

        private void HandleDeleteSession(ISession session, List<int> takesToDelete)
        {
            if (DeletingSession != null)
            {
                DeletingSession();
            }

            // ContainsValue checks the session, but the entry is found through session.Student, so
            // the cache key must be that student; the entry is set to null rather than removed.
            if (StudentSessions.ContainsValue(session))
            {
                StudentSessions[session.Student] = null;
            }

            // Close takes in the current session
            var removedTakes = new List<ITake>();
            // Takes are matched by id here because only ids are passed for the deleted takes.
            if (takesToDelete != null && takesToDelete.Count > 0)
            {
                foreach (int toDelete in takesToDelete)
                {
                    // Close if it's the open take
                    if(_playbackModel.ActivePlaybackTakeA != null && _playbackModel.ActivePlaybackTakeA.id == toDelete)
                    {
                        CloseTakeDueToDeletion(_playbackModel.ActivePlaybackTakeA);
                    }
                    else if (_playbackModel.ActivePlaybackTakeB != null && _playbackModel.ActivePlaybackTakeB.id == toDelete)
                    {
                        CloseTakeDueToDeletion(_playbackModel.ActivePlaybackTakeB);
                    }

                    // Remove from the stack
                    foreach (int takeId in takesToDelete)
                    {
                       int id = toDelete;
                       removedTakes.AddRange(StackTakes.Where(stackTake => stackTake.id == id));
                    }
                }

                // Removal is deferred until matching ends so the stack is not changed while the
                // Where query enumerates it.
                foreach (var obj in removedTakes)
                {
                    StackTakes.Remove(obj);
                }
            }

            // Clearing the active session also notifies SessionModeChanged and
            // ActiveSessionChanged before SessionDeleted fires.
            if (ActiveSession == session)
            {
                ActiveSession = null;
            }

            // Fire the client handlers
            if (SessionDeleted != null)
                SessionDeleted(session, session.Student, takesToDelete);
        }

        public void HandleDeleteStudent(IStudent student, List<int> takeIds)
        {
            if (DeletingStudent != null)
            {
                DeletingStudent();
            }

            // takeIds is read without a null check, so callers must pass a list, even if empty,
            // whenever a take is on screen.
            if (_playbackModel.ActivePlaybackTakeA != null)
            {
                if (takeIds.Contains(_playbackModel.ActivePlaybackTakeA.id))
                {
                    CloseTakeDueToDeletion(_playbackModel.ActivePlaybackTakeA);
                }
            }

            if (_playbackModel.ActivePlaybackTakeB != null)
            {
                if (takeIds.Contains(_playbackModel.ActivePlaybackTakeB.id))
                {
                    CloseTakeDueToDeletion(_playbackModel.ActivePlaybackTakeB);
                }
            }

            if (StudentDeleted != null)
                StudentDeleted(student, student.Instructor, takeIds);
        }

        public void RequestMailFailedDialog() {

            if(OpenEmailFailedDialog != null) {
                OpenEmailFailedDialog();
            }
        }

        public void MailFailedDialogClosed() {
            if (EmailFailedDialogClosed != null) {
                EmailFailedDialogClosed();
            }
        }
    }
}
