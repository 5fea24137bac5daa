/*
 * Controls whether the quick-start guide is shown, through a VisualState string set to "Visible"
 * or "NotVisible" in response to workspace events, and whether its buttons work, through
 * CanEnable. It appears when a work session starts, or when the primary take closes outside
 * capture. It hides when the session ends, when capture mode begins or when a primary take opens.
 * Its two commands hand off to the workspace: one arms capture, the other asks for the swing
 * explorer dialog.
 */
using System.Windows.Input;
using TelnoRen.Common.Commands;
using TelnoRen.LightWeightViewModel;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.State;

namespace TelnoRen.ViewModel.Analysis {
    public class QuickStartGuideVM : ViewModelBase {
        readonly StateModel _stateModel;
        /// <summary>
        /// False while screen capture is arming or hitting, true for any other reported state; it
        /// stays false until the first screen-capture event.
        /// </summary>
        bool _canEnable;
        DelegateCommand _openSwingExplorerCommand;
        /// <summary>
        /// Set between WorkSessionEnding and the next WorkSessionStarted, so takes closed while the
        /// session shuts down do not bring the guide back.
        /// </summary>
        bool _sessionEnding;
        DelegateCommand _startCaptureCommand;
        string _visualState;

        public QuickStartGuideVM ( StateModel stateModel ) {
            _stateModel = stateModel;
            VisualState = "NotVisible";
            _stateModel.Workspace.TakeOpened += WorkspaceTakeOpened;
            _stateModel.Workspace.TakeClosed += WorkspaceTakeClosed;
            _stateModel.Workspace.SystemStateChanged += WorkspaceSystemStateChanged;
            _stateModel.Workspace.WorkSessionEnding += WorkspaceWorkSessionEnding;
            _stateModel.Workspace.WorkSessionStarted += WorkspaceWorkSessionStarted;
            _stateModel.Workspace.ScreenCaptureStateChanged += WorkspaceScreenCaptureStateChanged;
        }

        public bool CanEnable {
            get { return _canEnable; }
            set {
                if ( _canEnable == value ) {
                    return;
                }
                _canEnable = value;

                RaisePropertyChanged( "CanEnable" );
            }
        }

        public string VisualState {
            get { return _visualState; }
            // There is no equality check here, so every assignment raises PropertyChanged, even
            // when the value is the same.
            set {
                _visualState = value;

                RaisePropertyChanged( "VisualState" );
            }
        }

        public ICommand OpenSwingExplorerCommmand {
            get { return _openSwingExplorerCommand ?? ( _openSwingExplorerCommand = new DelegateCommand( OpenSwingExplorer ) ); }
        }

        public ICommand StartCaptureCommand {
            get { return _startCaptureCommand ?? ( _startCaptureCommand = new DelegateCommand( StartCapture ) ); }
        }

        void WorkspaceScreenCaptureStateChanged( ScreenCaptureStateEnum currentScreenCaptureState ) {
            if ( currentScreenCaptureState == ScreenCaptureStateEnum.Arming
                || currentScreenCaptureState == ScreenCaptureStateEnum.Hitting ) {
                CanEnable = false;
            } else {
                CanEnable = true;
            }
        }

        void WorkspaceWorkSessionStarted() {
            _sessionEnding = false;
            VisualState = "Visible";
        }

        void WorkspaceWorkSessionEnding() {
            _sessionEnding = true;
            VisualState = "NotVisible";
        }

        void WorkspaceSystemStateChanged( SystemStateEnum currentState, SystemStateEnum previousState ) {
            switch ( currentState ) {
                case SystemStateEnum.PreSession:
                    // On returning to pre-session the guide is shown only while a session is
                    // active and no primary take is open.
                    if ( _stateModel.Workspace.WorkSessionActive && _stateModel.Workspace.ActivePlaybackTakeA == null ) {
                        VisualState = "Visible";
                    }
                    break;
                case SystemStateEnum.CaptureMode:
                    VisualState = "NotVisible";
                    break;
            }
        }

        void WorkspaceTakeClosed( ViewPort viewPort, ITake take ) {
            // Only the primary viewport matters; closing a secondary take leaves the guide as it
            // is.
            if ( !_sessionEnding && viewPort == ViewPort.PrimaryViewPort && _stateModel.Workspace.SystemState != SystemStateEnum.CaptureMode ) {
                VisualState = "Visible";
            }
        }

        void WorkspaceTakeOpened( ViewPort viewPort, ITake take ) {
            if ( viewPort == ViewPort.PrimaryViewPort ) {
                VisualState = "NotVisible";
            }
        }

        void StartCapture() {
            _stateModel.Workspace.ToggleArm( true );
        }

        void OpenSwingExplorer() {
            _stateModel.Workspace.RequestSwingExplorerDialog();
        }
    }
}
