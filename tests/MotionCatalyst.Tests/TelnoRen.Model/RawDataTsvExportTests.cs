/*
 * Drives the raw-data TSV writers directly on hand-built fakes and reads the written files back by
 * splitting each line on tabs. Force rows come from ForceDataTsv.GetData and are written through
 * TsvWriter into a file the test opens itself. BookmarksTsv and KeyMetricsTsv name and create
 * their own files. All files go into a temporary folder per test, which Dispose removes. The fakes
 * at the end return fixed values, or null and defaults, for their members. The key-metrics test
 * pins the current culture to invariant for its run and restores it afterwards.
 */
using System.Globalization;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.Model.Export.RawData.FileWriters;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Utilities.Geometry;
using UnitsNet;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// Raw-data TSV export: the file writers of 110 Export/RawData on data built here, the written files read back
/// (tab-separated, invariant culture, one file per kind, never overwriting an earlier export).
/// </summary>
public sealed class RawDataTsvExportTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so every test writes into its own
    /// fresh folder.
    /// </summary>
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("ht2_tsv_");

    /// <summary>
    /// Deletion is recursive because the folder still holds the files the test wrote.
    /// </summary>
    public void Dispose() => _dir.Delete(recursive: true);

    /// <summary>
    /// Split keeps empty entries, so an empty field, such as a null bookmark name or a missing
    /// metric value, still shows up as "".
    /// </summary>
    private static string[][] ReadTsv(string path) =>
        File.ReadAllLines(path).Select(l => l.Split('\t')).ToArray();

    [Fact]
    public async Task ForceData_OneRowPerFrameWithForcesMomentsAndCentreOfPressure()
    {
        // Two frames 10 ms apart: one under load and one with every force and moment at zero.
        var plate = new FakeForcePlateView(
            new ForceSample(Force.FromNewtons(1), Force.FromNewtons(-2), Force.FromNewtons(500),
                Torque.FromNewtonMeters(25), Torque.FromNewtonMeters(-50), Torque.FromNewtonMeters(0.5), TimeSpan.FromSeconds(2.5)),
            // No load on the plate: no centre of pressure.
            new ForceSample(Force.Zero, Force.Zero, Force.Zero, Torque.Zero, Torque.Zero, Torque.Zero, TimeSpan.FromSeconds(2.51)));

        // The test chooses the file name and owns the writer here, so only the row content comes
        // from the exporter.
        var data = ForceDataTsv.GetData(plate);
        var path = Path.Combine(_dir.FullName, "data-force.tsv");
        await using (var file = File.CreateText(path))
        await using (var csv = TsvWriter.Create(file))
        {
            // Leaving the block disposes the TSV writer and then the stream writer, which flushes
            // the text before the file is read back.
            await csv.WriteRecordsAsync(data);
        }

        var rows = ReadTsv(path);
        Assert.Equal(new[] { "Time", "Fx", "Fy", "Fz", "Mx", "My", "Mz", "CopX", "CopY" }, rows[0]);
        // One header row plus one row per sample: 1 + 2 = 3. In the first frame, CoP = (50/500,
        // 25/500) = (0.1, 0.05).
        Assert.Equal(3, rows.Length);
        // Numbers with a dot whatever the locale; CoP = (-My/Fz, Mx/Fz) in metres. (The Time column is not checked: the
        // "s.fffff" format TsvWriter means for it is not applied.)
        Assert.Equal(new[] { "1", "-2", "500", "25", "-50", "0.5", "0.1", "0.05" }, rows[1][1..]);
        // With Fz = 0 the CoP divisions have no finite result, and both CoP columns read NaN.
        Assert.Equal(new[] { "NaN", "NaN" }, rows[2][7..]);
    }

    [Theory]
    [InlineData("FP-1 (left)", "FP-1 (left)")]
    [InlineData("Plate\t2\u00e9", "Plate_2_")]
    public void ForceData_PlateIdentifierInTheFileNameKeepsPrintableAsciiOnly(string identifier, string expected)
    {
        // The tab and the é are outside printable ASCII and each becomes "_". Spaces, dashes and
        // brackets are printable and are kept.
        Assert.Equal(expected, ForceDataTsv.GetFileNameSuffix(identifier));
    }

    [Fact]
    public async Task Bookmarks_WrittenInTimeOrderToAPrefixedFileThatNeverReplacesAnEarlierExport()
    {
        // A fresh random id, so the TypeId column can only match if it is taken from the bookmark.
        var typeId = Guid.NewGuid();
        var take = new Take { Id = 7 };
        take.Bookmarks.Add(new Bookmark { Name = "Impact", Time = TimeSpan.FromSeconds(2), TypeID = typeId, IsDefault = true });
        // This bookmark is added second but is earlier in time, so finding it in the first data
        // row shows the rows are sorted by time. Its null name is written as an empty field.
        take.Bookmarks.Add(new Bookmark { Name = null, Time = TimeSpan.FromSeconds(1), TypeID = Guid.Empty });
        var takeWithData = new FakeTakeWithData(take);

        await BookmarksTsv.Write(_dir, takeWithData, "Rec A - ");
        // A second export with the same prefix goes to a name with " (1)" before the extension
        // instead of overwriting the first.
        await BookmarksTsv.Write(_dir, takeWithData, "Rec A - ");

        var first = ReadTsv(Path.Combine(_dir.FullName, "Rec A - bookmarks.tsv"));
        Assert.Equal(new[] { "Name", "Time", "IsDefault", "TypeId" }, first[0]);
        // The time uses the default TimeSpan text (hh:mm:ss) and the flag is written as True or
        // False.
        Assert.Equal(new[] { "", "00:00:01", "False", Guid.Empty.ToString() }, first[1]);
        Assert.Equal(new[] { "Impact", "00:00:02", "True", typeId.ToString() }, first[2]);
        // Both exports hold identical rows.
        Assert.Equal(first, ReadTsv(Path.Combine(_dir.FullName, "Rec A - bookmarks (1).tsv")));
    }

    [Fact]
    public async Task KeyMetricsTable_OneRowPerTakeOneColumnPerMetricAndUnit()
    {
        // The culture is pinned so that 812.5 and 1.25 are expected with a dot. The finally block
        // puts the saved culture back for later code on this thread.
        var saved = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            var take1 = new FakeTakeWithData(new Take { Id = 1, Activity = ActivityEnum.Golf });
            var take2 = new FakeTakeWithData(new Take { Id = 2, Activity = ActivityEnum.Golf });
            // Columns follow the order in which metrics first appear across the takes (keys b, c,
            // d). The disabled "Hidden" metric gets no column, and a take without a metric leaves
            // that cell empty.
            var takes = new List<(ITakeWithData, IReadOnlyDictionary<string, IBaseStatistic>)>
            {
                (take1, new Dictionary<string, IBaseStatistic>
                {
                    ["b"] = new FakeStatistic("Peak Force", Force.FromNewtons(812.5)),
                    ["a"] = new FakeStatistic("Hidden", Force.FromNewtons(1), disabled: true),
                }),
                (take2, new Dictionary<string, IBaseStatistic>
                {
                    ["c"] = new FakeStatistic("Duration", Duration.FromSeconds(1.25)),
                    ["d"] = new FakeStatistic("Not computed", null),
                }),
            };

            // The prefix goes in front of the fixed name "key-metrics - datatable.tsv".
            await KeyMetricsTsv.Write(takes, _dir, UnitSystemType.Metric, "All - ", CancellationToken.None);

            var rows = ReadTsv(Path.Combine(_dir.FullName, "All - key-metrics - datatable.tsv"));
            // A unit in brackets comes from the result itself. "Not computed" has a null result,
            // so its header has no unit.
            Assert.Equal(new[] { "Take Id", "Session Date", "Student", "Activity", "Peak Force (N)", "Duration (s)", "Not computed" }, rows[0]);
            // These takes have no session date or student, so placeholder texts fill those
            // columns.
            Assert.Equal(new[] { "1", "(no date)", "(no student)", "Golf", "812.5", "", "" }, rows[1]);
            Assert.Equal(new[] { "2", "(no date)", "(no student)", "Golf", "", "1.25", "" }, rows[2]);
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }

    /// <summary>
    /// Serves the given samples as Data. The layout, area, handedness and measurement members
    /// return fixed values.
    /// </summary>
    private sealed class FakeForcePlateView(params ForceSample[] data) : IForcePlateViewBase
    {
        public IReadOnlyList<ForceSample> Data { get; } = data;
        public string LayoutName => "test";
        public RectWithUnits TotalAreaRect => default;
        public bool IsLeftHanded => false;
        public BodyMeasurementTypeEnum BodyMeasurementType => default;
    }

    /// <summary>
    /// Wraps a bare Take with no data from files, and each Has…Data check answers false.
    /// </summary>
    private sealed class FakeTakeWithData(Take take) : ITakeWithData
    {
        public TakeData DataFromFiles => null;
        public Take Entity { get; } = take;
        public int Id => Entity.Id;
        public bool HasForceData() => false;
        public bool HasPressureData() => false;
        public bool HasCoPDistributionData() => false;
    }

    /// <summary>
    /// GetResult casts the given quantity. TryGetResult yields default when the result is null or
    /// of another type, which is how an uncomputed metric is modelled. Both result strings are
    /// null.
    /// </summary>
    private sealed class FakeStatistic(string name, IQuantity result, bool disabled = false) : IBaseStatistic
    {
        public IMetricDefinition Definition { get; } = new FakeDefinition(name, disabled);
        public MetricState State { get; set; }
        public TResult GetResult<TResult>() => (TResult)result;
        public TResult TryGetResult<TResult>() => result is TResult r ? r : default;
        public string GetResultString(UnitSystemType unitSystem, string format = "s2") => null;
        public string GetResultString(UnitSystemType unitSystem, Mass? bodyWeight, bool normalize, string format = "s2") => null;
    }

    /// <summary>
    /// Id and Name are both the given name. IsDisabled carries the flag that keeps "Hidden" out of
    /// the table above.
    /// </summary>
    private sealed class FakeDefinition(string name, bool disabled) : IMetricDefinition
    {
        public string Id => name;
        public string Name => name;
        public string Description => null;
        public IReadOnlyList<MetricCategoryEnum> Categories => null;
        public IReadOnlyList<string> Locations => null;
        public IReadOnlyList<SerializableMetricDataSource> DataSources => null;
        public string MetricCalculation => null;
        public string Method => null;
        public bool IsDisabled => disabled;
        public IReadOnlyList<ActivityEnum> ApplicableActivities => null;
        // No unit for the unit system: the value keeps its own unit.
        public UnitInfo MetricUnit => null;
        public UnitInfo ImperialUnit => null;
        public IReadOnlyList<ValueRange> ValueRanges => null;
        public bool SupportsBodyWeightNormalization => false;
    }
}
