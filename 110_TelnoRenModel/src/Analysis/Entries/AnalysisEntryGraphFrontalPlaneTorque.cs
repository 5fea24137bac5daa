/*
 * Builds the frontal plane torque graph entry for analysis. The constructor hands the base class
 * two delegates bound to the torque view: one turns torque samples into chart series, the other
 * turns chart statistics into summary values. TryGetGraphParams reads the current torque samples
 * once and flips their sign for left-handed plates. It then builds a weight-normalised series in
 * N·m per kg next to an absolute series in N·m. TryCreateValues reports the maximum of those
 * series, plus its timing against an impact bookmark when one exists. Both rely on static
 * formatters that stay null until the first instance is constructed.
 */
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using UnitsNet;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Extensions;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using TelnoRen.Utilities;
using TelnoRen.Model.Analysis.Entries.SensorPlate;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Analysis.Entries;

public sealed class AnalysisEntryGraphFrontalPlaneTorque : AnalysisEntryGraphForceBase, IAnalysisEntryGraphFrontalPlaneTorque
{
    private const DataBoxType TypeStatic = DataBoxType.FrontalPlaneTorque;
    private const string TitleStatic = "Frontal Plane Torque";
    private const string ShortTitleStatic = "Frontal Plane";
    private const DataBoxGroup GroupStatic = DataBoxGroup.NmData;

    private const string ForceFactorTitle = "Force Factor";
    private const string MaxTimingTitle = "Max T. Timing";
    private const string MaxTitle = "Max ";
    private const string OrientationTitleStatic = " - Frontal Plane";

    /// <summary>
    /// Set only at the end of Dispose, so a second call can return early.
    /// </summary>
    private bool _isDisposed;

    private readonly DisposableGroup _cd = new();

    /// <summary>
    /// These are static, so every construction replaces the formatters that all instances and both
    /// static graph methods share.
    /// </summary>
    private static IUnitValueFormatConfig? _valueFormatterForceFactor;
    private static IUnitValueFormatConfig? _valueFormatterAbsolute;

    /// <summary>
    /// When the take has combined force, no individual plate views are passed and the base gets the
    /// combined force instead; otherwise only the first view from ForceWithLayout is passed,
    /// through Take(1).
    /// </summary>
    public AnalysisEntryGraphFrontalPlaneTorque(
        ITakeDataView takeDataView,
        Interfaces.Analysis.PersonWeight.IPersonWeightAnalysis personWeightAnalysisObs,
        IObservable<SportEnum> sportObs,
        IObservable<ActivityEnum> activityObs,
        IBookmarksModel bookmarksModel,
        ISchedulers schedulers,
        IObservable<TimeLineState> state,
        IObservable<TimeSpan> duration,
        Model.UnitValue.FormatConfigFactory formatConfigFactory,
        ICenterOfPressureAnalysis centerOfPressureAnalysis,
        IFrontalPlaneTorqueView frontalPlaneTorqueView)
        : base(
              takeDataView.CombinedForce is not null
                  ? Array.Empty<IForcePlateView>()
                  : takeDataView.ForceWithLayout.Take(1).ToArray(),
              takeDataView.CombinedForce,
              (sport, activity, graphStatsPercentage, graphStatsAbsolute, bookmarks, personWeightOpt) =>
                    TryCreateValues(sport, activity, graphStatsPercentage, graphStatsAbsolute, bookmarks, personWeightOpt, frontalPlaneTorqueView),
              (forcePlateView, sport, activity, personWeight, preferredChartType) =>
                    TryGetGraphParams(forcePlateView, sport, activity, personWeight, preferredChartType, frontalPlaneTorqueView),
              true,
              sportObs,
              activityObs,
              personWeightAnalysisObs,
              bookmarksModel,
              schedulers)
    {
        ArgumentNullException.ThrowIfNull(activityObs);
        ArgumentNullException.ThrowIfNull(bookmarksModel);
        ArgumentNullException.ThrowIfNull(schedulers);
        ArgumentNullException.ThrowIfNull(frontalPlaneTorqueView);

        State = state ?? throw new ArgumentNullException(nameof(state));
        Duration = duration ?? throw new ArgumentNullException(nameof(duration));
        ActiveLayout = takeDataView.DeviceLayout;
        SensorPlateVersion = takeDataView.SensorPlateVersion;

        // The force factor formatter gets Math.Abs as its value transform, so negative samples are
        // formatted by magnitude.
        _valueFormatterForceFactor = formatConfigFactory.Torque.GetForceFactorFormatConfig(x => Math.Abs(x));
        _valueFormatterAbsolute = formatConfigFactory.Torque.GetTorqueFormatConfig();

        // Each entry is added once per instance; one depends on the centre of pressure analysis
        // and the other on the same torque view the graph reads.
        WarningsStackSource.Add(new NoPersonOnPlateWarningsEntry(centerOfPressureAnalysis));
        WarningsStackSource.Add(new FptUnavailableWarningsEntry(frontalPlaneTorqueView));
    }

