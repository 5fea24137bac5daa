/*
 * Exports displayable, enabled analysis metrics as tab-separated text. The first Write waits for
 * one take's results and writes one name/unit/value record per metric. The second builds a
 * DataTable with a row per take and a column per metric, then hands it to TsvWriter. Both use
 * GetKeyMetricUnitAndValue to split a statistic into a unit abbreviation and a formatted value.
 */
using System.Data;
using System.Globalization;
using System.Reactive.Linq;
using System.Threading;
using CsvHelper;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.ExportRawData.DataTypes;
using TelnoRen.Model.Interfaces.Analysis.Torbetro;
using TelnoRen.Model.Interfaces.Analysis.Data;
using TelnoRen.Model.Interfaces.Entities.Wrappers;
using TelnoRen.Model.Persistence;
using TelnoRen.Model.Persistence.FileStorage;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using DynamicData.Kernel;
using TelnoRen.Model.Analysis;
using UnitsNet;

namespace TelnoRen.Model.ExportRawData.FileWriters;

public static class KeyMetricsTsv
{
    public static async Task Write(ITorbetroKcsAnalysis torbetroKcsAnalysis, FileSystemInfo directory, int takeId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var path = FileHelper.GetFilePath(directory,"key-metrics.tsv");

        // The file is created before any results arrive, so a timeout or cancellation below can
        // leave it empty.
        await using var stream = File.CreateText(path);
        await using var csv = TsvWriter.Create(stream);

        var timeout = 15.s();

        // Takes only the first emitted result set; if none arrives within 15 seconds, Timeout
        // makes the await throw a TimeoutException.
        var analysisResults = await torbetroKcsAnalysis.AnalysisResults
            .FirstAsync()
            .Timeout(timeout);

        var frames = new List<KeyMetricTsvData>();

        foreach (var (analysisResultTypeEnum, baseStatistic) in analysisResults.AllResults)
        {
            if (!baseStatistic.CanBeDisplayed())
                continue;

            if (analysisResultTypeEnum.IsDisabled())
                continue;

            var name = analysisResultTypeEnum.ToString();
            var (unit, value) = GetKeyMetricUnitAndValue(baseStatistic);

            frames.Add(new KeyMetricTsvData(name, unit, value));
        }

        await csv.WriteRecordsAsync(frames, ct).ConfigureAwait(false);
    }

    public static async Task Write(IEnumerable<(ITakeWithData take, IAnalysisResults analysis)> takesData, FileSystemInfo directory, CancellationToken ct = default)
    {
        // The four fixed columns come first. Metric columns are added as they are met, so their
        // order follows the first take that has each metric.
        var dataTable = new DataTable();
        dataTable.AddColumnIfDontExists("Take Id", typeof(int));
        dataTable.AddColumnIfDontExists("Session Date", typeof(string));
        dataTable.AddColumnIfDontExists("Student", typeof(string));
        dataTable.AddColumnIfDontExists("Activity", typeof(string));

        foreach (var (take, analysis) in takesData)
        {
            ct.ThrowIfCancellationRequested();

            var newRow = dataTable.NewRow();

            // A null name falls back to placeholder text. The session date is formatted with the
            // invariant culture.
            var student = FileStorageService.TruncateFullStudentName(take.Entity.Session?.Student?.FullName) ??
                          "(no student)";

            newRow["Take Id"] = take.Entity.id;
            newRow["Session Date"] = take.Entity.Session?.Date.ToString(CultureInfo.InvariantCulture) ?? "(no date)";
            newRow["Student"] = student;
            newRow["Activity"] = take.Entity.Activity.ToString();

            ct.ThrowIfCancellationRequested();

            foreach (var (analysisResult, baseStatistic) in analysis.AllResults)
            {
                if (!baseStatistic.CanBeDisplayed())
                    continue;

                if (analysisResult.IsDisabled())
                    continue;

                var name = analysisResult.ToString();
                var (unit, value) = GetKeyMetricUnitAndValue(baseStatistic);
                // A metric with a unit gets a column such as "Name (m)", so the same metric in
                // another unit gets a separate column. Rows already in the table hold DBNull in
                // columns added later.
                var columnName = string.IsNullOrEmpty(unit) ? name ?? "" : $"{name} ({unit})";
                dataTable.AddColumnIfDontExists(columnName, typeof(string));

                newRow[columnName] = value;
            }

            ct.ThrowIfCancellationRequested();
            dataTable.Rows.Add(newRow);
        }

        await TsvWriter.Write(dataTable, directory, $"key-metrics - datatable.tsv", ct);
    }

    private static (string unit, string value) GetKeyMetricUnitAndValue(IBaseStatistic baseStatistic)
    {
        var unit = string.Empty;

        string value;

        // Quantities report the abbreviation of their own unit, looked up in the UnitsNet default
        // cache from the unit enum's type and numeric value. The value uses the current culture's
        // number format.
        if (baseStatistic is QuantityStatistic quantityStatistic)
        {
            var statisticResult = quantityStatistic.GetResult<IQuantity>();
            unit = UnitsNet.UnitAbbreviationsCache.Default.GetDefaultAbbreviation(statisticResult.Unit.GetType(), Convert.ToInt32(statisticResult.Unit), null);
            value = statisticResult.Value.ToString(NumberFormatInfo.CurrentInfo);
        }
        else
        {
            // Other statistics have no unit and use their own ToString.
            value = baseStatistic.ToString() ?? string.Empty;
        }

        return (unit, value);
    }
}
