/*
 * Abstract base view model for a 3D motion-capture viewport: it turns per-frame pose data into
 * skeleton bones and 2D debug overlays, and derives visibility and loading flags from settings and
 * model streams. The constructor wires those streams into read-only properties and subscriptions,
 * and every one of them goes into _cds so Dispose can end them together. Subscriptions that touch
 * visuals are moved onto the UI dispatcher. Derived classes feed frames through Update, which
 * builds the skeleton into SkeletonObjects while Kinematic is not valid and otherwise only applies
 * joint transforms. Frames without joints are tolerated until MaxFramesWithoutSkeleton is reached,
 * then ResetSkeleton clears the skeleton so the next frame with joints rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using GalaSoft.MvvmLight.CommandWpf;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using Point = System.Windows.Point;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public abstract class MotionCaptureViewPortBaseVM : ReactiveObject, IMotionCaptureViewPortVM
{
    #region Fields

    /// <summary>
    /// Kept to read the current skeleton checkbox and the cutoff debug setting at frame time,
    /// outside the reactive streams.
    /// </summary>
    private readonly ISettingsModel _settingsModel;
    private bool _isDisposed;
    /// <summary>
    /// Collects every subscription and property helper created in the constructor; disposing it
    /// stops all of them.
    /// </summary>
    private readonly DisposableGroup _cds = new();
    private readonly ObservableAsPropertyHelper<MotionCaptureToolsEnum> _activeToolObs;
    private readonly ObservableAsPropertyHelper<bool> _isVisibleObs;
    private readonly ObservableAsPropertyHelper<bool> _isHitTestVisibleObs;
    /// <summary>
    /// Count of joint-less frames, since the last reset, at which Update clears a valid skeleton;
    /// with 5, the fifth such frame resets it.
    /// </summary>
    private const int MaxFramesWithoutSkeleton = 5;
    /// <summary>
    /// Set back to zero only by ResetSkeleton, so a frame that has joints does not clear it.
    /// </summary>
    private int _missingSkeletonCounter;
    private ObservableCollection<IPoseKeyPointVM> _debugKeyPoints = new();
    private ObservableCollection<PersonDetectionResult> _debugBoundingBox = new();
    private readonly ObservableAsPropertyHelper<bool> _isLongLoadingObs;
    private readonly ObservableAsPropertyHelper<bool> _isLoadingObs;

    #endregion

    #region Constructor

    protected MotionCaptureViewPortBaseVM(
        IMotionCaptureCenterOfMassModel motionCaptureCenterOfMassModel,
        IMotionCaptureCoMSettingsModel motionCaptureCoMSettingsModel,
        IMotionCaptureJointTrajectoryBaseModel motionCaptureJointTrajectoryModel,
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IMotionCaptureToolsMenuModel motionCaptureToolsMenuModel,
        IMotionCaptureViewPortModel motionCaptureViewPortModel,
        MelraLin.Utils.Rx.ISchedulers schedulers,
        IMotionCaptureModel motionCaptureModel,
        ISettingsModel settingsModel,
        DataVisualViewIdentifier identifier,
        MelraLin.Utils.Rx.IObservableProperty<bool> showMotionCaptureObs)
    {
        _settingsModel = settingsModel;
        Kinematic = new KinematicVM(identifier.CameraAngle);

        // Throttle passes a value only after 10 seconds with no newer one, so a loading state
        // shorter than that never reaches IsLoading, and each change shows up at least 10 seconds
        // late.
        _isLoadingObs = motionCaptureModel
            .IsLoading.Throttle(TimeSpan.FromSeconds(10), schedulers.Default)
            .Select(isLoading => isLoading)
            .ToProperty(this, vm => vm.IsLoading, scheduler: null)
            .AddTo(_cds);

        _isLongLoadingObs = motionCaptureModel
            .IsLongLoading.Throttle(TimeSpan.FromSeconds(10), schedulers.Default)
            .Select(isLoading => isLoading)
            .ToProperty(this, vm => vm.IsLongLoading, scheduler: null)
            .AddTo(_cds);

        _activeToolObs = motionCaptureToolsMenuModel
            .ActiveTool.ToProperty(this, vm => vm.ActiveTool, scheduler: null)
            .AddTo(_cds);

        // IsVisible is true only when the feature flag, the mocap button flag and the show flag
        // are all true; CombineLatest emits nothing until all three have emitted, so until then
        // the property keeps the default false.
        _isVisibleObs = motionCaptureSettingsModel
            .IsFeatureFlagEnabled.CombineLatest(
                motionCaptureSettingsModel.IsMocapButtonEnabled,
                showMotionCaptureObs,
                (isVisible, isEnabled, showMotionCapture) => (isVisible, isEnabled, showMotionCapture)
            )
            .Select(onNext => onNext.isEnabled && onNext.isVisible && onNext.showMotionCapture)
            .ToProperty(this, vm => vm.IsVisible, scheduler: null)
            .AddTo(_cds);

        _isHitTestVisibleObs = motionCaptureViewPortModel
            .IsHitTestVisible.ToProperty(this, vm => vm.IsHitTestVisible, scheduler: null)
            .AddTo(_cds);

        // Applies the transparency flag to every current skeleton child that implements
        // IVisual3DTransparencyRender; bones added to SkeletonObjects after a value arrives are
        // not touched by this subscription.
        motionCaptureViewPortModel
            .IsTransparencyEnabled.ObserveOn(schedulers.UiDispatcher)
            .Subscribe(isWireframeEnabled =>
            {
                foreach (
                    var visual in SkeletonObjects.Children.OfType<Visual3D>()
                        .OfType<IVisual3DTransparencyRender>()
                )
                {
                    visual.EnableTransparency(isWireframeEnabled);
                }
            })
            .AddTo(_cds);

        // Receives the same Kinematic instance, so the data visuals read the same joint transforms
        // that Update applies to the skeleton.
        SkeletonDataVisuals = new SkeletonDataVisualsVM(
            motionCaptureCenterOfMassModel,
            motionCaptureCoMSettingsModel,
            motionCaptureJointTrajectoryModel,
            motionCaptureSettingsModel,
            motionCaptureToolsMenuModel,
            schedulers,
            settingsModel,
            identifier,
            Kinematic
        );

        // DistinctUntilChanged means repeated false values clear the center-of-mass cache once, on
        // the transition to false.
        showMotionCaptureObs
            .DistinctUntilChanged()
            .Where(v => !v)
            .ObserveOn(schedulers.UiDispatcher)
            .Subscribe(_ => SkeletonDataVisuals.ClearCenterOfMassCache())
            .AddTo(_cds);

        // Each saved debug settings snapshot is copied into the Show* flags by
        // UpdateViewportSettings.
        settingsModel.Debug.GetSavedObservable()
            .ObserveOn(schedulers.UiDispatcher)
            .Subscribe(UpdateViewportSettings)
            .AddTo(_cds);

        // The skeleton container is shown only when the skeleton checkbox and IsVisible are both
        // true; the ?. call means values arriving before anyone subscribes to
        // UpdateModelVisual3DVisibility have no effect.
        settingsModel
            .MotionCaptureSettings.GetReactiveProperty(v =>
                v.MotionCaptureTools.IsSkeletonChecked
            )
            .CombineLatest(this.WhenAnyValue(x => x.IsVisible), (x, y) => x & y)
            .DistinctUntilChanged()
            .ObserveOn(schedulers.UiDispatcher)
            .Subscribe(v => this.UpdateModelVisual3DVisibility?.Invoke(SkeletonObjects, v))
            .AddTo(_cds);

        var isSkeletonChecked = settingsModel.MotionCaptureSettings.GetReactiveProperty(v =>
            v.MotionCaptureTools.IsSkeletonChecked
        );
        var isCoMChecked = settingsModel.MotionCaptureSettings.GetReactiveProperty(v =>
            v.MotionCaptureTools.IsCenterOfMassChecked
        );
        var debugSettings = settingsModel.Debug.GetSavedObservable();
        var hasActiveDataVisuals = SkeletonDataVisuals.WhenAnyValue(v => v.HasActiveDataVisuals);
        // HasActiveVisuals is recomputed whenever any of the four sources changes, but only after
        // each of them has emitted at least once.
        isSkeletonChecked
            .CombineLatest(isCoMChecked, debugSettings, hasActiveDataVisuals,
                (isSkeletonChecked, isCoMChecked, debugSettings, hasActiveDataVisuals) =>
                    (isSkeletonChecked, isCoMChecked, debugSettings, hasActiveDataVisuals)
            )
            .Subscribe(v => UpdateHasActiveVisuals(v.isSkeletonChecked, v.isCoMChecked, v.debugSettings, v.hasActiveDataVisuals))
            .AddTo(_cds);

        // Scene content: an ambient light, the skeleton container and the data-visual root, each
        // added only if it is not already in Objects.
        Objects.AddIfNotExists([
            new SunLight { Ambient = 1.0 },
            SkeletonObjects,
            SkeletonDataVisuals.Visual
        ]);
    }

    #endregion

    #region Properties

    public bool IsLoading => _isLoadingObs.Value;

    public bool IsLongLoading => _isLongLoadingObs.Value;

    [Reactive]
    protected bool HasActiveVisuals { get; set; }

    [Reactive]
    public Camera DefaultCamera { get; set; }

    [Reactive]
    public bool ShowPoseKeyPoint { get; set; }

    [Reactive]
    public bool ShowPoseKeyPointName { get; set; }

    [Reactive]
    public bool ShowPersonBoundingBoxDashed { get; set; }

    [Reactive]
    public bool ShowPoseKeyPointScore { get; set; }

    [Reactive]
    public bool ShowPersonBoundingBox { get; set; }

    [Reactive]
    public bool ShowPersonBoundingBoxMaxScore { get; set; }

    /// <summary>
    /// True if anything could draw: a data visual, either checkbox or any debug overlay flag; for
    /// example, all false except ShowPersonBoundingBox still gives true.
    /// </summary>
    private void UpdateHasActiveVisuals(bool isSkeletonChecked, bool isCoMChecked, DebugSettings debugSettings, bool hasActiveDataVisuals)
    {
        HasActiveVisuals = hasActiveDataVisuals
                           || isSkeletonChecked
                           || isCoMChecked
                           || debugSettings.DataVisualsDebugSettings.ShowPoseKeyPoint
                           || debugSettings.DataVisualsDebugSettings.ShowPersonBoundingBox
                           || debugSettings.DataVisualsDebugSettings.ShowPoseKeyPointName
                           || debugSettings.DataVisualsDebugSettings.ShowPoseKeyPointScore
                           || debugSettings.DataVisualsDebugSettings.ShowPersonBoundingBoxMaxScore;
    }

    /// <summary>
    /// The setter swaps the whole collection; the draw methods instead change the existing one in
    /// place and raise the notification themselves.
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

    /// <summary>
    /// When all three key-point flags are off it returns without clearing; UpdateViewportSettings
    /// does the clearing when those flags turn off. A null pose clears the list and adds nothing.
    /// </summary>
    protected void DrawDebugKeyPoints(
        PoseData poseDetectionResults,
        float jointConfidenceThreshold
    )
    {
        if (ShowPoseKeyPoint is false && ShowPoseKeyPointScore is false && ShowPoseKeyPointName is false)
        {
            return;
        }

        DebugKeyPoints.Clear();
        if (poseDetectionResults == null)
        {
            return;
        }

        var showCutoff = _settingsModel.Debug.DataVisualsDebugSettings.ShowCutoffKeypoints;

        // Flattens the key points of every detection, pairing each with the score at the same
        // index. A point scoring 0.3 against a threshold of 0.5 is dropped unless
        // ShowCutoffKeypoints is set. Names come from Halpe26Keypoint at index + 1, so index 0
        // maps to the enum value 1.
        var keyPoints = poseDetectionResults
            .PersonPoseResult.PoseDetectionResults.SelectMany(detectionResult =>
                detectionResult
                    .KeyPoints.Select(
                        (keyPoint, index) => (keyPoint, index, detectionResult.Scores[index])
                    )
                    .Where(v => showCutoff || v.Item3 >= jointConfidenceThreshold)
                    .Select(v => new PoseKeyPointVM(
                        ((Halpe26Keypoint)(v.index + 1)).ToString(),
                        new Point(v.keyPoint.X, v.keyPoint.Y),
                        v.Item3
                    ))
            );

        DebugKeyPoints.AddRange(keyPoints.ToList());
        // Raised on the property as well as the collection change, so bindings that read the whole
        // list refresh too.
        this.RaisePropertyChanged(nameof(DebugKeyPoints));
    }

    /// <summary>
    /// Follows the same early-return and null rules as DrawDebugKeyPoints; boxes are drawn dashed
    /// when the detection is not a full detection.
    /// </summary>
    protected void DrawDebugBoundingBox(PoseData res)
    {
        if (ShowPersonBoundingBox is false && ShowPersonBoundingBoxMaxScore is false)
        {
            return;
        }

        DebugBoundingBox.Clear();
        if (res == null)
        {
            return;
        }

        DebugBoundingBox.AddRange(res.PersonPoseResult.PersonDetectionResults);
        this.ShowPersonBoundingBoxDashed = res.PersonPoseResult.IsFullDetection == false;
        this.RaisePropertyChanged(nameof(DebugBoundingBox));
    }

    /// <summary>
    /// Clears the overlay lists when their flags are all off, because the draw methods return
    /// before clearing in that state and would leave stale points on screen.
    /// </summary>
    private void UpdateViewportSettings(DebugSettings debugSettings)
    {
        ShowPoseKeyPoint = debugSettings.DataVisualsDebugSettings.ShowPoseKeyPoint;
        ShowPoseKeyPointName = debugSettings.DataVisualsDebugSettings.ShowPoseKeyPointName;
        ShowPoseKeyPointScore = debugSettings.DataVisualsDebugSettings.ShowPoseKeyPointScore;
        if (ShowPoseKeyPoint is false && ShowPoseKeyPointScore is false && ShowPoseKeyPointName is false)
        {
            DebugKeyPoints.Clear();
        }

        ShowPersonBoundingBox = debugSettings.DataVisualsDebugSettings.ShowPersonBoundingBox;
        ShowPersonBoundingBoxMaxScore = debugSettings.DataVisualsDebugSettings.ShowPersonBoundingBoxMaxScore;
        if (ShowPersonBoundingBox is false && ShowPersonBoundingBoxMaxScore is false)
        {
            DebugBoundingBox.Clear();
        }
    }

    /// <summary>
    /// Raised with a visual and whether it should be shown; subscribers decide how to apply that.
    /// </summary>
    public event Action<ModelVisual3D, bool> UpdateModelVisual3DVisibility;

    public MotionCaptureToolsEnum ActiveTool => _activeToolObs.Value;

    public bool IsHitTestVisible => _isHitTestVisibleObs.Value;

    public bool IsVisible => _isVisibleObs.Value;

    public bool IsSkeletonVisible
    {
        get
        {
            return _settingsModel.MotionCaptureSettings.MotionCaptureTools.IsSkeletonChecked
                && IsVisible;
        }
    }

    public ObservableCollection<ModelVisual3D> Objects { get; } = new();

    /// <summary>
    /// Falls back to 0.75 while no skeleton is built, because Kinematic holds no valid scale then.
    /// </summary>
    public float VisualScale
    {
        get
        {
            if (Kinematic.IsValid == false)
            {
                return 0.75f;
            }
            return Kinematic.VisualScale;
        }
    }

    protected IKinematicVM Kinematic { get; }

    public ModelVisual3D SkeletonObjects { get; } = new();

    protected SkeletonDataVisualsVM SkeletonDataVisuals { get; }

    #endregion Properties

    #region Public Methods

    public Vector3D? GetCurrentCenterOfMass()
    {
        return this.SkeletonDataVisuals.GetCurrentCenterOfMass();
    }

    #endregion Public Methods
    #region Protected Methods

    /// <summary>
    /// Overlays are drawn first, so they are cleared on a null pose too. A null pose resets the
    /// skeleton at once; a pose with no joints keeps the last skeleton until the missing-frame
    /// limit; otherwise the skeleton is built if needed and then transformed.
    /// </summary>
    protected void Update(PoseData pose, float jointConfidenceThreshold)
    {
        DrawDebugBoundingBox(pose);
        DrawDebugKeyPoints(pose, jointConfidenceThreshold);
        if (pose == null)
        {
            ResetSkeleton();
            return;
        }
        if (pose.JointPositions.Count <= 0)
        {
            // Counting only happens while a skeleton exists; with the limit of 5, the fifth
            // counted frame calls ResetSkeleton, which also sets the counter back to zero.
            if (Kinematic.IsValid)
            {
                if (++_missingSkeletonCounter >= MaxFramesWithoutSkeleton)
                {
                    ResetSkeleton();
                }
            }
            return;
        }

        // Building step: transforms are applied first so Joints holds visuals to add. The
        // container's visibility then follows the checkbox, the data visuals are shown and mouse
        // handlers attached; ResetSkeleton undoes these.
        if (Kinematic.IsValid == false)
        {
            Kinematic.ApplyTransforms(pose.JointPositions, pose.ImageSize);
            var bones = Kinematic.Joints.Values.Select(v => v.Visual);
            SkeletonObjects.Children.AddAll(bones);
            UpdateModelVisual3DVisibility?.Invoke(
                SkeletonObjects,
                _settingsModel.MotionCaptureSettings.MotionCaptureTools.IsSkeletonChecked
            );
            UpdateModelVisual3DVisibility?.Invoke(SkeletonDataVisuals.Visual, true);
            SkeletonDataVisuals.AttachMouseDownEvents();
        }

        // Runs on every frame with joints, including the one that just built the skeleton.
        Kinematic.ApplyTransforms(pose.JointPositions, pose.ImageSize);
        SkeletonDataVisuals.UpdateVisuals();
    }

    /// <summary>
    /// Any exception is swallowed, but the counter and IsValid are still reset in both paths, so
    /// the next frame with joints always takes the building step in Update.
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

    #endregion

    /// <summary>
    /// Safe to call repeatedly: _isDisposed is set in finally, so later calls return early even if
    /// a disposal threw. The event is cleared first, so ?. calls made during teardown reach no
    /// listener.
    /// </summary>
    public virtual void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            UpdateModelVisual3DVisibility = null;
            _cds.Dispose();
            _activeToolObs.Dispose();
            _isHitTestVisibleObs.Dispose();
            _isVisibleObs.Dispose();
            this.SkeletonDataVisuals.Dispose();
            this._isLongLoadingObs.Dispose();
            this._isLoadingObs.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
