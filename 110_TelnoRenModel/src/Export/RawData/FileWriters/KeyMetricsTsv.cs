/*
 * Builds tab-separated exports of key metrics: one file listing a single metrics model's metrics,
 * or one table with a row per take and a column per metric. Both paths go through
 * GetKeyMetricUnitAndValue, which converts each statistic to the unit system's preferred unit and
 * returns its unit abbreviation and value as text. Disabled metrics are skipped, and metrics are
 * visited in name order so column and row order is stable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Export.RawData.DataTypes;
using TelnoRen.Model.Interfaces.Analysis.KeyMetrics;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Utilities;
using UnitsNet.Units;

namespace TelnoRen.Model.Export.RawData.FileWriters;

public static class KeyMetricsTsv
{
    public static async Task Write( IMetricsModel metricsModel, FileSystemInfo directory, UnitSystemType unitSystem, string fileNamePrefix = "", CancellationToken ct = default )
    {
        ct.ThrowIfCancellationRequested();
        // Waits until the model reports it is not busy, with a 10-second limit, so the combined
        // metrics are read only after any computation in progress has settled.
        await metricsModel.IsBusy.WaitForCondition( isBusy => !isBusy, TimeSpan.FromSeconds( 10 ), ct );

        var metrics = metricsModel.MetricsCombined.Items.OrderBy( v => v.Definition.Name ).ToList();
        var keyMetricsAndValues = new List<KeyMetricTsvData>();
        foreach( var metric in metrics )
        {
            if( metric.Definition.IsDisabled )
                continue;

            var metricName = metric.Definition.Name;
            var metricUnitAndValue = GetKeyMetricUnitAndValue( metric, unitSystem );
            var metricUnit = metricUnitAndValue.unit;
            var metricValue = metricUnitAndValue.value;
            keyMetricsAndValues.Add( new KeyMetricTsvData( metricName, metricUnit, metricValue ) );
        }

        // The exception message gives the cached count, so a count of 5 here means all five were
        // disabled.
        if( keyMetricsAndValues.Count == 0 )
        {
            throw new InvalidOperationException(
                $"Key metrics export has no metrics to write ({metrics.Count} in the cache, all disabled or none computed). " +
                "A metrics file with no metrics cannot be told apart from a complete export, so no file is written." );
        }

        var filePath = FileHelper.GetFilePath( directory, fileNamePrefix, "key-metrics.tsv" );
        // File.CreateText replaces any existing file, and the await-using order disposes the
        // writer before the underlying stream.
        await using var file = File.CreateText( filePath );
        await using var csv = TsvWriter.Create( file );
        await csv.WriteRecordsAsync( keyMetricsAndValues, ct ).ConfigureAwait( false );
    }

    /// <summary>Exports metrics for selected takes to <c>key-metrics - datatable.tsv</c> (headers: take id, session date, student, activity, metrics).</summary>
    public static async Task Write( List<(ITakeWithData take, IReadOnlyDictionary<string, IBaseStatistic> metrics)> takesData, DirectoryInfo directory, UnitSystemType unitSystem, string fileNamePrefix, CancellationToken ct )
    {
        // Columns are added as metrics are met, so the table's columns are the union over all
        // takes, and a row gets no value for metrics its take lacks.
        var data = new DataTable();
        data.AddColumnIfDontExists( "Take Id", typeof( int ) );
        data.AddColumnIfDontExists( "Session Date", typeof( string ) );
        data.AddColumnIfDontExists( "Student", typeof( string ) );
        data.AddColumnIfDontExists( "Activity", typeof( string ) );

        foreach( var (take, metricsCollection) in takesData )
        {
            ct.ThrowIfCancellationRequested();

            var row = data.NewRow();
            var studentName = FileStorageService.TruncateFullStudentName( take.Entity.Session?.Student.FullName ) ?? "(no student)";
            row["Take Id"] = take.Entity.Id;
            // Invariant culture keeps the date text the same on every machine.
            row["Session Date"] = take.Entity.Session?.Date.ToString( CultureInfo.InvariantCulture ) ?? "(no date)";
            row["Student"] = studentName;
            row["Activity"] = take.Entity.Activity.ToString();

            ct.ThrowIfCancellationRequested();

            foreach( var metric in metricsCollection.Values.OrderBy( v => v.Definition.Name ).ToList() )
            {
                if( metric.Definition.IsDisabled )
                    continue;

                var metricName = metric.Definition.Name;
                var (metricUnit, metricValue) = GetKeyMetricUnitAndValue( metric, unitSystem );

                // A metric "Club Speed" in "mph" becomes column "Club Speed (mph)"; an empty unit,
                // as for a metric with no result, gives the bare name, a column separate from the
                // unit-suffixed one.
                var columnName = metricUnit.Length > 0
                    ? metricName + " (" + metricUnit + ")"
                    : metricName ?? "";
                data.AddColumnIfDontExists( columnName, typeof( string ) );
                row[columnName] = metricValue;
            }

            ct.ThrowIfCancellationRequested();
            data.Rows.Add( row );
        }

        await TsvWriter.Write( data, directory, fileNamePrefix + "key-metrics - datatable.tsv", ct );
    }

    /// <summary>
    /// Returns a pair of empty strings when the statistic has no quantity result, so callers can
    /// tell "no value" by an empty unit.
    /// </summary>
    private static (string unit, string value) GetKeyMetricUnitAndValue( IBaseStatistic baseStatistic, UnitSystemType unitSystem )
    {
        var statistics = baseStatistic.TryGetResult<UnitsNet.IQuantity>();
        if( statistics == null )
            return ( string.Empty, string.Empty );

        // An absent target unit in the definition leaves the quantity in the unit it was stored
        // in.
        var targetUnit = unitSystem switch
        {
            UnitSystemType.Imperial => baseStatistic.Definition.ImperialUnit,
            UnitSystemType.Metric => baseStatistic.Definition.MetricUnit,
            _ => throw new ArgumentOutOfRangeException( nameof( unitSystem ), unitSystem, null )
        };

        var convertedStatistics = targetUnit != null
            ? statistics.ToUnit( targetUnit.Value )
            : statistics;

        // The current culture sets the decimal separator, so 1.5 may be written as "1,5" on some
        // machines.
        var value = convertedStatistics.Value.ToString( NumberFormatInfo.CurrentInfo );
        // UnitsNet looks up the abbreviation by the unit's enum type and integer value, so a
        // length converted to Foot gives "ft".
        var unit = UnitsNet.UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation( convertedStatistics.Unit.GetType(), Convert.ToInt32( convertedStatistics.Unit ) );

        return ( unit, value );
    }

}
