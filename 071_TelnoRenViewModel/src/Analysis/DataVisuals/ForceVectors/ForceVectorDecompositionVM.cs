/*
 * Splits a force vector into per-axis component arrows with percentage labels and shows them in a
 * WPF 3D viewport. The constructor builds three arrows and three labels, with colours and tooltips
 * chosen by camera angle. It also wires reactive streams: an AND of settings and calibration flags
 * decides whether the decomposition and each component are shown, and calibration or size changes
 * resize the arrows and label fonts. A derived class supplies force data through
 * InitializeUnifiedDecompositionVectors, and each sample is computed on a background scheduler
 * into a DecompositionVectors value, then applied to the visuals on the UI dispatcher. All
 * subscriptions live in one group that Dispose releases.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Analysis.DataVisuals.Common;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Extensions;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using UnitsNet;
using Point3D = MelraLin.MotionCatalyst.DomainModel.Types.Point3D;
using Vector3D = MelraLin.MotionCatalyst.DomainModel.Types.Vector3D;
using Size = MelraLin.Utils.Types.Size;
using ReactiveUI;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;

/// <summary>
/// Abstract base that owns the component visuals and their update pipeline; besides
/// IForceVectorDecompositionVM it exposes UpdateModelVisual3DVisibility so a listener can attach or
/// detach VectorComponents.
/// </summary>
public abstract class ForceVectorDecompositionVM : DataVisualsBaseVM, IForceVectorDecompositionVM, IModelVisualUpdateService, IDisposable
{
    /// <summary>
    /// Read during construction by CreatePercentageLabel and later as the calibration source for
    /// the position pipeline.
    /// </summary>
    private readonly ICalibrationViewPortVM _calibrationViewPortVM;
    /// <summary>
    /// May be null; GetVisualScaleRatio then falls back to a ratio of 1.
    /// </summary>
    private readonly IMotionCaptureViewPortVM _motionCaptureViewPortVM;
    /// <summary>
    /// UiDispatcher is used for every mutation of visuals, and Default for the per-sample position
    /// math.
    /// </summary>
    private readonly ISchedulers _schedulers;

    /// <summary>
    /// Initial arrow diameter, used until the first ChangeArrowsSize call replaces it.
    /// </summary>
    private const double ComponentArrowDiameter = 0.005;
    private const double ComponentDiameterScale = 0.6;
    private const double ComponentArrowHeadLength = 2;
    /// <summary>
    /// Divisor applied to the arrow-size enum's integer value in ChangeArrowsSize.
    /// </summary>
    private const int ArrowSizeStaticScaling = 200;
    /// <summary>
    /// Calibration origin X is divided by this to get the resolution scale ratio in
    /// ChangeArrowsSize.
    /// </summary>
    private const int ArrowSizeResolutionScaling = 360;
    private const int MinimumVerticalForceNewton = 10;
    /// <summary>
    /// Coordinates at or above this magnitude are rejected by IsValidPosition.
    /// </summary>
    private const double MaxValidPositionCoordinate = 1e6;
    /// <summary>
    /// Sampling window for the data pipeline; 16 ms gives at most about 62 updates per second.
    /// </summary>
    private const int SamplingRateMs = 16;

    /// <summary>
    /// Parking position for hidden labels. It lies inside the IsValidPosition bounds.
    /// </summary>
    private static readonly Point3D Offscreen = new(-10000, -10000, -10000);
    /// <summary>
    /// Converted once so hiding a label needs no per-call conversion.
    /// </summary>
    private static readonly System.Windows.Media.Media3D.Point3D OffscreenWpf = Offscreen.Adapt();

    private static readonly Color PinkColor = Color.FromRgb(198, 30, 214);
    private static readonly Color GreenColor = Color.FromRgb(17, 168, 99);
    private static readonly Color TealColor = Color.FromRgb(20, 142, 178);
    /// <summary>
    /// Each component flag mirrors ShowForceVectorDecomposition, but each has its own subscription
    /// that adds or removes that component's arrow and label.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _showComponentXProp;
    private readonly ObservableAsPropertyHelper<bool> _showComponentYProp;
    private readonly ObservableAsPropertyHelper<bool> _showComponentZProp;

    /// <summary>
    /// True only when decomposition is requested, force vectors are shown, data is available and
    /// calibration is complete; it starts as false.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _showForceVectorDecompositionProp;

    // --------------------------------------------------
    // Custom IDisposable & Dispose
    // --------------------------------------------------
    private bool _isDisposed;

    // --------------------------------------------------
    // Subscription Container
    // --------------------------------------------------
    private readonly DisposableGroup _subscriptions = [];

    // --------------------------------------------------
    // Constructor
    // --------------------------------------------------
    protected ForceVectorDecompositionVM(
        IForceVectorSettingsModel forceVectorSettingsModel,
        ICalibrationViewPortVM calibrationViewPortVM,
        DataVisualViewIdentifier identifier,
        ISchedulers schedulers,
        IObservable<SportEnum> sportObservable,
        IMotionCaptureViewPortVM motionCaptureViewPortVM = null) : base(identifier)
    {
        // Must be assigned before the labels are created, because CreatePercentageLabel reads the
        // calibration results from it.
        _calibrationViewPortVM = calibrationViewPortVM;
        // Optional; when null, label font scaling uses a visual scale ratio of 1.
        _motionCaptureViewPortVM = motionCaptureViewPortVM;
        _schedulers = schedulers;

        // Container whose children are the currently visible component arrows and labels. The
        // container as a whole is shown or hidden through UpdateModelVisual3DVisibility.
        VectorComponents = new ModelVisual3D();

        // Colours are fixed for the instance's lifetime, because the camera angle comes from the
        // identifier passed in.
        var (cx, cy, cz) = GetCameraAwareColors(identifier.CameraAngle);

        // Arrows start with both points at the default value, so nothing is drawn until the first
        // data sample arrives.
        VectorX = CreateComponentArrow(cx);
        VectorY = CreateComponentArrow(cy);
        VectorZ = CreateComponentArrow(cz);

        // Tooltips start empty and are filled once the sport observable first emits.
        LabelX = CreatePercentageLabel(cx, "");
        LabelY = CreatePercentageLabel(cy, "");
        LabelZ = CreatePercentageLabel(cz, "");

        // Each sport change rewrites the tooltip texts of all six visuals on the UI thread.
        sportObservable.ObserveOn(schedulers.UiDispatcher).SubCatchLog(UpdateTooltipDescriptions)
            .AddTo(_subscriptions);

        // Force vector decomposition visibility
        _showForceVectorDecompositionProp = forceVectorSettingsModel.ShowForceVectorDecomposition
            .CombineLatest(forceVectorSettingsModel.ShowForceVectors,
                forceVectorSettingsModel.IsDataAvailable,
                calibrationViewPortVM.CalibrationCompleteObs,
                (showDecomposition, showForceVectors, isEnabled, calibrationComplete) =>
                    showDecomposition & showForceVectors & isEnabled & calibrationComplete)
            .ToProperty(this, vm => vm.ShowForceVectorDecomposition, initialValue: false)
            .AddTo(_subscriptions);

        // Combined force vector visibility (no direct visibility, handled through unified stream)
        forceVectorSettingsModel.ShowForcesCombined
            .CombineLatest(forceVectorSettingsModel.ShowForcesPerFoot,
                (showCombined, showPerFoot) => (showCombined, showPerFoot))
            .Subscribe(_ => { })
            .AddTo(_subscriptions);

        // Component X visibility computed observable
        _showComponentXProp = this
            .WhenAnyValue(vm => vm.ShowForceVectorDecomposition)
            .ToProperty(this, vm => vm.ShowComponentX, initialValue: false)
            .AddTo(_subscriptions);

        // Component Y visibility computed observable
        _showComponentYProp = this
            .WhenAnyValue(vm => vm.ShowForceVectorDecomposition)
            .ToProperty(this, vm => vm.ShowComponentY, initialValue: false)
            .AddTo(_subscriptions);

        // Component Z visibility computed observable
        _showComponentZProp = this
            .WhenAnyValue(vm => vm.ShowForceVectorDecomposition)
            .ToProperty(this, vm => vm.ShowComponentZ, initialValue: false)
            .AddTo(_subscriptions);

        // After computing combined predicates above...
        this.WhenAnyValue(vm => vm.ShowForceVectorDecomposition)
            .DistinctUntilChanged()
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(show => UpdateModelVisual3DVisibility?.Invoke(VectorComponents, show))
            .AddTo(_subscriptions);

        // The three component subscriptions keep VectorComponents' children in step with the
        // flags. Because all three flags follow ShowForceVectorDecomposition, the three components
        // appear and disappear together.
        this.WhenAnyValue(vm => vm.ShowComponentX)
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(isVisible =>
                HandleComponentVisibility(isVisible, VectorX, LabelX))
            .AddTo(_subscriptions);

        this.WhenAnyValue(vm => vm.ShowComponentY)
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(isVisible =>
                HandleComponentVisibility(isVisible, VectorY, LabelY))
            .AddTo(_subscriptions);

        this.WhenAnyValue(vm => vm.ShowComponentZ)
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(isVisible =>
                HandleComponentVisibility(isVisible, VectorZ, LabelZ))
            .AddTo(_subscriptions);

        // StartWith on both streams makes sizing run at once with the current calibration and
        // size. Otherwise WithLatestFrom would drop calibration values until Size emitted. Null
        // calibration results are filtered out, because ChangeArrowsSize dereferences them.
        calibrationViewPortVM.CalibrationResults
            .StartWith(calibrationViewPortVM.CalibrationResults.Value)
            .Where(res => res is not null)
            .WithLatestFrom(
                forceVectorSettingsModel.Size.StartWith(forceVectorSettingsModel.Size.Value),
                (calibrationResults, size) => (calibrationResults, size))
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(res => ChangeArrowsSize(res.size, res.calibrationResults))
            .AddTo(_subscriptions);

        // Size changes are paired with the latest calibration result, and pairs whose calibration
        // is still null are skipped.
        forceVectorSettingsModel.Size
            .WithLatestFrom(_calibrationViewPortVM.CalibrationResults, (size, calibrationResults) =>
                (size, calibrationResults))
            .Where(res => res.calibrationResults is not null)
            .Subscribe(res =>
                ChangeArrowsSize(res.size, res.calibrationResults))
            .AddTo(_subscriptions);
    }

    /// <summary>
    /// Child membership is managed only by HandleComponentVisibility.
    /// </summary>
    public ModelVisual3D VectorComponents { get; }

    public FastArrowVisual3D VectorX { get; }
    public FastArrowVisual3D VectorY { get; }
    public FastArrowVisual3D VectorZ { get; }

    public OptimizedPercentageBillboardVisual3D LabelX { get; }
    public OptimizedPercentageBillboardVisual3D LabelY { get; }
    public OptimizedPercentageBillboardVisual3D LabelZ { get; }

    /// <summary>
    /// Read-only views over the property helpers; their values change only through the reactive
    /// chains built in the constructor.
    /// </summary>
    public bool ShowComponentX => _showComponentXProp.Value;
    public bool ShowComponentY => _showComponentYProp.Value;
    public bool ShowComponentZ => _showComponentZProp.Value;
    public bool ShowForceVectorDecomposition => _showForceVectorDecompositionProp.Value;

    /// <summary>
    /// Raised on the UI dispatcher with VectorComponents and the new decomposition flag, and only
    /// when that flag actually changes.
    /// </summary>
    public event Action<ModelVisual3D, bool> UpdateModelVisual3DVisibility;

    /// <summary>
    /// Builds one component arrow with a solid colour. Freezing the brush and material makes them
    /// immutable, so WPF can share them and skip change tracking.
    /// </summary>
    private FastArrowVisual3D CreateComponentArrow(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        var material = new DiffuseMaterial(brush);
        material.Freeze();

        return new()
        {
            Point1 = default,
            Point2 = default,
            Diameter = ComponentArrowDiameter,
            Material = material
        };
    }

    /// <summary>
    /// Builds a label parked offscreen. Its reference frame size is twice the calibration origin,
    /// falling back to 1280x720 when there is no calibration; for example, an origin of (640, 360)
    /// gives the same 1280x720.
    /// </summary>
    private OptimizedPercentageBillboardVisual3D CreatePercentageLabel(Color dotColor,
        string tooltipDescription)
    {
        var size = _calibrationViewPortVM.CalibrationResults.Value?.Origin is { } origin
            ? new Size((int)(origin.X * 2), (int)(origin.Y * 2))
            : new Size(1280, 720);

        var label =
            new OptimizedPercentageBillboardVisual3D(size, 1, false)
            {
                Position = OffscreenWpf,
                Foreground = Brushes.White,
                Background = LabelStyling.TransparentBlackBackground,
                BackgroundCornerRadius = 5,
                Padding = 5,
                DotColor = dotColor,
                TooltipDescription = tooltipDescription
            };

        // 0.75 is the same base multiplier that ChangeArrowsSize uses for the default size; for
        // example, with a VisualScale of 0.75, GetVisualScaleRatio returns 1 and the factor stays
        // at 0.75.
        label.UpdateFontSize(size, 0.75 * GetVisualScaleRatio());
        return label;
    }

    /// <summary>
    /// Adds or removes one component's arrow and label. The Contains checks keep repeated true
    /// values from inserting the same visual twice.
    /// </summary>
    private void HandleComponentVisibility(bool show, FastArrowVisual3D arrow,
        OptimizedPercentageBillboardVisual3D label)
    {
        if (show)
        {
            if (!VectorComponents.Children.Contains(arrow))
            {
                VectorComponents.Children.Add(arrow);
            }

            if (!VectorComponents.Children.Contains(label))
            {
                VectorComponents.Children.Add(label);
            }
        }
        else
        {
            VectorComponents.Children.Remove(arrow);
            VectorComponents.Children.Remove(label);
        }
    }

    /// <summary>
    /// Recomputes the diameter shared by all three arrows and the font size shared by all three
    /// labels from the arrow-size setting and the calibration.
    /// </summary>
    private void ChangeArrowsSize(DataVisualsArrowSizeEnum size,
        ICalibrationResults calibrationResults)
    {
        // compute scale-ratio relative to identity calibration
        double scaleRatio = 1;
        // Without this check, a default origin would give a ratio of 0 and zero-width arrows, so
        // the ratio stays at 1 instead.
        if (calibrationResults.Origin != default)
        {
            // For example, an origin X of 640 gives 640 / 360 ≈ 1.78.
            scaleRatio = calibrationResults.Origin.X / ArrowSizeResolutionScaling;
        }

        // final diameter
        var diameter =
            scaleRatio *
            (int)size / ArrowSizeStaticScaling *
            ComponentDiameterScale;

        VectorX.Diameter = diameter;
        VectorY.Diameter = diameter;
        VectorZ.Diameter = diameter;

        // Same doubled-origin frame size that CreatePercentageLabel uses for its initial font
        // sizing.
        var frameSize = new Size((int)(calibrationResults.Origin.X * 2), (int)calibrationResults.Origin.Y * 2);

        // pick the same multiplier you’re actually using in Update…FontSize calls
        double fontMultiplier = size switch
        {
            DataVisualsArrowSizeEnum.Small => 0.75f,
            DataVisualsArrowSizeEnum.Large => 1.5f,
            _ => 1
        } * 0.75f; //dont change this

        // Small gives 0.5625, Large gives 1.125 and any other size gives 0.75, each then
        // multiplied by the motion-capture visual scale ratio.
        var visualScale = fontMultiplier * GetVisualScaleRatio();

        LabelX.UpdateFontSize(frameSize, visualScale);
        LabelY.UpdateFontSize(frameSize, visualScale);
        LabelZ.UpdateFontSize(frameSize, visualScale);
    }


    /// <summary>
    /// Starts the position pipeline; before this is called, the arrows never move. The Where clause
    /// lets samples through only while decomposition is shown and the data either asks for
    /// decomposition or is invalid. Sample keeps only the latest value in each 16 ms window.
    /// CalculatePositions runs on the Default scheduler, and the result is applied on the UI
    /// dispatcher.
    /// </summary>
    protected void InitializeUnifiedDecompositionVectors(
        IObservable<ForceVectorData> unifiedStream)
    {
        _calibrationViewPortVM.CalibrationResults
            .Where(res => res is not null)
            .CombineLatest(unifiedStream,
                this.WhenAnyValue(vm => vm.ShowForceVectorDecomposition),
                (calibrationResults, data, showVectors) => (calibrationResults, data, showVectors))
            .ObserveOn(_schedulers.Default)
            .Where(v => v.showVectors && (v.data.ShowDecomposition || !v.data.IsValid))
            .Sample(TimeSpan.FromMilliseconds(SamplingRateMs), _schedulers.Default)
            .Select(v => CalculatePositions(v.data, v.calibrationResults))
            .ObserveOn(_schedulers.UiDispatcher)
            .SubCatchLog(UpdateAllDecompositionVectorsFromUnified)
            .AddTo(_subscriptions);
    }

    /// <summary>
    /// Turns one data sample into arrow endpoints, label positions, hide flags and percentages for
    /// all three components.
    /// </summary>
    private DecompositionVectors CalculatePositions(ForceVectorData data,
        ICalibrationResults calibrationResults)
    {
        // Start and end of the main force vector, after transformation into viewport coordinates.
        var (start, end) = GetCombinedForceVectorPositions(data, calibrationResults);

        var arrowStartX = start;
        // X leg: runs from the start to the end's X and Z while keeping the start's height. With
        // start (0,0,0) and end (0.3,0.5,0.1), it goes from (0,0,0) to (0.3,0,0.1).
        var arrowEndX = end with { Y = start.Y };

        // Y leg: rises from the corner of the X leg to the true end, (0.3,0,0.1) to (0.3,0.5,0.1)
        // in the same example, so the two legs form an L from start to end.
        var arrowStartY = arrowEndX;
        var arrowEndY = end;

        // Both Z endpoints are the default point, so the Z arrow has zero length.
        var arrowStartZ = default(Point3D);
        var arrowEndZ = default(Point3D);

        var labelPosX = CalculateLabelPosition(arrowStartX, arrowEndX, ComponentDirection.X, data.ComponentX);
        // Five arguments select the overload that places the Y label by balancing the X and Z
        // components.
        var labelPosY = CalculateLabelPosition(arrowStartY, arrowEndY, ComponentDirection.Y, data.ComponentX,
            data.ComponentZ);
        var labelPosZ = CalculateLabelPosition(arrowStartZ, arrowEndZ, ComponentDirection.Z, data.ComponentZ);

        // A component is hidden when its axis points almost along the camera's line of sight, or
        // when its magnitude is negligible.
        var shouldHideX = ShouldHideVectorForCameraAngle(ComponentDirection.X) ||
                          IsNegligible(ComponentDirection.X, data.ComponentX);
        var shouldHideY = ShouldHideVectorForCameraAngle(ComponentDirection.Y) ||
                          IsNegligible(ComponentDirection.Y, data.ComponentY);
        var shouldHideZ = ShouldHideVectorForCameraAngle(ComponentDirection.Z) ||
                          IsNegligible(ComponentDirection.Z, data.ComponentZ);

        // A hidden component's percentage is forced to 0, and UpdateLabelPosition then parks its
        // label offscreen.
        var percentages = GetCameraAwarePercentages(data, Identifier.CameraAngle);
        var unscaledDirection = data.MainEndPos - data.MainStartPos;
        var length = unscaledDirection.Length;

        // The same ×1000 factor is used for each component's ComponentForceMagnitude in
        // UpdateAllDecompositionVectors.
        var totalForceMagnitude = length * 1000;

        return new DecompositionVectors(
            (arrowStartX, arrowEndX),
            (arrowStartY, arrowEndY),
            (arrowStartZ, arrowEndZ),
            (labelPosX, shouldHideX ? 0.0 : percentages.x),
            (labelPosY, shouldHideY ? 0.0 : percentages.y),
            (labelPosZ, shouldHideZ ? 0.0 : percentages.z),
            shouldHideX,
            shouldHideY,
            shouldHideZ,
            totalForceMagnitude);
    }

    /// <summary>
    /// Both endpoints go through TransformPosition with a translation set by the camera position.
    /// </summary>
    private (Point3D Start, Point3D End) GetCombinedForceVectorPositions(ForceVectorData data,
        ICalibrationResults calibrationResults)
    {
        var adjustedStart = data.MainStartPos;
        var cameraPos = DataVisualUtils.GetCameraPosition(Identifier.CameraAngle);
        var scale = 200.0;
        // For example, a camera position of (0, 0, 1) gives a translation of (0, 0, -200).
        var translation = new Vector3D(cameraPos.X * -scale, cameraPos.Y * -scale, cameraPos.Z * -scale);

        var transformedStart = TransformPosition(adjustedStart, calibrationResults,
            Identifier.CameraAngle, translation);
        var transformedEnd = TransformPosition(data.MainEndPos, calibrationResults,
            Identifier.CameraAngle, translation);

        return (transformedStart, transformedEnd);
    }

    /// <summary>
    /// Only Rear swaps X and Z. GetCameraAwareColors and GetCameraAwareDescriptions make the same
    /// swap, so each percentage stays with its matching colour and title.
    /// </summary>
    private static (double x, double y, double z) GetCameraAwarePercentages(ForceVectorData data,
        CameraAngleEnum cameraAngle)
    {
        return cameraAngle switch
        {
            CameraAngleEnum.Rear => (data.PercentageZ, data.PercentageY, data.PercentageX),
            CameraAngleEnum.Right3dRear => (data.PercentageX, data.PercentageY, data.PercentageZ),
            CameraAngleEnum.Left3dRear => (data.PercentageX, data.PercentageY, data.PercentageZ),
            _ => (data.PercentageX, data.PercentageY, data.PercentageZ)
        };
    }

    /// <summary>
    /// For non-Y directions, the label sits at the arrow's midpoint, lowered by 0.04. For Y it sits
    /// beside the start: shifted by 0.05 toward the sign of component.X (no shift when X is 0),
    /// raised by a net 0.01 and moved 0.05 along Z.
    /// </summary>
    private Point3D CalculateLabelPosition(Point3D start, Point3D end, ComponentDirection direction,
        Vector3D component)
    {
        var midPoint = direction == ComponentDirection.Y
            ? new Point3D(start.X + Math.Sign(component.X) * 0.05, start.Y - 0.04 + 0.05, start.Z + 0.05)
            : new Point3D((start.X + end.X) / 2, (start.Y + end.Y) / 2 - 0.04, (start.Z + end.Z) / 2);
        return midPoint;
    }

    /// <summary>
    /// Places the Y label on the side where the visible, non-negligible horizontal components
    /// point. For example, X = 0.2 and Z = -0.5 sum to -0.3, so the label shifts 0.05 in negative
    /// X. A sum of exactly 0 also defaults to the negative side.
    /// </summary>
    private Point3D CalculateLabelPosition(Point3D start, Point3D end, ComponentDirection direction,
        Vector3D componentX,
        Vector3D componentZ)
    {
        if (direction != ComponentDirection.Y)
        {
            // Non-Y directions fall back to midpoint placement; the component argument is unused
            // there.
            return CalculateLabelPosition(start, end, direction, default);
        }

        double totalBalanceX = 0;
        if (!ShouldHideVectorForCameraAngle(ComponentDirection.X) &&
            !IsComponentNegligible(ComponentDirection.X, componentX))
        {
            totalBalanceX += componentX.X;
        }

        if (!ShouldHideVectorForCameraAngle(ComponentDirection.Z) &&
            !IsComponentNegligible(ComponentDirection.Z, componentZ))
        {
            totalBalanceX += componentZ.Z;
        }

        var dir = totalBalanceX == 0 ? -1 : Math.Sign(totalBalanceX);
        // Net vertical offset here is +0.02, slightly lower than the +0.01 of the other Y path.
        var midPoint = new Point3D(start.X + dir * 0.05, start.Y - 0.03 + 0.05, start.Z + 0.05);
        return midPoint;
    }

    /// <summary>
    /// The component counts as negligible when the chosen axis value times 1000 is below 0.1, that
    /// is below 0.0001 raw. An unknown direction always counts as negligible.
    /// </summary>
    private static bool IsComponentNegligible(ComponentDirection direction, Vector3D component)
    {
        var kilonewtons = direction switch
        {
            ComponentDirection.X => Math.Abs(component.X * 1000),
            ComponentDirection.Y => Math.Abs(component.Y * 1000),
            ComponentDirection.Z => Math.Abs(component.Z * 1000),
            _ => 0
        };
        return kilonewtons < 0.1;
    }

    private void UpdateAllDecompositionVectorsFromUnified(DecompositionVectors vectors)
    {
        UpdateAllDecompositionVectors(vectors);
    }

    /// <summary>
    /// Total magnitude is written to all six visuals, even hidden ones. Then each component is
    /// either repositioned or hidden according to its flag.
    /// </summary>
    private void UpdateAllDecompositionVectors(DecompositionVectors vectors)
    {
        VectorX.TotalForceMagnitude = vectors.TotalForceMagnitude;
        VectorY.TotalForceMagnitude = vectors.TotalForceMagnitude;
        VectorZ.TotalForceMagnitude = vectors.TotalForceMagnitude;
        LabelX.TotalForceMagnitude = vectors.TotalForceMagnitude;
        LabelY.TotalForceMagnitude = vectors.TotalForceMagnitude;
        LabelZ.TotalForceMagnitude = vectors.TotalForceMagnitude;

        // Update X component vector
        if (!vectors.ShouldHideX)
        {
            UpdateArrowPositions(vectors.VectorX.start, vectors.VectorX.end, VectorX);
            UpdateLabelPosition(vectors.LabelX.position, vectors.LabelX.value, LabelX);
            // Read from the arrow after UpdateArrowPositions, and scaled by 1000 like the total
            // magnitude.
            LabelX.ComponentForceMagnitude = VectorX.Direction.Length * 1000;
        }
        else
        {
            HideVector(VectorX, LabelX);
        }

        // Update Y component vector
        if (!vectors.ShouldHideY)
        {
            UpdateArrowPositions(vectors.VectorY.start, vectors.VectorY.end, VectorY);
            UpdateLabelPosition(vectors.LabelY.position, vectors.LabelY.value, LabelY);
            LabelY.ComponentForceMagnitude = VectorY.Direction.Length * 1000;
        }
        else
        {
            HideVector(VectorY, LabelY);
        }

        // Update Z component vector
        if (!vectors.ShouldHideZ)
        {
            UpdateArrowPositions(vectors.VectorZ.start, vectors.VectorZ.end, VectorZ);
            UpdateLabelPosition(vectors.LabelZ.position, vectors.LabelZ.value, LabelZ);
            LabelZ.ComponentForceMagnitude = VectorZ.Direction.Length * 1000;
        }
        else
        {
            HideVector(VectorZ, LabelZ);
        }
    }

    /// <summary>
    /// Collapses the arrow to zero length and parks the label offscreen with value 0. The arrow
    /// edit is bracketed by BeginEdit and EndEdit, as in UpdateArrowPositions.
    /// </summary>
    private static void HideVector(FastArrowVisual3D arrow, OptimizedPercentageBillboardVisual3D label)
    {
        if (arrow is null || label is null)
        {
            return;
        }

        arrow.BeginEdit();
        arrow.Point1 = default;
        arrow.Point2 = default;
        arrow.EndEdit();

        label.Value = 0;
        label.Position = OffscreenWpf;
    }

    private static void UpdateArrowPositions(Point3D startPos, Point3D endPos, FastArrowVisual3D arrow)
    {
        // A non-finite or oversized endpoint leaves the arrow at its previous points rather than
        // collapsing it.
        if (!IsValidPosition(startPos) || !IsValidPosition(endPos))
        {
            return;
        }

        if (arrow is null)
        {
            return;
        }

        arrow.BeginEdit();
        arrow.Point1 = startPos.Adapt();
        arrow.Point2 = endPos.Adapt();
        arrow.EndEdit();
    }

    private static void UpdateLabelPosition(Point3D position, double value,
        OptimizedPercentageBillboardVisual3D label)
    {
        if (label is null)
        {
            return;
        }

        // A value of 0 or less, including the 0 that CalculatePositions writes for hidden
        // components, parks the label offscreen.
        if (value <= 0 || !IsValidPosition(position))
        {
            label.Value = 0;
            label.Position = OffscreenWpf;
            return;
        }

        // Math.Round uses banker's rounding by default: 42.6 shows as 43, but 42.5 shows as 42.
        label.Value = (int)Math.Round(value);
        label.Position = position.Adapt();
    }

    private void UpdateForceDisplay(Force force, IUnitValueVM<Force> unitValueVM)
    {
        // Only the UnitValueBaseVM implementation is updated; any other IUnitValueVM is left
        // unchanged.
        if (unitValueVM is UnitValueBaseVM<Force> vm)
        {
            vm.ValueInUnit = force.Newtons;
        }
    }


    /// <summary>
    /// Passes only when every coordinate is finite and its magnitude is below 1e6; the offscreen
    /// point (-10000 on each axis) passes.
    /// </summary>
    private static bool IsValidPosition(Point3D point) =>
        !double.IsInfinity(point.X) && !double.IsNaN(point.X) &&
        !double.IsInfinity(point.Y) && !double.IsNaN(point.Y) &&
        !double.IsInfinity(point.Z) && !double.IsNaN(point.Z) &&
        Math.Abs(point.X) < MaxValidPositionCoordinate &&
        Math.Abs(point.Y) < MaxValidPositionCoordinate &&
        Math.Abs(point.Z) < MaxValidPositionCoordinate;

    /// <summary>
    /// Returns true when the camera-adjusted axis is nearly parallel to the look direction, where
    /// an arrow would appear as little more than a dot.
    /// </summary>
    private bool ShouldHideVectorForCameraAngle(ComponentDirection componentDirection)
    {
        var cameraAngle = Identifier.CameraAngle;
        // These angles never hide a component.
        if (cameraAngle is CameraAngleEnum.Unknown or CameraAngleEnum.NotSet or CameraAngleEnum.TopDown)
        {
            return false;
        }

        var camLook = DataVisualUtils.GetCameraLookDirection(cameraAngle);

        var unit = componentDirection switch
        {
            ComponentDirection.X => new Vector3D(1, 0, 0),
            ComponentDirection.Y => new Vector3D(0, 1, 0),
            ComponentDirection.Z => new Vector3D(0, 0, 1),
            _ => new Vector3D(0, 0, 0)
        };

        var vec = DataVisualUtils.AdjustForCameraAngle(cameraAngle, unit.X, unit.Y, unit.Z).ToVector3D().Adapt();
        var cam = new Vector3D(camLook.X, camLook.Y, camLook.Z);
        // If both vectors are unit length, a magnitude above 0.8 means the axis lies within about
        // 37 degrees of the line of sight, toward or away from the camera.
        return Math.Abs(Vector3D.DotProduct(vec, cam)) > 0.8;
    }

    /// <summary>
    /// Same threshold as IsComponentNegligible: an axis value times 1000 below 0.1, with an unknown
    /// direction counting as negligible.
    /// </summary>
    private static bool IsNegligible(ComponentDirection d, Vector3D c)
    {
        var kilonewtons = d switch
        {
            ComponentDirection.X => Math.Abs(c.X * 1000),
            ComponentDirection.Y => Math.Abs(c.Y * 1000),
            ComponentDirection.Z => Math.Abs(c.Z * 1000),
            _ => 0
        };

        return kilonewtons < 0.1;
    }

    /// <summary>
    /// Arrow and label of the same component always get the same text.
    /// </summary>
    private void UpdateTooltipDescriptions(SportEnum sport)
    {
        var (xDescription, yDescription, zDescription) = GetCameraAwareDescriptions(Identifier.CameraAngle, sport);

        LabelX.TooltipDescription = xDescription;
        LabelY.TooltipDescription = yDescription;
        LabelZ.TooltipDescription = zDescription;

        VectorX.TooltipDescription = xDescription;
        VectorY.TooltipDescription = yDescription;
        VectorZ.TooltipDescription = zDescription;
    }

    /// <summary>
    /// The vertical title goes in the Y slot except for FaceOn, where it goes in Z. Rear swaps the
    /// sport's X and Y titles between the X and Z slots.
    /// </summary>
    private static (string x, string y, string z) GetCameraAwareDescriptions(CameraAngleEnum cameraAngle,
        SportEnum sport)
    {
        var baseX = "X " + sport.GetAxisXTitle();
        var baseY = "Y " + sport.GetAxisYTitle();

        return cameraAngle switch
        {
            CameraAngleEnum.Left3dRear or CameraAngleEnum.Right3dRear => (baseX, "Z (Vertical)", baseY),
            CameraAngleEnum.Rear => (baseY, "Z (Vertical)", baseX),
            CameraAngleEnum.FaceOn => (baseX, baseY, "Z (Vertical)"),
            _ => (baseX, "Z (Vertical)", baseY) // Front default
        };
    }

    /// <summary>
    /// Across all angles, pink follows the sport's X title, green its Y title, and teal the
    /// vertical, as matched against GetCameraAwareDescriptions.
    /// </summary>
    private static (Color X, Color Y, Color Z) GetCameraAwareColors(CameraAngleEnum cameraAngle)
    {
        return cameraAngle switch
        {
            CameraAngleEnum.Left3dRear or CameraAngleEnum.Right3dRear => (PinkColor, TealColor, GreenColor),

            CameraAngleEnum.Rear => (GreenColor, TealColor, PinkColor),

            CameraAngleEnum.FaceOn => (PinkColor, GreenColor, TealColor),

            // default (front, etc.)
            _ => (PinkColor, TealColor, GreenColor)
        };
    }

    /// <summary>
    /// Normalises VisualScale so that 0.75 gives 1. When no motion-capture viewport was given, the
    /// ratio is 1.
    /// </summary>
    private float GetVisualScaleRatio() => _motionCaptureViewPortVM?.VisualScale / 0.75f ?? (float)1;

    /// <summary>
    /// Idempotent. The flag is set in finally, so a throwing disposal is not retried on a later
    /// call.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _showForceVectorDecompositionProp.Dispose();
            _showComponentXProp.Dispose();
            _showComponentYProp.Dispose();
            _showComponentZProp.Dispose();

            // Releases every stream subscription, including the pipeline started by
            // InitializeUnifiedDecompositionVectors.
            _subscriptions.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// World axis a component arrow represents, used to pick the axis value, the unit vector and
    /// the label placement rule.
    /// </summary>
    private enum ComponentDirection
    {
        X,
        Y,
        Z
    }

    /// <summary>
    /// Immutable result of one sample, built on the Default scheduler and handed to the UI
    /// dispatcher. Label values are percentages, already 0 for hidden components.
    /// </summary>
    private record struct DecompositionVectors(
        (Point3D start, Point3D end) VectorX,
        (Point3D start, Point3D end) VectorY,
        (Point3D start, Point3D end) VectorZ,
        (Point3D position, double value) LabelX,
        (Point3D position, double value) LabelY,
        (Point3D position, double value) LabelZ,
        bool ShouldHideX,
        bool ShouldHideY,
        bool ShouldHideZ,
        double TotalForceMagnitude);
}
