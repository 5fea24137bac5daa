/*
 * View model that layers interactive overlays on a motion-capture skeleton: lines between joint
 * pairs, joint angle arcs, joint trajectory traces and a center-of-mass marker. All overlay
 * visuals go into _visualCollection, whose change events mirror them into the children of Visual,
 * the root exposed to the view, and keep HasActiveDataVisuals in step. The constructor maps
 * keypoints to their SkeletonJointVisual3D, runs each partial's Initialize method and listens for
 * the tools menu's clean request, which calls Clear. Once AttachMouseDownEvents has run, clicks on
 * joints are routed to the active tool's handler. UpdateVisuals re-positions and re-scales the
 * overlays from the current kinematic state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Autofac.Features.AttributeFilters;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Services;
using TelnoRen.ViewModel.Extensions;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using IKinematicVM = TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture.IKinematicVM;
using IMotionCaptureCenterOfMassModel = TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureCenterOfMassModel;
using IMotionCaptureCoMSettingsModel = TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureCoMSettingsModel;
using IMotionCaptureJointTrajectoryBaseModel = TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureJointTrajectoryBaseModel;
using IMotionCaptureJointTrajectoryLiveModel = TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureJointTrajectoryLiveModel;
using IMotionCaptureSettingsModel = TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureSettingsModel;
using IMotionCaptureToolsMenuModel = TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureToolsMenuModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Components;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Logging;
using TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Types;
using Halpe26Keypoint = MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose.Halpe26Keypoint;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public sealed partial class SkeletonDataVisualsVM : ReactiveObject, ISkeletonDataVisualsVM, IDisposable
{
    // Property -----------
    public ModelVisual3D Visual { get; } = new();
    public IKinematicVM Kinematic { get; }

    // Private member -----
    private readonly Dictionary<ConnectedJointsStruct, ConnectJointsLineVisual3D> _connectedJointsVisuals = new();
    /// <summary>
    /// Pairs chosen with the ConnectJoints tool; the collection's change events create and remove
    /// the line visuals held in _connectedJointsVisuals.
    /// </summary>
    private readonly ObservableCollection<ConnectedJointsStruct> _selectedJointsToShowLine = [];
    /// <summary>
    /// Maps each keypoint to the joint's SkeletonJointVisual3D, or to null when the joint view
    /// model has none. It is used to toggle selection highlights and to decide which selections are
    /// still valid. RefreshSkeletonJointMapping adds or overwrites keys but never removes them.
    /// </summary>
    private readonly Dictionary<Halpe26Keypoint, SkeletonJointVisual3D> _skeletonJoints = new();
    private readonly DisposableGroup _cds = [];
    /// <summary>
    /// Every overlay visual goes through this collection, and OnCollectionChanged copies each
    /// change into Visual.Children.
    /// </summary>
    private readonly ObservableCollection<Visual3D> _visualCollection = [];
    /// <summary>
    /// NaN makes the first UpdateOverlayVisualScales call apply the scale: Math.Abs(scale - NaN) is
    /// NaN, and NaN &lt; tolerance is false.
    /// </summary>
    private float _lastAppliedVisualScale = float.NaN;

    private readonly Dictionary<Halpe26Keypoint, FastAngleArcVisual3D> _angleVisuals = new();
    private readonly ObservableCollection<Halpe26Keypoint> _selectedJointsToShowAngle = [];
    private readonly ObservableCollection<Halpe26Keypoint> _selectedJointsToShowTrace = [];

    /// <summary>
    /// Holds one trajectory subscription per traced joint, disposed on removal, on reset or in
    /// Dispose.
    /// </summary>
    private readonly Dictionary<Halpe26Keypoint, IDisposable> _jointTraceTrajectoryObservables = new();
    private readonly Dictionary<Halpe26Keypoint, CombinedLinesVisual3D> _jointTrajectoryVisuals = new();

    // -------------------
    // CoM visualization fields
    private CenterOfMassVisual3D? _centerOfMassVisual;
    private ModelVisual3D? _centerOfMassContainer;
    private TranslateTransform3D? _centerOfMassTransform;
    /// <summary>
    /// True while _centerOfMassContainer is in _visualCollection; it is checked so the container is
    /// never added or removed twice.
    /// </summary>
    private bool _centerOfMassVisualAdded;
    private CenterOfMassService? _centerOfMassService;
    // -------------------

    private Halpe26Keypoint? _currentSelectedJoint;

    private readonly IMotionCaptureCenterOfMassModel _motionCaptureCenterOfMassModel;
    private readonly IMotionCaptureJointTrajectoryBaseModel _motionCaptureJointTrajectoryModel;
    private readonly IMotionCaptureToolsMenuModel _motionCaptureToolsMenuModel;
    private readonly ISchedulers _schedulers;
    private readonly ISettingsModel _settingsModel;
    private readonly DataVisualViewIdentifier _identifier;
    private readonly IMotionCaptureCoMSettingsModel _motionCaptureCoMSettingsModel;
    private readonly IMotionCaptureSettingsModel _motionCaptureSettingsModel;

    public SkeletonDataVisualsVM(
        IMotionCaptureCenterOfMassModel motionCaptureCenterOfMassModel,
        IMotionCaptureCoMSettingsModel motionCaptureCoMSettingsModel,
        IMotionCaptureJointTrajectoryBaseModel motionCaptureJointTrajectoryModel,
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IMotionCaptureToolsMenuModel motionCaptureToolsMenuModel,
        ISchedulers schedulers,
        ISettingsModel settingsModel,
        DataVisualViewIdentifier identifier,
        IKinematicVM kinematicVM)
    {
        Kinematic = kinematicVM;
        Kinematic.JointsChanged += RefreshSkeletonJointMapping;
        // Builds the keypoint map at once, and again whenever the kinematic joints change.
        RefreshSkeletonJointMapping();

        _motionCaptureCenterOfMassModel =
            motionCaptureCenterOfMassModel ?? throw new ArgumentNullException(nameof(motionCaptureCenterOfMassModel));
        _motionCaptureCoMSettingsModel =
            motionCaptureCoMSettingsModel ?? throw new ArgumentNullException(nameof(motionCaptureCoMSettingsModel));
        _motionCaptureSettingsModel =
            motionCaptureSettingsModel ?? throw new ArgumentNullException(nameof(motionCaptureSettingsModel));
        _motionCaptureJointTrajectoryModel = motionCaptureJointTrajectoryModel ??
                                             throw new ArgumentNullException(nameof(motionCaptureJointTrajectoryModel));
        _motionCaptureToolsMenuModel =
            motionCaptureToolsMenuModel ?? throw new ArgumentNullException(nameof(motionCaptureToolsMenuModel));
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _identifier = identifier;

        // The Initialize calls come after every dependency is stored, because they subscribe to
        // the tools menu, the settings and the scheduler.
        InitializeConnectedJoints();
        InitializeJointAngles();
        InitializeJointTraces();
        InitializeCoM();

        _motionCaptureToolsMenuModel.CleanMoCapDataVisualsRequest += Clear;
        // Visuals added to _visualCollection before this handler is attached would not reach
        // Visual.
        _visualCollection.CollectionChanged += OnCollectionChanged;
    }

    [Reactive] public partial bool HasActiveDataVisuals { get; private set; }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Recomputed on every change, including removals, so it turns false as soon as the last
        // overlay goes.
        HasActiveDataVisuals = _visualCollection.Count > 0;

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add when e.NewItems is not null:
                foreach (var visual in e.NewItems!.OfType<Visual3D>())
                {
                    Visual.Children.Add(visual);
                }

                break;
            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems is not null)
                {
                    foreach (var visual in e.OldItems.OfType<Visual3D>())
                    {
                        Visual.Children.Remove(visual);
                    }
                }

                break;
            case NotifyCollectionChangedAction.Reset:
                // Visual.Children is only changed in this handler, so clearing it matches an
                // emptied _visualCollection.
                Visual.Children.Clear();
                break;
            case NotifyCollectionChangedAction.Replace:
                throw new ArgumentOutOfRangeException(nameof(e.Action), $"State not handled: {NotifyCollectionChangedAction.Replace}");
            case NotifyCollectionChangedAction.Move:
                throw new ArgumentOutOfRangeException(nameof(e.Action), $"State not handled: {NotifyCollectionChangedAction.Move}");
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void AttachMouseDownEvents()
    {
        // Attaches OnMouseDownEvent to the joints present now; joints added later are not covered
        // until this is called again.
        if (Kinematic.Joints.Count == 0)
        {
            return;
        }

        foreach (var jointVM in Kinematic.Joints.Values)
        {
            jointVM.AttachMouseDownListener(OnMouseDownEvent);
        }
    }

    public void DetachMouseDownEvents()
    {
        if (Kinematic.Joints.Count == 0)
        {
            return;
        }

        foreach (var jointVM in Kinematic.Joints.Values)
        {
            // Must pass the same OnMouseDownEvent method that was attached.
            jointVM.DetachMouseDownListener(OnMouseDownEvent);
        }
    }

    public void Clear()
    {
        // Keep keypoints; clear ephemeral overlays/selection
        DeselectAllJoints();
        // Highlights are cleared first because the Reset handlers triggered by these Clear calls
        // remove visuals without deselecting joints.
        ClearConnectedJoints();
        ClearJointAngles();
        ClearJointTrace();
        // Only hides the marker. The CoM service and its stream stay active, so the next emission
        // can show the marker again if the settings allow it.
        ClearCenterOfMass();
    }

    private void ClearCenterOfMass()
    {
        if (_centerOfMassVisualAdded)
        {
            _visualCollection.Remove(_centerOfMassContainer);
            _centerOfMassVisualAdded = false;
        }
    }

    private void DeselectAllJoints()
    {
        foreach (var joint in _skeletonJoints.Values.Where(j => j is not null))
        {
            if (joint is not null)
            {
                joint.IsSelected = false;
            }
        }
    }

    private void RefreshSkeletonJointMapping()
    {
        foreach (var (key, value) in Kinematic.Joints)
        {
            // Takes the first SkeletonJointVisual3D among the joint view model's visual children,
            // or null when there is none.
            _skeletonJoints[key] = (SkeletonJointVisual3D?)value.Visual.Children.FirstOrDefault(v => v is SkeletonJointVisual3D);
        }
    }

    public void UpdateVisuals()
    {
        // Always update overlay visuals so dotted angles remain visible even when
        // the selected joints are occluded and IsSelected glow is hidden by depth buffer.
        UpdateOverlayVisualScales();
        // Angles and lines are validated and re-positioned before the traces get their new points.
        UpdateJointAngleVisuals();
        UpdateConnectedJointVisuals();
        UpdateJointTraceVisualsLive();
        // CoM is handled via reactive stream, not here
    }

    private void UpdateOverlayVisualScales()
    {
        var scale = Kinematic.VisualScale;
        const float tolerance = 0.0001f;
        // Worked example: with 1.0 already applied, a scale of 1.00005 differs by 0.00005 and is
        // skipped, while 1.001 differs by 0.001 and rescales every overlay.
        if (Math.Abs(scale - _lastAppliedVisualScale) < tolerance)
        {
            return;
        }

        _lastAppliedVisualScale = scale;
        foreach (var arcVisual in _angleVisuals.Values)
        {
            arcVisual.UpdateVisualScale(scale);
            arcVisual.UpdateFontSize(scale);
        }

        foreach (var lineVisual in _connectedJointsVisuals.Values)
        {
            lineVisual.UpdateVisualScale(scale);
        }

        foreach (var trajectoryVisual in _jointTrajectoryVisuals.Values)
        {
            trajectoryVisual.UpdateVisualScale(scale);
        }

        _centerOfMassVisual?.UpdateVisualScale(scale);
    }

    private void OnMouseDownEvent(Halpe26Keypoint joint)
    {
        // MoveJoint ignores clicks here: the joint visuals handle the drag themselves. Any
        // unknown tool throws.
        switch (_motionCaptureToolsMenuModel.ActiveTool.Value)
        {
            case MotionCaptureToolsEnum.JointAngle:
                HandleMouseDownForJointAngle(joint);
                break;
            case MotionCaptureToolsEnum.JointTrace:
                HandleMouseDownForJointTrace(joint);
                break;
            case MotionCaptureToolsEnum.ConnectJoints:
                HandleMouseDownForConnectedJoints(joint);
                break;
            case MotionCaptureToolsEnum.None:
            case MotionCaptureToolsEnum.MoveJoint:
                return;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void Dispose()
    {
        _motionCaptureToolsMenuModel.CleanMoCapDataVisualsRequest -= Clear;
        // Ends the trace subscriptions first. The CoM service and the subscriptions in _cds, which
        // hold the CoM stream and the ActiveTool handler, are disposed after.
        foreach (var disposable in _jointTraceTrajectoryObservables.Values)
        {
            disposable.Dispose();
        }

        _centerOfMassService?.Dispose();
        _cds.Dispose();
    }
}
