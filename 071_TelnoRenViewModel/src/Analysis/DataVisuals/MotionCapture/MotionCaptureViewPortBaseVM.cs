/*
 * Base view model that turns per-frame pose data into a 3D skeleton in a viewport and draws debug
 * keypoint and bounding-box overlays. The constructor wires model and settings streams into
 * loading, visibility, hit-test and active-tool properties, and subscribes to debug-settings saves
 * and transparency toggles. Derived classes call Update once per frame: it redraws the debug
 * overlays, then either resets the skeleton or, on the first usable frame, builds the joint
 * visuals before applying transforms. The shared state is the joint visuals in SkeletonObjects,
 * Kinematic.IsValid and the missing-frame counter, which ResetSkeleton clears together. Dispose
 * tears down every subscription collected in _cds.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;


/// <summary>
/// ViewModel for rendering motion capture keypoints and skeleton overlays on a video.
/// Handles transformation of MotionCapture data to screen space, scaling, mirroring, and
/// debug overlay rendering (keypoints, bounding boxes, joints).
/// </summary>
public abstract partial class MotionCaptureViewPortBaseVM :
    ReactiveObject,
    IMotionCaptureViewPortVM
{
    #region Fields

    private readonly ISettingsModel _settingsModel;
    private bool _isDisposed;
    /// <summary>
    /// Collects the property helpers and subscriptions made in the constructor so Dispose can
    /// release them in one call.
    /// </summary>
    private readonly DisposableGroup _cds = [];
    private readonly ObservableAsPropertyHelper<MotionCaptureToolsEnum> _activeToolObs;
    private readonly ObservableAsPropertyHelper<bool> _isVisibleObs;
    private readonly ObservableAsPropertyHelper<bool> _isHitTestVisibleObs;
    /// <summary>
    /// Number of consecutive joint-less frames that Update tolerates before clearing a valid
    /// skeleton, so brief detection gaps keep the last drawn pose.
    /// </summary>
    private const int MaxFramesWithoutSkeleton = 5;
    /// <summary>
    /// Only incremented while Kinematic.IsValid is true, and set back to zero by ResetSkeleton.
    /// </summary>
    private int _missingSkeletonCounter;
    private ObservableCollection<IPoseKeyPointVM> _debugKeyPoints = [];
    private ObservableCollection<PersonDetectionResult> _debugBoundingBox = [];
    private readonly ObservableAsPropertyHelper<bool> _isLongLoadingObs;
    private readonly ObservableAsPropertyHelper<bool> _isLoadingObs;
    /// <summary>
    /// Reused across frames so each frame fills one list and adds it to DebugKeyPoints in a single
    /// AddRange. The 26 is only an initial capacity, and the list grows if several people push it
    /// past that.
    /// </summary>
    private readonly List<IPoseKeyPointVM> _keyPointBuffer = new(26);

    #endregion

    #region Properties

    public bool IsLoading => _isLoadingObs.Value;

    public bool IsLongLoading => _isLongLoadingObs.Value;

    /// <summary>
    /// True when any one input is true: data visuals, the skeleton or CoM checkboxes, or any of the
    /// five debug overlay switches. It is recomputed on every emission of the combined stream built
    /// in the constructor.
    /// </summary>
    private void UpdateHasActiveVisuals(bool isSkeletonChecked, bool isCoMChecked, DebugSettings debugSettings, bool hasActiveDataVisuals) =>
        HasActiveVisuals = hasActiveDataVisuals || isSkeletonChecked || isCoMChecked || debugSettings.DataVisualsDebugSettings.ShowPoseKeyPoint ||
                           debugSettings.DataVisualsDebugSettings.ShowPersonBoundingBox || debugSettings.DataVisualsDebugSettings.ShowPoseKeyPointName ||
                           debugSettings.DataVisualsDebugSettings.ShowPoseKeyPointScore || debugSettings.DataVisualsDebugSettings.ShowPersonBoundingBoxMaxScore;
    /// <summary>
    /// The setter swaps in a whole new collection. The draw methods instead mutate the existing one
    /// in place and raise the change notification themselves.
    /// </summary>
    public ObservableCollection<IPoseKeyPointVM> DebugKeyPoints
    {
        get => _debugKeyPoints;
        set
        {
            _debugKeyPoints = value;
            this.RaisePropertyChanged();
        }
    }

    public ObservableCollection<PersonDetectionResult> DebugBoundingBox
    {
        get => _debugBoundingBox;
        set
        {
            _debugBoundingBox = value;
            this.RaisePropertyChanged();
        }
    }

    [Reactive] public partial bool OverlayIsMirrored { get; set; }
    [Reactive] public partial bool OverlayIsFlipped { get; set; }
    [Reactive] public partial double OverlayDeltaRotation { get; set; }

    /// <summary>
    /// Each assignment goes through a generated reactive property, so every one raises its own
    /// change notification.
    /// </summary>
    public void UpdateOverlayTransforms(bool isMirrored, bool isFlipped, double deltaRotation)
    {
        OverlayIsMirrored = isMirrored;
        OverlayIsFlipped = isFlipped;
        OverlayDeltaRotation = deltaRotation;
    }

    /// <summary>
    /// When all three keypoint switches are off it returns without clearing, because
    /// UpdateViewportSettings already clears the list when they turn off. A null pose clears the
    /// list and stops there.
    /// </summary>
    protected void DrawDebugKeyPoints(PoseData? poseDetectionResults, float jointConfidenceThreshold)
    {
        if (!ShowPoseKeyPoint && !ShowPoseKeyPointScore && !ShowPoseKeyPointName)
        {
            return;
        }
        DebugKeyPoints.Clear();

        if (poseDetectionResults == null)
        {
            return;
        }

        // When this debug switch is on, keypoints below jointConfidenceThreshold are kept as well,
        // so the overlay shows points the skeleton would reject.
        var showCutoffKeypoints = _settingsModel.Debug.DataVisualsDebugSettings.ShowCutoffKeypoints;
        _keyPointBuffer.Clear();

        foreach (var poseResults in poseDetectionResults.PersonPoseResult.PoseDetectionResults)
        {
            var keyPoints = poseResults.KeyPoints;
            var scores = poseResults.Scores;

            for (var i = 0; i < keyPoints.Length; i++)
            {
                // Relies on Scores having at least as many entries as KeyPoints, since it is
                // indexed with the keypoint index.
                var score = scores[i];
                if (!showCutoffKeypoints && score < jointConfidenceThreshold)
                {
                    continue;
                }

                var kp = keyPoints[i];
                // The enum is cast from i + 1, so keypoint index 0 is labelled with enum value 1,
                // index 1 with value 2, and so on.
                var label = ((Halpe26Keypoint)(i + 1)).ToString();

                _keyPointBuffer.Add(new PoseKeyPointVM(
                    label,
                    new Point(kp.X, kp.Y),
                    score));
            }
        }

        DebugKeyPoints.AddRange(_keyPointBuffer);
        this.RaisePropertyChanged(nameof(DebugKeyPoints));
    }


    /// <summary>
    /// Same early-return rule as DrawDebugKeyPoints: with both box switches off the list is left
    /// alone, and a null result clears it.
    /// </summary>
    protected void DrawDebugBoundingBox(PoseData? res)
    {
        if (!ShowPersonBoundingBox && !ShowPersonBoundingBoxMaxScore)
        {
            return;
        }
        DebugBoundingBox.Clear();

        if (res == null)
        {
            return;
        }

        DebugBoundingBox.AddRange(res.PersonPoseResult.PersonDetectionResults);
        // Boxes are drawn dashed when the pose result reports a detection that is not full.
        ShowPersonBoundingBoxDashed = !res.PersonPoseResult.IsFullDetection;

        this.RaisePropertyChanged(nameof(DebugBoundingBox));
    }

    [Reactive] public partial bool ShowPoseKeyPoint { get; set; }
    [Reactive] public partial bool ShowPoseKeyPointName { get; set; }
    [Reactive] public partial bool ShowPersonBoundingBoxDashed { get; set; }
    [Reactive] public partial bool ShowPoseKeyPointScore { get; set; }
    [Reactive] public partial bool ShowPersonBoundingBox { get; set; }
    [Reactive] public partial bool ShowPersonBoundingBoxMaxScore { get; set; }

    /// <summary>
    /// Runs on the UI dispatcher each time debug settings are saved. It copies the switches into
    /// reactive properties and clears an overlay whose switches are all off, because the draw
    /// methods return early in that case and would never clear it.
    /// </summary>
    private void UpdateViewportSettings(DebugSettings debugSettings)
    {
        ShowPoseKeyPoint = debugSettings.DataVisualsDebugSettings.ShowPoseKeyPoint;
        ShowPoseKeyPointName = debugSettings.DataVisualsDebugSettings.ShowPoseKeyPointName;
        ShowPoseKeyPointScore = debugSettings.DataVisualsDebugSettings.ShowPoseKeyPointScore;

        if(!ShowPoseKeyPoint && !ShowPoseKeyPointScore && !ShowPoseKeyPointName)
        {
            DebugKeyPoints.Clear();
        }

        ShowPersonBoundingBox = debugSettings.DataVisualsDebugSettings.ShowPersonBoundingBox;
        ShowPersonBoundingBoxMaxScore = debugSettings.DataVisualsDebugSettings.ShowPersonBoundingBoxMaxScore;

        // Update Debug Bounding Box VM
        if (!ShowPersonBoundingBox && !ShowPersonBoundingBoxMaxScore)
        {
            DebugBoundingBox.Clear();
        }
    }
    #endregion

    #region IMotionCaptureViewPortVM

    public event Action<ModelVisual3D, bool>? UpdateModelVisual3DVisibility;

    public MotionCaptureToolsEnum ActiveTool => _activeToolObs.Value;
    public bool IsHitTestVisible => _isHitTestVisibleObs.Value;
    public bool IsVisible => _isVisibleObs.Value;

    /// <summary>
    /// Reads the checkbox directly instead of observing it, so it is only as current as the moment
    /// it is read.
    /// </summary>
    public bool IsSkeletonVisible => _settingsModel.MotionCaptureSettings.MotionCaptureTools.IsSkeletonChecked && IsVisible;

    /// <summary>
    /// Uses only the checkbox and ignores IsVisible, unlike the subscription in the constructor
    /// that combines both.
    /// </summary>
    public void RefreshSkeletonVisibility() => UpdateModelVisual3DVisibility?.Invoke(SkeletonObjects, _settingsModel.MotionCaptureSettings.MotionCaptureTools.IsSkeletonChecked);

    #endregion

    #region Constructor

    protected MotionCaptureViewPortBaseVM(
        IMotionCaptureCenterOfMassModel motionCaptureCenterOfMassModel,
        IMotionCaptureCoMSettingsModel motionCaptureCoMSettingsModel,
        IMotionCaptureJointTrajectoryBaseModel motionCaptureJointTrajectoryModel,
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IMotionCaptureToolsMenuModel motionCaptureToolsMenuModel,
        IMotionCaptureViewPortModel motionCaptureViewPortModel,
        ISchedulers schedulers,
        IMotionCaptureModel motionCaptureModel,
        ISettingsModel settingsModel,
        DataVisualViewIdentifier identifier, 
        IObservableProperty<bool> showMotionCaptureObs)
    {
        _settingsModel = settingsModel;

        Kinematic = new KinematicVM(identifier.CameraAngle);

        // Rx Throttle only forwards a value after 10 seconds with no newer one. A loading flag
        // that goes true and back to false within 10 seconds therefore never shows as true here.
        // It reads false until the first forwarded value.
        _isLoadingObs = motionCaptureModel
                       .IsLoading
                       .Throttle(TimeSpan.FromSeconds(10), schedulers.Default)
                       .Select(isLoading => isLoading)
                       .ToProperty(this, vm => vm.IsLoading, initialValue: false)
                       .AddTo(_cds);

        _isLongLoadingObs = motionCaptureModel
                           .IsLongLoading
                           .Throttle(TimeSpan.FromSeconds(10), schedulers.Default)
                           .Select(isLoading => isLoading)
                           .ToProperty(this, vm => vm.IsLongLoading, initialValue: false)
                           .AddTo(_cds);

        // With a null scheduler, change notifications are raised on whatever thread ActiveTool
        // emits on.
        _activeToolObs = motionCaptureToolsMenuModel.ActiveTool
                                                    .ToProperty(this, vm => vm.ActiveTool, scheduler: null)
                                                    .AddTo(_cds);

        // Visible only when the feature flag, the mocap button and showMotionCaptureObs are all
        // true. CombineLatest emits nothing until each source has emitted once, so IsVisible stays
        // false until then.
        _isVisibleObs = motionCaptureSettingsModel
                       .IsFeatureFlagEnabled
                       .CombineLatest(
                            motionCaptureSettingsModel.IsMocapButtonEnabled,
                            showMotionCaptureObs,
                            (isVisible, isEnabled, showMotionCapture) => (isVisible, isEnabled, showMotionCapture))
                       .Select(onNext => onNext is { Item2: true, Item1: true, Item3: true })
                       .ToProperty(this, vm => vm.IsVisible, initialValue: false)
                       .AddTo(_cds);

        // No initial value is given, so the property reads false until the model first emits.
        _isHitTestVisibleObs = motionCaptureViewPortModel
                              .IsHitTestVisible
                              .ToProperty(this, vm => vm.IsHitTestVisible)
                              .AddTo(_cds);

        // Applies the flag only to children present in SkeletonObjects at the moment of emission.
        // Joint visuals added later keep their state until the next emission.
        motionCaptureViewPortModel.IsTransparencyEnabled
                                  .ObserveOn(schedulers.UiDispatcher)
                                  .Subscribe(isWireframeEnabled =>
                                  {
                                      foreach (var child in SkeletonObjects.Children)
                                      {
                                          if (child is IVisual3DTransparencyRender visual3D)
                                          {
                                              visual3D.EnableTransparency(isWireframeEnabled);
                                          }
                                      }
                                  })
                                  .AddTo(_cds);

        // Receives the same Kinematic instance as this class, so the transforms that Update
        // applies also drive these visuals.
        SkeletonDataVisuals = new SkeletonDataVisualsVM(
            motionCaptureCenterOfMassModel,
            motionCaptureCoMSettingsModel,
            motionCaptureJointTrajectoryModel,
            motionCaptureSettingsModel,
            motionCaptureToolsMenuModel,
            schedulers,
            settingsModel,
            identifier,
            Kinematic);

        // DistinctUntilChanged means the CoM cache is cleared once per transition to unavailable,
        // not on every repeated false.
        _ = showMotionCaptureObs.DistinctUntilChanged().Where(isAvailable => !isAvailable)
                                .ObserveOn(schedulers.UiDispatcher).Subscribe(a => SkeletonDataVisuals.ClearCenterOfMassCache())
                                .AddTo(_cds);

        // Drives UpdateViewportSettings. The same saved-settings stream feeds HasActiveVisuals
        // further down.
        settingsModel.Debug.GetSavedObservable().ObserveOn(schedulers.UiDispatcher).Subscribe(UpdateViewportSettings).AddTo(_cds);

        var showSkeleton = settingsModel.MotionCaptureSettings.GetReactiveProperty(v => v.MotionCaptureTools.IsSkeletonChecked);
        var isVisible = this.WhenAnyValue(v => v.IsVisible);

        // Fires the visibility event only when the combined value changes. For example, unchecking
        // the skeleton while IsVisible is true sends false once.
        showSkeleton
           .CombineLatest(isVisible, (isSkeletonChecked, isVisible) => isSkeletonChecked && isVisible)
           .DistinctUntilChanged()
           .ObserveOn(schedulers.UiDispatcher)
           .Subscribe(v => UpdateModelVisual3DVisibility?.Invoke(SkeletonObjects, v))
           .AddTo(_cds);

        var isSkeletonChecked = settingsModel.MotionCaptureSettings.GetReactiveProperty(v => v.MotionCaptureTools.IsSkeletonChecked);
        var isCoMChecked = settingsModel.MotionCaptureSettings.GetReactiveProperty(v => v.MotionCaptureTools.IsCenterOfMassChecked);
        var debugSettings = settingsModel.Debug.GetSavedObservable();
        var hasActiveDataVisuals = SkeletonDataVisuals.WhenAnyValue(v => v.HasActiveDataVisuals);

        // This stream has no ObserveOn, so HasActiveVisuals is set on the emitting thread. Nothing
        // is computed until all four sources have emitted.
        isSkeletonChecked
           .CombineLatest(isCoMChecked, debugSettings, hasActiveDataVisuals, (isSkeletonChecked, isCoMChecked, debugSettings, hasActiveDataVisuals) => (isSkeletonChecked, isCoMChecked, debugSettings, hasActiveDataVisuals))
           .Subscribe(v => UpdateHasActiveVisuals(v.isSkeletonChecked, v.isCoMChecked, v.debugSettings, v.hasActiveDataVisuals))
           .AddTo(_cds);

        /* NOTE:
        * These three calls are IMPORTANT and work in TANDEM!
        * `SkeletonObjects.Children.Clear();` will REMOVE ALL STUFF from the viewport and reset it.
        * `UpdateModelVisual3DVisibility?.Invoke(SkeletonObjects, v);` will show the CoM and the
        * joints IF THEY HAVE ALREADY BEEN ADDED vie the call to
        * `SkeletonObjects.Children.AddAll(visuals);` from the `Update` method below.
        * Each of these items will need to be NEW new visual items that aren't created until after
        * the camera moves so the joints accurately render on the screen
        */

        Objects.AddIfNotExists([new SunLight { Ambient = 1 }]);
        // SkeletonObjects is the container that Update fills with joint visuals and ResetSkeleton
        // empties. Objects itself keeps holding the container.
        Objects.AddIfNotExists([SkeletonObjects]);
        Objects.AddIfNotExists([SkeletonDataVisuals.Visual]);
    }

    /// <summary>
    /// Falls back to 0.75 whenever the kinematic transforms are not valid, for example right after
    /// ResetSkeleton.
    /// </summary>
    public float VisualScale => Kinematic.IsValid ? Kinematic.VisualScale : 0.75f;

    #endregion

    public ObservableCollection<ModelVisual3D> Objects { get; } = [];
    public ModelVisual3D SkeletonObjects { get; } = new();

    [Reactive] protected partial bool HasActiveVisuals { get; set; }
    [Reactive] public partial Camera? DefaultCamera { get; [MemberNotNull("field")] set; }
    protected IKinematicVM Kinematic { get; }
    protected SkeletonDataVisualsVM SkeletonDataVisuals { get; }

    public Vector3D? GetCurrentCenterOfMass()
    {
        return SkeletonDataVisuals.GetCurrentCenterOfMass();
    }

    /// <summary>
    /// Applies transformations to scale and position VM to match the video resolution,
    /// updates all skeleton and CoM visuals based on the latest pose data.
    /// </summary>
    /// <param name="pose">Latest pose data from MotionCaptureModel.</param>
    /// <param name="jointConfidenceThreshold">Minimum score for a debug keypoint to be drawn.</param>
    protected void Update(PoseData? pose, float jointConfidenceThreshold)
    {
        // The overlays are drawn before the null check, so a null pose still clears them when
        // their switches are on.
        DrawDebugBoundingBox(pose);
        DrawDebugKeyPoints(pose, jointConfidenceThreshold);

        if (pose == null)
        {
            ResetSkeleton();
            return;
        }

        // A pose with no joints leaves the current visuals in place until the counter reaches
        // MaxFramesWithoutSkeleton. With a valid skeleton, frames one to four are skipped and the
        // fifth resets it.
        if (pose.JointPositions.Count <= 0)
        {
            if (Kinematic.IsValid && ++_missingSkeletonCounter >= MaxFramesWithoutSkeleton)
            {
                ResetSkeleton();
            }
            //else - If missing total frames is less than max, pass through for brief period of time till current com and joint data cache is no longer applies.
            return;
        }

        // First usable frame after a reset. ApplyTransforms runs before Kinematic.Joints is read,
        // and the joint visuals are added to the emptied container.
        if (!Kinematic.IsValid)
        {
            Kinematic.ApplyTransforms(pose.JointPositions, pose.ImageSize);

                var visuals = Kinematic.Joints.Values.Select(v => v.Visual);
            SkeletonObjects.Children.AddAll(visuals);
            UpdateModelVisual3DVisibility?.Invoke(SkeletonObjects, _settingsModel.MotionCaptureSettings.MotionCaptureTools.IsSkeletonChecked);
            // The data visuals are shown unconditionally here, while the skeleton follows the
            // checkbox.
            UpdateModelVisual3DVisibility?.Invoke(SkeletonDataVisuals.Visual, true);
            SkeletonDataVisuals.AttachMouseDownEvents();
        }

        // Runs on every usable frame, including the first, where it follows the initialising call
        // above.
        Kinematic.ApplyTransforms(pose.JointPositions, pose.ImageSize);

        SkeletonDataVisuals.UpdateVisuals();
    }

    /// <summary>
    /// Leaves the skeleton in a state where the next frame with joints takes the initialisation
    /// branch of Update. The catch repeats the counter and IsValid resets so that re-initialisation
    /// still happens if detaching or clearing throws.
    /// </summary>
    protected void ResetSkeleton()
    {
        try
        {
            SkeletonDataVisuals.DetachMouseDownEvents();
            SkeletonObjects.Children?.Clear();
            if (SkeletonDataVisuals.Visual != null)
            {
                UpdateModelVisual3DVisibility?.Invoke(SkeletonDataVisuals.Visual, false);
            }
            _missingSkeletonCounter = 0;
            Kinematic.IsValid = false;
        }
        catch (Exception)
        {
            _missingSkeletonCounter = 0;
            Kinematic.IsValid = false;
        }
    }

    #region IDisposable

    /// <summary>
    /// A second call returns immediately. The finally block marks the object disposed even if one
    /// of the disposals throws, so the teardown is never retried.
    /// </summary>
    public virtual void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // The event is cleared first so that no handler receives visuals while the
            // subscriptions below are being torn down.
            UpdateModelVisual3DVisibility = null;

            _cds.Dispose();
            _activeToolObs.Dispose();
            _isHitTestVisibleObs.Dispose();
            _isVisibleObs.Dispose();
            SkeletonDataVisuals.Dispose();
            _isLongLoadingObs.Dispose();
            _isLoadingObs.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    #endregion
}
