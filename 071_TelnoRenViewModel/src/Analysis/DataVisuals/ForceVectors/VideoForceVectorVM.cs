/*
 * Drives three 3D force arrows (total, front and back) for one video view, from settings,
 * calibration and force-data streams. The constructor builds the arrows and ties their colors,
 * size, tooltips and membership in the shared Vectors container to setting observables. It also
 * derives ShowForceVectors and ShowCoordinateSystem from combined flags. A derived class must call
 * InitializeUnifiedVectors to supply force data. Each data item is joined with the latest
 * calibration, transformed on a background scheduler and written to the arrows on the UI
 * dispatcher. Every subscription goes into one DisposableGroup that Dispose releases once.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Media.Media3D;
using ReactiveUI;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Point3DExtensions = TelnoRen.ViewModel.Extensions.Point3DExtensions;
using Color = System.Windows.Media.Color;
using TelnoRen.Utilities;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;
using ICalibrationResults = TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration.ICalibrationResults;
using Types = MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;

public abstract class VideoForceVectorVM : DataVisualsBaseVM, IVideoForceVectorVM
{
    /// <summary>
    /// Sampling period for force data: 16 ms caps arrow updates at about 62 per second (1000 / 16 =
    /// 62.5).
    /// </summary>
    private const int SamplingRateMs = 16;
    private readonly ICalibrationViewPortVM _calibrationViewPortVM;
    private readonly IForceVectorSettingsModel _forceVectorSettingsModel;
    private readonly ObservableAsPropertyHelper<bool> _showForceVectorsProp;
    private readonly ObservableAsPropertyHelper<bool> _showCoordinateSystemProp;
    private bool _isDisposed;
    private readonly ISchedulers _schedulers;
    private readonly DisposableGroup _subscriptions = new DisposableGroup();

    protected VideoForceVectorVM(
        IForceVectorSettingsModel forceVectorSettingsModel,
        ICalibrationModel calibrationModel,
        ICalibrationViewPortVM calibrationViewPortVM,
        DataVisualViewIdentifier identifier,
        ISchedulers schedulers,
        IObservable<SportEnum> sportObservable
    ) : base(identifier)
    {
        _forceVectorSettingsModel = forceVectorSettingsModel;
        _calibrationViewPortVM = calibrationViewPortVM;
        _schedulers = schedulers;
        Vectors = new ModelVisual3D();

        // 1. Initialize Vector Visuals
        VectorCombined = CreateDefaultArrow(forceVectorSettingsModel.VectorCombinedColor.Value.ToWindowsColor());
        VectorCombined.TooltipDescription = "Total Force";
        VectorFront = CreateDefaultArrow(forceVectorSettingsModel.VectorFrontColor.Value.ToWindowsColor());
        VectorBack = CreateDefaultArrow(forceVectorSettingsModel.VectorBackColor.Value.ToWindowsColor());

        // The front and back tooltip names depend on the sport, so they are updated on the UI
        // dispatcher each time the sport changes.
        sportObservable
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(UpdateForceVectorTooltips)
            .AddTo(_subscriptions);

        // CombineLatest emits only once all three sources have produced a value, so
        // ShowForceVectors stays false until then, and it is true only when all three flags are
        // true.
        _showForceVectorsProp = forceVectorSettingsModel.ShowForceVectors
            .CombineLatest(
                forceVectorSettingsModel.IsDataAvailable,
                calibrationViewPortVM.CalibrationCompleteObs,
                (showForceVectors, isEnabled, calibrationComplete) => showForceVectors && isEnabled && calibrationComplete
            )
            .ToProperty(this, vm => vm.ShowForceVectors)
            .AddTo(_subscriptions);

        // This is built on the ShowForceVectors property, so the coordinate system is hidden
        // whenever the vectors are hidden, whatever its own setting says.
        _showCoordinateSystemProp = this.WhenAnyValue(vm => vm.ShowForceVectors)
            .CombineLatest(
                forceVectorSettingsModel.ShowCoordinateSystem,
                calibrationModel.IsSetUp,
                (showVectors, isSetup, showCoordinateSystem) => showVectors && showCoordinateSystem && isSetup)
            .ToProperty(this, vm => vm.ShowCoordinateSystem)
            .AddTo(_subscriptions);

        // DistinctUntilChanged raises UpdateModelVisual3DVisibility only when the visibility
        // actually flips, and the event receives the whole Vectors container rather than the
        // single arrows.
        this.WhenAnyValue(vm => vm.ShowForceVectors)
            .DistinctUntilChanged()
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(show => UpdateModelVisual3DVisibility?.Invoke(Vectors, show))
            .AddTo(_subscriptions);

        forceVectorSettingsModel.ShowForcesCombined
            .SubCatchLog(isVisible => HandleVectorVisibility(isVisible, VectorCombined))
            .AddTo(_subscriptions);

        // One setting shows or hides the front and back arrows together.
        forceVectorSettingsModel.ShowForcesPerFoot
            .SubCatchLog(isVisible => HandleVectorVisibility(isVisible, VectorFront, VectorBack))
            .AddTo(_subscriptions);

        forceVectorSettingsModel.Size
            .Subscribe(ChangeArrowsSize)
            .AddTo(_subscriptions);

        forceVectorSettingsModel.VectorCombinedColor
            .Select(color => color.ToWindowsColor())
            .Subscribe(ChangeVectorCombinedColor)
            .AddTo(_subscriptions);
        forceVectorSettingsModel.VectorBackColor
            .Select(color => color.ToWindowsColor())
            .Subscribe(ChangeVectorBackColor)
            .AddTo(_subscriptions);
        forceVectorSettingsModel.VectorFrontColor
            .Select(color => color.ToWindowsColor())
            .Subscribe(ChangeVectorFrontColor)
            .AddTo(_subscriptions);
    }

    /// <summary>
    /// Adds the given arrows to Vectors or removes them from it. AddIfNotExists and RemoveIfExists
    /// make repeated true or false values harmless, so each arrow appears in the container at most
    /// once.
    /// </summary>
    private void HandleVectorVisibility(bool show, params FastArrowVisual3D[] vectors)
    {
        if (show)
            foreach (var vector in vectors)
                Vectors.Children.AddIfNotExists(vector);
        else
            foreach (var vector in vectors)
                Vectors.Children.RemoveIfExists(vector);
    }

    private void ChangeArrowsSize(DataVisualsArrowSizeEnum size)
    {
        // The enum's numeric value divided by 200 gives the diameter: a value of 2 yields 0.01,
        // which matches the default in CreateDefaultArrow, and a value of 4 yields 0.02.
        VectorBack.Diameter = (double)size / 200;
        VectorCombined.Diameter = (double)size / 200;
        VectorFront.Diameter = (double)size / 200;
    }

    private void ChangeVectorCombinedColor(Color color)
    {
        VectorCombined.Material = MaterialCache.GetMaterial(color);
    }

    private void ChangeVectorBackColor(Color color)
    {
        VectorBack.Material = MaterialCache.GetMaterial(color);
    }

    private void ChangeVectorFrontColor(Color color)
    {
        VectorFront.Material = MaterialCache.GetMaterial(color);
    }

    public event Action<ModelVisual3D, bool>? UpdateModelVisual3DVisibility;

    public ModelVisual3D Vectors { get; }
    public FastArrowVisual3D VectorCombined { get; }
    public FastArrowVisual3D VectorFront { get; }
    public FastArrowVisual3D VectorBack { get; }
    public bool ShowForceVectors => _showForceVectorsProp.Value;
    public bool ShowCoordinateSystem => _showCoordinateSystemProp.Value;

    private static FastArrowVisual3D CreateDefaultArrow(Color color)
    {
        // Both points start at the origin, giving a zero-length arrow until the first data
        // arrives.
        return new FastArrowVisual3D
        {
            Point1 = new Point3D(0, 0, 0),
            Diameter = 0.01,
            Material = MaterialCache.GetMaterial(color),
            ThetaDiv = 30,
            Point2 = new Point3D(0, 0, 0)
        };
    }

    /// <summary>
    /// A derived class must call this to start drawing, because this pipeline is the only path that
    /// moves the arrows. CombineLatest waits for a non-null calibration result, a data item and a
    /// setting value before it emits anything.
    /// </summary>
    protected void InitializeUnifiedVectors(IObservable<ForceVectorData> unifiedStream)
    {
        // Work moves to the default scheduler, hidden states are dropped before any transform, and
        // Sample forwards only the latest value in each 16 ms window (nothing in a window with no
        // new value). This keeps a fast data source from flooding the UI dispatcher, which
        // receives only the final update.
        _calibrationViewPortVM.CalibrationResults
            .Where(res => res != null)
            .CombineLatest(
                unifiedStream,
                _forceVectorSettingsModel.ShowForceVectors,
                (calibrationResults, data, showVectors) => (calibrationResults, data, showVectors))
            .ObserveOn(_schedulers.Default)
            .Where(v => v.showVectors)
            .Sample(TimeSpan.FromMilliseconds(SamplingRateMs), _schedulers.Default)
            .Select(v => TransformUnifiedData(v.data, v.calibrationResults))
            .ObserveOn(_schedulers.UiDispatcher)
            .SubCatchLog(UpdateAllVectorsAtomic)
            .AddTo(_subscriptions);
    }

    /// <summary>
    /// Returns a copy of the record in which all three start/end pairs are mapped through the
    /// calibration, and the with expression carries every other field over unchanged.
    /// </summary>
    private ForceVectorData TransformUnifiedData(ForceVectorData data, ICalibrationResults? calibrationResults)
    {
        var (startMain, endMain) = CalculatePositions(data.MainStartPos, data.MainEndPos, calibrationResults);
        var (startBack, endBack) = CalculatePositions(data.BackStartPos, data.BackEndPos, calibrationResults);
        var (startFront, endFront) = CalculatePositions(data.FrontStartPos, data.FrontEndPos, calibrationResults);

        return data with
        {
            MainStartPos = startMain,
            MainEndPos = endMain,
            FrontStartPos = startFront,
            FrontEndPos = endFront,
            BackStartPos = startBack,
            BackEndPos = endBack
        };
    }

    private (Types.Point3D, Types.Point3D) CalculatePositions(
        Types.Point3D? startPos, 
        Types.Point3D? endPos, 
        ICalibrationResults? calibrationResults)
    {
        // If either end is missing, the pair becomes two default points instead of being
        // transformed.
        if (!startPos.HasValue || !endPos.HasValue)
        {
            return (default, default);
        }

        // Both ends use the camera angle from this view's Identifier, so the same data is placed
        // differently for each camera view.
        var transformedStart = TransformPosition(startPos.Value, calibrationResults, Identifier.CameraAngle);
        var transformedEnd = TransformPosition(endPos.Value, calibrationResults, Identifier.CameraAngle);

        return (transformedStart, transformedEnd);
    }

    /// <summary>
    /// Runs on the UI dispatcher and updates all three arrows from one data item in a single pass.
    /// A front or back pair with a missing end is sent through as default points.
    /// </summary>
    private void UpdateAllVectorsAtomic(ForceVectorData data)
    {
        UpdateVectorPositions(data.MainStartPos, data.MainEndPos, VectorCombined);

        if (data is { FrontStartPos: not null, FrontEndPos: not null })
        {
            UpdateVectorPositions(data.FrontStartPos.Value, data.FrontEndPos.Value, VectorFront);
        }
        else
        {
            UpdateVectorPositions(default, default, VectorFront);
        }

        if (data is { BackStartPos: not null, BackEndPos: not null })
        {
            UpdateVectorPositions(data.BackStartPos.Value, data.BackEndPos.Value, VectorBack);
        }
        else
        {
            UpdateVectorPositions(default, default, VectorBack);
        }
    }

    private static void UpdateVectorPositions(Types.Point3D startPos, Types.Point3D endPos, FastArrowVisual3D vector)
    {
        // When GeometryUtils rejects the pair, the arrow collapses to zero length at the origin
        // instead of keeping its last position.
        if (!GeometryUtils.IsValidVector(startPos, endPos))
        {
            // BeginEdit and EndEdit bracket both point changes as one edit.
            vector.BeginEdit();
            vector.Point1 = new Point3D(0, 0, 0);
            vector.Point2 = new Point3D(0, 0, 0);
            vector.EndEdit();
            return;
        }

        vector.BeginEdit();
        // Adapt converts the domain point type into the WPF Point3D that the arrow needs.
        vector.Point1 = Point3DExtensions.Adapt(startPos);
        vector.Point2 = Point3DExtensions.Adapt(endPos);
        vector.EndEdit();
    }

    private void UpdateForceVectorTooltips(SportEnum sport)
    {
        var frontName = GraphEntryTitleHelper.GetForcePlateFrontName(sport);
        var backName = GraphEntryTitleHelper.GetForcePlateBackName(sport);

        // Only the front and back names vary with the sport; the combined arrow keeps the fixed
        // text set in the constructor.
        VectorFront.TooltipDescription = $"{frontName} Force";
        VectorBack.TooltipDescription = $"{backName} Force";
    }

    public void Dispose()
    {
        // A repeated call returns here. Because the flag is set in finally, the object counts as
        // disposed even if a Dispose call throws, so later calls never retry.
        if (_isDisposed) return;
        try
        {
            _showForceVectorsProp.Dispose();
            _showCoordinateSystemProp.Dispose();
            _subscriptions.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
