using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// View model for the motion capture tools menu.
    /// </summary>
    public sealed class MotionCaptureToolsMenuVM : ReactiveObject, IMotionCaptureToolsMenuVM
    {
        private bool _isDisposed;
        private readonly DisposableGroup _cds = new();

        #region Members

        private readonly ISettingsModel _settingsModel;
        private readonly IMotionCaptureToolsMenuModel _motionCaptureToolsMenuModel;
        private readonly IMotionCaptureViewPortModel _motionCaptureViewPortModel;
        private readonly ObservableAsPropertyHelper<bool> _isVisibleObs;
        private readonly ObservableAsPropertyHelper<MotionCaptureToolsEnum> _activeToolObs;

        private bool _isCenterOfMassChecked;
        private bool _isSkeletonChecked;

        private bool _isJointAngleButtonChecked;
        private bool _isJointTraceButtonChecked;
        private bool _isConnectJointsButtonChecked;
        private bool _isMoveJointButtonChecked;

        private ICommand? _clearDataVisualsCommand;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Constructor for the motion capture tools menu view model.
        /// </summary>
        /// <param name="motionCaptureSettingsModel">Model for motion capture settings.</param>
        /// <param name="motionCaptureToolsMenuModel">Model for tools like the connect points, trace points tool which allow the user to create insights drawings.
        /// This model contains what tools are available, what tool is active, and manages the ability to clear drawings.</param>
        /// <param name="motionCaptureViewPortModel">Model for the motion capture view port, which contains specific information about lighting transparency,
        /// hit detection and other properties of the viewer.</param>
        /// <param name="settingsModel">Settings model containing system settings.</param>
        /// <exception cref="ArgumentNullException">Thrown if any parameter is <c>null</c>.</exception>
        public MotionCaptureToolsMenuVM(
            IMotionCaptureSettingsModel motionCaptureSettingsModel, 
            IMotionCaptureToolsMenuModel motionCaptureToolsMenuModel,
            IMotionCaptureViewPortModel motionCaptureViewPortModel, 
            ISettingsModel settingsModel)
        {
            ArgumentNullException.ThrowIfNull(motionCaptureSettingsModel);
            _motionCaptureToolsMenuModel = motionCaptureToolsMenuModel ??
                                          throw new ArgumentNullException(nameof(motionCaptureToolsMenuModel));
            _motionCaptureViewPortModel = motionCaptureViewPortModel ??
                                         throw new ArgumentNullException(nameof(motionCaptureViewPortModel));
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));

            // Init the toggle buttons - otherwise all the buttons are not checked at first
            _isSkeletonChecked = _settingsModel.MotionCaptureSettings.MotionCaptureTools.IsSkeletonChecked;
            _isCenterOfMassChecked = _settingsModel.MotionCaptureSettings.MotionCaptureTools.IsCenterOfMassChecked;

            // A saved settings change refreshes only the center of mass flag; a saved skeleton
            // flag is read only once, in the constructor.
            _settingsModel.MotionCaptureSettings.GetSavedObservable().Subscribe(moCapSettings =>
            {
                _isCenterOfMassChecked = moCapSettings.MotionCaptureTools.IsCenterOfMassChecked;
                this.RaisePropertyChanged(nameof(IsCenterOfMassChecked));
            }).AddTo(_cds);

            _isVisibleObs = motionCaptureSettingsModel.IsMocapAvailableAndChecked
                .ToProperty(this, vm => vm.IsVisible).AddTo(_cds);
            // StartWith gives the property the value None until the model emits, so reading
            // ActiveTool before the first emission does not fail.
            _activeToolObs = _motionCaptureToolsMenuModel.ActiveTool
                .StartWith(MotionCaptureToolsEnum.None)
                .ToProperty(this, vm => vm.ActiveTool);

            // Every ActiveTool emission rewrites all four tool flags, so at most one of them is
            // ever true and a tool chosen elsewhere unchecks the others. The backing fields are
            // set directly, so this path never calls SetActiveTool and cannot loop back into the
            // model.
            _motionCaptureToolsMenuModel.ActiveTool.Subscribe(UpdateIsChecked).AddTo(_cds);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets and sets the active tool the user is using (drawings based on their actions with this tool).
        /// </summary>
        public MotionCaptureToolsEnum ActiveTool
        {
            get => _activeToolObs.Value;
            // Selecting a tool through this setter turns viewport transparency off and hit testing
            // on, so the viewport takes the pointer input for drawing. Tool changes through the
            // button setters or ToggleTool go to the model only and leave the viewport as it is.
            set
            {
                _motionCaptureToolsMenuModel.SetActiveTool(value);
                _motionCaptureViewPortModel.SetIsTransparencyEnabled(false);
                _motionCaptureViewPortModel.SetIsHitTestVisible(true);
            }
        }

        /// <summary>
        /// Command that when triggered will clear all data visuals on the screen (e.g. connect point lines, trace points, etc.)
        /// </summary>
        public ICommand ClearDataVisuals => _clearDataVisualsCommand ??= ReactiveCommand.Create(RequestClearDataVisuals);

        private void RequestClearDataVisuals() => _motionCaptureToolsMenuModel.RequestCleanMoCapDataVisuals();

        /// <summary>
        /// Gets whether this view model and its bound visual should be visible in the UI.
        /// </summary>
        public bool IsVisible => _isVisibleObs.Value;

        /// <summary>
        /// Gets and sets whether the center of mass tool is checked/active.
        /// </summary>
        public bool IsCenterOfMassChecked
        {
            get => _isCenterOfMassChecked;
            set
            {
                // The setting is stored before the local field changes; the view model's own
                // saved-settings subscription can then raise IsCenterOfMassChecked before
                // RaiseAndSetIfChanged runs.
                _settingsModel.MotionCaptureSettings.UpdateAndSaveIfNeeded(v => v.MotionCaptureTools.IsCenterOfMassChecked, value);
                _motionCaptureViewPortModel.SetIsTransparencyEnabled(false);
                _motionCaptureViewPortModel.SetIsHitTestVisible(true);
                this.RaiseAndSetIfChanged(ref _isCenterOfMassChecked, value);
            }
        }

        /// <summary>
        /// Gets and sets whether the skeleton/stick figure tool is checked/active.
        /// </summary>
        public bool IsSkeletonChecked
        {
            get => _isSkeletonChecked;
            set
            {
                // Stored before the local field changes, in the same order as
                // IsCenterOfMassChecked.
                _settingsModel.MotionCaptureSettings.UpdateAndSaveIfNeeded(v => v.MotionCaptureTools.IsSkeletonChecked, value);
                _motionCaptureViewPortModel.SetIsTransparencyEnabled(false);
                _motionCaptureViewPortModel.SetIsHitTestVisible(true);
                this.RaiseAndSetIfChanged(ref _isSkeletonChecked, value);
            }
        }

        /// <summary>
        /// Gets and sets whether the joint angle tool is checked/active.
        /// </summary>
        public bool IsJointAngleButtonChecked
        {
            get => _isJointAngleButtonChecked;
            set => UpdateActiveTool(MotionCaptureToolsEnum.JointAngle, _isJointAngleButtonChecked, value);
        }

        /// <summary>
        /// Gets and sets whether the joint trace tool is checked/active.
        /// </summary>
        public bool IsJointTraceButtonChecked
        {
            get => _isJointTraceButtonChecked;
            set => UpdateActiveTool(MotionCaptureToolsEnum.JointTrace, _isJointTraceButtonChecked, value);
        }

        /// <summary>
        /// Gets and sets whether the connect joints tool is checked/active.
        /// </summary>
        public bool IsConnectJointsButtonChecked
        {
            get => _isConnectJointsButtonChecked;
            set => UpdateActiveTool(MotionCaptureToolsEnum.ConnectJoints, _isConnectJointsButtonChecked, value);
        }

        /// <summary>
        /// Gets and sets whether the move joint tool is checked/active.
        /// </summary>
        public bool IsMoveJointButtonChecked
        {
            get => _isMoveJointButtonChecked;
            set => UpdateActiveTool(MotionCaptureToolsEnum.MoveJoint, _isMoveJointButtonChecked, value);
        }

        #endregion Public Properties

        #region Methods

        /// <summary>
        /// Toggles whether the given tool is checked/active.
        /// </summary>
        /// <param name="tool">Tool to toggle.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the provided tool is not valid.</exception>
        public void ToggleTool(MotionCaptureToolsEnum tool)
        {
            switch (tool)
            {
                case MotionCaptureToolsEnum.None:
                    break;
                case MotionCaptureToolsEnum.JointAngle:
                    IsJointAngleButtonChecked = !IsJointAngleButtonChecked;
                    break;
                case MotionCaptureToolsEnum.JointTrace:
                    IsJointTraceButtonChecked = !IsJointTraceButtonChecked;
                    break;
                case MotionCaptureToolsEnum.ConnectJoints:
                    IsConnectJointsButtonChecked = !IsConnectJointsButtonChecked;
                    break;
                case MotionCaptureToolsEnum.MoveJoint:
                    IsMoveJointButtonChecked = !IsMoveJointButtonChecked;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tool), tool, null);
            }
        }

        /// <summary>
        /// The previous value is read before any change, so setting a button to the state it
        /// already has does nothing. Checking a button selects its tool; unchecking it selects
        /// None. The button's own flag changes only when the model emits the new active tool.
        /// </summary>
        private void UpdateActiveTool(MotionCaptureToolsEnum triggeredTool, bool previousIsEnabled, bool newIsEnabled)
        {
            if (previousIsEnabled == newIsEnabled)
                return;

            // Checking JointTraces while ConnectJoints is active sends JointTraces to the model,
            // and UpdateIsChecked then clears ConnectJoints.
            MotionCaptureToolsEnum toolToSet = newIsEnabled ? triggeredTool : MotionCaptureToolsEnum.None;
            _motionCaptureToolsMenuModel.SetActiveTool(toolToSet);
        }

        private void UpdateIsChecked(MotionCaptureToolsEnum activeTool)
        {
            _isConnectJointsButtonChecked = activeTool == MotionCaptureToolsEnum.ConnectJoints;
            this.RaisePropertyChanged(nameof(IsConnectJointsButtonChecked));
            _isJointAngleButtonChecked = activeTool == MotionCaptureToolsEnum.JointAngle;
            this.RaisePropertyChanged(nameof(IsJointAngleButtonChecked));
            _isJointTraceButtonChecked = activeTool == MotionCaptureToolsEnum.JointTrace;
            this.RaisePropertyChanged(nameof(IsJointTraceButtonChecked));
            _isMoveJointButtonChecked = activeTool == MotionCaptureToolsEnum.MoveJoint;
            this.RaisePropertyChanged(nameof(IsMoveJointButtonChecked));
        }

        #endregion Methods

        #region IDisposable

        /// <summary>
        /// Calling Dispose more than once is harmless because of the flag. The flag is set in
        /// finally, so a failure while disposing still marks the instance as disposed and later
        /// calls do not retry.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                _cds?.Dispose();
                // The active tool helper was not added to the group, so it is disposed on its own
                // here.
                _activeToolObs?.Dispose();
                _isVisibleObs?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        #endregion
    }
}