    public override DeviceLayoutSetting ActiveLayout { get; }

    public override ISensorPlateVersion SensorPlateVersion { get; }

    public override IObservable<string> Title => Observable.Return(TitleStatic);

    public override IObservable<string> ShortTitle => Observable.Return(ShortTitleStatic);

    public override IObservable<string> OrientationTitle => Observable.Return(OrientationTitleStatic);

    public override IObservable<string> Group => Observable.Return(GroupStatic.GetStringValue());

    public override bool IsDisposed => _isDisposed;

    public override DataBoxType Type => TypeStatic;

    public override IObservable<TimeLineState> State { get; }

    public override IObservable<TimeSpan> Duration { get; }

    public static Optional<GraphValues[]> TryCreateValues(
        SportEnum sport,
        ActivityEnum activity,
        GraphStats graphStatsPercentage,
        GraphStats graphStatsAbsolute,
        Interfaces.Analysis.Bookmarks.BookmarkList bookmarks,
        Optional<Mass> personWeightOpt,
        IFrontalPlaneTorqueView frontalPlaneTorqueView)
    {
        var graphValues = new GraphValues(
            TypeStatic);

        if (graphStatsPercentage is not null)
        {
            UnitValueDuration? maxTiming = null;
            // Timing exists only when the golf three-point Impact bookmark is present. For
            // example, a maximum at 1.20 s with impact at 1.25 s gives -0.05 s, so a negative
            // value is a peak before impact.
            if (bookmarks.TryGet(BookmarkPresets.Golf.GolfSwing3PointsPreset.Impact, out Bookmark? impact))
            {
                maxTiming = new UnitValueDuration(graphStatsPercentage.Max.Time - impact.Time, MaxTimingTitle, !bookmarks.IsDefault);
            }

            // The list holds the absolute maximum, the optional timing and the signed maximum.
            // WhereNotNull drops the timing when no impact bookmark was found, leaving two values.
            graphValues.Percentage = new IUnitValue?[]
            {
                new UnitValueForceFactor(Math.Abs(graphStatsPercentage.Max.Data), $"{MaxTitle}"),
                maxTiming,
                new UnitValue(graphStatsPercentage.Max.Data, 2, ForceFactorTitle, true),
            }
            .WhereNotNull()
            .ToArray();
        }

        // If both stats are null, the single entry has neither Percentage nor Absolute set, yet it
        // is still returned.
        if (graphStatsAbsolute is not null)
        {
            graphValues.Absolute = new IUnitValue[]
            {
                new UnitValueTorque(Torque.FromNewtonMeters(graphStatsAbsolute.Max.Data), $"{MaxTitle}"),
            };
        }

        // Any call that reaches this line yields a one-element array; it is converted to Optional
        // implicitly.
        return new[] { graphValues };
    }

