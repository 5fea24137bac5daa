/*
 * Builds a request from the current take's bookmarks, force or pressure data and
 * center-of-pressure lateral velocity, posts it as JSON to a remote shaft-suggestion endpoint, and
 * turns the reply into a shaft description with unit-converted metrics. GetSuggestedShaft drives
 * the flow. CreateHttpContent picks the endpoint by whether force plates are present, and each
 * Build helper reads from the injected data view, bookmarks model or center-of-pressure analysis.
 * PrepareResult then maps the deserialized reply using the unit system from settings. Missing
 * input data, a non-success status, a null reply or an unrecognised shaft each yield None.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using DynamicData.Kernel;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Analysis.Pressure;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;
using TelnoRen.Model.UnitValue;
using UnitsNet;
using UnitsNet.Units;
using Force = UnitsNet.Force;
using Mass = UnitsNet.Mass;
using Speed = UnitsNet.Speed;

namespace TelnoRen.Model.Analysis;

public sealed class PelviRaService : IPelviRaService
{
    private readonly HttpClient _httpClient;
    private readonly IBookmarksModel _bookmarksModel;
    private readonly ISettingsModel _settingsModel;
    private readonly ITakeDataView _dataView;
    private readonly ICenterOfPressureAnalysis _centerOfPressure;
    /// <summary>
    /// The relative request URIs below resolve against this base address only when the constructor
    /// builds its own client; an injected client is used with whatever base address it already has.
    /// </summary>
    private const string ApiBaseAddress = "https://pelviragolfapi.com";
    private const string PressureRequestUri = "getShaft";
    private const string ForceRequestUri = "getShaftFromForces";

    /// <summary>
    /// Case-insensitive matching lets reply properties bind to the result type whatever casing the
    /// JSON uses.
    /// </summary>
    private readonly JsonSerializerOptions _jsonSerializerOptions = new ()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// The pressure-only request accepts a pad only if its device-version type is listed here, and
    /// the check compares exact runtime types.
    /// </summary>
    public static readonly Type[] AllowedPressurePadVersions =
    [
        typeof(PressurePadVersion10_SensorEdge_BalancePlate3_986By505),
        typeof(PressurePadVersion11_SensorEdge_BalancePlate3s),
        typeof(PressurePadVersion12_SensorEdge_BalancePlate3XL),
        typeof(PressurePadVersion13_BodiTrak_BT2_1632_500),
        typeof(PressurePadVersion14_SensorEdge_BalancePlateDual4951),
        typeof(PressurePadVersion15_SensorEdge_BalancePlateDual5060),
        typeof(PressurePadVersion16_BodiTrak_BT2_1625_500),
        typeof(PressurePadVersion17_SensorEdge_DualPressurePlate),
        typeof(PressurePadVersion18_BodiTrak_BT2_1625_500_710_455)
    ];

    /// <summary>
    /// All four model dependencies are required and throw ArgumentNullException when null. Without
    /// a supplied client, one is created with the fixed base address and a one-minute timeout.
    /// </summary>
    public PelviRaService(
        IBookmarksModel bookmarksModel,
        ISettingsModel settingsModel,
        ITakeDataView dataView,
        ICenterOfPressureAnalysis centerOfPressure,
        HttpClient? httpClient = null)
    {
        _bookmarksModel = bookmarksModel ?? throw new ArgumentNullException(nameof(bookmarksModel));
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _dataView = dataView ?? throw new ArgumentNullException(nameof(dataView));
        _centerOfPressure = centerOfPressure ?? throw new ArgumentNullException(nameof(centerOfPressure));

        // An injected client skips the base address and timeout setup entirely.
        if (httpClient is not null)
        {
            _httpClient = httpClient;
            return;
        }

        var handler = new HttpClientHandler();
        _httpClient = new HttpClient(handler)
        {
            BaseAddress = new Uri(ApiBaseAddress),
            Timeout = TimeSpan.FromMinutes(1)
        };
    }

    /// <summary>
    /// Only AnalysisException raised while building the content is caught and turned into None.
    /// Errors from the POST itself or from JSON parsing propagate to the caller.
    /// </summary>
    public async Task<Optional<PelviRaSuggestedShaft>> GetSuggestedShaft()
    {
        HttpContent content;
        bool isForceFromPressure;

        try
        {
            content = CreateHttpContent(out isForceFromPressure);
        }
        catch (AnalysisException ex)
        {
            Log.Analysis.Debug(ex, "Failed to run PelviRa analysis");
            return Optional<PelviRaSuggestedShaft>.None;
        }

        // With no force plates the vertical force comes from pressure, so the pressure endpoint is
        // used; otherwise the force endpoint is used.
        string requestUri = isForceFromPressure
            ? PressureRequestUri
            : ForceRequestUri;

        using (var response = await _httpClient.PostAsync(requestUri, content).ConfigureAwait(false))
        {
            if (!response.IsSuccessStatusCode)
                return Optional<PelviRaSuggestedShaft>.None;

            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var result = JsonSerializer.Deserialize<PelviRaGetSuggestedShaftResult>(responseContent, _jsonSerializerOptions);

            if (result is null)
                return Optional<PelviRaSuggestedShaft>.None;

            return PrepareResult(result);

        }
    }

    /// <summary>
    /// Force plates take priority, and pressure is used only when no force plate data exists. In
    /// that case exactly one pressure pad of an allowed version is required; for example, two pads
    /// or one unlisted pad throw AnalysisException. Both request shapes carry bookmarks and x-axis
    /// velocity, and only the force request adds body weight. BuildXAxisVelocity can also throw
    /// AnalysisException here, which GetSuggestedShaft catches as well.
    /// </summary>
    private HttpContent CreateHttpContent(out bool isForceFromPressure)
    {
        isForceFromPressure = _dataView.ForceWithLayout.Count == 0;

        if (isForceFromPressure)
        {
            if (_dataView.PressureWithLayout.Count != 1 ||
                !AllowedPressurePadVersions.Contains(_dataView.PressureWithLayout[0].DeviceVersion.GetType()))
                throw new AnalysisException("No valid pressure data available");

            return JsonContent.Create(new PelviRaGetShaftRequest
            {
                Bookmarks = BuildBookmarks(),
                VerticalForce = BuildVerticalForceByPressure(),
                XAxisVelocity = BuildXAxisVelocity()
            });
        }

        return JsonContent.Create(new PelviRaGetShaftFromForcesRequest
        {
            Bookmarks = BuildBookmarks(),
            BodyWeightNewton = BuildBodyWeight(),
            VerticalForce = BuildForce(),
            XAxisVelocity = BuildXAxisVelocity()
        });
    }

    /// <summary>
    /// Treats the latest user weight as kilograms-force, so 80 kg becomes about 784.5 N. When
    /// Latest yields null, the field is sent as null.
    /// </summary>
    private double? BuildBodyWeight()
    {
        if (_dataView.UserWeight.Latest() is { } mass)
        {
            return Force.FromKilogramsForce(mass.Kilograms).Newtons;
        }

        return null;
    }

    /// <summary>
    /// Prefers the combined force data when present. Otherwise it concatenates every force plate's
    /// samples in list order, so samples from different plates follow one another rather than being
    /// merged by time. All components are sent in pounds-force.
    /// </summary>
    private List<ForceDataSample> BuildForce()
    {
        if (_dataView.CombinedForce is not null)
        {
            return _dataView.CombinedForce.Data.Select(f => new ForceDataSample
            {
                Time = f.Time,
                Fx = f.Fx.PoundsForce,
                Fy = f.Fy.PoundsForce,
                Fz = f.Fz.PoundsForce
            }).ToList();
        }

        return _dataView.ForceWithLayout.SelectMany(forceData =>
            forceData.Data.Select(f => new ForceDataSample
            {
                Time = f.Time,
                Fx = f.Fx.PoundsForce,
                Fy = f.Fy.PoundsForce,
                Fz = f.Fz.PoundsForce
            })).ToList();
    }

    private BookmarkAggregation BuildBookmarks()
    {
        // Reads the most recent bookmark set from the Bookmarks observable; enumerating Latest may
        // wait until the stream has produced a value.
        var markers = System.Reactive.Linq.Observable.Latest(_bookmarksModel.Bookmarks).FirstOrDefault();

        // Each of the three swing bookmarks that is missing is sent as -1 second, so the request
        // holds a negative time instead of a null.
        var startOfTakeAway = markers.TryGetBookmarkFromTypeID(BookmarkPresets.Golf.GolfSwing3PointsPreset.StartOfTakeAway.TypeID)?.Time ??
                              -1.s();
        var topOfSwing = markers.TryGetBookmarkFromTypeID(BookmarkPresets.Golf.GolfSwing3PointsPreset.TopOfSwing.TypeID)?.Time ??
                         -1.s();
        var impact = markers.TryGetBookmarkFromTypeID(BookmarkPresets.Golf.GolfSwing3PointsPreset.Impact.TypeID)?.Time ??
                     -1.s();

        return new BookmarkAggregation
        {
            StartOfTakeAway = startOfTakeAway,
            TopOfSwing = topOfSwing,
            Impact = impact
        };
    }

    /// <summary>
    /// Uses the single pad already validated in CreateHttpContent together with its filtered
    /// samples. The helper's vertical force is converted to pounds-force to match the force
    /// request.
    /// </summary>
    private List<DataPointAggregation> BuildVerticalForceByPressure()
    {
        var pressureView = _dataView.PressureWithLayout[0];
        return VerticalForceByPressureHelper
            .GetVerticalForceByPressure(pressureView.PressurePadLayout, pressureView.FilteredSamples).Select(f => new DataPointAggregation
            {
                Time = f.Time,
                Value = f.Data.PoundsForce
            }).ToList();
    }

    /// <summary>
    /// Lateral velocity is the x component of the center-of-pressure speed vector, in metres per
    /// second. A null sample or speed vector gives time zero and value 0 instead of being skipped,
    /// so the list length matches the distribution. With no center-of-pressure view,
    /// AnalysisException is thrown.
    /// </summary>
    private List<DataPointAggregation> BuildXAxisVelocity()
    {
        var view = _centerOfPressure.CenterOfPressure.Latest().ValueOrDefault();

        return view?.DistributionAnalysis.Select(s => new DataPointAggregation
        {
            Time = s?.Time ?? TimeSpan.Zero,
            Value = s?.SpeedVector?.X.MetersPerSecond ?? 0
        }).ToList() ?? throw new AnalysisException("No valid center of pressure data available");
    }

    /// <summary>
    /// Returns None when the reply's shaft maps to no known shaft type. Each optional metric stays
    /// null when absent. Otherwise speeds are read as cm/s, peak time as milliseconds, peak force
    /// as newtons and vertical force as a fraction (0.5 becomes 50%), then converted to the user's
    /// units; for example, 30.48 cm/s shows as 1 ft/s in imperial.
    /// </summary>
    private Optional<PelviRaSuggestedShaft> PrepareResult(PelviRaGetSuggestedShaftResult result)
    {
        var shaftType = PelviRaShaftDescription.GetShaftType(result.Shaft);
        if (shaftType is null)
        {
            return Optional<PelviRaSuggestedShaft>.None;
        }

        var unitsMass = _settingsModel.General.Units.GetMassUnit();
        // Any unit system other than Metric gets imperial speed and force units.
        var speedUnit = _settingsModel.General.Units == UnitSystemType.Metric ? SpeedUnit.CentimeterPerSecond : SpeedUnit.FootPerSecond;
        var forceUnit = _settingsModel.General.Units == UnitSystemType.Metric ? ForceUnit.Newton : ForceUnit.PoundForce;

        var suggestedShaft = new PelviRaSuggestedShaft
        {
            Shaft = PelviRaShaftDescription.ShaftDescriptions[shaftType.Value],
            StaticMass = result.StaticMass is not null
                ? MassUnitExtensions.FromNewtons(result.StaticMass).ToUnit(unitsMass)
                : null,
            LateralSpeed = result.LateralSpeed is not null
                ? Speed.FromCentimetersPerSecond(result.LateralSpeed.Value).ToUnit(speedUnit)
                : null,
            PeakLateralSpeed = result.PeakLateralSpeed is not null
                ? Speed.FromCentimetersPerSecond(result.PeakLateralSpeed.Value).ToUnit(speedUnit)
                : null,
            PeakLateralTime = result.PeakLateralTime is not null
                ? UnitsNet.Duration.FromMilliseconds(result.PeakLateralTime.Value)
                : null,
            VerticalForce = result.VerticalForce is not null
                ? Ratio.FromDecimalFractions(result.VerticalForce.Value)
                : null,
            PeakForce = result.PeakForce is not null
                ? Force.FromNewtons(result.PeakForce.Value).ToUnit(forceUnit)
                : null
        };

        return Optional<PelviRaSuggestedShaft>.Create(suggestedShaft);
    }
}
