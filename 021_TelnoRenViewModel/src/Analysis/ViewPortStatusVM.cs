/*
 * Drives the status overlay of one video viewport: who is recording or being played back, which
 * club is attached, how many camera angles it may show, and a club tree for choosing a club. The
 * constructor builds the tree from the repository, then subscribes to workspace events whose
 * handlers fill GolferName, ClubName, InfoText and StatusVisible from the active student and club
 * while recording, or from this viewport's open take during playback. Viewport One follows
 * playback take A and Two follows take B. A chosen club goes back to the workspace, as the active
 * club when recording or as a club change on this viewport's take otherwise.
 */
using System;
using System.Linq;
using TelnoRen.Collect.Video;
using TelnoRen.Common;
using TelnoRen.LightWeightViewModel;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.State;
using TelnoRen.Model.System;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.General;

namespace TelnoRen.ViewModel.Analysis
{
    public class ViewPortStatusVM : ViewModelBase
    {
        public enum VideoZoomModeEnum
        {
            ZoomFill,
            ZoomFit
        }

        #region fields

        private readonly VideoSourceManagementService _videoSourceManagementService;
        private readonly StateModel _stateModel;
        /// <summary>
        /// Chooses which playback take this instance follows: One reads ActivePlaybackTakeA, Two
        /// reads ActivePlaybackTakeB; while recording only One shows status.
        /// </summary>
        private readonly ViewPort _viewPort;
        private string _visualState;
        private string _infoText;
        /// <summary>
        /// Only ever holds a value already clamped by the AngleCount setter.
        /// </summary>
        private General.ViewEnum _angleCount;

        private string _clubName;
        private bool _clubsMenuChecked;
        private string _golferName;

        /// <summary>
        /// Matched against each tree child's Tag in SelectClubInTreeView to decide which club is
        /// highlighted.
        /// </summary>
        private IClub _selectedClub;
        private bool _statusVisible;
        private VideoZoomModeEnum _viewPortZoomMode;
        #endregion

        #region Constructor

        public ViewPortStatusVM(VideoSourceManagementService videoSourceManagementService, StateModel stateModel, ViewPort viewPort)
        {
            _videoSourceManagementService = videoSourceManagementService;
            _stateModel = stateModel;
            _viewPort = viewPort;
            // Clubs has to exist before InitClubs runs, because InitClubs adds the type nodes to
            // it.
            Clubs = new ThreadSafeObservableCollection<TreeViewItemVM>();

            InitClubs();

            _stateModel.Workspace.ActiveStudentChanged += WorkspaceActiveStudentChanged;

            _stateModel.Workspace.ScreenCaptureStateChanged += WorkspaceScreenCaptureStateChanged;
            _stateModel.Workspace.TakeOpened += WorkspaceTakeOpened;
            _stateModel.Workspace.TakeClosed += WorkspaceTakeClosed;
            _stateModel.Workspace.SystemStateChanged += WorkspaceSystemStateChanged;
            _stateModel.Workspace.ClubChanged += WorkspaceClubChanged;
            _stateModel.Workspace.WorkSessionEnding += WorkspaceWorkSessionEnding;
            _stateModel.Workspace.WorkSessionEndedEvent += Workspace_WorkSessionEndedEvent;
            StatusVisible = false;
        }

        /// <summary>
        /// Selects the repository's default club when there is one; a null default leaves the
        /// selection alone. Going through the SelectedClub setter means the workspace club or the
        /// open take's club is updated too.
        /// </summary>
        private void Workspace_WorkSessionEndedEvent()
        {
            if (_stateModel.Workspace.Repository.GetDefaultClub() != null)
            {
                SelectedClub = _stateModel.Workspace.Repository.GetDefaultClub();
            }
        }

        private void WorkspaceWorkSessionEnding()
        {
        }

