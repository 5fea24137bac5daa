using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Tests.ProgramCli;
using MotionCatalyst.Tests.TelnoRenViewModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using TelnoRen.Model;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Analysis.Bookmarks;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Analysis.KeyMetrics;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Export.RawData.FileWriters;
using TelnoRen.Model.FeatureFlags;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Wrappers;
using UnitsNet;
using Xunit;
using ITakeDataView = TelnoRen.Model.Interfaces.Analysis.ITakeDataView;
using LicenseProducts = TelnoRen.Licensing.Core.MotionCatalystLicense.LicenseProducts;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// The key metrics of a take: the definitions of the shipped catalog (095 Foundation.Catalog.Metrics) as
/// MetricDefinitionLoaderService reads them, computed by the take's analysis and written by the key-metrics TSV writer.
/// </summary>
public sealed class KeyMetricsTests
{
    static KeyMetricsTests()
    {
        // A refused batch is logged through the Model logger, which the program sets up at start.
        if (!Log.IsInitialized) Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
    }

    private const string PeakForce = """
        { "locations": [ "Total" ], "dataSources": [ { "provider": "Force", "dataSource": "ForceZ" } ], "metricCalculation": "Max", "categories": [ "Force" ] }
        """;

    [Fact]
    public void LoadFromJson_ADefinitionItCannotConvert_RefusesTheWholeBatch()
    {
        var loader = new MetricDefinitionLoaderService();

        Assert.Equal("Total_Force_ForceZ_Max", Assert.Single(loader.LoadFromJson($"[{PeakForce}]")).Id);
        // A definition with no category list cannot be converted: the batch comes back empty, not only without it.
        Assert.Empty(loader.LoadFromJson($$"""{ "metrics": [ {{PeakForce}}, { "metricCalculation": "Min", "categories": null } ] }"""));
    }

    [Fact]
    public async Task The_catalog_metrics_of_a_golf_swing_are_computed_from_its_force_data()
    {
        using var db = new TestDatabase();
        var work = Directory.CreateDirectory(Path.Combine(db.Paths.TempDir.FullName, "work"));
        // A golf swing whose bookmarks take in the three force frames (1 to 3 ms): take-away 1 ms, top 2 ms, impact 4 ms.
        var take = ProgramCliTests.MakeTakeEntity(work);
        var swing = BookmarkPresets.Golf.GolfSwing3PointsPreset;
        take.Activity = ActivityEnum.Golf;
        take.Bookmarks = [swing.StartOfTakeAway.Create(TimeSpan.FromMilliseconds(1)), swing.TopOfSwing.Create(TimeSpan.FromMilliseconds(2)), swing.Impact.Create(TimeSpan.FromMilliseconds(4))];
        db.UnitOfWork.Do(ctx => ctx.AddNewTakeAndCreateStudentAndSessionIfNotFound(ctx.GetDefaultInstructor().Id, take, int.MaxValue));
        var files = new TakeDataFilesService(new FileStorageService(db.Paths), FileDeleteHelper.CreateWithoutRetry());
        var takeWithData = files.GetTakeWithData(take);
        // The flags as the program builds them before a licence is applied (convert-take-to-raw-data).
        using var product = new ProductModel(LicenseProducts.MotionCatalyst);
        var featureFlags = FeatureFlagsModelFactory.Create(product);

        // The program's registry is made at start, long before a take is analysed; lookups wait for its definitions.
        var registry = new MetricRegistryModel(new MetricDefinitionLoaderService());
        await registry.WaitForInitializationAsync();

        using var analysis = new TakeAnalysis(takeWithData, new SettingsModel(db.Paths.SettingsDir), new SchedulerProvider(), db.UnitOfWork,
            new AnalysisFactory(featureFlags), registry, new MetricProviderFactory());
        // The metrics are computed in the background; the timing, which reads the peak, comes last.
        bool Computed(string id) => analysis.Metrics.MetricsCombined.Lookup(id) is { HasValue: true } metric && metric.Value.TryGetResult<IQuantity>() is not null;
        await Wait.Until(() => Computed("Impact_Metric_Total_Force_ForceZ_Max_Timing"));
        await KeyMetricsTsv.Write(analysis.Metrics, work, UnitSystemType.Metric);

        var file = Assert.Single(work.GetFiles("*key-metrics*.tsv"));
        var rows = File.ReadAllLines(file.FullName).Select(l => l.Split('\t')).ToDictionary(r => r[0], r => r[1..]);
        // The largest Fz of the swing, 23 N, and when it came: 1 ms before impact.
        Assert.Equal("N", rows["Total ForceZ Max"][0]);
        Assert.Equal(23, double.Parse(rows["Total ForceZ Max"][1], System.Globalization.CultureInfo.InvariantCulture), 9);
        Assert.Equal(new[] { "ms", "-1" }, rows["Impact Total_Force_ForceZ_Max Timing"]);
    }

