/*
 * Keeps the analysis menu's angle layout in step with the workspace: how many camera angles each
 * of the two viewports shows, which angle buttons are enabled, and whether one or two swings are
 * shown. The four angle commands store a choice per system state (capture or playback).
 * RefreshLayout applies that choice: it caps it at the angles actually available and writes the
 * result to both ViewPortStatusVM instances. Workspace events (take opened or closed, system state
 * change, session end) lead into RefreshLayout or Reset. When a viewport reports an angle-count
 * change, ResetViewModes turns the four Is*View flags into a one-of-four selection matching the
 * larger viewport count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TelnoRen.Collect.Video;
using TelnoRen.Common.Commands;
using TelnoRen.LightWeightViewModel;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.General;

namespace TelnoRen.ViewModel.Analysis.Menu {
    public class AnalysisViewVM : ViewModelBase {

        readonly StateModel _stateModel;
        readonly VideoSourceManagementService _videoSourceManagementService;
        /// <summary>
        /// Last angle count chosen for capture mode; it starts as the number of enabled and
        /// connected video sources, and RefreshLayout caps it before use.
        /// </summary>
        ViewEnum _desiredCaptureAngleCount;
        /// <summary>
        /// Last angle count chosen for playback; it starts at Single and is capped the same way.
        /// </summary>
        ViewEnum _desiredPlaybackAngleCount;
        DelegateCommand _dualAngleCommand;
        /// <summary>
        /// The four Is*View flags form a one-of-four selection kept by ResetViewModes; the
        /// Is*ViewEnabled flags say which angle buttons can be used.
        /// </summary>
        bool _isDualView;
        bool _isDualViewEnabled;
        bool _isQuadrupleView;
        bool _isQuadrupleViewEnabled;
        /// <summary>
        /// IsSingleMode and IsTwoSwingMode are kept opposite by SetSingleMode and SetTwoSwingMode.
        /// </summary>
        bool _isSingleMode;
        bool _isSingleView;
        bool _isTripleView;
        bool _isTripleViewEnabled;
        bool _isTwoSwingMode;
        DelegateCommand _quadrupleAngleCommand;
        DelegateCommand _singleAngleCommand;
        DelegateCommand _tripleAngleCommand;
        readonly Dictionary<ViewPort, ViewEnum> _viewPortsAngles = new Dictionary<ViewPort, ViewEnum> { { ViewPort.PrimaryViewPort, ViewEnum.Single }, { ViewPort.SecondaryViewPort, ViewEnum.Single } };

        /// <summary>
        /// Both viewport status objects are created and subscribed before IsSingleMode is set,
        /// because setting it runs SetSingleMode and RefreshLayout, which write AngleCount on both
        /// of them.
        /// </summary>
        public AnalysisViewVM (StateModel stateModel, VideoSourceManagementService videoSourceManagementService) {
            _stateModel = stateModel;
            _videoSourceManagementService = videoSourceManagementService;

            ViewPortStatusA = new ViewPortStatusVM( videoSourceManagementService, _stateModel, ViewPort.PrimaryViewPort );
            ViewPortStatusB = new ViewPortStatusVM( videoSourceManagementService, _stateModel, ViewPort.SecondaryViewPort );

            ViewPortStatusA.AngleCountChanged += ViewPortStatusAngleCountChanged;
            ViewPortStatusB.AngleCountChanged += ViewPortStatusAngleCountChanged;

            _stateModel.Workspace.TakeOpened += WorkspaceTakeOpened;
            _stateModel.Workspace.TakeClosed += WorkspaceTakeClosed;

            _stateModel.Workspace.WorkSessionEnding += WorkspaceWorkSessionEnding;
            _stateModel.Workspace.SystemStateChanged += WorkspaceSystemStateChanged;

            // The two desired counts still hold their default values when this first RefreshLayout
            // runs; they are assigned only afterwards.
            IsSingleMode = true;
            IsSingleView = true;
            // The source count is cast straight to ViewEnum, so the enum's integer value is read
            // as a number of angles; GetMaxAngles, ResetViewModes and RefreshLayout rely on the
            // same reading.
            _desiredCaptureAngleCount = (ViewEnum) _videoSourceManagementService.EnabledAndConnectedVideoSources.Count();
            _desiredPlaybackAngleCount = ViewEnum.Single;
            EnableDisableViewButtons( ViewEnum.Single );
        }

        /// <summary>
        /// Either viewport can raise this; the Is*View flags are rebuilt from both viewports'
        /// counts.
        /// </summary>
        void ViewPortStatusAngleCountChanged () {
            ResetViewModes();
        }

        public ViewPortStatusVM ViewPortStatusA { get; set; }
        public ViewPortStatusVM ViewPortStatusB { get; set; }

        public bool IsSingleMode {
            get { return _isSingleMode; }
            // Setting true switches the workspace to single-playback mode and clears
            // IsTwoSwingMode; setting false changes nothing else, so one mode is turned off by
            // turning the other on.
            set {
                if ( _isSingleMode == value ) return;
                _isSingleMode = value;
                if ( _isSingleMode ) {
                    SetSingleMode();
                }
                RaisePropertyChanged( "IsSingleMode" );
            }
        }

        public bool IsTwoSwingMode {
            get { return _isTwoSwingMode; }
            // Mirror of IsSingleMode: true selects dual-playback mode and clears IsSingleMode.
            set {
                if ( _isTwoSwingMode == value ) return;
                _isTwoSwingMode = value;
                if ( _isTwoSwingMode ) {
                    SetTwoSwingMode();
                }
                RaisePropertyChanged( "IsTwoSwingMode" );
            }
        }

        /// <summary>
        /// The Dual, Triple and Quadruple enable flags are set as a group by
        /// EnableDisableViewButtons; Single has no flag because it is always possible.
        /// </summary>
        public bool IsDualViewEnabled {
            get { return _isDualViewEnabled; }
            set {
                if ( _isDualViewEnabled == value ) return;
                _isDualViewEnabled = value;
                RaisePropertyChanged( "IsDualViewEnabled" );
            }
        }

        public bool IsTripleViewEnabled {
            get { return _isTripleViewEnabled; }
            set {
                if ( _isTripleViewEnabled == value ) return;
                _isTripleViewEnabled = value;
                RaisePropertyChanged( "IsTripleViewEnabled" );
            }
        }

        public bool IsQuadrupleViewEnabled {
            get { return _isQuadrupleViewEnabled; }
            set {
                if ( _isQuadrupleViewEnabled == value ) return;
                _isQuadrupleViewEnabled = value;
                RaisePropertyChanged( "IsQuadrupleViewEnabled" );
            }
        }

        public bool IsSingleView {
            get { return _isSingleView; }
            // Setting true writes Single to both viewports, which can come back through
            // AngleCountChanged into ResetViewModes; the equality guard above stops that round
            // trip from looping. Setting false leaves the viewports alone.
            set {
                if ( _isSingleView == value ) return;
                _isSingleView = value;

                if ( _isSingleView ) {
                    ViewPortStatusA.AngleCount = ViewEnum.Single;
                    ViewPortStatusB.AngleCount = ViewEnum.Single;
                }
                RaisePropertyChanged( "IsSingleView" );
            }
        }

        public bool IsDualView {
            get { return _isDualView; }
            // Same pattern as IsSingleView, with Dual written to both viewports.
            set {
                if ( _isDualView == value ) return;
                _isDualView = value;

                if ( _isDualView ) {
                    ViewPortStatusA.AngleCount = ViewEnum.Dual;
                    ViewPortStatusB.AngleCount = ViewEnum.Dual;
                }
                RaisePropertyChanged( "IsDualView" );
            }
        }

        public bool IsTripleView {
            get { return _isTripleView; }
            set {
                if ( _isTripleView == value ) return;
                _isTripleView = value;

                if ( _isTripleView ) {
                    ViewPortStatusA.AngleCount = ViewEnum.Triple;
                    ViewPortStatusB.AngleCount = ViewEnum.Triple;
                }
                RaisePropertyChanged( "IsTripleView" );
            }
        }

        public bool IsQuadrupleView {
            get { return _isQuadrupleView; }
            set {
                if ( _isQuadrupleView == value ) return;
                _isQuadrupleView = value;

                if ( _isQuadrupleView ) {
                    ViewPortStatusA.AngleCount = ViewEnum.Quadruple;
                    ViewPortStatusB.AngleCount = ViewEnum.Quadruple;
                }
                RaisePropertyChanged( "IsQuadrupleView" );
            }
        }

        /// <summary>
        /// Each angle command is created on first get and cached, so bindings always get the same
        /// instance; all four route to SetUserAngleChoice.
        /// </summary>
        public ICommand SingleAngleCommand {
            get { return _singleAngleCommand ?? ( _singleAngleCommand = new DelegateCommand( () => SetUserAngleChoice( ViewEnum.Single ) ) ); }
        }

        public ICommand DualAngleCommand {
            get { return _dualAngleCommand ?? ( _dualAngleCommand = new DelegateCommand( () => SetUserAngleChoice( ViewEnum.Dual ) ) ); }
        }

        public ICommand TripleAngleCommand {
            get { return _tripleAngleCommand ?? ( _tripleAngleCommand = new DelegateCommand( () => SetUserAngleChoice( ViewEnum.Triple ) ) ); }
        }

        public ICommand QuadrupleAngleCommand {
            get { return _quadrupleAngleCommand ?? ( _quadrupleAngleCommand = new DelegateCommand( () => SetUserAngleChoice( ViewEnum.Quadruple ) ) ); }
        }

        void SetSingleMode () {
            // _isSingleMode is already true when this runs, so GetMaxAngles inside RefreshLayout
            // caps playback by take A alone.
            _stateModel.Workspace.CurrentViewMode = ViewMode.SinglePlaybackAngles;
            IsTwoSwingMode = !_isSingleMode;
            RefreshLayout();
        }

        void SetTwoSwingMode () {
            // In two-swing playback GetMaxAngles takes the larger video count of takes A and B.
            _stateModel.Workspace.CurrentViewMode = ViewMode.DualPlaybackAngles;
            IsSingleMode = !_isTwoSwingMode;
            RefreshLayout();
        }

        /// <summary>
        /// The choice is kept only for capture or playback; in any other state it is dropped and
        /// RefreshLayout falls back to Single. Stored choices survive state changes, so returning
        /// to capture restores the earlier capture choice, still subject to the cap.
        /// </summary>
        void SetUserAngleChoice ( ViewEnum angleCount ) {
            if ( _stateModel.Workspace.SystemState == SystemStateEnum.CaptureMode ) {
                _desiredCaptureAngleCount = angleCount;
            }
            else if ( _stateModel.Workspace.SystemState == SystemStateEnum.PlayingBack ) {
                _desiredPlaybackAngleCount = angleCount;
            }
            RefreshLayout();
        }

        void WorkspaceWorkSessionEnding() {
            Reset();
        }

        void WorkspaceSystemStateChanged ( SystemStateEnum currentState, SystemStateEnum previousState ) {
            RefreshLayout();
        }

        /// <summary>
        /// Returns to single-swing, single-angle layout and re-reads the source count for capture.
        /// Setting IsSingleMode runs RefreshLayout only if it was false, and this method writes
        /// only viewport A's count directly.
        /// </summary>
        void Reset() {
            IsSingleMode = true;
            ViewPortStatusA.AngleCount = ViewEnum.Single;
            _desiredPlaybackAngleCount = ViewEnum.Single;
            _desiredCaptureAngleCount = (ViewEnum) _videoSourceManagementService.EnabledAndConnectedVideoSources.Count();
            EnableDisableViewButtons( ViewEnum.Single );
        }

        /// <summary>
        /// Playback uses take A's video count, or 1 when no take A is open. In single mode that
        /// value is final; otherwise it is the larger of A and B, e.g. takes with 2 and 4 videos
        /// give 4. Capture uses the enabled and connected source count, and any other state gives
        /// 1.
        /// </summary>
        ViewEnum GetMaxAngles() {
            int anglesCount = 1;
            switch ( _stateModel.Workspace.SystemState ) {
                case SystemStateEnum.PlayingBack:
                    if ( _stateModel.Workspace.ActivePlaybackTakeA != null ) {
                        anglesCount = _stateModel.Workspace.ActivePlaybackTakeA.Data.Video.Count;
                    }

                    if ( IsSingleMode ) {
                        return (ViewEnum) anglesCount;
                    }

                    if ( _stateModel.Workspace.ActivePlaybackTakeB != null ) {
                        anglesCount = Math.Max( anglesCount, _stateModel.Workspace.ActivePlaybackTakeB.Data.Video.Count );
                    }
                    break;
                case SystemStateEnum.CaptureMode:
                    return (ViewEnum) _videoSourceManagementService.EnabledAndConnectedVideoSources.Count();
            }
            return (ViewEnum) anglesCount;
        }

        /// <summary>
        /// Picks the flag for the larger viewport count, e.g. A = Dual and B = Triple selects
        /// IsTripleView. Setting that flag true writes its count to both viewports, so the smaller
        /// one is raised to match. A count outside the four values changes no flag.
        /// </summary>
        void ResetViewModes() {
            ViewEnum maxViewsNeeded = (ViewEnum) Math.Max( (int) ViewPortStatusA.AngleCount, (int) ViewPortStatusB.AngleCount );
            switch ( maxViewsNeeded ) {
                case ViewEnum.Single:
                    IsSingleView = true;
                    IsDualView = false;
                    IsTripleView = false;
                    IsQuadrupleView = false;
                    break;
                case ViewEnum.Dual:
                    IsSingleView = false;
                    IsDualView = true;
                    IsTripleView = false;
                    IsQuadrupleView = false;
                    break;
                case ViewEnum.Triple:
                    IsSingleView = false;
                    IsDualView = false;
                    IsTripleView = true;
                    IsQuadrupleView = false;
                    break;
                case ViewEnum.Quadruple:
                    IsSingleView = false;
                    IsDualView = false;
                    IsTripleView = false;
                    IsQuadrupleView = true;
                    break;
            }
        }

        /// <summary>
        /// Enables every button up to and including the given count; a value outside the four cases
        /// leaves the flags as they were.
        /// </summary>
        void EnableDisableViewButtons ( ViewEnum single ) {
            switch ( single ) {
                case ViewEnum.Single:
                    IsDualViewEnabled = false;
                    IsTripleViewEnabled = false;
                    IsQuadrupleViewEnabled = false;
                    break;
                case ViewEnum.Dual:
                    IsDualViewEnabled = true;
                    IsTripleViewEnabled = false;
                    IsQuadrupleViewEnabled = false;
                    break;
                case ViewEnum.Triple:
                    IsDualViewEnabled = true;
                    IsTripleViewEnabled = true;
                    IsQuadrupleViewEnabled = false;
                    break;
                case ViewEnum.Quadruple:
                    IsDualViewEnabled = true;
                    IsTripleViewEnabled = true;
                    IsQuadrupleViewEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Takes the stored choice for the current state (Single in any other state), lowers it to
        /// GetMaxAngles if it is larger, applies it to both viewports, then enables buttons up to
        /// the cap.
        /// </summary>
        void RefreshLayout() {
            ViewEnum desiredViewEnum = ViewEnum.Single;

            switch ( _stateModel.Workspace.SystemState ) {
                case SystemStateEnum.CaptureMode:
                    desiredViewEnum = _desiredCaptureAngleCount;
                    break;
                case SystemStateEnum.PlayingBack:
                    desiredViewEnum = _desiredPlaybackAngleCount;
                    break;
            }

            // ViewEnum values are compared as integers, matching the count casts used elsewhere; a
            // choice above the cap is lowered to the cap, not rejected.
            if ( desiredViewEnum > GetMaxAngles() ) {
                desiredViewEnum = GetMaxAngles();
            }

            ViewPortStatusA.AngleCount = desiredViewEnum;
            ViewPortStatusB.AngleCount = desiredViewEnum;

            // Buttons follow the cap, not the applied count, so the user can still pick a larger
            // layout than the one shown.
            EnableDisableViewButtons( GetMaxAngles() );
        }

        void WorkspaceTakeOpened ( ViewPort viewPort, ITake take ) {
            _viewPortsAngles[viewPort] = (ViewEnum) take.Data.Video.Count;
            // Opening a take in the secondary viewport switches to two-swing mode, which already
            // refreshes if the mode changed; the call below refreshes in every case, including
            // primary takes.
            if ( viewPort == ViewPort.SecondaryViewPort ) {
                IsTwoSwingMode = true;
            }

            RefreshLayout();
        }

        void WorkspaceTakeClosed ( ViewPort viewPort, ITake take ) {
            // Closing a take does not change the swing mode; only the cap and the layout are
            // recomputed.
            RefreshLayout();
        }
    }
}