    public static Optional<GraphParams[]> TryGetGraphParams(
        IForcePlateViewBase forcePlateView,
        SportEnum sport,
        ActivityEnum activity,
        Optional<Mass> personWeight,
        Optional<ChartTypeEnum> preferredChartType,
        IFrontalPlaneTorqueView frontalPlaneTorqueView)
    {
        // Without a weight no normalised series can be computed, so the whole graph is skipped
        // rather than showing only absolute values.
        if (!personWeight.HasValue)
        {
            Log.Analysis.Warn($"Missing analysis parameters. Person weight: [{personWeight}], Samples: [{forcePlateView.Data}].");
            return Optional<GraphParams[]>.None;
        }

        // Left-handed plates negate every sample in both series below.
        var factor = forcePlateView.IsLeftHanded ? -1 : 1;

        // This blocks until the torque view emits, and it returns None on failure.
        var frontalPlaneTorqueSamples = GetCurrentFrontalPlaneTorqueSamples(frontalPlaneTorqueView);

        // An empty sample list is treated like a missing one, so no empty chart is built.
        if (!frontalPlaneTorqueSamples.HasValue || !frontalPlaneTorqueSamples.Value.Any())
        {
            Log.Analysis.Warn($"No frontal plane torque samples available for graph display");
            return Optional<GraphParams[]>.None;
        }

        // Each torque is divided by body mass. For example, 150 N·m for a 75 kg person gives 2.0,
        // or -2.0 on a left-handed plate.
        var samplesPercentage = frontalPlaneTorqueSamples.Value
            .Select(sample => new TimeSample<double>(
                sample.Time,
                factor * sample.Data.ExternalTorque.NewtonMeters / personWeight.Value.Kilograms))
            .ToList();

        // The same samples and sign factor are used here without normalisation, so both series
        // share identical time stamps.
        var samplesAbsolute = frontalPlaneTorqueSamples.Value
            .Select(sample => new TimeSample<double>(
                sample.Time,
                factor * sample.Data.ExternalTorque.NewtonMeters))
            .ToList();

        var paramsChart = new GraphParamsChart(
            TitleStatic,
            ChartStyleHelper.GetChartType(TypeStatic, preferredChartType),
            ChartStyleHelper.GetChartColor(TypeStatic),
            TypeStatic);

        // The formatter read here is whatever the most recent constructor stored, or null if none
        // has run.
        var paramsPercentage = new GraphParamsPercentage(samplesPercentage, 0d, null, _valueFormatterForceFactor);

        var paramsAbsolute = new GraphParamsAbsolute(samplesAbsolute, _valueFormatterAbsolute);

        return new[]
        {
            new GraphParams(
                paramsChart,
                paramsPercentage,
                paramsAbsolute,
                activity),
        };
    }

    /// <summary>
    /// Gets the current frontal plane torque samples from the Observable.
    /// </summary>
    private static Optional<IReadOnlyList<TimeSample<FrontalPlaneTorqueResult>>> GetCurrentFrontalPlaneTorqueSamples(
        IFrontalPlaneTorqueView frontalPlaneTorqueView)
    {
        // Take(1).Wait() blocks the caller until the view emits its first sample list. If the
        // stream completes without a value, Wait throws. That case, like any error the stream
        // raises, is logged and turned into None so the graph is skipped.
        try
        {
            return frontalPlaneTorqueView.Samples.Take(1).Wait();
        }
        catch (Exception ex)
        {
            Log.Analysis.Error(ex, "Failed to get current frontal plane torque samples from Observable stream");
            return Optional<IReadOnlyList<TimeSample<FrontalPlaneTorqueResult>>>.None;
        }
    }

    public override void Dispose()
    {
        // Repeated calls return immediately once the flag is set.
        if (_isDisposed)
            return;

        try
        {
            _cd.Dispose();
        }
        finally
        {
            // Because this runs in finally, the base is released and the flag is set even when
            // disposing the local group throws.
            base.Dispose();
            _isDisposed = true;
        }
    }
}