        /// <summary>
        /// Maps the capture state to a view state name; any other state leaves VisualState as it
        /// was.
        /// </summary>
        private void WorkspaceScreenCaptureStateChanged(ScreenCaptureStateEnum currentScreenCaptureState)
        {
            switch (currentScreenCaptureState)
            {
                case ScreenCaptureStateEnum.Capturing:
                    VisualState = "RecordingEnabled";
                    break;
                case ScreenCaptureStateEnum.Idle:
                    VisualState = "RecordingDisabled";
                    break;
            }
        }
        #endregion

        #region Public Properties

        public string VisualState
        {
            get { return _visualState; }
            set
            {
                if (_visualState == value)
                {
                    return;
                }
                _visualState = value;
                RaisePropertyChanged("VisualState");
            }
        }

        public string InfoText
        {
            get { return _infoText; }
            set
            {
                if (_infoText == value)
                {
                    return;
                }
                _infoText = value;
                RaisePropertyChanged("InfoText");
            }
        }

        /// <summary>
        /// The setter has no equality check, so every assignment, even of the current value, raises
        /// AngleCountChanged and a property change.
        /// </summary>
        public General.ViewEnum AngleCount
        {
            get
            {
                return _angleCount;
            }
            set
            {
                // Values above the limit are lowered to it and lower ones are kept; for example,
                // recording in viewport One with two enabled and connected sources gives a limit
                // of (ViewEnum)2, so any larger request is stored as that.
                if(value > GetMaxAvailableAngles())
                {
                    value = GetMaxAvailableAngles();
                }
                _angleCount = value;

                if (AngleCountChanged != null)
                {
                    AngleCountChanged();
                }
                RaisePropertyChanged("AngleCount");
            }
        }

        /// <summary>
        /// Derives the limit by casting a count straight to ViewEnum, so the enum's numeric values
        /// stand for angle counts. Recording: One gets the number of enabled and connected video
        /// sources, Two is held to Single. Playback: the number of videos in this viewport's take.
        /// Any other state, or playback with no take open, falls back to Single.
        /// </summary>
        private General.ViewEnum GetMaxAvailableAngles()
        {
            switch (_stateModel.Workspace.SystemState)
            {
                case SystemStateEnum.Recording:
                    switch (_viewPort)
                    {
                        case ViewPort.One:
                            return (General.ViewEnum)_videoSourceManagementService.EnabledAndConnectedVideoSources.Count();
                           
                        case ViewPort.Two:
                            return General.ViewEnum.Single;
                            
                    }
                    break;
                case SystemStateEnum.Playback:
                    switch (_viewPort)
                    {
                        case ViewPort.One:
                            if (_stateModel.Workspace.ActivePlaybackTakeA != null)
                            {
                                return (General.ViewEnum)_stateModel.Workspace.ActivePlaybackTakeA.Data.Video.Count;
                            }
                            break;
                        case ViewPort.Two:
                            if (_stateModel.Workspace.ActivePlaybackTakeB != null)
                            {
                                return (General.ViewEnum)_stateModel.Workspace.ActivePlaybackTakeB.Data.Video.Count;
                            }
                            break;
                    }
                    break;
            }

            return General.ViewEnum.Single;
        }

        public bool StatusVisible
        {
            get { return _statusVisible; }
            set
            {
                if (_statusVisible == value)
                {
                    return;
                }
                _statusVisible = value;
                RaisePropertyChanged("StatusVisible");
            }
        }

        /// <summary>
        /// Two levels: one node per club type, each with one child per club carrying that club in
        /// Tag.
        /// </summary>
        public ThreadSafeObservableCollection<TreeViewItemVM> Clubs { get; set; }

        /// <summary>
        /// Any change, on or off, re-syncs the tree highlight with the selected club before
        /// notifying.
        /// </summary>
        public bool ClubsMenuChecked
        {
            get { return _clubsMenuChecked; }
            set
            {
                if (_clubsMenuChecked == value)
                {
                    return;
                }
                _clubsMenuChecked = value;
                SelectClubInTreeView();
                RaisePropertyChanged("ClubsMenuChecked");
            }
        }