    [Fact]
    public async Task A_metric_of_the_old_activity_leaves_the_list_when_the_activity_changes()
    {
        // A golf-only metric whose data source no provider serves: it is listed with an error state.
        var golfOnly = new MetricDefinition("Golf peak", [], [new() { Provider = "Force", DataSource = "ForceZ" }], "Max", null, null,
            [MetricCategoryEnum.Force], null!, null!, applicableActivities: [ActivityEnum.Golf]);
        var registry = Fake.Of<IMetricRegistryModel>(("GetDefinitionsByProvider", (Func<object?[], object?>)(_ => new[] { golfOnly })));
        using var activity = new BehaviorSubject<ActivityEnum>(ActivityEnum.Golf);
        var dataView = Fake.Of<ITakeDataView>(("Activity", activity.CastToNonBlocking()));
        var bookmarks = Fake.Of<IBookmarksModel>(("Bookmarks", Observable.Return(new BookmarkList())));
        using var metrics = new MetricsModel(registry, dataView, bookmarks, new ImmediateSchedulers());
        metrics.RegisterProvider(Fake.Of<IMetricProvider>(("ProviderId", "Golf"), ("IsBusy", Observable.Return(false))));
        await Wait.Until(() => metrics.MetricsCombined.Lookup(golfOnly.Id).HasValue);

        activity.OnNext(ActivityEnum.Baseball);

        await Wait.Until(() => !metrics.MetricsCombined.Lookup(golfOnly.Id).HasValue);
    }

    [Fact]
    public void The_vertical_velocity_of_a_jump_ends_at_take_off()
    {
        // A countermovement jump of a 70 kg person at 100 Hz: standing, unweighting to half the weight, pushing off
        // with twice the weight, and from 0.8 s in the air (no force) until the top of the flight at about 1.1 s.
        var weight = Force.FromKilogramsForce(70);
        var samples = Enumerable.Range(0, 121).Select(i =>
        {
            var t = i / 100.0;
            var fz = t < 0.2 ? weight : t < 0.4 ? weight / 2 : t < 0.8 ? weight * 2 : Force.Zero;
            return new ForceSample(Force.Zero, Force.Zero, fz, Torque.Zero, Torque.Zero, Torque.Zero, TimeSpan.FromSeconds(t));
        }).ToList();

        var view = Assert.IsType<VerticalVelocityView>(VerticalVelocityView.TryCreate(samples, weight));

        // The curve ends at take-off, where the upward speed is largest, not at the top of the flight.
        var last = view.Samples[^1];
        Assert.InRange(last.Time.TotalSeconds, 0.75, 0.85);
        Assert.Equal(view.Samples.Min(s => s.Data.MetersPerSecond), last.Data.MetersPerSecond);
    }

    [Fact]
    public void Bookmarks_found_out_of_time_order_do_not_stop_the_later_ones()
    {
        using var db = new TestDatabase();
        var take = ProgramCliTests.MakeTakeEntity(Directory.CreateDirectory(Path.Combine(db.Paths.TempDir.FullName, "work")));
        take.Activity = ActivityEnum.Golf;
        db.UnitOfWork.Do(ctx => ctx.AddNewTakeAndCreateStudentAndSessionIfNotFound(ctx.GetDefaultInstructor().Id, take, int.MaxValue));
        var found = new BehaviorSubject<Optional<IReadOnlyCollection<AnalysedBookmark>>>(Optional<IReadOnlyCollection<AnalysedBookmark>>.None);
        using var model = new BookmarksModel(take.Id, Fake.Of<ITakeDataView>(),
            Fake.Of<ISportBookmarkAnalysisFactory>(("AnalysedBookmarks", found.CastToNonBlocking())), db.UnitOfWork);
        var published = new List<BookmarkList>();
        using var subscription = model.Bookmarks.Subscribe(published.Add);
        var swing = BookmarkPresets.Golf.GolfSwing3PointsPreset;

        // The analysis first finds the top of the swing before the take-away, which no bookmark list can hold.
        found.OnNext(Optional.Some<IReadOnlyCollection<AnalysedBookmark>>([new(swing.StartOfTakeAway, TimeSpan.FromSeconds(2)), new(swing.TopOfSwing, TimeSpan.FromSeconds(1))]));
        found.OnNext(Optional.Some<IReadOnlyCollection<AnalysedBookmark>>([new(swing.StartOfTakeAway, TimeSpan.FromSeconds(1)), new(swing.TopOfSwing, TimeSpan.FromSeconds(2)), new(swing.Impact, TimeSpan.FromSeconds(3))]));

        Assert.Equal(new[] { 1.0, 2.0, 3.0 }, published[^1].Select(b => b.Time.TotalSeconds));
    }
}