        /// <summary>
        /// A different club is first pushed to the workspace, then ClubsMenuChecked is set to
        /// false; if it was true, that setter re-syncs the tree. Assigning the current club returns
        /// early with no side effects.
        /// </summary>
        public IClub SelectedClub
        {
            get { return _selectedClub; }
            set
            {
                if(_selectedClub == value)
                {
                    return;
                }
                _selectedClub = value;
                CheckStateAndChangeClubAccordingly();

                ClubsMenuChecked = false;
                RaisePropertyChanged("SelectedClub");
            }
        }

        public string GolferName
        {
            get { return _golferName; }
            set
            {
                if (_golferName == value)
                {
                    return;
                }
                _golferName = value;
                RaisePropertyChanged("GolferName");
            }
        }

        public string ClubName
        {
            get { return _clubName; }
            set
            {
                if (_clubName == value)
                {
                    return;
                }
                _clubName = value;
                RaisePropertyChanged("ClubName");
            }
        }

        public VideoZoomModeEnum ViewPortZoomMode
        {
            get
            {
                return _viewPortZoomMode;
            }
            set
            {
                if (_viewPortZoomMode == value)
                {
                    return;
                }
                _viewPortZoomMode = value;
                RaisePropertyChanged("ViewPortZoomMode");
            }
        }
        #endregion

        #region Public and Private Methods

        /// <summary>
        /// Selects every child whose Tag matches the selected club and expands its parent, clears
        /// selection from all other children and collapses each parent without a match. With no
        /// match anywhere, every parent ends collapsed and nothing stays selected.
        /// </summary>
        private void SelectClubInTreeView()
        {
            bool selected;
            foreach (TreeViewItemVM parent in Clubs)
            {
                selected = false;
                foreach (TreeViewItemVM child in parent.Children)
                {
                    if (_selectedClub == child.Tag)
                    {
                        child.IsSelected = true;
                        parent.IsExpanded = true;
                        selected = true;
                        Log.Debug("Selected club is: " + parent.Name + "->" + child.Name);
                    }
                    else if (child.IsSelected)
                    {
                       child.IsSelected = false; 
                    }
                }

                if(!selected)
                {
                    parent.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// While recording, the club becomes the workspace's active club and ClubName is set here,
        /// falling back to "Default Club" for null. In any other state the club is applied to this
        /// viewport's take through ChangeClub and ClubName is not touched here; with no take open
        /// nothing happens.
        /// </summary>
        private void CheckStateAndChangeClubAccordingly()
        {
            if (_stateModel.Workspace.SystemState == SystemStateEnum.Recording)
            {
                _stateModel.Workspace.ActiveClub = _selectedClub;
                ClubName = _selectedClub == null ? "Default Club" : _selectedClub.Name;
                return;
            }

            if (_viewPort == ViewPort.One && _stateModel.Workspace.ActivePlaybackTakeA != null)
            {
                _stateModel.Workspace.ChangeClub(_stateModel.Workspace.ActivePlaybackTakeA, _selectedClub);
            }
            else if (_viewPort == ViewPort.Two && _stateModel.Workspace.ActivePlaybackTakeB != null)
            {
                _stateModel.Workspace.ChangeClub(_stateModel.Workspace.ActivePlaybackTakeB, _selectedClub);
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Only while recording does the golfer name follow the active student; in other states it
        /// keeps showing the open take's student.
        /// </summary>
        private void WorkspaceActiveStudentChanged(IStudent student)
        {
            if (_stateModel.Workspace.SystemState != SystemStateEnum.Recording)
            {
                return;
            }

            GolferName = student.FullName;
        }

        /// <summary>
        /// Updates the name only when the changed take is the one this viewport shows: viewport One
        /// checks take A, any other viewport take B.
        /// </summary>
        private void WorkspaceClubChanged(ITake take, IClub club)
        {
            if (_viewPort == ViewPort.One)
            {
                if (take == _stateModel.Workspace.ActivePlaybackTakeA)
                {
                    ClubName = club.Name;
                }
            }
            else if (take == _stateModel.Workspace.ActivePlaybackTakeB)
            {
                ClubName = club.Name;
            }
        }
        #endregion

        #region Events
        public event Action AngleCountChanged;
        #endregion

        #region StateModelEventsMembers
        /// <summary>
        /// Recording and RecordingStopped: only viewport One shows status, taking club and student
        /// from the workspace, while other viewports hide. Any other state: shows this viewport's
        /// take, or hides when none is open.
        /// </summary>
        private void WorkspaceSystemStateChanged(SystemStateEnum currentState, SystemStateEnum previousState)
        {
            switch (currentState)
            {
                case SystemStateEnum.Recording:
                case SystemStateEnum.RecordingStopped:
                    if (_viewPort != ViewPort.One)
                    {
                        StatusVisible = false;
                        return;
                    }
                    // The setter runs CheckStateAndChangeClubAccordingly, so this club also passes
                    // through the recording or take branch there before ClubName is set directly
                    // below.
                    SelectedClub = _stateModel.Workspace.ActiveClub;
                    InfoText = "Recording with";
                    GolferName = _stateModel.Workspace.ActiveStudent.FullName;
                    ClubName = _stateModel.Workspace.ActiveClub == null ? "Default Club" : _stateModel.Workspace.ActiveClub.Name;
                    StatusVisible = true;
                    break;
                default:
                    if (_viewPort == ViewPort.One)
                    {
                        if (_stateModel.Workspace.ActivePlaybackTakeA != null)
                        {
                            UpdateInfo(_stateModel.Workspace.ActivePlaybackTakeA);
                            break;
                        }
                        StatusVisible = false;
                        break;
                    }
                    if (_stateModel.Workspace.ActivePlaybackTakeB != null)
                    {
                        UpdateInfo(_stateModel.Workspace.ActivePlaybackTakeB);
                        break;
                    }
                    StatusVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Closes in the other viewport are ignored. Info is cleared first, then the null club
        /// passes through the SelectedClub setter and CheckStateAndChangeClubAccordingly.
        /// </summary>
        private void WorkspaceTakeClosed(ViewPort viewPort, ITake take)
        {
            if (viewPort != _viewPort)
            {
                return;
            }

            ClearAndHideInfo();
            SelectedClub = null;
        }

        private void ClearAndHideInfo()
        {
            GolferName = string.Empty;
            ClubName = string.Empty;
            StatusVisible = false;
        }

        /// <summary>
        /// Reacts only to takes opened in this viewport.
        /// </summary>
        private void WorkspaceTakeOpened(ViewPort viewPort, ITake take)
        {
            if (viewPort != _viewPort)
            {
                return;
            }
            UpdateInfo(take);
            StatusVisible = true;
        }

        /// <summary>
        /// ClubName is set before SelectedClub, so the name shows even when the take's club equals
        /// the current selection and the setter returns early. A different club also runs
        /// CheckStateAndChangeClubAccordingly, which outside recording calls ChangeClub on this
        /// viewport's current take.
        /// </summary>
        private void UpdateInfo(ITake take)
        {
            InfoText = string.Empty;
            ClubName = take.Club.Name;
            SelectedClub = take.Club;
            GolferName = take.Session.Student.FullName;
            StatusVisible = true;
        }

        /// <summary>
        /// Walks ClubType values in list order, making one node per type named after its enum
        /// member, with children from GetClubsFromType.
        /// </summary>
        private void InitClubs()
        {
            var clubTypes = EnumToList.ConvertEnumToList<ClubType>();

            foreach (var clubType in clubTypes)
            {
                if(clubType == ClubType.NoClub || clubType == ClubType.NoType)
                {
                    // The loop ends at the first NoClub or NoType value, so no type listed after
                    // either of them gets a node.
                    break;
                }

                var typeItemVM = new TreeViewItemVM(this) {Name = Enum.GetName(typeof(ClubType), clubType)};

                foreach (var club in _stateModel.Workspace.Repository.GetClubsFromType(clubType))
                {
                    var clubItemVM = new TreeViewItemVM(this) { Name = club.Name, Tag = club};
                    typeItemVM.Children.Add(clubItemVM);
                }
                Clubs.Add(typeItemVM);
            }
        }
        #endregion
    }
}
